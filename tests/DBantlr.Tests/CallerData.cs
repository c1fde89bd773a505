/*
 * Builds a small fixture in the test database: the lib_items table with three rows, a lib_log
 * table, and procedures each shaped for one kind of DataAccessUtility call. Those kinds include
 * output parameters, several result sets, return values and parameter defaults. Create runs its
 * batch once per process behind a lock and a flag. Exec and Scalar open a fresh connection from
 * the "conn" connection string for each statement.
 */
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;

namespace DBantlr.Tests
{
    // A caller's own tables and procedures, created through text commands the first time a test needs them.
    public static class CallerData
    {
        /// <summary>
        /// Set inside the lock before the first statement, so only one caller ever runs the
        /// creation batch.
        /// </summary>
        static bool created;

        public static void Create()
        {
            // Locking on the type object serialises concurrent first calls.
            lock (typeof(CallerData))
            {
                if (created) return;
                created = true;
                Exec("CREATE TABLE lib_items (id INT IDENTITY(1,1) PRIMARY KEY, pname NVARCHAR(50), pvalue NVARCHAR(50), amount INT)");
                // Ids become 1, 2, 3 in insertion order, which the ORDER BY id results rely on.
                // Green's amount is NULL.
                Exec("INSERT INTO lib_items (pname, pvalue, amount) VALUES ('Red', 'r', 1), ('Green', 'g', NULL), ('Blue', 'b', 3)");
                Exec("CREATE TABLE lib_log (pname NVARCHAR(50), pvalue NVARCHAR(50))");
                Exec("CREATE PROCEDURE lib_list AS BEGIN SELECT pname, pvalue FROM lib_items ORDER BY id; END");
                // Returns a third column, shout (pname followed by '!'), and echoes @alias as the
                // text-field alias, so a caller can show either pname or shout.
                Exec(@"CREATE PROCEDURE lib_list_fields @alias NVARCHAR(50), @paramTextField NVARCHAR(50) OUTPUT,
                    @paramValueField NVARCHAR(50) OUTPUT, @paramTextFieldAlias NVARCHAR(50) OUTPUT
                    AS BEGIN SELECT pname, pvalue, CONCAT(pname, '!') AS shout FROM lib_items ORDER BY id;
                    SET @paramTextField = 'pname'; SET @paramValueField = 'pvalue'; SET @paramTextFieldAlias = @alias; END");
                Exec("CREATE PROCEDURE lib_count AS BEGIN SELECT COUNT(*) FROM lib_items; END");
                // Two result sets: the names, then a count column n, for the DataSet reader.
                Exec("CREATE PROCEDURE lib_two AS BEGIN SELECT pname FROM lib_items ORDER BY id; SELECT COUNT(*) AS n FROM lib_items; END");
                // The output is @days / 2.0, so 5 days gives 2.5.
                Exec("CREATE PROCEDURE lib_leave @days INT, @leaveleft FLOAT OUTPUT AS BEGIN SET @leaveleft = @days / 2.0; END");
                Exec("CREATE PROCEDURE lib_search AS BEGIN SELECT pname AS vchr_search FROM lib_items ORDER BY id; END");
                Exec("CREATE PROCEDURE lib_products AS BEGIN SELECT pname AS vchr_product_name, id AS pk_int_productid FROM lib_items ORDER BY id; END");
                // Sets a fixed output value for the reader of a single output code.
                Exec("CREATE PROCEDURE lib_code @xx VARCHAR(36) OUTPUT AS BEGIN SET @xx = 'CODE-42'; END");
                Exec("CREATE PROCEDURE lib_items_of @pvalue NVARCHAR(50) AS BEGIN SELECT id, pname, amount FROM lib_items WHERE pvalue = @pvalue; END");
                // Returns the amount of the row whose pvalue matches: 'b' gives 3 and 'r' gives 1.
                Exec("CREATE PROCEDURE lib_return @pvalue NVARCHAR(50) AS BEGIN RETURN (SELECT amount FROM lib_items WHERE pvalue = @pvalue); END");
                // @pvalue defaults to 'single', so a call passing only @pname still inserts a row.
                Exec("CREATE PROCEDURE lib_log_add @pname NVARCHAR(50), @pvalue NVARCHAR(50) = 'single' AS BEGIN INSERT INTO lib_log (pname, pvalue) VALUES (@pname, @pvalue); END");
                // @outid becomes the lib_log row count after the insert.
                Exec(@"CREATE PROCEDURE lib_log_add_out @pname NVARCHAR(50), @pvalue NVARCHAR(50), @outid INT OUTPUT
                    AS BEGIN INSERT INTO lib_log (pname, pvalue) VALUES (@pname, @pvalue); SET @outid = (SELECT COUNT(*) FROM lib_log); END");
                // @pname defaults to NULL. @return_value is set to 'renamed ' plus @pvalue even
                // when no row matches.
                Exec(@"CREATE PROCEDURE lib_log_rename @pvalue NVARCHAR(50), @pname NVARCHAR(50) = NULL, @return_value NVARCHAR(2000) OUTPUT
                    AS BEGIN UPDATE lib_log SET pname = @pname WHERE pvalue = @pvalue; SET @return_value = CONCAT('renamed ', @pvalue); END");
                // @returncode is a BIT set from a count, so any match gives 1 and none gives 0;
                // @return_value is left unset.
                Exec(@"CREATE PROCEDURE lib_log_has @pvalue NVARCHAR(50), @returncode BIT OUTPUT, @return_value NVARCHAR(2000) OUTPUT
                    AS BEGIN SET @returncode = (SELECT COUNT(*) FROM lib_log WHERE pvalue = @pvalue); END");
            }
        }

        // A list control's items as Text=Value, comma-separated.
        public static string Items(ListControl list) => string.Join(",", list.Items.Cast<ListItem>().Select(i => i.Text + "=" + i.Value));

        /// <summary>
        /// Runs one statement on its own connection, which the using block disposes.
        /// </summary>
        public static void Exec(string sql)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conn"].ConnectionString))
            {
                con.Open();
                new SqlCommand(sql, con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        public static object Scalar(string sql)
        {
            using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["conn"].ConnectionString))
            {
                con.Open();
                return new SqlCommand(sql, con).ExecuteScalar();
            }
        }
    }
}
