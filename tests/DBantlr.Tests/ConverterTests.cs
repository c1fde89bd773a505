using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DBantlr.Tests
{
    // The converter's pipelines through the running site, as a user would use them.
    [Collection("site")]
    public class ConverterTests
    {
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
        const string Stores = @"-- Script Name: LOAD_STORES
SELECT 2;
DELETE FROM STORES;
";

        static Browser Upload(params string[] files)
        {
            return new Browser().Open("Default.aspx").Post(new Dictionary<string, string> { { "btnUpload", "Upload" } }, files);
        }

        static Browser Level2(string program)
        {
            return new Browser().Open("ConvertLevel2").Choose("DropDownListBusProc", "Busp1").Choose("DropDownListProg", program);
        }

        [Fact]
        public void UploadingTwoScriptsStoresThemWithoutComments()
        {
            Browser page = Upload("sales.sql", Sales, "stores.sql", Stores);

            Assert.Contains("2 files have been converted successfully.", page.Text);
            Assert.Contains("Busp1", page.Options("DropDownListBusProc"));
            Assert.Contains("LOAD_SALES", page.Options("DropDownListProg"));
            Assert.Contains("LOAD_STORES", page.Options("DropDownListProg"));
            List<string> grid = page.Grid();
            Assert.Equal(new[] { "1 |  | 0 | ", "2 | SELECT 2; | 1 | SELECT", "3 | DELETE FROM STORES; | 2 | DELETE" }, grid);
        }

        [Fact]
        public void BrowsingShowsTheChosenProgramsLines()
        {
            Upload("sales.sql", Sales, "stores.sql", Stores);
            Browser page = new Browser().Open("Default.aspx").Choose("DropDownListBusProc", "Busp1");
            Assert.Contains("LOAD_SALES", page.Options("DropDownListProg"));

            List<string> grid = page.Post(new Dictionary<string, string> { { "DropDownListProg", "LOAD_SALES" }, { "Button1", "Show" } }).Grid();

            Assert.Equal(17, grid.Count);
            Assert.Equal(new[] { "1 |  | 0 | ", "2 |  | 0 | ", "3 |  | 0 | " }, grid.Take(3));
            Assert.Contains("9 | SELECT REGION, SUM(AMT) AS AMT | 2 | ISELECT", grid);
            Assert.Contains("14 | UPDATE T1 | 4 | USELECT", grid);
        }

        [Fact]
        public void BatchUploadStoresSelAsSelectInTheLogicalGroupAndBlanksAMultiLineComment()
        {
            Browser page = new Browser().Open("BatchUpload");
            Assert.Equal(new[] { "Busp1" }, page.Options("DropDownListlogicalgrp"));

            page.Post(new Dictionary<string, string> { { "btnUpload", "Upload" } }, "batch.sql", "-- Script Name: BATCH_SEL\n/* items\n   nightly */\nSEL REGION FROM SALES;\n");

            Assert.Contains("1 files have been converted successfully.", page.Text);
            List<string> grid = page.Grid();
            Assert.DoesNotContain(grid, row => row.Contains("items") || row.Contains("nightly"));
            Assert.StartsWith("4 | SELECT REGION FROM SALES; |", grid[3]);
        }

        [Fact]
        public void ConvertingAProgramWritesOracleSqlAndMarksItConverted()
        {
            Upload("sales.sql", Sales);
            Browser page = Level2("LOAD_SALES");
            Assert.Contains("type=\"submit\" name=\"Button1\"", page.Html);

            List<string> grid = page.Click("Button1", "Convert").Grid();

            Assert.Contains(grid, row => row.StartsWith("LOAD_SALES | 1 | CREATE PRIVATE TEMPORARY TABLE ORA$PTT_VT_SALES ( REGION VARCHAR2(10), AMT NUMBER"));
            Assert.Contains("LOAD_SALES | 2 | INSERT INTO ORA$PTT_VT_SALES", grid);
            int groupBy = grid.IndexOf("LOAD_SALES | 2 | GROUP BY");
            Assert.Equal("LOAD_SALES | 2 | REGION", grid[groupBy + 1]);
            Assert.Contains("LOAD_SALES | 3 | SELECT CURRENT_DATE FROM DUAL;", grid);
            Assert.Contains("LOAD_SALES | 4 | MERGE INTO T1", grid);
            Assert.Contains("LOAD_SALES | 4 | USING  TARGET T1, ORA$PTT_VT_SALES T2", grid);

            page = Level2("LOAD_SALES");
            Assert.DoesNotContain("name=\"Button1\"", page.Html);
            Assert.Contains("This program is already converted.", page.Text);
        }

        [Fact]
        public void ConvertingAllProgramsKeepsEachProgramsStatementsApart()
        {
            Upload("one.sql", "-- Script Name: APART_ONE\nSELECT 11;\n", "two.sql", "-- Script Name: APART_TWO\nSELECT 22;\n");

            List<string> grid = Level2("0").Click("Button1", "Convert").Grid();

            Assert.Contains("APART_ONE | 1 | SELECT 11 FROM DUAL;", grid);
            Assert.Contains("APART_TWO | 1 | SELECT 22 FROM DUAL;", grid);
            Assert.DoesNotContain(grid, row => row.StartsWith("APART_ONE") && row.Contains("22"));
        }

        [Fact]
        public void UploadingAScriptAgainReplacesIt()
        {
            Upload("again.sql", "-- Script Name: AGAIN\nSELECT 3;\n");
            List<string> grid = Upload("again.sql", "-- Script Name: AGAIN\nSELECT 4;\n").Grid();

            Assert.Equal(new[] { "1 |  | 0 | ", "2 | SELECT 4; | 1 | SELECT" }, grid);
        }

        [Fact]
        public void UploadWithNoFileStoresNothing()
        {
            Browser page = new Browser().Open("Default.aspx");
            List<string> before = page.Options("DropDownListBusProc");

            page.Post(new Dictionary<string, string> { { "btnUpload", "Upload" } }, "", "");

            Assert.DoesNotContain("converted successfully", page.Text);
            Assert.Equal(before, new Browser().Open("Default.aspx").Options("DropDownListBusProc"));
        }
    }
}
