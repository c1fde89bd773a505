/*
 * Uploads SQL scripts through the site's pages and reads the results back from the rendered grids
 * and from database tables. Upload posts files to Default.aspx with the Upload button. Level2
 * opens ConvertLevel2 and chooses business process Busp1 and then a program, each choice its own
 * postback. As the assertions read them, upload grids show a line number, the stored text, a
 * statement number and a statement keyword. Conversion grids show the program, the statement
 * number and a line of converted text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DBantlr.Tests
{
    // The converter's pipelines through the running site, as a user would use them.
    [Collection("site")]
    public class ConverterTests
    {
        /// <summary>
        /// The first three lines of the script (the name comment and the block comment) are
        /// expected to be stored blank with statement 0. The statements are CREATE, INSERT ...
        /// SELECT, the bare SELECT and UPDATE ... FROM, numbered 1 to 4.
        /// </summary>
        const string Sales = @"-- Script Name: LOAD_SALES
/* Loads the sales summary
   for each region */
CREATE VOLATILE TABLE VT_SALES ,NO LOG
( REGION CHAR(10), AMT INTEGER NOT NULL )
PRIMARY INDEX (REGION)
ON COMMIT PRESERVE ROWS;
INSERT INTO VT_SALES
SELECT REGION, SUM(AMT) AS AMT
FROM SALES
GROUP BY 1;
-- the day of the load
SELECT CURRENT_DATE;
UPDATE T1
FROM TARGET T1, VT_SALES T2
SET AMT = T2.AMT
WHERE T1.REGION = T2.REGION;
";
        /// <summary>
        /// One name comment and two statements, so its upload grid has three rows.
        /// </summary>
        const string Stores = @"-- Script Name: LOAD_STORES
SELECT 2;
DELETE FROM STORES;
";

        static Browser Upload(params string[] files)
        {
            // The page is opened first so the post carries its view state; the button name and
            // label trigger the upload.
            return new Browser().Open("Default.aspx").Post(new Dictionary<string, string> { { "btnUpload", "Upload" } }, files);
        }

        static Browser Level2(string program)
        {
            // Choosing Busp1 fills the program list, and the second postback then picks the
            // program from it.
            return new Browser().Open("ConvertLevel2").Choose("DropDownListBusProc", "Busp1").Choose("DropDownListProg", program);
        }

        [Fact]
        public void UploadingTwoScriptsStoresThemWithoutComments()
        {
            // Files are given as name and content pairs.
            Browser page = Upload("sales.sql", Sales, "stores.sql", Stores);

            Assert.Contains("2 files have been converted successfully.", page.Text);
            Assert.Contains("Busp1", page.Options("DropDownListBusProc"));
            Assert.Contains("LOAD_SALES", page.Options("DropDownListProg"));
            Assert.Contains("LOAD_STORES", page.Options("DropDownListProg"));
            List<string> grid = page.Grid();
            // The grid shows Stores, the second file: its name comment blank with statement 0,
            // then each statement with its number and first keyword.
            Assert.Equal(new[] { "1 |  | 0 | ", "2 | SELECT 2; | 1 | SELECT", "3 | DELETE FROM STORES; | 2 | DELETE" }, grid);
        }

        [Fact]
        public void BrowsingShowsTheChosenProgramsLines()
        {
            Upload("sales.sql", Sales, "stores.sql", Stores);
            Browser page = new Browser().Open("Default.aspx").Choose("DropDownListBusProc", "Busp1");
            Assert.Contains("LOAD_SALES", page.Options("DropDownListProg"));

            List<string> grid = page.Post(new Dictionary<string, string> { { "DropDownListProg", "LOAD_SALES" }, { "Button1", "Show" } }).Grid();

            // Sales has 17 lines, and the trailing newline adds no row.
            Assert.Equal(17, grid.Count);
            Assert.Equal(new[] { "1 |  | 0 | ", "2 |  | 0 | ", "3 |  | 0 | " }, grid.Take(3));
            // Row 9 lies inside statement 2, the INSERT ... SELECT, whose kind reads ISELECT. The
            // UPDATE ... FROM is statement 4 with kind USELECT.
            Assert.Contains("9 | SELECT REGION, SUM(AMT) AS AMT | 2 | ISELECT", grid);
            Assert.Contains("14 | UPDATE T1 | 4 | USELECT", grid);
        }

        [Fact]
        public void BatchUploadStoresSelAsSelectInTheLogicalGroupAndBlanksAMultiLineComment()
        {
            // BatchUpload is expected to offer only Busp1 as logical group.
            Browser page = new Browser().Open("BatchUpload");
            Assert.Equal(new[] { "Busp1" }, page.Options("DropDownListlogicalgrp"));

            // SEL is expected to be stored as SELECT. The block comment and the comments inside
            // statements are blanked, which leaves a double space in "SELECT  8;". The second file
            // has no script name, yet both files count as converted.
            page.Post(new Dictionary<string, string> { { "btnUpload", "Upload" } },
                "batch.sql", "-- Script Name: BATCH_SEL\n/* items\n   nightly */\nSEL REGION FROM SALES;\nSEL 7 /* seven\n   done */ ;\nSEL /* x */ 8;\n",
                "unnamed.sql", "-- no script name here\nSEL 9;\n");

            Assert.Contains("2 files have been converted successfully.", page.Text);
            // Button1 with the label Show loads the chosen program's lines into the grid.
            List<string> grid = page.Post(new Dictionary<string, string> { { "DropDownListProg", "BATCH_SEL" }, { "Button1", "Show" } }).Grid();
            Assert.DoesNotContain(grid, row => row.Contains("items") || row.Contains("nightly"));
            Assert.StartsWith("4 | SELECT REGION FROM SALES; |", grid[3]);
            Assert.StartsWith("5 | SELECT 7 |", grid[4]);
            Assert.StartsWith("7 | SELECT  8; |", grid[6]);
        }

        [Fact]
        public void UploadBlanksOnlyWhatAClosedCommentCovers()
        {
            // The one-line header comment blanks its row. The comment over two lines leaves
            // "SELECT 2" on one row and ";" on the next, both in statement 2. The inline comment
            // leaves two spaces.
            List<string> grid = Upload("commented.sql", "-- Script Name: COMMENTED\n/* header */\nSELECT 1;\nSELECT 2 /* two\n   more */ ;\nSELECT /* three */ 3;\n").Grid();

            Assert.Equal(new[] { "1 |  | 0 | ", "2 |  | 0 | ", "3 | SELECT 1; | 1 | SELECT", "4 | SELECT 2 | 2 | SELECT", "5 | ; | 2 | SELECT", "6 | SELECT  3; | 3 | SELECT" }, grid);
        }

        [Fact]
        public void UploadSplitsColumnsOutsideBracketsReadsUnclosedOnesAndNamesAPlainTable()
        {
            // In the first INSERT, SUBSTR's commas lie inside brackets, so they must not split the
            // select list. The second INSERT selects from a bracketed subquery, which the upload
            // is expected to accept.
            Browser page = Upload("split.sql", "-- Script Name: SPLIT\nCREATE TABLE T1\n( A INTEGER, B INTEGER );\nINSERT INTO T1\nSELECT SUBSTR(NAME, 1, 2) AS A, AMT AS B\nFROM SALES;\n"
                + "INSERT INTO T1\nSELECT A FROM (SELECT B FROM C JOIN D ON C.ID = D.ID) X;\n");

            Assert.Contains("1 files have been converted successfully.", page.Text);
            List<string> level2 = Level2("SPLIT").Grid();
            // The comma inside SUBSTR( ... ) stays with the first column.
            Assert.Contains("SPLIT | 2 | SUBSTR(NAME, 1, 2) AS A,", level2);
            Assert.Contains("SPLIT | 2 | AMT AS B", level2);
            // Statement 1, the CREATE TABLE, records its table in query_tbl, and statement 2's
            // first column records its alias A in query_seq.
            Assert.Equal("T1", CallerData.Scalar("SELECT qs_tbl_name FROM query_tbl WHERE program_name = 'SPLIT' AND sql_no = 1"));
            Assert.Equal("A", CallerData.Scalar("SELECT alias_name FROM query_seq WHERE program_name = 'SPLIT' AND sql_no = 2 AND qs_col_no = 1"));
        }

        [Fact]
        public void ConvertingAProgramWritesOracleSqlAndMarksItConverted()
        {
            Upload("sales.sql", Sales);
            Browser page = Level2("LOAD_SALES");
            // The Convert button appears only for a program not yet converted, as the end of this
            // test checks.
            Assert.Contains("type=\"submit\" name=\"Button1\"", page.Html);

            List<string> grid = page.Click("Button1", "Convert").Grid();

            // The volatile table becomes a private temporary table with the ORA$PTT_ prefix, with
            // CHAR becoming VARCHAR2 and INTEGER becoming NUMBER.
            Assert.Contains(grid, row => row.StartsWith("LOAD_SALES | 1 | CREATE PRIVATE TEMPORARY TABLE ORA$PTT_VT_SALES ( REGION VARCHAR2(10), AMT NUMBER"));
            Assert.Contains("LOAD_SALES | 2 | INSERT INTO ORA$PTT_VT_SALES", grid);
            // GROUP BY 1 is expected to be written out as the first selected column, REGION, on
            // the next grid row.
            int groupBy = grid.IndexOf("LOAD_SALES | 2 | GROUP BY");
            Assert.Equal("LOAD_SALES | 2 | REGION", grid[groupBy + 1]);
            // A SELECT without FROM gains FROM DUAL.
            Assert.Contains("LOAD_SALES | 3 | SELECT CURRENT_DATE FROM DUAL;", grid);
            // UPDATE ... FROM becomes a MERGE whose USING lists the FROM tables, with the volatile
            // table renamed.
            Assert.Contains("LOAD_SALES | 4 | MERGE INTO T1", grid);
            Assert.Contains("LOAD_SALES | 4 | USING  TARGET T1, ORA$PTT_VT_SALES T2", grid);

            page = Level2("LOAD_SALES");
            Assert.DoesNotContain("name=\"Button1\"", page.Html);
            Assert.Contains("This program is already converted.", page.Text);
        }

        [Fact]
        public void ConvertingNamesEachTableOnceReadsUnclosedBracketsAndShowsAStatementItCannotRead()
        {
            // FROM SALES S, STORES T spans two lines, and each table must still get a name, so no
            // query_tbl row for TABLES may have an empty table name.
            Upload("tables.sql", "-- Script Name: TABLES\nCREATE TABLE T1\n( A INTEGER );\nINSERT INTO T1\nSELECT S.A\nFROM SALES S,\n  STORES T\nWHERE S.ID = T.ID;\n"
                + "INSERT INTO T1\nSELECT A FROM (SELECT B FROM C JOIN D ON C.ID = D.ID) X;\n");
            // The Other/ folder in the file name is expected to file the script under business
            // process Other, which is chosen later.
            Upload("Other/merge.sql", "-- Script Name: NO_WHERE\nUPDATE T1\nFROM T2\nSET A = 1;\n");

            Level2("TABLES").Click("Button1", "Convert");
            // An UPDATE ... FROM with no WHERE is expected to fail conversion with an error page,
            // whose text reaches the exception through Browser's status check.
            Exception error = Assert.ThrowsAny<Exception>(() => new Browser().Open("ConvertLevel2").Choose("DropDownListBusProc", "Other").Choose("DropDownListProg", "NO_WHERE").Click("Button1", "Convert"));

            Assert.Equal("T1", CallerData.Scalar("SELECT qs_tbl_name FROM query_tbl WHERE program_name = 'TABLES' AND sql_no = 1"));
            Assert.Equal(0, CallerData.Scalar("SELECT COUNT(*) FROM query_tbl WHERE program_name = 'TABLES' AND qs_tbl_name = ''"));
            Assert.Contains("ArgumentOutOfRangeException", error.Message);
        }

        [Fact]
        public void ConvertingAllProgramsKeepsEachProgramsStatementsApart()
        {
            Upload("one.sql", "-- Script Name: APART_ONE\nSELECT 11;\n", "two.sql", "-- Script Name: APART_TWO\nSELECT 22;\n");

            // The test takes program value "0" to mean every program of Busp1 at once.
            List<string> grid = Level2("0").Click("Button1", "Convert").Grid();

            Assert.Contains("APART_ONE | 1 | SELECT 11 FROM DUAL;", grid);
            Assert.Contains("APART_TWO | 1 | SELECT 22 FROM DUAL;", grid);
            // No APART_ONE row may carry APART_TWO's statement.
            Assert.DoesNotContain(grid, row => row.StartsWith("APART_ONE") && row.Contains("22"));
        }

        [Fact]
        public void UploadingAScriptAgainReplacesIt()
        {
            Upload("again.sql", "-- Script Name: AGAIN\nSELECT 3;\n");
            // Uploading the same script name again replaces its stored lines instead of adding to
            // them.
            List<string> grid = Upload("again.sql", "-- Script Name: AGAIN\nSELECT 4;\n").Grid();

            Assert.Equal(new[] { "1 |  | 0 | ", "2 | SELECT 4; | 1 | SELECT" }, grid);
        }

        [Fact]
        public void UploadWithNoFileStoresNothing()
        {
            Browser page = new Browser().Open("Default.aspx");
            List<string> before = page.Options("DropDownListBusProc");

            // An empty name and empty content post one file part with no file name, which the page
            // is expected to reject as an invalid path.
            page.Post(new Dictionary<string, string> { { "btnUpload", "Upload" } }, "", "");

            Assert.DoesNotContain("converted successfully", page.Text);
            Assert.Contains("Invalid path", page.Text);
            // The business-process list must be unchanged, which shows that nothing was stored.
            Assert.Equal(before, new Browser().Open("Default.aspx").Options("DropDownListBusProc"));
        }
    }
}
