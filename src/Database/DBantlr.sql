-- DBantlr's database: the tables, seed rows and stored procedures the converter's pages call.
-- T-SQL, batches split on GO lines.

CREATE TABLE sql_types (sql_type NVARCHAR(20) NOT NULL)
GO
INSERT INTO sql_types (sql_type) VALUES ('SELECT'), ('INSERT'), ('UPDATE'), ('DELETE'), ('CREATE');
GO
CREATE TABLE logical_groups (Name NVARCHAR(100) NOT NULL)
GO
INSERT INTO logical_groups (Name) VALUES ('Busp1');
GO
-- The uploaded lines of each program, as they came.
CREATE TABLE level1 (
    business_process NVARCHAR(100) NOT NULL,
    program_name NVARCHAR(100) NOT NULL,
    line_num INT NOT NULL,
    program_text NVARCHAR(MAX),
    sql_fl NVARCHAR(1),
    sql_no INT,
    sqlnoval INT,
    sql_type NVARCHAR(20),
    updated_user NVARCHAR(100),
    updated_on DATETIME)
GO
-- The reference copy of level 1: comments stripped.
CREATE TABLE level1_ref (
    lvl1_business_process NVARCHAR(100) NOT NULL,
    lvl1_program_name NVARCHAR(100) NOT NULL,
    lvl1_line_num INT NOT NULL,
    lvl1_program_text NVARCHAR(MAX),
    sql_no INT,
    sql_fl NVARCHAR(1),
    sql_type NVARCHAR(20))
GO
-- The columns each statement selects or creates.
CREATE TABLE query_seq (
    business_process NVARCHAR(100) NOT NULL,
    program_name NVARCHAR(100) NOT NULL,
    sql_no INT NOT NULL,
    col_name NVARCHAR(MAX),
    alias_name NVARCHAR(MAX),
    sub_query_sts NVARCHAR(1),
    qs_col_no INT)
GO
-- The tables each statement names; qs_tbl_type V marks a volatile table.
CREATE TABLE query_tbl (
    business_process NVARCHAR(100) NOT NULL,
    program_name NVARCHAR(100) NOT NULL,
    sql_no INT NOT NULL,
    qs_tbl_name NVARCHAR(200),
    sub_query_sts NVARCHAR(1),
    qs_tbl_no INT,
    qs_tbl_type NVARCHAR(1))
GO
-- The Oracle SQL, in the order it was written.
CREATE TABLE level2 (
    id INT IDENTITY(1,1) PRIMARY KEY,
    business_process NVARCHAR(100) NOT NULL,
    program_name NVARCHAR(100) NOT NULL,
    line_num INT,
    program_text NVARCHAR(MAX),
    sql_fl NVARCHAR(1),
    sql_no INT,
    sql_type NVARCHAR(20),
    updated_user NVARCHAR(100),
    updated_on DATETIME)
GO
-- lvl_status: 1 uploaded, 2 level 1 done, 3 level-2 conversion started, 4 converted.
CREATE TABLE program_status (
    business_process NVARCHAR(100) NOT NULL,
    program_name NVARCHAR(100) NOT NULL,
    lvl_status INT NOT NULL)
GO

CREATE PROCEDURE SP_SelectSql_Type
AS
BEGIN
    SELECT sql_type FROM sql_types;
END
GO
CREATE PROCEDURE SP_Select_LogicalGrp
AS
BEGIN
    SELECT Name FROM logical_groups ORDER BY Name;
END
GO
-- Line 1 of a program starts a new upload: its earlier rows go first.
CREATE PROCEDURE SP_Insertlevel1 @business_process NVARCHAR(100), @program_name NVARCHAR(100), @line_num INT,
    @program_text NVARCHAR(MAX), @sql_fl NVARCHAR(1), @sql_no INT, @sqlnoval INT, @sql_type NVARCHAR(20)
AS
BEGIN
    DELETE FROM level1 WHERE @line_num = 1 AND business_process = @business_process AND program_name = @program_name;
    DELETE FROM level1_ref WHERE @line_num = 1 AND lvl1_business_process = @business_process AND lvl1_program_name = @program_name;
    DELETE FROM query_seq WHERE @line_num = 1 AND business_process = @business_process AND program_name = @program_name;
    DELETE FROM query_tbl WHERE @line_num = 1 AND business_process = @business_process AND program_name = @program_name;
    DELETE FROM level2 WHERE @line_num = 1 AND business_process = @business_process AND program_name = @program_name;
    DELETE FROM program_status WHERE @line_num = 1 AND business_process = @business_process AND program_name = @program_name;
    INSERT INTO program_status (business_process, program_name, lvl_status) SELECT @business_process, @program_name, 1 WHERE @line_num = 1;
    INSERT INTO level1 (business_process, program_name, line_num, program_text, sql_fl, sql_no, sqlnoval, sql_type)
        VALUES (@business_process, @program_name, @line_num, @program_text, @sql_fl, @sql_no, @sqlnoval, @sql_type);
END
GO
-- INSERT ... SELECT becomes ISELECT, UPDATE ... FROM becomes USELECT.
CREATE PROCEDURE SP_UPDlevel1_SQLTYPE @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    UPDATE level1 SET sql_type = 'ISELECT'
    WHERE business_process = @business_process AND program_name = @program_name AND sql_fl = 'Y' AND sql_type = 'INSERT'
        AND EXISTS (SELECT 1 FROM level1 s WHERE s.business_process = level1.business_process AND s.program_name = level1.program_name
            AND s.sql_no = level1.sql_no AND s.sql_fl = 'Y' AND UPPER(s.program_text) LIKE '%SELECT%');
    UPDATE level1 SET sql_type = 'USELECT'
    WHERE business_process = @business_process AND program_name = @program_name AND sql_fl = 'Y' AND sql_type = 'UPDATE'
        AND EXISTS (SELECT 1 FROM level1 s WHERE s.business_process = level1.business_process AND s.program_name = level1.program_name
            AND s.sql_no = level1.sql_no AND s.sql_fl = 'Y' AND UPPER(s.program_text) LIKE '%FROM%');
END
GO
CREATE PROCEDURE SP_SelectLevel0 @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT business_process, program_name, line_num, program_text, sql_no, sql_fl, sql_type
    FROM level1 WHERE business_process = @business_process AND program_name = @program_name ORDER BY line_num;
END
GO
CREATE PROCEDURE SP_InsertRefnlevel1 @lvl1_business_process NVARCHAR(100), @lvl1_program_name NVARCHAR(100), @lvl1_line_num INT,
    @lvl1_program_text NVARCHAR(MAX), @sql_no INT, @sql_fl NVARCHAR(1), @sql_type NVARCHAR(20)
AS
BEGIN
    INSERT INTO level1_ref (lvl1_business_process, lvl1_program_name, lvl1_line_num, lvl1_program_text, sql_no, sql_fl, sql_type)
        VALUES (@lvl1_business_process, @lvl1_program_name, @lvl1_line_num, @lvl1_program_text, @sql_no, @sql_fl, @sql_type);
END
GO
-- One row per statement, its lines joined by a space.
CREATE PROCEDURE SP_SelectSqlToConvert @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT lvl1_business_process, lvl1_program_name, sql_no, MAX(sql_type) AS sql_type,
        STRING_AGG(lvl1_program_text, ' ') WITHIN GROUP (ORDER BY lvl1_line_num) AS lvl1_program_text
    FROM level1_ref WHERE lvl1_business_process = @business_process AND lvl1_program_name = @program_name AND sql_fl = 'Y'
    GROUP BY lvl1_business_process, lvl1_program_name, sql_no ORDER BY sql_no;
END
GO
CREATE PROCEDURE SP_InsertQuerySeq @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sql_no INT,
    @col_name NVARCHAR(MAX), @alias_name NVARCHAR(MAX) = NULL, @sub_query_sts NVARCHAR(1), @qs_col_no INT
AS
BEGIN
    INSERT INTO query_seq (business_process, program_name, sql_no, col_name, alias_name, sub_query_sts, qs_col_no)
        VALUES (@business_process, @program_name, @sql_no, @col_name, @alias_name, @sub_query_sts, @qs_col_no);
END
GO
-- The blanks the comma split leaves around the columns go.
CREATE PROCEDURE SP_UPD_SQLColumns @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sql_no INT
AS
BEGIN
    UPDATE query_seq SET col_name = LTRIM(RTRIM(col_name)), alias_name = LTRIM(RTRIM(alias_name))
    WHERE business_process = @business_process AND program_name = @program_name AND sql_no = @sql_no;
END
GO
CREATE PROCEDURE SP_SelectLevel1 @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT lvl1_business_process, lvl1_program_name, lvl1_line_num, lvl1_program_text, sql_no, sql_fl, sql_type
    FROM level1_ref WHERE lvl1_business_process = @business_process AND lvl1_program_name = @program_name AND sql_fl = 'Y'
    ORDER BY lvl1_line_num;
END
GO
CREATE PROCEDURE SP_InsertQueryTbl @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sql_no INT,
    @qs_tbl_name NVARCHAR(200), @sub_query_sts NVARCHAR(1), @qs_tbl_no INT, @qs_tbl_type NVARCHAR(1)
AS
BEGIN
    INSERT INTO query_tbl (business_process, program_name, sql_no, qs_tbl_name, sub_query_sts, qs_tbl_no, qs_tbl_type)
        VALUES (@business_process, @program_name, @sql_no, LTRIM(RTRIM(@qs_tbl_name)), @sub_query_sts, @qs_tbl_no, @qs_tbl_type);
END
GO
CREATE PROCEDURE SP_Selectlevel1SqlGrp @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sqlno INT
AS
BEGIN
    SELECT lvl1_program_text FROM level1_ref
    WHERE lvl1_business_process = @business_process AND lvl1_program_name = @program_name AND sql_no = @sqlno AND sql_fl = 'Y'
    ORDER BY lvl1_line_num;
END
GO
CREATE PROCEDURE SP_Insertlevel2 @business_process NVARCHAR(100), @program_name NVARCHAR(100), @line_num INT,
    @program_text NVARCHAR(MAX), @sql_fl NVARCHAR(1), @sql_no INT, @sql_type NVARCHAR(20)
AS
BEGIN
    INSERT INTO level2 (business_process, program_name, line_num, program_text, sql_fl, sql_no, sql_type)
        VALUES (@business_process, @program_name, @line_num, @program_text, @sql_fl, @sql_no, @sql_type);
END
GO
-- The statement's columns, one line each, a comma after all but the last; '~' is a comma again.
CREATE PROCEDURE SP_CreateLevel2_cols @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sql_no INT
AS
BEGIN
    INSERT INTO level2 (business_process, program_name, line_num, program_text, sql_fl, sql_no, sql_type)
    SELECT q.business_process, q.program_name,
        (SELECT MIN(r.lvl1_line_num) FROM level1_ref r WHERE r.lvl1_business_process = q.business_process
            AND r.lvl1_program_name = q.program_name AND r.sql_no = q.sql_no AND r.sql_fl = 'Y'),
        CONCAT(REPLACE(q.col_name, '~', ','), CASE WHEN q.qs_col_no < (SELECT MAX(m.qs_col_no) FROM query_seq m
            WHERE m.business_process = q.business_process AND m.program_name = q.program_name AND m.sql_no = q.sql_no) THEN ',' ELSE '' END),
        'Y', q.sql_no,
        (SELECT MAX(r.sql_type) FROM level1_ref r WHERE r.lvl1_business_process = q.business_process
            AND r.lvl1_program_name = q.program_name AND r.sql_no = q.sql_no AND r.sql_fl = 'Y')
    FROM query_seq q WHERE q.business_process = @business_process AND q.program_name = @program_name AND q.sql_no = @sql_no
    ORDER BY q.qs_col_no;
END
GO
-- GROUP BY 1, 2: the columns those numbers name, without their aliases.
CREATE PROCEDURE SP_CreateLevel2_grp_cols @business_process NVARCHAR(100), @program_name NVARCHAR(100), @sql_no INT,
    @lvl1_line_num INT, @groupbytext NVARCHAR(MAX)
AS
BEGIN
    INSERT INTO level2 (business_process, program_name, line_num, program_text, sql_fl, sql_no, sql_type)
    SELECT q.business_process, q.program_name, @lvl1_line_num,
        CONCAT(REPLACE(CASE WHEN CHARINDEX(' AS ', q.col_name) > 0 THEN SUBSTRING(q.col_name, 1, CHARINDEX(' AS ', q.col_name) - 1)
            ELSE q.col_name END, '~', ','),
            CASE WHEN q.qs_col_no < (SELECT MAX(m.qs_col_no) FROM query_seq m WHERE m.business_process = q.business_process
                AND m.program_name = q.program_name AND m.sql_no = q.sql_no
                AND CONCAT(',', REPLACE(@groupbytext, ' ', ''), ',') LIKE CONCAT('%,', m.qs_col_no, ',%')) THEN ',' ELSE '' END),
        'Y', q.sql_no,
        (SELECT MAX(r.sql_type) FROM level1_ref r WHERE r.lvl1_business_process = q.business_process
            AND r.lvl1_program_name = q.program_name AND r.sql_no = q.sql_no AND r.sql_fl = 'Y')
    FROM query_seq q WHERE q.business_process = @business_process AND q.program_name = @program_name AND q.sql_no = @sql_no
        AND CONCAT(',', REPLACE(@groupbytext, ' ', ''), ',') LIKE CONCAT('%,', q.qs_col_no, ',%')
    ORDER BY q.qs_col_no;
END
GO
-- Stamps the program's rows with the database user and time; a conversion started (3) has ended (4),
-- an upload has its level 1 (2).
CREATE PROCEDURE SP_Insertlevel_user @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    UPDATE level1 SET updated_user = SYSTEM_USER, updated_on = GETDATE()
    WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
    UPDATE level2 SET updated_user = SYSTEM_USER, updated_on = GETDATE()
    WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
    UPDATE program_status SET lvl_status = CASE WHEN lvl_status >= 3 THEN 4 ELSE 2 END
    WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
END
GO
CREATE PROCEDURE SP_Select_BP
AS
BEGIN
    SELECT DISTINCT lvl1_business_process FROM level1_ref ORDER BY lvl1_business_process;
END
GO
CREATE PROCEDURE SP_Select_PRG_NM @business_process NVARCHAR(100)
AS
BEGIN
    SELECT DISTINCT lvl1_program_name FROM level1_ref WHERE lvl1_business_process = @business_process ORDER BY lvl1_program_name;
END
GO
CREATE PROCEDURE SP_Select_LVL1_CODE @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT lvl1_line_num, lvl1_program_text, sql_no, sql_type FROM level1_ref
    WHERE lvl1_business_process = @business_process AND lvl1_program_name = @program_name ORDER BY lvl1_line_num;
END
GO

-- Level 2: a @program_name of '0' ("-Select All-") means every program of the business process.
CREATE PROCEDURE SP_Select_BP_Level2
AS
BEGIN
    SELECT Name, ID FROM (SELECT 0 AS o, '-Select-' AS Name, '0' AS ID
        UNION SELECT DISTINCT 1, lvl1_business_process, lvl1_business_process FROM level1_ref) x
    ORDER BY o, Name;
END
GO
CREATE PROCEDURE SP_Select_PRG_NM_Level2 @business_process NVARCHAR(100)
AS
BEGIN
    SELECT Name, ID FROM (SELECT 0 AS o, '-Select All-' AS Name, '0' AS ID
        UNION SELECT DISTINCT 1, lvl1_program_name, lvl1_program_name FROM level1_ref WHERE lvl1_business_process = @business_process) x
    ORDER BY o, Name;
END
GO
CREATE PROCEDURE SP_Select_Groups @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT DISTINCT lvl1_business_process, lvl1_program_name FROM level1_ref
    WHERE lvl1_business_process = @business_process AND (@program_name = '0' OR lvl1_program_name = @program_name)
    ORDER BY lvl1_program_name;
END
GO
CREATE PROCEDURE SP_DELETE_Level2 @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    DELETE FROM level2 WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
    DELETE FROM query_seq WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
    DELETE FROM query_tbl WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
    UPDATE program_status SET lvl_status = 3 WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
END
GO
-- Oracle's private temporary tables are named ORA$PTT_...: each volatile table's name gets the prefix once.
CREATE PROCEDURE SP_ADD_VTL_PREFIX
AS
BEGIN
    UPDATE level2 SET program_text = REPLACE(level2.program_text, t.qs_tbl_name, CONCAT('ORA$PTT_', t.qs_tbl_name))
    FROM query_tbl t WHERE t.qs_tbl_type = 'V' AND t.qs_tbl_name <> '' AND t.business_process = level2.business_process
        AND t.program_name = level2.program_name AND CHARINDEX(t.qs_tbl_name, level2.program_text) > 0;
    UPDATE level2 SET program_text = REPLACE(program_text, 'ORA$PTT_ORA$PTT_', 'ORA$PTT_') WHERE CHARINDEX('ORA$PTT_ORA$PTT_', program_text) > 0;
END
GO
CREATE PROCEDURE SP_Select_LVL2_SQLS @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT program_name, sql_no, program_text FROM level2
    WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name) ORDER BY id;
END
GO
-- The lowest status of the programs counts: 4 means converted.
CREATE PROCEDURE ChkCodeConvertSts @business_process NVARCHAR(100), @program_name NVARCHAR(100)
AS
BEGIN
    SELECT MIN(lvl_status) AS lvl_status FROM program_status
    WHERE business_process = @business_process AND (@program_name = '0' OR program_name = @program_name);
END
GO

-- The procedures GenClassLibrary and DataAccess call by a fixed name. No seed rows: a caller's data is its own.
CREATE TABLE system_parameters (
    id INT IDENTITY(1,1) PRIMARY KEY,
    parameter_name NVARCHAR(50) NOT NULL,
    pname NVARCHAR(200) NOT NULL,
    pvalue NVARCHAR(200) NOT NULL,
    parent_parameter_name NVARCHAR(50),
    parent_value NVARCHAR(200))
GO
CREATE TABLE location_types (int_loc_type_id INT NOT NULL, vchr_loc_type NVARCHAR(100) NOT NULL)
GO
CREATE TABLE app_forms (
    int_app_formid INT NOT NULL,
    int_application_id INT,
    int_loc_type_id INT,
    vchr_app_type NVARCHAR(50),
    vchr_app_formtitle NVARCHAR(200),
    vchr_app_form_desc NVARCHAR(MAX),
    vchr_app_form_type NVARCHAR(50),
    int_req_min_pages INT,
    int_req_max_pages INT)
GO
CREATE TABLE login_trans (
    int_userid INT NOT NULL,
    vchr_loginstarttime DATETIME,
    vchr_logouttime DATETIME,
    vchr_logouttype NVARCHAR(100),
    vchr_action NVARCHAR(100))
GO
CREATE TABLE temp_activity (SessionID NVARCHAR(50) NOT NULL, Activity NVARCHAR(50) NOT NULL)
GO
-- A '-Select-' row first, then the parameter's values (under the given parent when one is given).
CREATE PROCEDURE sp_setup_selectsystemparameter @ParameterName VARCHAR(50) = NULL, @ParentParameterName VARCHAR(50) = NULL,
    @ParentValue VARCHAR(50) = NULL
AS
BEGIN
    SELECT pname, pvalue FROM (SELECT 0 AS id, '-Select-' AS pname, '0' AS pvalue
        UNION ALL SELECT id, pname, pvalue FROM system_parameters WHERE parameter_name = @ParameterName
            AND (@ParentParameterName IS NULL OR (parent_parameter_name = @ParentParameterName AND parent_value = @ParentValue))) x
    ORDER BY id;
END
GO
CREATE PROCEDURE SetupParameter @param NVARCHAR(50)
AS
BEGIN
    SELECT pname AS Name, pvalue AS Id FROM system_parameters WHERE parameter_name = @param ORDER BY id;
END
GO
CREATE PROCEDURE SP_SelectLocationType_ForConfig
AS
BEGIN
    SELECT vchr_loc_type, int_loc_type_id FROM location_types ORDER BY int_loc_type_id;
END
GO
CREATE PROCEDURE SP_SelectForm @int_application_id INT
AS
BEGIN
    SELECT vchr_app_formtitle AS Name, int_app_formid AS Id FROM app_forms WHERE int_application_id = @int_application_id ORDER BY int_app_formid;
END
GO
CREATE PROCEDURE SP_GetAllConfig @loctypeid INT, @apptyp NVARCHAR(50), @type NVARCHAR(50)
AS
BEGIN
    SELECT int_app_formid, vchr_app_formtitle, vchr_app_form_desc, vchr_app_form_type, int_req_min_pages, int_req_max_pages
    FROM app_forms WHERE int_loc_type_id = @loctypeid AND vchr_app_type = @apptyp AND vchr_app_form_type = @type
    ORDER BY int_app_formid;
END
GO
CREATE PROCEDURE sp_adm_logintrans @int_userid INT, @vchr_loginstarttime DATETIME, @vchr_logouttime DATETIME,
    @vchr_logouttype VARCHAR(100), @action VARCHAR(100), @Flag INT OUTPUT
AS
BEGIN
    INSERT INTO login_trans (int_userid, vchr_loginstarttime, vchr_logouttime, vchr_logouttype, vchr_action)
        VALUES (@int_userid, @vchr_loginstarttime, @vchr_logouttime, @vchr_logouttype, @action);
    SET @Flag = 1;
END
GO
CREATE PROCEDURE Delete_TempActivity @SessionID VARCHAR(50), @Activity VARCHAR(50)
AS
BEGIN
    DELETE FROM temp_activity WHERE SessionID = @SessionID AND Activity = @Activity;
END
GO
