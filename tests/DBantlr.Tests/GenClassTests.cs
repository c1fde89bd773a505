/*
 * Tests for the GenClass helpers and the Connection and DateTimeConvert classes beside them, each
 * test calling one group of helpers and checking the rows, strings or return codes they give. The
 * class joins the "site" collection, so the shared SiteFixture has started the program before any
 * test runs, and these tests do not run alongside the other classes in that collection. xUnit
 * builds a new instance for each test, so the constructor's CallerData.Create call runs before
 * every test, ahead of the rows that test inserts or reads.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using DataAccess;
using GenClassLibrary;
using Xunit;

namespace DBantlr.Tests
{
    [Collection("site")]
    public class GenClassTests
    {
        /// <summary>
        /// Shared by every step of one test, but fresh for each test because xUnit makes a new
        /// class instance every time.
        /// </summary>
        readonly GenClass obj = new GenClass();

        public GenClassTests()
        {
            CallerData.Create();
        }

        /// <summary>
        /// Lets a test hand GetLineNumber a chosen stack trace without throwing anything:
        /// StackTrace is overridden to return the text given.
        /// </summary>
        class TracedException : Exception
        {
            readonly string trace;
            public TracedException(string trace) { this.trace = trace; }
            public override string StackTrace => trace;
        }

        /// <summary>
        /// Static, so the cross-domain delegate carries no test instance that would have to be
        /// marshalled into the other AppDomain.
        /// </summary>
        static void ConnectWithoutAConnectionString()
        {
            new GenClass().Connect();
        }

        [Fact]
        public void ConnectOpensTheConfiguredDatabase()
        {
            Assert.Equal(ConnectionState.Open, obj.Connect().State);
            Assert.Equal(ConnectionState.Open, new Connection().Connect().State);

            // A config file holding only an empty configuration element gives the child AppDomain
            // no connection string, so Connect there is expected to fail with
            // NullReferenceException.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration />");
            AppDomain unset = AppDomain.CreateDomain("unset", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                Assert.Throws<NullReferenceException>(() => unset.DoCallBack(ConnectWithoutAConnectionString));
            }
            finally
            {
                // Unloading comes before the delete so the domain that read the temporary config
                // file is gone first.
                AppDomain.Unload(unset);
                File.Delete(config);
            }
        }

        [Fact]
        public void QueryHelpersReadBindAndExecute()
        {
            SqlConnection con = obj.Connect();
            DropDownList byQuery = new DropDownList(), byCommand = new DropDownList();
            // Commands are built without a connection; the data helpers receive con to run them,
            // while Filldropdown is given no connection at all.
            SqlCommand blue = new SqlCommand("SELECT pname, pvalue FROM lib_items WHERE pvalue = @v");
            blue.Parameters.AddWithValue("@v", "b");
            SqlCommand green = new SqlCommand("SELECT pname FROM lib_items WHERE pvalue = @v");
            green.Parameters.AddWithValue("@v", "g");
            // Built as a bare procedure name; GetData_byParam_pr is expected to run it and return
            // a first row whose amount is 1 for value r.
            SqlCommand proc = new SqlCommand("lib_items_of");
            proc.Parameters.AddWithValue("@pvalue", "r");
            SqlCommand insert = new SqlCommand("INSERT INTO lib_log (pname, pvalue) VALUES (@n, 'helper')");
            insert.Parameters.AddWithValue("@n", "h1");

            // lib_items holds three rows, Red, Green and Blue, and the expected dropdown text
            // shows each list starting with a "[Select]" item of value 0, then the rows as
            // text=value in query order.
            Assert.Equal(3, obj.Returndata("SELECT pname, pvalue FROM lib_items", con).Rows.Count);
            obj.Filldropdown("SELECT pname, pvalue FROM lib_items ORDER BY id", byQuery);
            obj.Filldropdown(blue, byCommand);
            Assert.Equal("[Select]=0,Red=r,Green=g,Blue=b", CallerData.Items(byQuery));
            Assert.Equal("[Select]=0,Blue=b", CallerData.Items(byCommand));
            Assert.Equal("Green", obj.GetData_byParam(green, con).Rows[0]["pname"]);
            Assert.Equal(1, obj.GetData_byParam_pr(proc, con).Rows[0]["amount"]);
            obj.executecommand_byParam(insert, con);
            Assert.Equal("h1", CallerData.Scalar("SELECT pname FROM lib_log WHERE pvalue = 'helper'"));
            // A statement against a table that does not exist is expected to surface as
            // SqlException rather than be swallowed by the helper.
            Assert.ThrowsAny<SqlException>(() => obj.executecommand_byParam(new SqlCommand("INSERT INTO no_table (pname) VALUES ('h2')"), con));
        }

        [Fact]
        public void DuplicateChecksAnswerZeroWhenTheValueIsTaken()
        {
            // The return code traced here: 0 when a row already holds the value, 1 when none does,
            // and -1 when the lookup itself fails, as for a table that does not exist.
            Assert.Equal(new[] { 0, 1, -1 }, new[] { obj.chkDuplicateID("lib_items", "pvalue", "r"), obj.chkDuplicateID("lib_items", "pvalue", "x"), obj.chkDuplicateID("no_table", "pvalue", "r") });
            // The five-argument form also requires the second column to match: value r belongs to
            // Red, so the pair with Red is taken (0) and the pair with Blue is free (1).
            Assert.Equal(0, obj.chkDuplicateID("lib_items", "pvalue", "r", "pname", "Red"));
            Assert.Equal(1, obj.chkDuplicateID("lib_items", "pvalue", "r", "pname", "Blue"));
            // chkDuplicateID1 adds a raw condition string to the lookup; b counts as taken with
            // amount = 3 and as free with amount = 4.
            Assert.Equal(0, obj.chkDuplicateID1("lib_items", "pvalue", "b", "amount = 3"));
            Assert.Equal(1, obj.chkDuplicateID1("lib_items", "pvalue", "b", "amount = 4"));
        }

        [Fact]
        public void DatesAreReadDayFirst()
        {
            DateTimeConvert convert = new DateTimeConvert();
            DateTime christmas = new DateTime(2020, 12, 25);

            // dateformat reads day/month/year with slashes; a year-first string does not parse and
            // comes back as DateTime.MinValue instead of throwing.
            Assert.Equal(christmas, obj.dateformat("25/12/2020"));
            Assert.Equal(DateTime.MinValue, obj.dateformat("2020-12-25"));
            // ConvertDate returns text with day and month swapped and the dashes kept, while the
            // numbered variants return DateTime values.
            Assert.Equal("12-25-2020", convert.ConvertDate("25-12-2020"));
            Assert.Equal(christmas, convert.ConvertDate1("25/12/2020"));
            Assert.Equal(christmas, convert.ConvertDate2("25-12-2020"));
            Assert.Equal(christmas, convert.ConvertDate3("25-12-2020"));

            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under a culture whose own date pattern differs, ConvertDate1 and ConvertDate3 must
            // still read day-first; the finally block restores the culture because it belongs to
            // the test thread and would otherwise leak into later tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(christmas, convert.ConvertDate1("25/12/2020"));
                Assert.Equal(christmas, convert.ConvertDate3("25-12-2020"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TempActivityDeletesRecordTheLogoutAndClearTheSessionsActivity()
        {
            // Three rows, two of them for session s1; only s1's edit row is expected to go.
            CallerData.Exec("INSERT INTO temp_activity (SessionID, Activity) VALUES ('s1', 'edit'), ('s1', 'view'), ('s2', 'edit')");

            // Given a user id and a time, the GenClass form writes a login_trans row for user 7
            // recording a browser-closed logout; the Connection form, given a session and an
            // activity, deletes only the matching temp_activity rows.
            obj.TempActivityDelete("7", "2026-12-01 09:30:00");
            new Connection().TempActivityDelete("s1", "edit");

            Assert.Equal("BROWSERCLOSED logout", CallerData.Scalar("SELECT CONCAT(vchr_logouttype, ' ', vchr_action) FROM login_trans WHERE int_userid = 7"));
            // STRING_AGG ordered by SessionID gives a fixed order, so all remaining rows can be
            // compared as one string.
            Assert.Equal("s1 view,s2 edit", CallerData.Scalar("SELECT STRING_AGG(CONCAT(SessionID, ' ', Activity), ',') WITHIN GROUP (ORDER BY SessionID) FROM temp_activity"));
        }

        [Fact]
        public void AdminEmailsAreMailedThroughTheConfiguredServer()
        {
            // Two AdminEmail rows, which getEmailId is expected to return joined by a comma.
            CallerData.Exec("INSERT INTO system_parameters (parameter_name, pname, pvalue) VALUES ('AdminEmail', 'a@example.com', '1'), ('AdminEmail', 'b@example.com', '2')");
            // Started before SendMail so the client's connection is accepted; Transcript.Result
            // then waits until the client ends the dialogue.
            SmtpListener smtp = new SmtpListener(2526);

            string to = obj.getEmailId();
            bool sent = obj.SendMail(to, "c@example.com", "Level 2 done", "<p>LOAD_SALES</p>");

            Assert.Equal("a@example.com,b@example.com", to);
            Assert.True(sent);
            string transcript = smtp.Transcript.Result;
            Assert.Contains("MAIL FROM:<admin@example.com>", transcript);
            // The second address of the joined list and the second argument each appear as a
            // separate recipient in the dialogue.
            Assert.Contains("RCPT TO:<b@example.com>", transcript);
            Assert.Contains("RCPT TO:<c@example.com>", transcript);
            Assert.Contains("Subject: Level 2 done", transcript);
            // A malformed address makes SendMail return false rather than throw.
            Assert.False(obj.SendMail("not an address", "", "x", "y"));
        }

        [Fact]
        public void CreatedirMakesTheFolderButNotForAnEmptyPath()
        {
            // A fresh GUID-named parent keeps runs apart; createdir must make both the parent and
            // sub, and the whole parent is removed at the end.
            string path = Path.Combine(Path.GetTempPath(), "dbantlr-" + Guid.NewGuid().ToString("N"), "sub");

            obj.createdir(path);
            // A whitespace-only path creates nothing, checked by looking for a folder named with a
            // space in the working directory.
            obj.createdir(" ");

            Assert.True(Directory.Exists(path));
            Assert.False(Directory.Exists(Path.Combine(Environment.CurrentDirectory, " ")));
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        [Fact]
        public void GetLineNumberReadsTheLastLineOfTheTrace()
        {
            // The number after the last ":line " in the trace is taken, 42 rather than 7; a trace
            // without that marker gives 0.
            Assert.Equal(42, obj.GetLineNumber(new TracedException("at A() in a.cs:line 7\nat B() in b.cs:line 42")));
            Assert.Equal(0, obj.GetLineNumber(new TracedException("at A() in a.cs:12")));
        }
    }
}
