using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using GenClassLibrary;
using DataAccess;


namespace ConvertApp
{
    public partial class BatchUpload : System.Web.UI.Page
    {
        /// <summary>
        /// Supplies a connection through Connect; the one instance serves every method on the page.
        /// </summary>
        GenClass obj = new GenClass();
        /// <summary>
        /// Reassigned by each Bind method, which closes it in its own finally block.
        /// </summary>
        SqlConnection con;
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only on the first request, so a postback does not rebind the lists and lose the
            // user's selections.
            if (!Page.IsPostBack)
            {
                // Placeholder with value "0". BindBusinessProcess replaces this list right after
                // and re-adds its own placeholder, while the program list keeps this one until
                // BindProgram runs.
                DropDownListBusProc.Items.Insert(0, new ListItem("-Select-", "0"));
                DropDownListProg.Items.Insert(0, new ListItem("-Select-", "0"));
                BindBusinessProcess();
                BindMasterBusinessProc();

            }
        }
        /// <summary>
        /// Processes all posted files on one connection. Any exception, including those rethrown by
        /// the Bind methods, ends in lblSuccess rather than propagating, and the connection is
        /// closed in finally.
        /// </summary>
        protected void Browse_Click(object sender, EventArgs e)
        {
            SqlConnection con = null; //this upload's own connection: the Bind methods open and close the field
            try
            {
                con = obj.Connect();
                String strprogname = "";
                String strBustype = "";

                // The SQL type list is loaded once and used to classify the lines of every file;
                // its row order decides which prefix is tried first.
                SqlCommand cmdsqltype = new SqlCommand("SP_SelectSql_Type", con);
                cmdsqltype.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adapter = new SqlDataAdapter(cmdsqltype);
                DataSet ds = new DataSet();
                adapter.Fill(ds);

                // The folder comes from the client path of the first posted file only, and it
                // serves as the business process for every file in the batch. Example:
                // C:\Scripts\Sales\a.sql gives the directory C:\Scripts\Sales and the parts C:,
                // Scripts, Sales.
                String[] folderofFiles = System.IO.Path.GetDirectoryName(FileUpload1.PostedFile.FileName).Split(new char[] { '\\', '\\' });
             
                // Takes the last folder name, Sales in the example. A root such as C:\ splits into
                // "C:" and an empty part, so the drive name is used. A bare file name gives an
                // empty directory and a single empty part, so the folder is empty and the loop
                // below falls back to the logical-group dropdown.
                String file_folder = (folderofFiles.Length == 2 && folderofFiles[1].Length == 0 ? folderofFiles[0] : folderofFiles[folderofFiles.Length - 1]);
                foreach (HttpPostedFile file in FileUpload1.PostedFiles)
                {
                    // Per-file state: sqlno counts statements started in this file, sqlstate is 0
                    // between statements and 1 inside a statement whose lines have not yet ended
                    // in ';', and i is the 1-based line number.
                    int sqlno = 0;
                    int sqlnoval = 0;
                    int sqlstate = 0;
                    int i = 0;
                    string line;
                    string sqlfl = "";
                    string strtype_name = "";
                    string strprogramtext = "";
                    var found = false;
                    var insertTable = false;
                    strprogname = "";
                    StreamReader file1 = new StreamReader(file.InputStream);

                    //-------------- 1. code to check script name for a program.
                    while ((line = file1.ReadLine()) != null)
                    {

                        // Matches four casings of the label plus a colon, and the first such line
                        // wins. Split(':')[1] keeps only the text between the first and second
                        // colon, e.g. "-- Script Name : #LOAD_SALES.sql" gives " #LOAD_SALES.sql".
                        if ((line.Contains("Script Name") || line.Contains("Script name") || line.Contains("SCRIPT NAME") || line.Contains("script name")) && line.Contains(":"))
                        {
                            strprogname = line.Split(':')[1];
                            break;
                        }
                    }
                    // All spaces and '#' are removed, so the example becomes "LOAD_SALES.sql";
                    // with no matching line the name stays empty.
                    strprogname = strprogname.Replace(" ", "");
                    strprogname = strprogname.Replace("#", "");

                    // Rewinds for the second pass. DiscardBufferedData is needed because the
                    // reader still holds buffered text from the first pass and would return that
                    // instead of restarting at the top. This needs a seekable upload stream.
                    file1.BaseStream.Position = 0;
                    file1.DiscardBufferedData();

                    //------------- 2.Code for  breaking data stream into lines
                    while ((line = file1.ReadLine()) != null)
                    {
                        found = false;
                        // One stored-procedure call per line, so a file of N lines issues N
                        // inserts in this loop.
                        SqlCommand cmdsp0 = new SqlCommand("SP_Insertlevel1", con);
                        cmdsp0.CommandType = System.Data.CommandType.StoredProcedure;
                        // When present, the folder overrides the logical-group dropdown; the value
                        // is the same for every line of every file.
                        if (file_folder != "")
                        {
                            strBustype = file_folder;
                        }
                        else
                        {
                            strBustype = DropDownListlogicalgrp.SelectedValue;
                        }
                        cmdsp0.Parameters.AddWithValue("@business_process", strBustype.Trim());
                        i = i + 1;

                        strprogramtext = line;
                        // Only the stored text is rewritten, and every "SEL " in the line is
                        // replaced, not just a leading one; the classification below still reads
                        // the original line.
                        if (line.Contains("SEL "))
                        {
                            strprogramtext = strprogramtext.Replace("SEL ", "SELECT ");//replcaing SEL eith SELECT
                        }
                        cmdsp0.Parameters.AddWithValue("@program_name", strprogname.Trim());
                        cmdsp0.Parameters.AddWithValue("@line_num", i);
                        cmdsp0.Parameters.AddWithValue("@program_text", strprogramtext);

                        //------------- 3.code for to check sql type condition
                        foreach (DataTable table1 in ds.Tables)
                        {
                            // Rows are tried in order, and found stops further matching once a row
                            // has handled the line, so the first matching type wins.
                            foreach (DataRow row in table1.Rows)
                            {
                                if (found != true)
                                {
                                    // Outside a statement, the line starts a new one if its
                                    // trimmed, upper-cased text begins with this row's sql_type.
                                    if (sqlstate == 0)
                                    {
                                        // A tab after INSERT becomes a space only in the copy used
                                        // for matching. Because line itself is reassigned, the
                                        // change holds for the remaining rows too.
                                        if (line.StartsWith("INSERT\t"))
                                        {
                                            line = line.Replace("INSERT\t", "INSERT ");
                                        }
                                        if (line.ToUpper().Trim().StartsWith(row["sql_type"].ToString().ToUpper()))
                                        {
                                            // All three branches store the same upper-cased,
                                            // trimmed type name.
                                            if (line.ToUpper().Trim().Contains("INSERT "))
                                            {
                                                if (line.ToUpper().Trim().Contains("SELECT "))
                                                {
                                                    strtype_name = row["sql_type"].ToString().ToUpper().Trim();
                                                }
                                                else
                                                {
                                                    strtype_name = row["sql_type"].ToString().ToUpper().Trim();
                                                    insertTable = true;
                                                }
                                            }
                                            else
                                            {
                                                strtype_name = row["sql_type"].ToString().ToUpper().Trim();
                                            }

                                            // Trace with INSERT among the types: "INSERT INTO t"
                                            // sets Y, sqlno 1 and state 1. The next line, "SELECT
                                            // a FROM b;", takes the state-1 branch and stays Y
                                            // under the same number and type, and its ';' returns
                                            // the state to 0.
                                            sqlstate = 1;
                                            sqlfl = "Y";
                                            sqlno = sqlno + 1;
                                            // A statement that ends on its own line closes at
                                            // once, so the next line is checked for a new
                                            // statement.
                                            if (line.Trim().EndsWith(";"))
                                            {
                                                sqlstate = 0;
                                            }
                                            found = true;
                                        }
                                        else
                                        {
                                            // Set for each row that fails to match; a later
                                            // matching row overwrites it. strtype_name and sqlno
                                            // are not reset, so a non-SQL line is stored with the
                                            // previous statement's number and type.
                                            sqlfl = "N";
                                            sqlnoval = 0;
                                        }

                                    }
                                    else if (sqlstate == 1)
                                    {
                                        // A continuation line of an open statement is counted as
                                        // SQL on the first row checked, whatever its text, until a
                                        // line ending in ';' closes the statement.
                                        sqlfl = "Y";
                                        if (line.Trim().EndsWith(";"))
                                        {
                                            sqlstate = 0;
                                            insertTable = false;
                                        }
                                        found = true;
                                    }
                                }

                            }
                        }
                        //------------------ 4.  Code to insert values into table                       
                        cmdsp0.Parameters.AddWithValue("@sql_fl", sqlfl);
                        // If the type table has no rows, no branch runs and sql_fl keeps its
                        // previous value, initially the empty string.
                        cmdsp0.Parameters.AddWithValue("@sql_no", sqlno);
                        cmdsp0.Parameters.AddWithValue("@sqlnoval", sqlnoval);
                        cmdsp0.Parameters.AddWithValue("@sql_type", strtype_name);
                        int m = cmdsp0.ExecuteNonQuery();
                    }/*end of file reader while*/

                    //--------------------------- 5. Code to update level1 with SQL TYpe------------------------------
                    SqlCommand cmdsp2 = new SqlCommand("SP_UPDlevel1_SQLTYPE", con);
                    cmdsp2.CommandType = System.Data.CommandType.StoredProcedure;
                    cmdsp2.Parameters.AddWithValue("@business_process", strBustype.Trim());
                    cmdsp2.Parameters.AddWithValue("@program_name", strprogname.Trim());
                    // Runs once per file after all its lines are stored, for the same business
                    // process and program name.
                    int k = cmdsp2.ExecuteNonQuery();

                    // Reads back this file's stored lines, which feed the comment stripping and
                    // reference insert below.
                    SqlCommand sqlCmdlink = new SqlCommand("SP_SelectLevel0", con);
                    sqlCmdlink.CommandType = CommandType.StoredProcedure;
                    sqlCmdlink.Parameters.AddWithValue("@business_process", strBustype.Trim());
                    sqlCmdlink.Parameters.AddWithValue("@program_name", strprogname.Trim());
                    SqlDataAdapter adapterlink = new SqlDataAdapter(sqlCmdlink);
                    DataSet dslink = new DataSet();
                    adapterlink.Fill(dslink);
                    //------------------------6. Code for INSERTING into Reference Table------------------
                    foreach (DataTable table1 in dslink.Tables)
                    {
                        var commentStart = false;
                        foreach (DataRow row in table1.Rows)
                        {
                            var skipLine = false;
                            //--------- 7. code for removing the comments which start with '--' and  '/*' ----
                            Regex regex = new Regex("--.*?$", RegexOptions.Multiline);
                            var stringresult = regex.Replace(row["program_text"].ToString().Trim(), "");//used to replace all the single line comments
                            //used to replace multiple line comments
                            if (!skipLine)
                            {
                                if (stringresult.Contains("/*"))
                                {
                                    if (!stringresult.Contains("*/"))
                                    {
                                        commentStart = true;
                                    }
                                    else
                                    {
                                        commentStart = false;
                                    }
                                    stringresult = stringresult.Substring(0, stringresult.IndexOf("/*")) + (commentStart ? "" : stringresult.Substring(stringresult.IndexOf("*/") + 2));

                                }
                                else if (commentStart)
                                {
                                    if (stringresult.Contains("*/"))
                                    {
                                        stringresult = stringresult.Substring(stringresult.IndexOf("*/") + 2);
                                        skipLine = true;
                                        commentStart = false;
                                    }
                                    else
                                    {
                                        stringresult = "";
                                    }
                                }
                                else
                                {
                                    //nothing for now as program contains only single line comments or no comments
                                }
                            }
                            //------------------------- 8. inserting values of Level1 into Reference Level1 table---------------
                            SqlCommand sqlcmdins = new SqlCommand("SP_InsertRefnlevel1", con);
                            // Every stored line gets a reference row, even when comment removal
                            // leaves empty text. The sql columns are copied from the read-back
                            // row, not from the classification variables.
                            sqlcmdins.CommandType = CommandType.StoredProcedure;
                            sqlcmdins.Parameters.AddWithValue("@lvl1_business_process", row["business_process"].ToString().Trim());
                            sqlcmdins.Parameters.AddWithValue("@lvl1_program_name", row["program_name"].ToString().Trim());
                            sqlcmdins.Parameters.AddWithValue("@lvl1_line_num", row["line_num"].ToString().Trim());
                            sqlcmdins.Parameters.AddWithValue("@lvl1_program_text", stringresult);
                            sqlcmdins.Parameters.AddWithValue("@sql_no", row["sql_no"].ToString());
                            sqlcmdins.Parameters.AddWithValue("@sql_fl", row["sql_fl"].ToString());
                            sqlcmdins.Parameters.AddWithValue("@sql_type", row["sql_type"].ToString());
                            int ok = sqlcmdins.ExecuteNonQuery();
                        }
                    }                   
                }//end of for(Numbers of file Uploaded)
                // Rebinds with the new data and selects the business process of the last line
                // processed, or the placeholder if that value is not listed.
                BindBusinessProcess();
                if (DropDownListBusProc.Items.FindByValue(strBustype) != null)
                {
                    DropDownListBusProc.SelectedValue = strBustype;
                }
                else { DropDownListBusProc.SelectedValue = "0"; }
                // Loads programs for the selected business process. The program name already has
                // no spaces, so the Replace below changes nothing.
                BindProgram();
                if (DropDownListProg.Items.FindByValue(strprogname.Replace(" ", "")) != null)
                {
                    DropDownListProg.SelectedValue = strprogname.Replace(" ", "");
                }
                else { DropDownListProg.SelectedValue = "0"; }
                BindGrid();
                // Counts the posted files, not the files that produced rows.
                lblSuccess.Text = String.Format("{0} files have been converted successfully.", FileUpload1.PostedFiles.Count);
            }
            catch (Exception ex)
            {
                lblSuccess.Text = ex.Message;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }

        }

        /// <summary>
        /// Fills the business-process list from SP_Select_BP. DataBind replaces the existing items,
        /// so the "-Select-" placeholder is inserted again afterwards, and an empty result leaves
        /// only the placeholder.
        /// </summary>
        private void BindBusinessProcess()
        {
            try
            {
                con = obj.Connect();
                SqlCommand sqlCmd1 = new SqlCommand("SP_Select_BP", con);
                sqlCmd1.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd1);
                DataTable dt1 = new DataTable();
                adapter.Fill(dt1);
                if (dt1.Rows.Count > 0)
                {
                    DropDownListBusProc.DataSource = dt1;
                    DropDownListBusProc.DataTextField = "lvl1_business_process";
                    DropDownListBusProc.DataValueField = "lvl1_business_process";
                    DropDownListBusProc.DataBind();
                    DropDownListBusProc.Items.Insert(0, new ListItem("-Select-", "0"));
                }
                else
                {
                    DropDownListBusProc.Items.Clear();
                    DropDownListBusProc.Items.Insert(0, new ListItem("-Select-", "0"));
                }
            }
            catch (Exception ex)
            {
                // Rethrown to the caller. From Browse_Click it ends in lblSuccess; from Page_Load
                // it is not caught in this page.
                throw ex;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }
        /// <summary>
        /// Loads program names for the selected business process, which is "0" while the
        /// placeholder is selected. The placeholder is added only when no programs come back;
        /// otherwise the list holds just the returned names.
        /// </summary>
        private void BindProgram()
        {
            try
            {
                con = obj.Connect();
                SqlCommand sqlCmd2 = new SqlCommand("SP_Select_PRG_NM", con);
                sqlCmd2.CommandType = CommandType.StoredProcedure;
                sqlCmd2.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd2);
                DataTable dt2 = new DataTable();
                adapter.Fill(dt2);
                if (dt2.Rows.Count > 0)
                {
                    DropDownListProg.DataSource = dt2;
                    DropDownListProg.DataTextField = "lvl1_program_name";
                    DropDownListProg.DataValueField = "lvl1_program_name";
                    DropDownListProg.DataBind();
                }
                else
                {
                    DropDownListProg.Items.Clear();
                    DropDownListProg.Items.Insert(0, new ListItem("-Select-", "0"));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        protected void DropDownListBusProc_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindProgram();
        }

        /// <summary>
        /// Fills the grid with the stored lines for the selected business process and program,
        /// queried through DataAccessUtility. An empty first table binds null, so the grid renders
        /// no rows.
        /// </summary>
        private void BindGrid()
        {
            try
            {
                con = obj.Connect();

                DataSet ds1 = new DataSet();
                List<SqlParameter> p1 = new List<SqlParameter>();
                p1.Add(new SqlParameter("@business_process", DropDownListBusProc.SelectedValue.Trim()));
                p1.Add(new SqlParameter("@program_name", DropDownListProg.SelectedValue.Trim()));
                ds1 = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_Select_LVL1_CODE", p1);
                if (ds1.Tables[0].Rows.Count == 0)
                {

                    GridView1.DataSource = null;
                }
                else
                {
                    GridView1.DataSource = ds1;
                }
                GridView1.DataBind();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Refreshes the grid for the current dropdown selections.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            BindGrid();
        }

        //utility function returning the text that follows a value
        public static string TextFollowing(string searchTxt, string value)
        {
            // Returns null when either argument is null or empty or when value is absent.
            // Otherwise it returns the text after the first match, e.g. ("Script Name: X", ":")
            // gives " X", and a value at the very end gives an empty string.
            if (!string.IsNullOrEmpty(searchTxt) && !string.IsNullOrEmpty(value))
            {
                int valueIdx = searchTxt.IndexOf(value);
                if (-1 < valueIdx)
                {
                    int startIdx = valueIdx + value.Length;
                    if (startIdx <= searchTxt.Length)
                    {
                        return searchTxt.Substring(startIdx);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Master Business Process Upload List
        /// </summary>
        private void BindMasterBusinessProc()
        {
            try
            {
                con = obj.Connect();
                SqlCommand sqlCmd = new SqlCommand("SP_Select_LogicalGrp", con);
                sqlCmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adapter = new SqlDataAdapter(sqlCmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                // An empty result leaves the logical-group list as it was, with no placeholder
                // added. Its selection is the fallback business process in Browse_Click.
                if (dt.Rows.Count > 0)
                {
                    DropDownListlogicalgrp.DataSource = dt;
                    DropDownListlogicalgrp.DataTextField = "Name";
                    DropDownListlogicalgrp.DataValueField = "Name";
                    DropDownListlogicalgrp.DataBind();
                }
                else
                {

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == System.Data.ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }
    }
}
