-- Stand-in's part in the database: EF's SQL Server provider compares bit columns with 0 and 1,
-- and PostgreSQL has no integer = boolean operator, so these two declare it.
CREATE FUNCTION int_eq_bool(integer, boolean) RETURNS boolean AS 'SELECT $1 = $2::int' LANGUAGE sql IMMUTABLE;
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean AS 'SELECT $1::int = $2' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = int_eq_bool);
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
