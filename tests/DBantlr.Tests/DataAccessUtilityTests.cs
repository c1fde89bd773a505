/*
 * Calls DataAccessUtility's static helpers against the CallerData procedures and checks what they
 * bind, read, write and return. The constructor makes sure the fixture exists before each test.
 * Fields builds the input alias plus three output parameters, from which the field-taking binders
 * read their text, value and alias column names. Other tests cover system-parameter binders,
 * readers of data sets, values and lists, and non-query calls with return values and outputs. They
 * also cover SqlDataTable cells, cell parsers, configuration constants, the CSV reader and the
 * error raised for a missing procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using DataAccess;
using Xunit;

namespace DBantlr.Tests
{
    [Collection("site")]
    public class DataAccessUtilityTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Create runs each time and returns at once
        /// after the first call.
        /// </summary>
        public DataAccessUtilityTests()
        {
            CallerData.Create();
        }

        static List<SqlParameter> Fields(string alias)
        {
            List<SqlParameter> list = new List<SqlParameter> { new SqlParameter("@alias", alias) };
            foreach (string name in new[] { "@paramTextField", "@paramValueField", "@paramTextFieldAlias" })
            {
                // The size matches lib_list_fields' NVARCHAR(50) outputs; SqlClient needs a size
                // on variable-length output parameters.
                list.Add(new SqlParameter(name, SqlDbType.NVarChar, 50) { Direction = ParameterDirection.Output });
            }
            return list;
        }

        [Fact]
        public void ListControlsBindFromAProceduresNameAndValueColumns()
        {
            DropDownList ddl = new DropDownList(), ddl2 = new DropDownList();
            CheckBoxList checks = new CheckBoxList();
            DataList dataList = new DataList();
            Repeater repeater = new Repeater();

            // The expected items show each binder taking pname as text and pvalue as value, in id
            // order.
            DataAccessUtility.BindDropdownListWithConditionViaProcedure("lib_list", null, ddl);
            DataAccessUtility.BindDropdownListViaProcedure("lib_list", ddl2);
            DataAccessUtility.BindCheckBoxListWithConditionViaProcedure("lib_list", checks);
            DataAccessUtility.BindDataListWithConditionViaProcedure("lib_list", null, dataList);
            DataAccessUtility.BindRepeaterWithConditionViaProcedure("lib_list", null, repeater);

            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(ddl));
            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(ddl2));
            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(checks));
            // DataList and Repeater get the whole DataSet as their source, so their row counts are
            // read from it.
            Assert.Equal(3, ((DataSet)dataList.DataSource).Tables[0].Rows.Count);
            Assert.Equal(3, ((DataSet)repeater.DataSource).Tables[0].Rows.Count);
        }

        [Fact]
        public void ListControlsTakeTheirFieldsFromOutputParameters()
        {
            DropDownList plain = new DropDownList(), aliased = new DropDownList(), viaAlias = new DropDownList();
            CheckBoxList checks = new CheckBoxList();
            ListBox box = new ListBox();

            DataAccessUtility.BindDropdownListWithConditionViaProcedure1("lib_list_fields", Fields(""), plain);
            // With alias "shout" the text comes from the shout column, giving Red! and so on; an
            // empty alias leaves pname as the text.
            DataAccessUtility.BindDropdownListWithConditionViaProcedure1("lib_list_fields", Fields("shout"), aliased);
            DataAccessUtility.BindDropdownListWithConditionViaProcedureAlias("lib_list_fields", Fields("shout"), viaAlias);
            DataAccessUtility.BindCheckBoxListWithConditionViaProcedureParam("lib_list_fields", Fields(""), checks);
            DataAccessUtility.BindListBoxWithConditionViaProcedure("lib_list_fields", Fields(""), box);

            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(plain));
            Assert.Equal("Red!=r,Green!=g,Blue!=b", CallerData.Items(aliased));
            Assert.Equal("Red!=r,Green!=g,Blue!=b", CallerData.Items(viaAlias));
            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(checks));
            Assert.Equal("Red=r,Green=g,Blue=b", CallerData.Items(box));
        }

        [Fact]
        public void SystemParameterBindersListAParametersValuesUnderItsParent()
        {
            // Pune and Mumbai sit under State MH, and Goa under State GA.
            CallerData.Exec(@"INSERT INTO system_parameters (parameter_name, pname, pvalue, parent_parameter_name, parent_value)
                VALUES ('City', 'Pune', 'PN', 'State', 'MH'), ('City', 'Mumbai', 'MB', 'State', 'MH'), ('City', 'Goa', 'GA', 'State', 'GA')");
            DropDownList all = new DropDownList(), underParent = new DropDownList();
            CheckBoxList allChecks = new CheckBoxList(), parentChecks = new CheckBoxList();

            DataAccessUtility.BindDropdownListWithConditionViaProcedureSETUP("City", all);
            DataAccessUtility.BindDropdownListWithConditionViaProcedureSETUP("City", "State", "MH", underParent);
            DataAccessUtility.BindCheckBoxListWithConditionViaProcedureSETUP("City", allChecks);
            DataAccessUtility.BindCheckBoxListWithConditionViaProcedureSETUP("City", "State", "GA", parentChecks);

            // The drop-down binders put -Select- with value 0 first, while the check-box binders
            // add no such item.
            Assert.Equal("-Select-=0,Pune=PN,Mumbai=MB,Goa=GA", CallerData.Items(all));
            Assert.Equal("-Select-=0,Pune=PN,Mumbai=MB", CallerData.Items(underParent));
            Assert.Equal("Pune=PN,Mumbai=MB,Goa=GA", CallerData.Items(allChecks));
            Assert.Equal("Goa=GA", CallerData.Items(parentChecks));
        }

        [Fact]
        public void ReadsDataSetsTablesValuesAndLists()
        {
            // lib_two returns two result sets, and the count 3 lands in the second table's n
            // column.
            DataSet two = DataAccessUtility.SelectDataSetViaStoreProcedureParam("lib_two", null);
            Assert.Equal(2, two.Tables.Count);
            Assert.Equal(3, two.Tables[1].Rows[0]["n"]);
            Assert.Equal("Blue", DataAccessUtility.SelectDataTableViaStoreProcedureParam("lib_list", null).Rows[2]["pname"]);
            // This reader returns the scalar as the string "3". SelectSingleValueViaStoreProcedure
            // returns lib_leave's output value itself, 2.5 for 5 days.
            Assert.Equal("3", DataAccessUtility.SelectSingleValueViaStoreProcedureParam("lib_count", null));
            Assert.Equal(2.5, DataAccessUtility.SelectSingleValueViaStoreProcedure("lib_leave", new List<SqlParameter> { new SqlParameter("@days", 5) }));
            Assert.Equal(new[] { "Red", "Green", "Blue" }, DataAccessUtility.SelectListStringViaStoreProcedureParam("lib_search", null));
            // The autocomplete reader joins the product name and the id with a comma.
            Assert.Equal(new[] { "Red,1", "Green,2", "Blue,3" }, DataAccessUtility.SelectListStringViaStoreProcedureParamAutocomplete("lib_products", null));
            // returnCode reads lib_code's @xx output.
            Assert.Equal("CODE-42", DataAccessUtility.returnCode("lib_code"));
        }

        [Fact]
        public void InsertsUpdatesAndDeletesThroughProcedures()
        {
            int rows = DataAccessUtility.InsertUpdateDeleteViaStoreProcedureParam("lib_log_add",
                new List<SqlParameter> { new SqlParameter("@pname", "one"), new SqlParameter("@pvalue", "iud") });
            string id = DataAccessUtility.InsertUpdateDeleteViaStoreProcedureParamOutput("lib_log_add_out", new List<SqlParameter> {
                new SqlParameter("@pname", "two"), new SqlParameter("@pvalue", "iud"),
                new SqlParameter("@outid", SqlDbType.Int) { Direction = ParameterDirection.Output } });

            // One inserted row means one affected row.
            Assert.Equal(1, rows);
            // The output reader returns @outid as a string. lib_log also holds rows from other
            // tests, so the expected count is read back instead of being fixed.
            Assert.Equal(CallerData.Scalar("SELECT COUNT(*) FROM lib_log").ToString(), id);
            Assert.Equal(2, CallerData.Scalar("SELECT COUNT(*) FROM lib_log WHERE pvalue = 'iud'"));
        }

        [Fact]
        public void FenmezaCallsRunNonQueriesAndReturnTheirValues()
        {
            DataAccessUtility.performMultiParameterNonQueryStoredProcedure("lib_log_add",
                new List<SqlParameter> { new SqlParameter("@pname", "f1"), new SqlParameter("@pvalue", "fen") });
            // Only @pname is passed, so @pvalue takes its default 'single'.
            DataAccessUtility.performSingleParameterNonQueryStoredProcedure("lib_log_add", new SqlParameter("@pname", "f2"));

            // Return values come back as strings: 'b' has amount 3 and 'r' has amount 1.
            Assert.Equal("3", DataAccessUtility.performSingleParameterNonQueryStoredProcedureWithReturnValue("lib_return", new SqlParameter("@pvalue", "b")));
            Assert.Equal("1", DataAccessUtility.performMultiParameterNonQueryStoredProcedureWithReturnValue("lib_return",
                new List<SqlParameter> { new SqlParameter("@pvalue", "r") }));
            // The caller passes no @return_value, yet the call returns "renamed " plus @pvalue.
            // The rename sets pname F on the fen row, which the last assertion checks.
            Assert.Equal("renamed fen", DataAccessUtility.performMultiParameterNonQueryStoredProcedureWithOutputParameter("lib_log_rename",
                new List<SqlParameter> { new SqlParameter("@pvalue", "fen"), new SqlParameter("@pname", "F") }));
            Assert.Equal("renamed none", DataAccessUtility.performSingleParameterNonQueryStoredProcedureWithOutputParameter("lib_log_rename",
                new SqlParameter("@pvalue", "none")));
            // lib_log_has sets @returncode to 1 when a fen row exists and to 0 for an absent
            // value, and these helpers read it as a boolean.
            Assert.True(DataAccessUtility.testMultiParameterStoredProcedureSucess("lib_log_has", new List<SqlParameter> { new SqlParameter("@pvalue", "fen") }));
            Assert.False(DataAccessUtility.testSingleParameterStoredProcedureSucess("lib_log_has", new SqlParameter("@pvalue", "absent")));
            Assert.Equal("Red", DataAccessUtility.GetStandardDataTableViaStoredProcedure("lib_list", null).Rows[0]["pname"]);
            Assert.Equal("F", CallerData.Scalar("SELECT pname FROM lib_log WHERE pvalue = 'fen'"));
        }

        [Fact]
        public void SqlDataTablesCarryCellsByNameTypeAndValue()
        {
            // SqlDataTable rows hold cells that carry a column name, a SQL type name and a value
            // as a string.
            SqlDataTable list = DataAccessUtility.getDataTableViaStoredProcedure("lib_list");
            SqlDataTable green = DataAccessUtility.getDataTableViaSingleParameterStoredProcedure("lib_items_of", new SqlParameter("@pvalue", "g"));
            SqlDataTable free = DataAccessUtility.performFreeFormQuery(System.Configuration.ConfigurationManager.AppSettings["Fenmeza"],
                "SELECT pname, amount FROM lib_items WHERE amount > @min ORDER BY id", new List<SqlParameter> { new SqlParameter("@min", (object)0) });

            Assert.Equal("Red", DataAccessUtility.getFirstCellFromSqlDataTable(list).Value);
            // The last cell is the last row's last column, Blue's b.
            Assert.Equal("b", DataAccessUtility.getLastCellFromSqlDataTable(list).Value);
            SqlDataCell amount = green.DataRows[0].DataCells[2];
            // Green's NULL amount is expected as the value "0" with type int.
            Assert.Equal(new[] { "amount", "int", "0" }, new[] { amount.ColumnName, amount.DataType, amount.Value });
            // amount > 0 drops Green, whose amount is NULL.
            Assert.Equal(new[] { "Red", "1", "Blue", "3" }, free.DataRows.SelectMany(r => r.DataCells.Select(c => c.Value)));
            List<TableRow> rows = DataAccessUtility.convertSqlDataTableToListOfTableRows(list);
            Assert.Equal(3, rows.Count);
            // Each TableRow holds one cell per column, so cell 1 of row 1 is Green's pvalue.
            Assert.Equal("g", rows[1].Cells[1].Text);
        }

        [Fact]
        public void CellParsersReadNumbersAndAnswerZeroForText()
        {
            // "7.9" becomes 7, and empty or non-numeric text gives 0.
            Assert.Equal(new[] { 42, 7, 0, 0 }, new[] { "42", "7.9", "", "abc" }.Select(DataAccessUtility.parseDataCellValueToInt));
            Assert.Equal(new[] { 2.5f, 0f, 0f }, new[] { "2.5", " ", "abc" }.Select(DataAccessUtility.parseDataCellValueToFloat));
            // Decimals come back to two places: "3.14159" gives 3.14.
            Assert.Equal(new[] { 3.14m, 0m, 0m }, new[] { "3.14159", "", "abc" }.Select(DataAccessUtility.parseDataCellValueDecimal));
        }

        [Fact]
        public void SettingsConstantsComeFromTheConfiguration()
        {
            // The expected strings are the values set in the test configuration.
            Assert.Equal("For assistance: Please contact this application's technical expert, Ada Lovelace either via email at ada@example.com or via phone at 555-0100.",
                DataAccessUtility.TechExpertContactStatement());
            Assert.Equal(new[] { "C1", "C2", "C3" }, new[] { DataAccessUtility.TechExpertCorpIDPrimary(), DataAccessUtility.TechExpertCorpIDSecondary(), DataAccessUtility.TechExpertCorpIDTertiary() });
            Assert.Equal("http://gis.example/edit http://gis.example/view", DataAccessUtility.GisTargetEditLink() + " " + DataAccessUtility.GisTargetViewLink());
        }

        [Fact]
        public void CsvReaderReadsColumnsF1ToFnWithQuotedFields()
        {
            // A unique temporary file name keeps repeated or parallel runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "dbantlr-" + Guid.NewGuid().ToString("N") + ".csv");
            // The reader treats no line as a header, so "id,name,note" becomes row 0 and the
            // columns are named F1 to F3. Row 1 has a quoted comma and doubled quotes.
            File.WriteAllText(path, "id,name,note\n1,\"Smith, John\",\"said \"\"hi\"\"\"\n2,Ann,\n");
            try
            {
                DataTable table = DataAccessUtility.parseCsvFileToDataTableObject(path);

                Assert.Equal(new[] { "F1", "F2", "F3" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(3, table.Rows.Count);
                // A quoted comma stays inside the field, and a doubled quote becomes one quote.
                Assert.Equal(new object[] { "1", "Smith, John", "said \"hi\"" }, table.Rows[1].ItemArray);
                // A missing file yields null instead of an exception.
                Assert.Null(DataAccessUtility.parseCsvFileToDataTableObject(path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AMissingProcedureFailsAsAFailedDatabaseRead()
        {
            // Failures are rethrown as a plain Exception whose message is the SQL error followed
            // by " Possibly due to failed database read."
            Exception error = Assert.Throws<Exception>(() => DataAccessUtility.BindDropdownListViaProcedure("lib_missing", new DropDownList()));
            Assert.Contains("Could not find stored procedure 'lib_missing'.", error.Message);
            Assert.EndsWith(" Possibly due to failed database read.", error.Message);
            Assert.EndsWith(" Possibly due to failed database read.", Assert.Throws<Exception>(() => DataAccessUtility.SelectDataSetViaStoreProcedureParam("lib_missing", null)).Message);
            Assert.Contains("Could not find stored procedure 'lib_missing'.", Assert.Throws<Exception>(() => DataAccessUtility.SelectSingleValueViaStoreProcedure("lib_missing", new List<SqlParameter>())).Message);
        }
    }
}
