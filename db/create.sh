#!/bin/bash
# Creates role and database sostat (run as root) and applies db/[0-9]*.sql as sostat; --reset drops the database first.
set -e
cd "$(dirname "$0")"
q() { su postgres -c "PGOPTIONS=-cclient_min_messages=warning psql -v ON_ERROR_STOP=1 -qAtX $2 -c \"$1\""; }
if [ "$1" = "--reset" ]; then
	q "select pg_terminate_backend(pid) from pg_stat_activity where datname = 'sostat'" >/dev/null
	q "drop database if exists sostat"
fi
[ "$(q "select 1 from pg_roles where rolname = 'sostat'")" = 1 ] || q "create role sostat"
q "alter role sostat login password 'sostat'"
[ "$(q "select 1 from pg_database where datname = 'sostat'")" = 1 ] || q "create database sostat owner sostat"
q "create schema if not exists dbo authorization sostat" "-d sostat"
q "alter role sostat set search_path = dbo, public"
if [ "$(q "select to_regclass('dbo.v_version') is not null" "-d sostat")" = t ]; then
	echo "schema dbo already present (--reset recreates it)"; exit 0
fi
for f in [0-9]*.sql; do
	PGPASSWORD=sostat psql -v ON_ERROR_STOP=1 -qX -h 127.0.0.1 -U sostat -d sostat -f "$f"
done
