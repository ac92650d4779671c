-- Stands in for the SQL Server built-ins that the project's T-SQL uses and PostgreSQL lacks
-- (loaded by scripts/db.sh before db/*.sql): isnull, getdate, charindex, string + string, power on integers.
create function isnull(anycompatible, anycompatible) returns anycompatible language sql immutable as 'select coalesce($1, $2)';
create function getdate() returns timestamp language sql stable as 'select localtimestamp';
create function charindex(text, text) returns integer language sql immutable as 'select case when $1 = '''' then 0 else strpos($2, $1) end';
create function text_plus(text, text) returns text language sql immutable as 'select $1 || $2';
create operator + (leftarg = text, rightarg = text, function = text_plus);
create function power(integer, integer) returns integer language sql immutable as 'select power($1::float8, $2::float8)::integer';
