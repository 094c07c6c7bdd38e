#!/bin/bash
# Creates the role sostat and the databases sostat, sostat_ju and sostat_impex (the import tests' own) (run as root), applies db/[0-9]*.sql as sostat (sostat_ju also db/jura/*.sql); --reset drops the databases first.
set -e
cd "$(dirname "$0")"
q() { su postgres -c "PGOPTIONS=-cclient_min_messages=warning psql -v ON_ERROR_STOP=1 -qAtX $2 -c \"$1\""; }
for db in sostat sostat_ju sostat_impex; do
	if [ "$1" = "--reset" ]; then
		q "select pg_terminate_backend(pid) from pg_stat_activity where datname = '$db'" >/dev/null
		q "drop database if exists $db"
	fi
done
[ "$(q "select 1 from pg_roles where rolname = 'sostat'")" = 1 ] || q "create role sostat"
q "alter role sostat login password 'sostat'"
q "alter role sostat set search_path = dbo, public"
for db in sostat sostat_ju sostat_impex; do
	[ "$(q "select 1 from pg_database where datname = '$db'")" = 1 ] || q "create database $db owner sostat"
	q "create schema if not exists dbo authorization sostat" "-d $db"
	if [ "$(q "select to_regclass('dbo.v_version') is not null" "-d $db")" = t ]; then
		echo "schema dbo of $db already present (--reset recreates it)"; continue
	fi
	files=$(ls [0-9]*.sql)
	[ $db = sostat_ju ] && files="$files $(ls jura/*.sql)"
	for f in $files; do
		PGPASSWORD=sostat psql -v ON_ERROR_STOP=1 -qX -h 127.0.0.1 -U sostat -d $db -f "$f"
	done
done
