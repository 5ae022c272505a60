-- Stand-in for Microsoft SQL Server: the sample databases behind the TDS stand-in.
-- Run as PostgreSQL's superuser: runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -f - < stubs/SqlServer/setup.sql
-- A SQL Server database is the PostgreSQL database of its name in lower case, a login the role of its name.
\set ON_ERROR_STOP 1
SET client_min_messages = warning;
DROP DATABASE IF EXISTS general WITH (FORCE);
DROP DATABASE IF EXISTS treasury WITH (FORCE);
DROP DATABASE IF EXISTS norates WITH (FORCE);
DROP DATABASE IF EXISTS samples WITH (FORCE);
DROP DATABASE IF EXISTS objectstore WITH (FORCE);
DROP DATABASE IF EXISTS tds_template WITH (FORCE);
DROP ROLE IF EXISTS aporuser;
DROP ROLE IF EXISTS wizuser;
DROP ROLE IF EXISTS crawiz;
-- wizuser is the CRA Wiz login that owns General; aporuser, a SQL login given its rights.
CREATE ROLE wizuser LOGIN PASSWORD 'WizPass1';
CREATE ROLE aporuser LOGIN PASSWORD 'AporPass1' IN ROLE wizuser;
-- crawiz logs into objectstore with the password CRAConnection names when it finds no CRAWiz.ini.
CREATE ROLE crawiz LOGIN PASSWORD 'PASSWORD_PLACEHOLDER';

-- What every database of the stand-in has, as SQL Server has it.
CREATE DATABASE tds_template;
\c tds_template
CREATE EXTENSION citext;
CREATE DOMAIN datetime AS timestamp(3);
-- Names compare without regard to case, as under SQL Server's default collation.
CREATE VIEW sysobjects AS
    SELECT c.relname::citext AS name, (CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END)::citext AS xtype
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE n.nspname = current_schema() AND c.relkind IN ('r', 'v')
    UNION ALL
    SELECT p.proname::citext, 'P'::citext
    FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace
    WHERE n.nspname = current_schema();
GRANT SELECT ON sysobjects TO PUBLIC;
-- T-SQL converts a character value compared with a number to the number.
CREATE FUNCTION tsql_char_eq_int(character, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1::text::integer = $2';
CREATE OPERATOR = (LEFTARG = character, RIGHTARG = integer, FUNCTION = tsql_char_eq_int);
\c postgres

-- General: ReferenceRate with some of the data file's rows, some of them at other rates.
CREATE DATABASE general TEMPLATE tds_template OWNER wizuser;
\c general
SET ROLE wizuser;
CREATE TABLE ReferenceRate (Rate_Effective_Date datetime NOT NULL, Maturity int NOT NULL, Rate decimal(5, 2), RateType char(1), RateSource char(1));
INSERT INTO ReferenceRate VALUES
('2026-11-02', 1, 6.11, '1', 'F'),
('2026-11-02', 5, 6.15, '1', 'F'),
('2026-11-02', 10, 6.20, '1', 'F'),
('2026-11-02', 1, 5.61, '2', 'F'),
('2026-11-02', 5, 5.65, '2', 'F'),
('2026-11-02', 10, 5.70, '2', 'F'),
('2026-11-02', 1, 3.91, '3', 'T'),
('2026-11-02', 5, 3.94, '3', 'T'),
('2026-11-02', 10, 3.98, '3', 'T'),
('2026-11-09', 1, 6.39, '1', 'F'),
('2026-11-09', 5, 6.43, '1', 'F'),
('2026-11-09', 10, 6.48, '1', 'F'),
('2026-10-26', 1, 6.05, '1', 'F');
-- A procedure that returns rows (a function here) and one with an output parameter.
CREATE FUNCTION GetRatesByType(RateTypeNo int) RETURNS TABLE (Rate_Effective_Date datetime, Maturity int, Rate decimal(5, 2))
    LANGUAGE sql STABLE AS 'SELECT r.Rate_Effective_Date, r.Maturity, r.Rate FROM ReferenceRate r WHERE r.RateType = RateTypeNo ORDER BY 1, 2';
CREATE PROCEDURE CountRatesByType(RateTypeNo int, INOUT Total int) LANGUAGE plpgsql AS $$
BEGIN
    SELECT COUNT(*) INTO Total FROM ReferenceRate WHERE RateType = RateTypeNo;
END $$;
\c postgres

-- Treasury: only TreasuryRate, with some of the data file's treasury rows, one at another rate.
CREATE DATABASE treasury TEMPLATE tds_template OWNER aporuser;
\c treasury
SET ROLE aporuser;
CREATE TABLE TreasuryRate (Rate_Date datetime NOT NULL, Maturity int NOT NULL, Rate decimal(5, 2));
INSERT INTO TreasuryRate VALUES
('2026-11-02', 1, 3.91),
('2026-11-02', 5, 3.44),
('2026-11-02', 10, 3.98);
\c postgres

-- NoRates: neither table.
CREATE DATABASE norates TEMPLATE tds_template OWNER aporuser;
-- Samples: empty, for scripts.
CREATE DATABASE samples TEMPLATE tds_template OWNER aporuser;

-- objectstore: the wiz login, its password encrypted with CRAEncryption (AES), and the procedure that hands both out.
CREATE DATABASE objectstore TEMPLATE tds_template OWNER crawiz;
\c objectstore
SET ROLE crawiz;
CREATE TABLE Properties (Property varchar(64) NOT NULL, Value varchar(256));
INSERT INTO Properties VALUES ('username', 'wizuser'), ('password', '93v86M5OULOO6GzIX8k7FQ==');
CREATE PROCEDURE wiz_util_GetPostLogIn(INOUT UserName varchar, INOUT Password varchar) LANGUAGE plpgsql AS $$
BEGIN
    SELECT Value INTO UserName FROM Properties WHERE Property = 'username';
    SELECT Value INTO Password FROM Properties WHERE Property = 'password';
END $$;
