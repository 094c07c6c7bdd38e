-- Master-data synchronisation: lock row, sync log, and the code tables the synchronisation writes (tables and columns other files made are kept, missing columns added)
set client_min_messages = warning;
create table if not exists stammdatenupdate (update_in_progress boolean not null default false, update_begin timestamp not null default now(), mut_usr integer);
insert into stammdatenupdate (update_in_progress) select false where not exists (select 1 from stammdatenupdate);
create table if not exists mds_synchronisation (mds_synchronisation_id integer primary key, collection_code varchar(50) not null, collection_name varchar(255), last_update varchar(19), estimated_size integer);

-- t: table; cols: column definitions separated by ';', the first one creates the table
create function pg_temp.t(t text, cols text) returns void language plpgsql as $$
declare c text; n int := 0;
begin
	foreach c in array string_to_array(cols, ';') loop
		execute format(case when n = 0 then 'create table if not exists %I (%s)' else 'alter table %I add column if not exists %s' end, t, c);
		n := n + 1;
	end loop;
end $$;
-- the table's _bez table: labels per language under the key column k (of type kt)
create function pg_temp.bez(t text, k text, kt text default 'integer') returns void language sql as $$
select pg_temp.t(t || '_bez', format('%I %s, sprache_id integer, primary key (%I, sprache_id);bezeichnung varchar(255)', k, kt, k)) $$;

select pg_temp.t(x[1], x[2] || ' integer primary key;b_aktiv integer default 1;sort_reihenfolge integer;gueltig_ab_datum timestamp' || coalesce(x[3], '')), pg_temp.bez(x[1], x[2])
from (values
	(array['v_beschaeftigungsgrad', 'beschaeftigungsgrad_id', ';b_aktiv_wbsl integer default 0']),
	(array['v_erwerbsituation', 'erwerbsituation_id', ';b_aktiv_wbsl integer default 0;b_aktiv_flustat_ant integer default 0;b_aktiv_flustat_ue integer default 0;b_aktiv_asyl_ant integer default 0;b_aktiv_asyl_ue integer default 0']),
	(array['v_branche', 'branche_id']), (array['v_pfleger', 'pfleger_id']), (array['v_beendigungsgrund', 'beendigungsgrund_id']),
	(array['v_invaliditaetsgrad', 'invaliditaetsgrad_id']), (array['v_wohnungsgroesse', 'wohnungsgroesse_id']), (array['v_ausbildung', 'ausbildung_id']),
	(array['v_geschlecht', 'geschlecht_id']), (array['v_hilflosigkeitsgrad', 'hilflosigkeitsgrad_id']), (array['v_zivilstand', 'zivilstand_id']),
	(array['v_massnahme_grund', 'massnahme_grund_id', ';massnahme_gruppe_id integer']), (array['v_teilzeit_grund', 'teilzeit_grund_id']),
	(array['v_verwandtschaftsgrad', 'verwandtschaftsgrad_id']),
	(array['v_sh_leistungsart', 'sh_leistungsart_id', ';sh_leistungstyp_id integer;sh_leistungsfilter_id integer;sh_leistungsklasse_id integer;leistungsartengruppe_id integer']),
	(array['v_kanton_land', 'kanton_land_id', ';dat_von timestamp;dat_bis timestamp']),
	(array['v_land', 'land_id', ';dat_von timestamp;dat_bis timestamp;alpha_code varchar(2);alpha_code_2008 varchar(3);bfs_nr integer']),
	(array['v_sh_wohnsituation', 'sh_wohnsituation_id', ';b_aktiv_wbsl integer default 0;b_aktiv_flustat_ant integer default 0;b_aktiv_asyl_ant integer default 0']),
	(array['v_antragsart', 'antragsart_id', ';b_aktiv_wbsl integer default 0']),
	(array['v_aufenthaltsstatus', 'aufenthaltsstatus_id', ';b_aktiv_ant integer default 0;b_aktiv_ue integer default 0;b_aktiv_flustat_ant integer default 0;b_aktiv_flustat_ue integer default 0;b_aktiv_asyl_ant integer default 0;b_aktiv_asyl_ue integer default 0'])) v(x);
select pg_temp.t('v_beruf', 'beruf_id integer primary key;b_aktiv integer default 1;sort_reihenfolge integer;gueltig_ab_datum timestamp');
select pg_temp.t('v_beruf_bez', 'beruf_id integer, sprache_id integer, geschlecht_id integer, primary key (beruf_id, sprache_id, geschlecht_id);bezeichnung varchar(255)');

select pg_temp.t('v_kanton', 'kanton_id integer primary key;gueltig_ab_datum timestamp;gmf_status_id char(1);name varchar(255);autokennzeichen varchar(2);bfs_nr integer');
select pg_temp.t('v_bezirk', 'bezirk_id integer primary key;kanton_id integer;name varchar(255);gmf_status_id char(1)');
select pg_temp.t('v_gemeinde', 'gemeinde_id integer primary key;name varchar(255);gmf_status_id char(1);kanton_id integer;bezirk_id integer;b_aktiv integer default 1;dat_von timestamp;dat_bis timestamp;gueltig_ab_datum timestamp;sprachcode integer');
select pg_temp.t('sozialleistungstraeger', 'sozialleistungstraeger_id integer primary key;name1 varchar(255);kanton_id integer;gemeinde_id integer;b_aktiv integer default 1;dat_von timestamp;dat_bis timestamp;gueltig_ab_datum timestamp');
select pg_temp.t('v_sh_zustaendigkeit', 'gemeinde_id integer, sozialleistungstraeger_id integer, sh_leistungstyp_id integer, primary key (gemeinde_id, sozialleistungstraeger_id, sh_leistungstyp_id);dat_von timestamp;dat_bis timestamp;gueltig_ab_datum timestamp');
select pg_temp.t('v_plz_neu', 'plz_id integer primary key;id integer unique;plz integer;name_ort varchar(100);gemeinde_id integer;name_politiche_gem varchar(100);kanton varchar(2);ordnungsnummer_post integer;zusatzziffer_post integer;name_politname_kant varchar(100);b_aktiv integer default 1;gueltig_ab_datum timestamp;dat_von timestamp;dat_bis timestamp');

-- form structure tables, their columns as the server names them
select pg_temp.t('str_datenkatalog', 'feldnr varchar(20) primary key;tabelle varchar(100);feld varchar(100);help_id integer'), pg_temp.bez('str_datenkatalog', 'feldnr', 'varchar(20)');
select pg_temp.t('str_variable', 'variablenr varchar(20) primary key;feldnr varchar(20);filterfarbe_anfangszustand varchar(20)');
select pg_temp.t('str_filterregel', 'feldnr varchar(20) primary key;filterregel varchar(1000);dat timestamp');
select pg_temp.t('str_filterregel_param', 'feldnr varchar(20), param_nr integer, primary key (feldnr, param_nr);param varchar(100)');
select pg_temp.t('str_aktivregel', 'feldnr varchar(20) primary key;aktivregel varchar(1000);dat timestamp');
select pg_temp.t('str_aktivregel_param', 'feldnr varchar(20), param_nr integer, primary key (feldnr, param_nr);param varchar(100)');
select pg_temp.t('str_filterfarbe', 'feldnr varchar(20), leistungsfilter_id integer, primary key (feldnr, leistungsfilter_id);filterfarbe varchar(20)');
select pg_temp.t('str_help_text', 'help_id integer, sprache_id integer, primary key (help_id, sprache_id);bezeichnung varchar(255);help_text text');
select pg_temp.t('str_label', 'label_code varchar(100) primary key'), pg_temp.bez('str_label', 'label_code', 'varchar(100)');
select pg_temp.t('str_sektion', 'sektion_id integer primary key');
select pg_temp.t('str_sektion_bez', 'sektion_id integer, sprache_id integer, primary key (sektion_id, sprache_id);bezeichnung varchar(255);help_id integer');
select pg_temp.t('str_tabsprung', 'leistungsfilter_id integer, vonvariablenr varchar(20), primary key (leistungsfilter_id, vonvariablenr);vonsektion integer;nachvariablenr varchar(20);nachsektion integer');
