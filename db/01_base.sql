-- Schema version (SqlStatements.GetDbVersion); no antragsteller_bedarf_ju table, so GetDbType gives Standard.
create table v_version (version_id integer primary key, bezeichnung varchar(50) not null, ins_dat timestamp default now());
insert into v_version (version_id, bezeichnung) values (1, '3.00.00');
