/*
 * Static helpers that run SQL Server stored procedures, plus one free-form SQL text path and one
 * CSV reader, and either bind the results straight onto ASP.NET Web Forms list controls or return
 * them as a DataSet, a DataTable, strings, numbers or the row-and-cell SqlDataTable model. The SQL
 * methods build a new SqlCommand, add the caller's SqlParameter objects to it, execute it and
 * close the connection in a finally block, so no connection outlives a call. Connections come from
 * four places: the shared GenClass instance's Connect(), the Fenmeza app setting, the IMConn
 * connection string, or a string the caller passes. The single-parameter wrappers put their one
 * SqlParameter in a new list and delegate to the multi-parameter method, and the parse helpers
 * turn the text cells of a SqlDataTable into numbers, falling back to 0. Most read paths replace a
 * failure with a new Exception whose message gains a fixed suffix, while the write and
 * output-parameter paths rethrow the original exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;
using GenClassLibrary;
using System.Configuration;
using System.IO;
using System.Security.AccessControl;
using System.Web;
using System.Data.OleDb;

namespace  DataAccess
{
    /// <summary>
    /// All state lives in the shared ob instance and one size constant, so pages call these members
    /// directly and nothing is created per page.
    /// </summary>
    public static class DataAccessUtility
    {
        /// <summary>
        /// One instance is shared by every method that gets its connection from Connect(); the
        /// methods that read Fenmeza, IMConn or a caller-supplied string create their own
        /// SqlConnection instead.
        /// </summary>
        private static GenClass ob = new GenClass();

        /// <summary>
        /// Runs the procedure, fills a DataSet with every result set it returns and binds the grid
        /// to it; a GridView given a DataSet with no DataMember shows the first table. The
        /// SqlParameter objects stay attached to the command afterwards, and ADO.NET refuses to add
        /// a parameter that already belongs to another command's collection, so callers need fresh
        /// parameter objects for each call.
        /// </summary>
        public static void BindGridViewWithConditionViaProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter, GridView myGrid)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;
                

                // A null list runs the procedure with no parameters; an empty list has the same
                // effect.
                if(argSqlParameter == null) {} else { foreach  (SqlParameter par in argSqlParameter) {

                    sqlNewCmd.Parameters.Add(par);

                } }

                SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(sqlNewCmd);
                DataSet myDataSource = new DataSet();
                // Fill opens the connection itself when it is closed and leaves it in the state it
                // found it, so the binders work whether or not the connection is already open.
                mySqlDataAdapter.Fill(myDataSource);

                myGrid.DataSource = myDataSource;
                myGrid.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                // The original exception is replaced, not wrapped. Callers get a plain Exception
                // carrying only the message text plus this suffix, so a catch for SqlException
                // higher up will not match it.
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Same flow as the GridView binder, except that the finally block empties the caller's
        /// parameter list after the call, so that list can't be passed again to rebind.
        /// </summary>
        public static void BindDataListWithConditionViaProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter, DataList myDataList)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else {

                foreach (SqlParameter par in argSqlParameter) {

                    sqlNewCmd.Parameters.Add(par);
                } }

                SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(sqlNewCmd);
                DataSet myDataSource = new DataSet();
                mySqlDataAdapter.Fill(myDataSource);

                myDataList.DataSource = myDataSource;

                myDataList.DataBind();
                sqlNewCmd.Dispose();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
                // The list is cleared on failure as well as on success. For example, a list of 3
                // parameters comes back with Count 0. A null list is left as it is.
                if (argSqlParameter != null)
                {
                    argSqlParameter.Clear();
                }
            }
        }

        /// <summary>
        /// Repeater version of the GridView binder. Unlike the DataList binder, it leaves the
        /// caller's parameter list untouched.
        /// </summary>
        public static void BindRepeaterWithConditionViaProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter, Repeater myRepeater)
        {
                        SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else { 
                
                foreach (SqlParameter par in argSqlParameter) {

                    sqlNewCmd.Parameters.Add(par);

                } 
                
                }

                SqlDataAdapter mySqlDataAdapter = new SqlDataAdapter(sqlNewCmd);
                DataSet myDataSource = new DataSet();
                mySqlDataAdapter.Fill(myDataSource);

                myRepeater.DataSource = myDataSource;
                myRepeater.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Binds a drop-down from the fixed procedure sp_setup_selectsystemparameter, filtered by
        /// one parameter name. The result must have a pname column for the shown text and a pvalue
        /// column for the item value, otherwise DataBind throws and the error is wrapped.
        /// </summary>
        public static void BindDropdownListWithConditionViaProcedureSETUP(string argSqlParameter, DropDownList ddl)
        {
                        SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand("sp_setup_selectsystemparameter", conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else {

                    // Size 50 caps the value, because SqlClient truncates longer input strings to
                    // the declared size before sending them. When the argument is null, nothing is
                    // added and the procedure runs without @ParameterName.
                    sqlNewCmd.Parameters.Add("@ParameterName", SqlDbType.VarChar, 50).Value = argSqlParameter;
                
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                // A DataTable keeps only the first result set; any later ones are dropped.
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;
                ddl.DataTextField = "pname";
                ddl.DataValueField = "pvalue";
                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Overload that also sends a parent parameter name and a parent value to the same setup
        /// procedure, binding pname and pvalue as before.
        /// </summary>
        public static void BindDropdownListWithConditionViaProcedureSETUP(string argParameterName, string argParentParameterName, string argParentValue, DropDownList ddl)
        {
           SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand("sp_setup_selectsystemparameter", conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                // All three parameters depend on argParameterName alone: if it is null, none is
                // sent, even when the parent arguments are set. If a parent argument is null, its
                // SqlParameter has a null Value, which SqlClient does not send as SQL NULL;
                // DBNull.Value is the value that does.
                if (argParameterName == null) { }
                else
                {

                    sqlNewCmd.Parameters.Add("@ParameterName", SqlDbType.VarChar, 50).Value = argParameterName;
                    sqlNewCmd.Parameters.Add("@ParentParameterName", SqlDbType.VarChar, 50).Value = argParentParameterName;
                    sqlNewCmd.Parameters.Add("@ParentValue", SqlDbType.VarChar, 50).Value = argParentValue;
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;
                ddl.DataTextField = "pname";
                ddl.DataValueField = "pvalue";
                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            } 
        }

        /// <summary>
        /// Check-box version of the one-parameter setup binder, with one difference: the first
        /// bound item is removed after binding.
        /// </summary>
        public static void BindCheckBoxListWithConditionViaProcedureSETUP(string argSqlParameter, CheckBoxList chklist)
        {
                       SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand("sp_setup_selectsystemparameter", conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else {

                    sqlNewCmd.Parameters.Add("@ParameterName", SqlDbType.VarChar, 50).Value = argSqlParameter;
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                chklist.DataSource = dt;
                chklist.DataTextField = "pname";
                chklist.DataValueField = "pvalue";
                chklist.DataBind();
                // Removes whichever row the procedure returns first. For example, rows A, B, C
                // leave check boxes B and C. If there are no rows, RemoveAt(0) throws
                // ArgumentOutOfRangeException, which reaches the caller as the wrapped exception,
                // so the procedure must return at least one row.
                chklist.Items.RemoveAt(0);
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Three-parameter check-box binder. Its parameters follow the same null rule as the
        /// matching drop-down overload.
        /// </summary>
        public static void BindCheckBoxListWithConditionViaProcedureSETUP(string argParameterName, string argParentParameterName, string argParentValue, CheckBoxList chklist)
        {
          SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand("sp_setup_selectsystemparameter", conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameterName == null) { }
                else
                {

                    sqlNewCmd.Parameters.Add("@ParameterName", SqlDbType.VarChar, 50).Value = argParameterName;
                    sqlNewCmd.Parameters.Add("@ParentParameterName", SqlDbType.VarChar, 50).Value = argParentParameterName;
                    sqlNewCmd.Parameters.Add("@ParentValue", SqlDbType.VarChar, 50).Value = argParentValue;
                }
               

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                chklist.DataSource = dt;
                chklist.DataTextField = "pname";
                chklist.DataValueField = "pvalue";
                chklist.DataBind();
                // Same removal of the first row as the single-parameter overload, and an empty
                // result throws here in the same way.
                chklist.Items.RemoveAt(0);
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            } 
        }
        /// <summary>
        /// General drop-down binder for any procedure and parameter list. The result must still
        /// provide pname and pvalue columns.
        /// </summary>
        public static void BindDropdownListWithConditionViaProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter, DropDownList ddl)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else { 
                
                foreach (SqlParameter par in argSqlParameter) {

                    sqlNewCmd.Parameters.Add(par);

                } 
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;
                ddl.DataTextField = "pname";
                ddl.DataValueField = "pvalue";
                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        public static void BindDropdownListWithConditionViaProcedure1(string argStoredProcedureName, List<SqlParameter> argSqlParameter, DropDownList ddl)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);

                    }
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;

                // These values are read after Fill, so output parameters set by the procedure show
                // their new values, while input parameters return what the caller put in. An empty
                // alias selects @paramTextField: an alias of "" with a text field of "pname" binds
                // the text to pname, while an alias of "label" binds it to label. A DBNull alias
                // prints as "" and so counts as empty.
                if (sqlNewCmd.Parameters["@paramTextFieldAlias"].Value.ToString() == "")
                {
                    ddl.DataTextField = sqlNewCmd.Parameters["@paramTextField"].Value.ToString();

                }
                else
                {
                    ddl.DataTextField = sqlNewCmd.Parameters["@paramTextFieldAlias"].Value.ToString();

                }

                // The value column comes from @paramValueField in the same way. A name that is not
                // a column of the result makes DataBind throw.
                ddl.DataValueField = sqlNewCmd.Parameters["@paramValueField"].Value.ToString();

                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Binds a check-box list from a procedure that takes no parameters, using the fixed pname
        /// and pvalue columns. Unlike the setup check-box binders, it keeps every item.
        /// </summary>
        public static void BindCheckBoxListWithConditionViaProcedure(string argStoredProcedureName, CheckBoxList chkBoxList)
        {
                        SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;


                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                chkBoxList.DataSource = dt;
                chkBoxList.DataTextField = "pname";
                chkBoxList.DataValueField = "pvalue";
                chkBoxList.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        public static void BindCheckBoxListWithConditionViaProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter, CheckBoxList chkBoxList)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);

                    }
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                chkBoxList.DataSource = dt;
                chkBoxList.DataTextField = sqlNewCmd.Parameters["@paramTextField"].Value.ToString();
                chkBoxList.DataValueField = sqlNewCmd.Parameters["@paramValueField"].Value.ToString();

                chkBoxList.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        public static void BindListBoxWithConditionViaProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter, ListBox lstBox)
        {
                        SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);

                    }
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                lstBox.DataSource = dt;
                lstBox.DataTextField = sqlNewCmd.Parameters["@paramTextField"].Value.ToString();
                lstBox.DataValueField = sqlNewCmd.Parameters["@paramValueField"].Value.ToString();

                lstBox.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        //Select single value from database via store procedure - to be used for database program
        public static string SelectSingleValueViaStoreProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
                      // Returns the first column of the first row as text.
                      SqlConnection conn = ob.Connect();

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { } else { foreach (SqlParameter par in argSqlParameter) { sqlNewCmd.Parameters.Add(par); } }

                // ExecuteScalar needs an open connection and nothing in this method opens one, so
                // the call works only if Connect() returns an open connection. A SQL NULL becomes
                // "" because DBNull.ToString() is empty, but an empty result gives null, and
                // ToString then throws, reaching the caller as the wrapped exception.
                string SelectQuery = sqlNewCmd.ExecuteScalar().ToString();
                sqlNewCmd.Dispose();
                return SelectQuery;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Returns every result set as its own table in the DataSet. A filled DataSet is
        /// disconnected, so it stays usable after the connection is closed.
        /// </summary>
        public static DataSet SelectDataSetViaStoreProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
                       SqlConnection conn = ob.Connect();

            try
            {
                SqlDataAdapter objda = new SqlDataAdapter();
                DataSet dsnew = new DataSet();

                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                objda.SelectCommand = sqlNewCmd;
                // CommandTimeout is in seconds, so 2000 allows about 33 minutes. It takes effect
                // because it is set before Fill runs, whereas the other commands here keep the
                // 30-second default.
                sqlNewCmd.CommandTimeout = 2000;
                objda.Fill(dsnew);

                return dsnew;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Like the DataSet version, but keeps only the first result set and uses the default
        /// timeout.
        /// </summary>
        public static DataTable SelectDataTableViaStoreProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {

           SqlConnection conn = ob.Connect();

            try
            {
                SqlDataAdapter objda = new SqlDataAdapter();
                DataTable dt = new DataTable();

                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                objda.SelectCommand = sqlNewCmd;
                objda.Fill(dt);
                sqlNewCmd.Dispose();

                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        //Select single value from database via store procedure - to be used for database program
        public static double SelectSingleValueViaStoreProcedure(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
            // Returns the procedure's @leaveleft output as a double. This method appends that
            // output parameter after the caller's parameters, so the procedure must declare
            // @leaveleft OUTPUT as a float.
            double queryResult = 0;
           SqlConnection conn = ob.Connect();

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                // A null list means nothing runs at all: no output parameter is added, the
                // procedure is never executed and 0 is returned. An empty list still executes the
                // procedure.
                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }

                    SqlParameter rv = new SqlParameter();
                    rv.ParameterName = "@leaveleft";
                    rv.Direction = ParameterDirection.Output;
                    rv.SqlDbType = SqlDbType.Float;
                    sqlNewCmd.Parameters.Add(rv);

                    sqlNewCmd.ExecuteScalar();
                    queryResult = Convert.ToDouble(rv.Value.ToString());
                }

                sqlNewCmd.Dispose();

                return queryResult;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Collects the vchr_search column of every row into a list, in the order the procedure
        /// returns the rows. NULLs become empty strings, and no rows gives an empty list.
        /// </summary>
        public static List<string> SelectListStringViaStoreProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
            SqlConnection conn = ob.Connect();

            try
            {
                List<string> returnValue = new List<string>();
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }

                // Like ExecuteScalar, ExecuteReader needs the connection to be open already.
                // Closing the connection in the finally block also closes this reader.
                SqlDataReader rdr = sqlNewCmd.ExecuteReader();

                while (rdr.Read())
                {
                    returnValue.Add(rdr["vchr_search"].ToString())  ;
                }

                sqlNewCmd.Dispose();
                return returnValue;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Runs a write procedure and returns the affected-row count from ExecuteNonQuery, which is
        /// -1 when the procedure turns row counts off with SET NOCOUNT ON. Failures reach the
        /// caller as the original exception, without the suffix.
        /// </summary>
        public static int InsertUpdateDeleteViaStoreProcedureParam(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
            SqlConnection conn = ob.Connect();

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }

                int returnValue = sqlNewCmd.ExecuteNonQuery();
                sqlNewCmd.Dispose();
                return returnValue;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        public static string InsertUpdateDeleteViaStoreProcedureParamOutput(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {

            SqlConnection conn = ob.Connect();

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }

                int retvalue = sqlNewCmd.ExecuteNonQuery();

                string value=sqlNewCmd.Parameters["@outid"].Value.ToString();
                sqlNewCmd.Dispose();
                return value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
        }

        public static string returnCode(string paramProcedureName)
        {
            string extract_code = "";
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sql_cmd = new SqlCommand(paramProcedureName, conn);
                sql_cmd.CommandType = CommandType.StoredProcedure;
                SqlParameter outputIdParam = new SqlParameter("@xx", SqlDbType.VarChar, SAVE_TRANSACTION_SP_RETURN_CODE_SIZE);
                outputIdParam.Direction = ParameterDirection.Output;
                sql_cmd.Parameters.Add(outputIdParam);
                sql_cmd.ExecuteNonQuery();
                extract_code = sql_cmd.Parameters["@xx"].Value.ToString();
                sql_cmd.Dispose();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                conn.Close();
            }
            return extract_code;
        }

        /// <summary>
        /// Delegates with a null parameter list, so the procedure runs with no parameters over the
        /// IMConn connection string.
        /// </summary>
        public static SqlDataTable getDataTableViaStoredProcedure(string argStoredProcedureName)
        {
            SqlDataTable myDataTable = DataAccessUtility.getDataTableViaMultiParameterStoredProcedure(argStoredProcedureName, null);
            return myDataTable;
        }

        public static void BindDropdownListWithConditionViaProcedureAlias(string argStoredProcedureName, List<SqlParameter> argSqlParameter, DropDownList ddl)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);

                    }
                }

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;

                if (sqlNewCmd.Parameters["@paramTextFieldAlias"].Value.ToString() == "")
                {
                    ddl.DataTextField = sqlNewCmd.Parameters["@paramTextField"].Value.ToString();
                    
                }
                else
                {
                    ddl.DataTextField = sqlNewCmd.Parameters["@paramTextFieldAlias"].Value.ToString();

                }

                ddl.DataValueField = sqlNewCmd.Parameters["@paramValueField"].Value.ToString();

                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Drop-down binder for a procedure with no parameters, using the fixed pname and pvalue
        /// columns.
        /// </summary>
        public static void BindDropdownListViaProcedure(string argStoredProcedureName, DropDownList ddl)
        {
                        SqlConnection conn = ob.Connect();
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                ddl.DataSource = dt;
                ddl.DataTextField = "pname";
                ddl.DataValueField = "pvalue";
                ddl.DataBind();
                sqlNewCmd.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Puts the single parameter in a new list and delegates. A null argument becomes a list
        /// holding null, and adding null to the command's parameters throws inside the delegate,
        /// where the error is wrapped.
        /// </summary>
        public static SqlDataTable getDataTableViaSingleParameterStoredProcedure(string argStoredProcedureName, SqlParameter argSqlParameter)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();

            myParams.Add(argSqlParameter);
            SqlDataTable myDataTable = DataAccessUtility.getDataTableViaMultiParameterStoredProcedure(argStoredProcedureName, myParams);
            return myDataTable;
        }

        /// <summary>
        /// Reads its connection string from the Fenmeza app setting instead of calling Connect(),
        /// and returns the first result set as a DataTable. Fill opens and closes the connection
        /// itself, so the Close in finally only matters after a failure partway through.
        /// </summary>
        public static DataTable GetStandardDataTableViaStoredProcedure(string argStoredProcedureName, List<SqlParameter> argParameters)
        {
            // AppSettings.Get returns null for a missing key. The connection is then built without
            // a connection string, and the failure surfaces at Fill inside the wrapped exception.
            string connectionstring = ConfigurationManager.AppSettings.Get("Fenmeza");
            SqlConnection conn = new SqlConnection(connectionstring);
            DataTable dt = new DataTable();

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameters == null) { } else
                {
                    foreach (SqlParameter par in argParameters)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                SqlDataAdapter da = new SqlDataAdapter(sqlNewCmd);

                da.Fill(dt);

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");

            }
            finally
            {
                conn.Close();
            }

            return dt;


        }

        /// <summary>
        /// Reads the first result set into the SqlDataTable model: one SqlDataRow per record, and
        /// one SqlDataCell per column holding the column name, the server type name and the value
        /// as trimmed text. It uses the IMConn connection string and opens the connection itself.
        /// </summary>
        public static SqlDataTable getDataTableViaMultiParameterStoredProcedure(string argStoredProcedureName, List<SqlParameter> argParameters)
        {
            SqlDataTable myDataTable = new SqlDataTable();
            myDataTable.DataRows = new List<SqlDataRow>();

            SqlConnection conn;
            // This lookup sits outside the try, so a missing IMConn entry fails with a plain
            // NullReferenceException rather than the suffixed message.
            string sqlConnectInfo = ConfigurationManager.ConnectionStrings["IMConn"].ConnectionString;
            conn = new SqlConnection(sqlConnectInfo);

            #region Sqlconn
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameters == null) { } else
                {
                    foreach (SqlParameter par in argParameters)
                    {
                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                conn.Open();
                SqlDataReader queryResult = sqlNewCmd.ExecuteReader();
                while (queryResult.Read())
                {
                    SqlDataRow myRow = new SqlDataRow();
                    myRow.DataCells = new List<SqlDataCell>();
                    for (int cellCounter = 0; cellCounter < queryResult.FieldCount; cellCounter++)
                    {
                        SqlDataCell myCell = new SqlDataCell();
                        myCell.ColumnName = queryResult.GetName(cellCounter);
                        myCell.DataType = queryResult.GetDataTypeName(cellCounter);

                        // How a NULL is filled depends on the type name: int and decimal become
                        // "0", while nvarchar and every other type become "". A NULL bigint
                        // therefore reads as "", which parseDataCellValueToInt still turns into 0.
                        if (queryResult.IsDBNull(cellCounter))
                        {
                            switch (myCell.DataType)
                            {
                                case "int":
                                    myCell.Value = "0";
                                    break;
                                case "decimal":
                                    myCell.Value = "0";
                                    break;
                                case "nvarchar":
                                    myCell.Value = "";
                                    break;
                                default:
                                    myCell.Value = "";
                                    break;
                            }
                        }
                        else
                        {
                            // Non-NULL values go through ToString and Trim. For example, a
                            // char(10) holding "AB" padded with spaces becomes "AB", and dates and
                            // numbers take the current culture's format.
                            myCell.Value = queryResult.GetValue(cellCounter).ToString().Trim();
                        }
                        myRow.DataCells.Add(myCell);
                    }
                    myDataTable.DataRows.Add(myRow);
                }
                // Only the first result set is read; any later ones are ignored.
                queryResult.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }

            finally
            {
                conn.Close();
            }
            #endregion

            return myDataTable;

        }

        /// <summary>
        /// Single-parameter shortcut for the output-parameter call below; it returns the same
        /// trimmed text.
        /// </summary>
        public static string performSingleParameterNonQueryStoredProcedureWithOutputParameter(string argStoredProcedureName, SqlParameter argSqlParameter)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();

            myParams.Add(argSqlParameter);
            return DataAccessUtility.performMultiParameterNonQueryStoredProcedureWithOutputParameter(argStoredProcedureName, myParams);
        }

        public static string performMultiParameterNonQueryStoredProcedureWithOutputParameter(string argStoredProcedureName, List<SqlParameter> argParameters)
        {
            string returnValue = string.Empty;
            SqlParameter returnValueParameter = new SqlParameter();
            returnValueParameter.ParameterName = "@return_value";
            returnValueParameter.SqlDbType = SqlDbType.NVarChar;
            returnValueParameter.Value = "";
            returnValueParameter.Size = 2000;
            returnValueParameter.Direction= ParameterDirection.Output;

           SqlConnection conn;
            string connectionstring = ConfigurationManager.AppSettings.Get("Fenmeza");
            conn = new SqlConnection(connectionstring);
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameters == null) { }
                else
                {
                    foreach (SqlParameter par in argParameters)
                    {
                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                sqlNewCmd.Parameters.Add(returnValueParameter);
                conn.Open();
                sqlNewCmd.ExecuteNonQuery();
                // The value is read once ExecuteNonQuery returns and is then trimmed, so an output
                // of " OK " gives "OK" and a NULL output gives "".
                returnValue = returnValueParameter.Value.ToString().Trim();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                conn.Close();
            }

            return returnValue;

        }

        public static string performSingleParameterNonQueryStoredProcedureWithReturnValue(string argStoredProcedureName, SqlParameter argSqlParameter)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();

            myParams.Add(argSqlParameter);
            return DataAccessUtility.performMultiParameterNonQueryStoredProcedureWithReturnValue(argStoredProcedureName, myParams);
        }

        /// <summary>
        /// Same as the output-parameter version, except the extra parameter has ReturnValue
        /// direction. It therefore receives the integer from the procedure's RETURN statement
        /// whatever its name, so RETURN 1 comes back as "1", and the procedure declares no matching
        /// parameter.
        /// </summary>
        public static string performMultiParameterNonQueryStoredProcedureWithReturnValue(string argStoredProcedureName, List<SqlParameter> argParameters)
        {
            string returnValue = string.Empty;
            SqlParameter returnValueParameter = new SqlParameter();
            returnValueParameter.ParameterName = "@return_value";
            returnValueParameter.SqlDbType = SqlDbType.NVarChar;
            returnValueParameter.Value = "";
            returnValueParameter.Size = 2000;
            returnValueParameter.Direction = ParameterDirection.ReturnValue;

                        SqlConnection conn;
            string connectionstring = ConfigurationManager.AppSettings.Get("Fenmeza");
            conn = new SqlConnection(connectionstring);
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameters == null) { }
                else
                {
                    foreach (SqlParameter par in argParameters)
                    {
                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                sqlNewCmd.Parameters.Add(returnValueParameter);
                conn.Open();
                sqlNewCmd.ExecuteNonQuery();
                returnValue = returnValueParameter.Value.ToString().Trim();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                conn.Close();
            }

            return returnValue;

        }

        /// <summary>
        /// Single-parameter shortcut that returns nothing.
        /// </summary>
        public static void performSingleParameterNonQueryStoredProcedure(string argStoredProcedureName, SqlParameter argSqlParameter)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();

            myParams.Add(argSqlParameter);
            DataAccessUtility.performMultiParameterNonQueryStoredProcedure(argStoredProcedureName, myParams);
        }

        /// <summary>
        /// Executes a write procedure on the Fenmeza connection and discards the row count. Any
        /// output values stay on the caller's own SqlParameter objects, which are the ones attached
        /// to the command.
        /// </summary>
        public static void performMultiParameterNonQueryStoredProcedure(string argStoredProcedureName, List<SqlParameter> argParameters)
        {
            SqlConnection conn;
            string sqlConnectInfo = ConfigurationManager.AppSettings.Get("Fenmeza");
            conn = new SqlConnection(sqlConnectInfo);

            #region sqlconn
            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argParameters == null) { } else
                {
                    foreach (SqlParameter par in argParameters)
                    {
                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                conn.Open();
                sqlNewCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            { throw ex; }
            finally
            {
                conn.Close();
            }
            #endregion
        }

        /// <summary>
        /// Maps each SqlDataRow to a Web Forms TableRow and each cell's text value to a TableCell,
        /// keeping row and column order; column names and types are dropped. A table with no rows
        /// gives an empty list.
        /// </summary>
        public static List<TableRow> convertSqlDataTableToListOfTableRows(SqlDataTable argSqlDataTable)
        {

            List<TableRow> myCollection = new List<TableRow>();
            foreach (SqlDataRow sqlTableRow in argSqlDataTable.DataRows)
            {
                TableRow myRow = new TableRow();
                foreach (SqlDataCell myCell in sqlTableRow.DataCells)
                {
                    TableCell myDataCell = new TableCell();
                    myDataCell.Text = myCell.Value;
                    myRow.Cells.Add(myDataCell);
                }
                myCollection.Add(myRow);
            }
            return myCollection;
        }

        /// <summary>
        /// Returns row 0, cell 0. On an empty table the List indexer throws
        /// ArgumentOutOfRangeException, so callers check DataRows.Count first.
        /// </summary>
        public static SqlDataCell getFirstCellFromSqlDataTable(SqlDataTable argTable)
        {
            return argTable.DataRows[0].DataCells[0];
        }

        public static SqlDataCell getLastCellFromSqlDataTable(SqlDataTable argTable)
        {
            int rowCount = argTable.DataRows.Count;
            int lastRow = rowCount - 1;
            // The column count comes from the first row. The reader methods here give every row
            // FieldCount cells, so that count holds for the last row too. With 3 rows of 4 cells
            // the result is row 2, cell 3, and an empty table throws at DataRows[0].
            int numCells = argTable.DataRows[0].DataCells.Count;
            int lastColumn = numCells - 1;
            return argTable.DataRows[lastRow].DataCells[lastColumn];
        }

        public static bool testMultiParameterStoredProcedureSucess(string argStoredProcedureName, List<SqlParameter> argSqlParameters)
        {
            bool success = false;
            SqlParameter returnValueParameter = new SqlParameter("@returncode", SqlDbType.Bit);
            returnValueParameter.Direction = ParameterDirection.Output;
            argSqlParameters.Add(returnValueParameter);
                        // This call sits outside the try, so its errors reach the caller directly;
                        // only the parse below is inside the try.
                        DataAccessUtility.performMultiParameterNonQueryStoredProcedureWithOutputParameter(argStoredProcedureName, argSqlParameters);
            try
            {
                // A Bit prints as "True" or "False", which bool.Parse accepts. A NULL @returncode
                // prints as "", and bool.Parse then throws a FormatException that is rethrown as
                // it is.
                success = bool.Parse(returnValueParameter.Value.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return success;
        }

        public static bool testSingleParameterStoredProcedureSucess(string argStoredProcedureName, SqlParameter argSqlParameter)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();
            myParams.Add(argSqlParameter);
            return DataAccessUtility.testMultiParameterStoredProcedureSucess(argStoredProcedureName, myParams);
        }

        public static SqlDataTable getDataTableFromDB2DatabaseViaQuery(string argQuery)
        {
            SqlDataTable rTable = new SqlDataTable();

            return rTable;
        }

        /// <summary>
        /// Loads a delimited text file into a DataTable through the Jet OLE DB text driver, with
        /// the file's folder as the data source and the file name as the table. Returns null when
        /// the file does not exist.
        /// </summary>
        public static DataTable parseCsvFileToDataTableObject(string argFilePathToCsvFile)
        {
            if (!File.Exists(argFilePathToCsvFile)) return null;
            string fullPath = Path.GetFullPath(argFilePathToCsvFile);
            string fileName = Path.GetFileName(fullPath);
            string dir = Path.GetDirectoryName(fullPath);
            // HDR=No makes the first line data rather than headers, so the columns get default
            // names such as F1 and F2.
            string strConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" +
            dir + "\\\";Extended Properties=\"text;HDR=No;FMT=Delimited\"";

            // The brackets let a file name with spaces or dots act as a table name, so "sales
            // data.csv" becomes [sales data.csv].
            string strSql = "SELECT * FROM [" + fileName + "]";
            DataTable myDataTable = new DataTable();
            OleDbDataAdapter myOleDbDataAdapter = new OleDbDataAdapter(strSql, strConnection);
            try
            {
                myOleDbDataAdapter.Fill(myDataTable);
            }
            catch (Exception ex)
            { throw ex; }
            myOleDbDataAdapter.Dispose();

            return myDataTable;
        }

        public static SqlDataTable performFreeFormQuery(string argConnectionString, string argQueryString, List<SqlParameter> argParameterList)
        {
                        SqlDataTable myDataTable = new SqlDataTable();
            myDataTable.DataRows = new List<SqlDataRow>();
            SqlConnection myConnection = new SqlConnection(argConnectionString);

            try
            {
                SqlCommand sqlNewCmd = new SqlCommand(argQueryString, myConnection);
                sqlNewCmd.CommandType = CommandType.Text;

                if (argParameterList == null) { } else
                {
                    foreach (SqlParameter par in argParameterList)
                    {
                        sqlNewCmd.Parameters.Add(par);
                    }
                }
                myConnection.Open();
                SqlDataReader queryResult = sqlNewCmd.ExecuteReader();
                while (queryResult.Read())
                {
                    SqlDataRow myRow = new SqlDataRow();
                    myRow.DataCells = new List<SqlDataCell>();
                    for (int cellCounter = 0; cellCounter < queryResult.FieldCount; cellCounter++)
                    {
                        SqlDataCell myCell = new SqlDataCell();
                        myCell.ColumnName = queryResult.GetName(cellCounter);
                        myCell.DataType = queryResult.GetDataTypeName(cellCounter);

                        if (queryResult.IsDBNull(cellCounter))
                        {
                            myCell.Value = string.Empty;
                        }
                        else
                        {
                            myCell.Value = queryResult.GetValue(cellCounter).ToString().Trim();
                        }
                        myRow.DataCells.Add(myCell);
                    }
                    myDataTable.DataRows.Add(myRow);
                }
                queryResult.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            finally
            {
                myConnection.Close();
            }
            return myDataTable;
        }

        /// <summary>
        /// Turns a cell's text into an int and never throws on bad text. Blank or whitespace gives
        /// 0, and whole numbers parse directly, so " 42 " gives 42 because int.Parse accepts
        /// surrounding spaces. Decimals fall back to decimal.Parse and are cut toward zero: "12.7"
        /// gives 12 and "-3.9" gives -3. Anything else gives 0, including a decimal outside the int
        /// range, whose OverflowException is caught too. A null argument throws at Trim.
        /// </summary>
        public static int parseDataCellValueToInt(string argCellValue)
        {
            int intValue = 0;
            if (argCellValue.Trim() == string.Empty)
            {
                intValue = 0;
            }
            else
            {
                try
                {
                    intValue = int.Parse(argCellValue);
                }
                catch (Exception ex)
                {
                    try
                    {
                        intValue = (int)decimal.Parse(argCellValue);
                    }
                    catch (Exception ex2)
                    {
                        intValue = 0;
                    }
                }
            }
            return intValue;
        }

        /// <summary>
        /// Blank text and anything float.Parse rejects both give 0, so a real 0 and a bad value
        /// look the same to the caller. Parsing follows the current culture's separators.
        /// </summary>
        public static float parseDataCellValueToFloat(string argCellValue)
        {
            float floatValue = 0;
            if (argCellValue.Trim() == string.Empty)
            {
                floatValue = 0;
            }
            else
            {
                try
                {
                    floatValue = float.Parse(argCellValue);
                }
                catch (Exception ex)
                {
                    floatValue = 0;
                }
            }
            return floatValue;
        }

        /// <summary>
        /// Parses the text as a decimal and rounds it to two places with decimal.Round's default
        /// banker's rounding, so 2.345 becomes 2.34 and 2.355 becomes 2.36. Blank or unparseable
        /// text gives 0.
        /// </summary>
        public static decimal parseDataCellValueDecimal(string argCellValue)
        {
            decimal decimalValue = new decimal();
            if (argCellValue.Trim() == string.Empty)
            {
                decimalValue = 0;
            }
            else
            {
                try
                {
                    decimalValue = decimal.Parse(argCellValue);
                    decimalValue = decimal.Round(decimalValue, 2);

                }
                catch (Exception ex)
                {
                    decimalValue = 0;
                }
            }
            return decimalValue;
        }

        #region Pro-forma Enclosure constants
        public static string CurrentUser
        {
            get
            {
                return HttpContext.Current.User.Identity.Name.ToUpper();

            }
        }

        /// <summary>
        /// The contact getters read appSettings on every call and return null when a key is
        /// missing.
        /// </summary>
        public static string TechExpertFullName()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertFullName");
        }

        public static string TechExpertPhone()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertPhone");
        }

        public static string TechExpertEmail()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertEmail");
        }

        public static string TechExpertCorpIDPrimary()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertCorpID");
        }
        public static string TechExpertCorpIDSecondary()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertCorpID2");
        }
        public static string TechExpertCorpIDTertiary()
        {
            return ConfigurationManager.AppSettings.Get("TechExpertCorpID3");
        }

        /// <summary>
        /// Builds the help sentence from three settings. A missing setting joins in as an empty
        /// string, which leaves gaps such as "via email at  or via phone".
        /// </summary>
        public static string TechExpertContactStatement()
        {
            return "For assistance: Please contact this application's technical expert, " + TechExpertFullName() + " either via email at " + TechExpertEmail() + " or via phone at " + TechExpertPhone() + ".";
        }
        #endregion

        #region GIS target area constants
        /// <summary>
        /// Both GIS getters return the configured value unchanged, or null when the key is absent.
        /// </summary>
        public static string GisTargetEditLink()
        {
            return ConfigurationManager.AppSettings.Get("GisTargetEditLink");
        }
        
        public static string GisTargetViewLink()
        {
            return ConfigurationManager.AppSettings.Get("GisTargetViewLink");
        }
        #endregion

        private const int SAVE_TRANSACTION_SP_RETURN_CODE_SIZE = 36;

        /// <summary>
        /// Autocomplete source that makes one "name,id" string per row, in the order the procedure
        /// returns them. Like the other reader methods that use Connect(), it needs that connection
        /// to be open already.
        /// </summary>
        public static List<string> SelectListStringViaStoreProcedureParamAutocomplete(string argStoredProcedureName, List<SqlParameter> argSqlParameter)
        {
            SqlConnection conn = ob.Connect();
            try
            {
                List<string> returnValue = new List<string>();
                SqlCommand sqlNewCmd = new SqlCommand(argStoredProcedureName, conn);
                sqlNewCmd.CommandType = CommandType.StoredProcedure;

                if (argSqlParameter == null) { }
                else
                {

                    foreach (SqlParameter par in argSqlParameter)
                    {

                        sqlNewCmd.Parameters.Add(par);
                    }
                }

                SqlDataReader rdr = sqlNewCmd.ExecuteReader();

                while (rdr.Read())
                {
                    // Uses the vchr_product_name and pk_int_productid columns, so name Bolt with
                    // id 17 gives "Bolt,17". A comma inside the name is kept as it is, so a
                    // consumer splits on the last comma to get the id back.
                    returnValue.Add(String.Format("{0},{1}",rdr["vchr_product_name"],rdr["pk_int_productid"]));
                }

                sqlNewCmd.Dispose();
                return returnValue;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
        }

    }
}
