-- Form structure (fields, rules, colours, sections, labels, tab jumps, help), code tables, responsibilities, specialist offices and the local plausibility check.
create table str_datenkatalog (feldnr varchar(20) primary key, tabelle varchar(100), feld varchar(100), help_id integer);
create table str_datenkatalog_bez (feldnr varchar(20) references str_datenkatalog on delete cascade, sprache_id integer, bezeichnung varchar(500), primary key (feldnr, sprache_id));
create table str_variable (variablenr varchar(20) primary key, feldnr varchar(20), filterfarbe_anfangszustand varchar(20));
create table str_filterregel (feldnr varchar(20) primary key, filterregel text, dat timestamp);
create table str_aktivregel (feldnr varchar(20) primary key, aktivregel text, dat timestamp);
-- the variables whose values a field's rule gets, in order (values[0] is the first)
create table str_filterregel_param (feldnr varchar(20), param_nr integer, param varchar(100) not null, primary key (feldnr, param_nr));
create table str_aktivregel_param (like str_filterregel_param including all);
create table str_filterfarbe (feldnr varchar(20), leistungsfilter_id integer, filterfarbe varchar(20) not null, primary key (feldnr, leistungsfilter_id));
create table str_tabsprung (leistungsfilter_id integer, vonvariablenr varchar(20), vonsektion integer, nachvariablenr varchar(20) not null, nachsektion integer);
create table str_sektion (sektion_id integer primary key);
create table str_sektion_bez (sektion_id integer references str_sektion on delete cascade, sprache_id integer, bezeichnung varchar(255), help_id integer, primary key (sektion_id, sprache_id));
create table str_label (label_code varchar(50) primary key);
create table str_label_bez (label_code varchar(50) references str_label on delete cascade, sprache_id integer, bezeichnung varchar(500), primary key (label_code, sprache_id));
-- help_id of a field's general text; help_id * 100 + Leistungsfilter for the text of one filter
create table str_help_text (help_id integer, sprache_id integer, bezeichnung varchar(255), help_text text, primary key (help_id, sprache_id));
create function concatfilterregelparams(variablenr varchar) returns varchar language sql stable as $$ select string_agg(p.param, ',' order by p.param_nr) from str_filterregel_param p join str_variable v on v.feldnr = p.feldnr where v.variablenr = $1 $$;
create function concataktivregelparams(variablenr varchar) returns varchar language sql stable as $$ select string_agg(p.param, ',' order by p.param_nr) from str_aktivregel_param p join str_variable v on v.feldnr = p.feldnr where v.variablenr = $1 $$;

-- code tables v_<x> (id, flags, order, validity) with their texts v_<x>_bez
do $$
declare x text;
begin
	foreach x in array array['geschlecht', 'verwandtschaftsgrad', 'beruf', 'land', 'kanton_land', 'aufenthaltsstatus', 'erwerbsituation', 'massnahme_grund', 'branche', 'sh_wohnsituation',
		'zivilstand', 'ausbildung', 'beschaeftigungsgrad', 'antragsart', 'invaliditaetsgrad', 'hilflosigkeitsgrad', 'beendigungsgrund', 'pfleger', 'wohnungsgroesse', 'teilzeit_grund', 'antwort'] loop
		execute format('create table v_%s (%s_id integer primary key, alpha_code varchar(20), b_aktiv integer default 1, b_aktiv_wbsl integer default 0, sort_reihenfolge integer, dat_von timestamp, dat_bis timestamp)', x, x);
		execute format('create table v_%s_bez (%s_id integer, sprache_id integer, bezeichnung varchar(500), primary key (%s_id, sprache_id))', x, x, x);
	end loop;
end $$;
alter table v_beruf_bez add column geschlecht_id integer default 0, drop constraint v_beruf_bez_pkey, add primary key (beruf_id, sprache_id, geschlecht_id);
alter table v_land add column bfs_nr integer;
alter table v_aufenthaltsstatus add column b_aktiv_ant integer default 0, add column b_aktiv_ue integer default 0, add column b_aktiv_flustat_ant integer default 0, add column b_aktiv_flustat_ue integer default 0, add column b_aktiv_asyl_ant integer default 0, add column b_aktiv_asyl_ue integer default 0;
alter table v_erwerbsituation add column b_aktiv_flustat_ant integer default 0, add column b_aktiv_flustat_ue integer default 0, add column b_aktiv_asyl_ant integer default 0, add column b_aktiv_asyl_ue integer default 0;
alter table v_massnahme_grund add column massnahme_gruppe_id integer;
alter table v_branche add column alpha_code_2008 varchar(20);
alter table v_sh_wohnsituation add column leistungsartengruppe_id integer;
create table v_leistungsartengruppe_sh_leistungsart (leistungsartengruppe_id integer, sh_leistungsart_id integer, primary key (leistungsartengruppe_id, sh_leistungsart_id));
create table v_plz_neu (plz_id integer primary key, plz integer, name_politname_kant varchar(255), gemeinde_id integer, dat_von timestamp, dat_bis timestamp);
create table v_kanton (kanton_id integer primary key, autokennzeichen varchar(5));
create table v_fachstelle (fachstellen_id integer primary key, email varchar(255), b_aktiv integer default 1);
create table v_fachstelle_kanton (kanton_id integer, fachstellen_id integer, primary key (kanton_id, fachstellen_id));
create table ged_url (ged_url varchar(1000));
create table ged_docs (typedoc varchar(100), subtypedoc varchar(100));

-- responsibilities: v_sh_zustaendigkeit from the master data, sh_zustaendigkeit the ones taken over by this installation
create table v_sh_zustaendigkeit (gemeinde_id integer, sozialleistungstraeger_id integer, sh_leistungstyp_id integer, dat_von timestamp, dat_bis timestamp);
create table sh_zustaendigkeit (gemeinde_id integer, sozialleistungstraeger_id integer, ins_dat timestamp default now(), primary key (gemeinde_id, sozialleistungstraeger_id));
create view vw_aktivezustaendigkeiten as select z.gemeinde_id, z.sozialleistungstraeger_id, z.dat_von, z.dat_bis from v_sh_zustaendigkeit z join v_gemeinde g on g.gemeinde_id = z.gemeinde_id where g.gmf_status_id = 'A';

-- AHV number 756.xxxx.xxxx.xx (dots optional) with its EAN-13 check digit: 1 valid, 0 not
create function fc_test_versichertennummer(nr varchar) returns integer language sql immutable strict as $$
select case when d ~ '^756\d{10}$' and (10 - (select sum(substr(d, i, 1)::int * (1 + 2 * (1 - i % 2))) from generate_series(1, 12) i) % 10) % 10 = substr(d, 13, 1)::int then 1 else 0 end
from (select replace(nr, '.', '') d) x $$;

-- local plausibility check: the messages, grouped by the part of the form they check
create table plausimeldung (plausimeldung_id integer primary key, teilplausi varchar(50) not null, bezeichnung varchar(500) not null);
insert into plausimeldung values (1, 'administration', 'Leistungsart fehlt'), (2, 'administration', 'Gemeinde fehlt'),
	(3, 'administration', 'Letzte Zahlung liegt vor der ersten Auszahlung'), (4, 'administration', 'Sozialleistungsträger ist für die Gemeinde nicht zuständig'),
	(5, 'antragsteller', 'Hauptadresse fehlt'), (6, 'antragsteller', 'Geburtsdatum des Antragstellers fehlt'), (7, 'antragsteller', 'Versichertennummer des Antragstellers ist ungültig');
-- checks the version (and version2, if given) of a dossier, the messages of one part (teilplausi) or all, and replaces their findings in sh_dossier_plausi
create function sp_plausis(userid integer, dossid integer, version integer, version2 integer default null, teilplausi varchar default null) returns void language plpgsql as $$
#variable_conflict use_column
begin
	delete from sh_dossier_plausi p using plausimeldung m where m.plausimeldung_id = p.plausimeldung_id and p.sh_dossier_id = $2 and p.version in ($3, coalesce($4, $3)) and m.teilplausi = coalesce(nullif($5, ''), m.teilplausi);
	insert into sh_dossier_plausi (sh_dossier_id, version, plausimeldung_id)
	select d.sh_dossier_id, d.version, m.plausimeldung_id from sh_dossier d
	left join antragsteller a on a.sh_dossier_id = d.sh_dossier_id and a.version = d.version
	cross join lateral (values (1, d.sh_leistungsart_id is null), (2, d.gemeinde_id is null), (3, d.dat_letzte_zahlung < d.dat_erste_auszahlung),
		(4, not exists (select 1 from sh_zustaendigkeit z where z.gemeinde_id = d.gemeinde_id and z.sozialleistungstraeger_id = d.sozialleistungstraeger_id) and d.gemeinde_id is not null and d.sozialleistungstraeger_id is not null),
		(5, not exists (select 1 from sh_dossier_adresse da join adresse ad on ad.adresse_id = da.adresse_id where da.sh_dossier_id = d.sh_dossier_id and da.version = d.version and ad.adressgruppe_id = 1)),
		(6, a.dat_geburt is null), (7, fc_test_versichertennummer(a.versichertennummer) = 0)) f(id, hit)
	join plausimeldung m on m.plausimeldung_id = f.id
	where d.sh_dossier_id = $2 and d.version in ($3, coalesce($4, $3)) and f.hit and m.teilplausi = coalesce(nullif($5, ''), m.teilplausi);
	update sh_dossier d set b_plausiproblem = case when exists (select 1 from sh_dossier_plausi p where p.sh_dossier_id = d.sh_dossier_id and p.version = d.version) then 1 else 0 end
	where d.sh_dossier_id = $2 and d.version in ($3, coalesce($4, $3));
end $$;
