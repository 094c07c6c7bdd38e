-- T-SQL built-ins for the SQL Server stand-in, in schema dbo; applied (idempotently) on every start
create schema if not exists dbo;
create or replace function dbo.getdate() returns timestamp language sql volatile as $$ select clock_timestamp()::timestamp(3) $$;
create or replace function dbo.isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as $$ select coalesce($1, $2) $$;
create or replace function dbo.len(text) returns int language sql immutable as $$ select length(rtrim($1)) $$;
create or replace function dbo.year(timestamp) returns int language sql immutable as $$ select extract(year from $1)::int $$;
create or replace function dbo.scope_identity() returns numeric language plpgsql volatile as $$ begin return lastval(); exception when others then return null; end $$;
create or replace function dbo.serverproperty(text) returns text language sql stable as $$ select case lower($1) when 'servername' then coalesce(host(inet_server_addr()), 'localhost') when 'productversion' then '13.0.4001.0' when 'edition' then 'PostgreSQL' else null end $$;
-- unit words of DATEPART/DATEADD/DATEDIFF
create or replace function dbo.tsql_unit(text) returns text language sql immutable as $$
select case lower($1) when 'yy' then 'year' when 'yyyy' then 'year' when 'qq' then 'quarter' when 'q' then 'quarter'
	when 'mm' then 'month' when 'm' then 'month' when 'dy' then 'dayofyear' when 'y' then 'dayofyear'
	when 'dd' then 'day' when 'd' then 'day' when 'wk' then 'week' when 'ww' then 'week' when 'dw' then 'weekday' when 'w' then 'weekday'
	when 'hh' then 'hour' when 'mi' then 'minute' when 'n' then 'minute' when 'ss' then 'second' when 's' then 'second'
	when 'ms' then 'millisecond' else lower($1) end $$;
create or replace function dbo.datepart(text, timestamp) returns int language sql immutable as $$
select case dbo.tsql_unit($1) when 'dayofyear' then extract(doy from $2) when 'weekday' then extract(dow from $2) + 1
	when 'second' then floor(extract(second from $2)) when 'millisecond' then floor(extract(milliseconds from $2)) % 1000
	else date_part(dbo.tsql_unit($1), $2) end::int $$;
create or replace function dbo.dateadd(text, int, timestamp) returns timestamp language sql immutable as $$
select $3 + $2 * case dbo.tsql_unit($1) when 'year' then interval '1 year' when 'quarter' then interval '3 months' when 'month' then interval '1 month'
	when 'week' then interval '7 days' when 'hour' then interval '1 hour' when 'minute' then interval '1 minute'
	when 'second' then interval '1 second' when 'millisecond' then interval '1 millisecond' else interval '1 day' end $$;
create or replace function dbo.datediff(text, timestamp, timestamp) returns int language sql immutable as $$
select case dbo.tsql_unit($1)
	when 'year' then extract(year from $3) - extract(year from $2)
	when 'quarter' then extract(year from $3) * 4 + extract(quarter from $3) - extract(year from $2) * 4 - extract(quarter from $2)
	when 'month' then extract(year from $3) * 12 + extract(month from $3) - extract(year from $2) * 12 - extract(month from $2)
	when 'week' then (($3::date - extract(dow from $3)::int) - ($2::date - extract(dow from $2)::int)) / 7
	when 'hour' then (extract(epoch from date_trunc('hour', $3)) - extract(epoch from date_trunc('hour', $2))) / 3600
	when 'minute' then (extract(epoch from date_trunc('minute', $3)) - extract(epoch from date_trunc('minute', $2))) / 60
	when 'second' then extract(epoch from date_trunc('second', $3)) - extract(epoch from date_trunc('second', $2))
	when 'millisecond' then (extract(epoch from $3) - extract(epoch from $2)) * 1000
	else $3::date - $2::date end::int $$;
-- CONVERT(DATETIME, text, style): 103/104/105 are day.month.year; a time alone is on 1900-01-01
create or replace function dbo.convert_style(text, int) returns timestamp language plpgsql immutable as $$
declare s text := btrim(replace($1, 'T', ' '));
begin
	if s ~ '^\d{1,2}:\d' then return timestamp '1900-01-01' + s::time; end if;
	if $2 in (103, 104, 105) then
		return make_timestamp(split_part(split_part(s, ' ', 1), substr(s, length(substring(s from '^\d+')) + 1, 1), 3)::int,
			split_part(split_part(s, ' ', 1), substr(s, length(substring(s from '^\d+')) + 1, 1), 2)::int,
			split_part(split_part(s, ' ', 1), substr(s, length(substring(s from '^\d+')) + 1, 1), 1)::int, 0, 0, 0)
			+ coalesce(nullif(split_part(s, ' ', 2), '')::time, time '00:00');
	end if;
	return s::timestamp;
end $$;
create or replace function dbo.tsql_concat(text, text) returns text language sql immutable as $$ select $1 || $2 $$;
create or replace function dbo.tsql_datetime_add(timestamp, timestamp) returns timestamp language sql immutable as $$ select $1 + ($2 - timestamp '1900-01-01') $$;
create or replace function dbo.tsql_datetime_add_days(timestamp, int) returns timestamp language sql immutable as $$ select $1 + $2 * interval '1 day' $$;
do $$ begin
	create operator dbo.+ (leftarg = text, rightarg = text, function = dbo.tsql_concat);
exception when duplicate_function or duplicate_object then null; end $$;
do $$ begin
	create operator dbo.+ (leftarg = timestamp, rightarg = timestamp, function = dbo.tsql_datetime_add);
exception when duplicate_function or duplicate_object then null; end $$;
do $$ begin
	create operator dbo.+ (leftarg = timestamp, rightarg = int, function = dbo.tsql_datetime_add_days);
exception when duplicate_function or duplicate_object then null; end $$;
-- a bit column compared with 0 or 1
create or replace function dbo.tsql_bit_eq(boolean, int) returns boolean language sql immutable as $$ select $1 = ($2 <> 0) $$;
do $$ begin
	create operator dbo.= (leftarg = boolean, rightarg = int, function = dbo.tsql_bit_eq);
exception when duplicate_function or duplicate_object then null; end $$;
-- LIKE as SQL Server's default collation compares: without regard to case, and an int column as text
create or replace function dbo.tsql_like(text, text) returns boolean language sql immutable as $$ select $1 ilike $2 $$;
create or replace function dbo.tsql_int_like(integer, text) returns boolean language sql immutable as $$ select $1::text ilike $2 $$;
do $$ begin
	create operator dbo.~~ (leftarg = text, rightarg = text, function = dbo.tsql_like);
exception when duplicate_function or duplicate_object then null; end $$;
do $$ begin
	create operator dbo.~~ (leftarg = integer, rightarg = text, function = dbo.tsql_int_like);
exception when duplicate_function or duplicate_object then null; end $$;
-- COUNT is int in SQL Server: the stand-in's sessions put dbo before pg_catalog
create or replace function dbo.tsql_count_final(bigint) returns int language sql immutable strict as $$ select $1::int $$;
do $$ begin
	create aggregate dbo.count(*) (sfunc = int8inc, stype = bigint, finalfunc = dbo.tsql_count_final, initcond = '0');
exception when duplicate_function or duplicate_object then null; end $$;
do $$ begin
	create aggregate dbo.count("any") (sfunc = int8inc_any, stype = bigint, finalfunc = dbo.tsql_count_final, initcond = '0');
exception when duplicate_function or duplicate_object then null; end $$;
-- after explicit identity values (bulk copy with KeepIdentity, IDENTITY_INSERT): move the identity sequences past them
create or replace function dbo.sync_identity(t text) returns void language plpgsql as $$
declare c record;
begin
	for c in select a.attname from pg_attribute a where a.attrelid = t::regclass and a.attidentity <> '' and not a.attisdropped loop
		execute format('select setval(pg_get_serial_sequence(%L, %L), coalesce((select max(%I) from %s), 0) + 1, false)', t, c.attname, c.attname, t);
	end loop;
end $$;
