/*
 * Reads program statements, splits their columns and tables into entries, and stores rewritten
 * statements line by line, all through SqlClient stored procedures. Choosing a business process
 * fills the program list. Choosing a program sets Button1 from the stored status and rebinds the
 * grid. Button1 runs SP_DELETE_Level2, then calls AddColumn, AddTables and AddLevel2 in that order
 * for each group row, then calls BindGrid. AddLevel2 carries each statement as upper-cased text
 * joined with '~ ' between its source lines, so splitting on '~' gives one row per line again.
 * Most helpers put the connection from GenClass.Connect into the shared con field and close it in
 * a finally block.
 */
using DataAccess;
using GenClassLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace ConvertApp
{
    public partial class ConvertLevel2 : System.Web.UI.Page
    {
        /// <summary>
        /// A new page object is built for every request, so each request also gets its own GenClass
        /// instance. Its Connect() supplies the connection for every database step on this page.
        /// </summary>
        GenClass obj = new GenClass();
        /// <summary>
        /// This is a shared connection field. Each helper that assigns it drops whatever connection
        /// it held before. A helper therefore must not expect a connection opened by another helper
        /// to still be in con after calling it.
        /// </summary>
        SqlConnection con;

        /// <summary>
        /// Binding happens only on the first request. Postbacks skip it, so the lists are not
        /// rebuilt before the selection-change handlers read SelectedValue.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            
            if (!Page.IsPostBack)
            {
                
                // Puts a '-Select All-' entry with value '0' at the top of the program list. While
                // it stays selected, '0' is what BindGrid, Button1_Click and ChkCodeConvertSts
                // send as @program_name.
                DropDownListProg.Items.Insert(0, new ListItem("-Select All-", "0"));
          
                BindBusinessProcess();
            }
        }
        private void BindBusinessProcess()
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_Select_BP_Level2", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                // SqlDataAdapter.Fill opens a closed connection itself and leaves it in the state
                // it found it. The finally block below only has work when the connection was
                // already open.
                adp.Fill(dt);
                if (dt.Rows.Count > 0)
                {

                    DropDownListBusProc.DataSource = dt;
                    DropDownListBusProc.DataTextField = "Name";
                    DropDownListBusProc.DataValueField = "ID";
                    DropDownListBusProc.DataBind();
                }
                else
                {

                }

            }

            catch (Exception ex)
            {
                // Any failure leaves the method only after the finally block has run, so the
                // connection assigned here is closed either way.
                throw ex;
            }
            finally
            {
                // Only an Open connection is closed. A null con means no connection was ever
                // assigned to the field, and a connection in another state is left as it is.
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }

        /// <summary>
        /// Refills DropDownListProg with the programs of the business process selected at call
        /// time, using the same Name and ID columns. It must run after the postback has set that
        /// selection. With zero rows the program items from the previous selection stay in the
        /// list.
        /// </summary>
        private void BindProgram()
        {
            try
            {
                con = obj.Connect();

                SqlCommand cmd = new SqlCommand("SP_Select_PRG_NM_Level2", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adp.Fill(dt);
                if (dt.Rows.Count > 0)
                {

                    DropDownListProg.DataSource = dt;
                    DropDownListProg.DataTextField = "Name";
                    DropDownListProg.DataValueField = "ID";
                    DropDownListProg.DataBind();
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
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }
        /// <summary>
        /// Only the program list is rebound here. Status and grid are refreshed later, when a
        /// program is chosen.
        /// </summary>
        protected void DropDownListBusProc_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindProgram();
        }
        /// <summary>
        /// Shows the SP_Select_LVL2_SQLS result for the selected business process and program in
        /// GridView1. The query goes through DataAccessUtility with its own parameter list, so the
        /// connection assigned to con here is not handed to it. The finally block only closes that
        /// connection.
        /// </summary>
        private void BindGrid()
        {
            try
            {
                con = obj.Connect();
                DataSet ds = new DataSet();
                List<SqlParameter> Param = new List<SqlParameter>();
                // Both selected values are trimmed here, while the other procedure calls on this
                // page pass SelectedValue as it is.
                Param.Add(new SqlParameter("@business_process", DropDownListBusProc.SelectedValue.Trim()));
                Param.Add(new SqlParameter("@program_name", DropDownListProg.SelectedValue.Trim()));
                ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_Select_LVL2_SQLS", Param);
                // Only the first result table is checked, so the procedure must return at least
                // one table. An empty first table binds null and the grid shows no rows. Otherwise
                // the whole DataSet is bound, and the grid reads its first table.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    GridView1.DataSource = null;
                }
                else
                {
                    GridView1.DataSource = ds;
                }
                GridView1.DataBind();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }

        /// <summary>
        /// Runs the whole conversion for the selected business process and program.
        /// SP_DELETE_Level2 runs before any insert below. SP_Select_Groups then lists the groups to
        /// process, and each group row goes through the three helper steps before the grid is
        /// rebound.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            SqlConnection con = null; //this conversion's own connection: AddColumn, AddTables, AddLevel2 and BindGrid open and close the field
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_DELETE_Level2", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                cmd.Parameters.AddWithValue("@program_name", DropDownListProg.SelectedValue);
                int cnt = cmd.ExecuteNonQuery();

                SqlCommand cmd2 = new SqlCommand("SP_Select_Groups", con);
                cmd2.CommandType = CommandType.StoredProcedure;
                cmd2.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                cmd2.Parameters.AddWithValue("@program_name", DropDownListProg.SelectedValue);
                SqlDataAdapter adp = new SqlDataAdapter(cmd2);
                DataSet ds = new DataSet();
                adp.Fill(ds);
                // Every table and row of the group result is processed, and the same lvl1 business
                // process and program pair goes to all three steps. AddLevel2 runs last, so the
                // entries AddColumn and AddTables wrote for that pair are already in the database
                // when SP_CreateLevel2_cols and the later procedures run.
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        AddColumn(dr["lvl1_business_process"].ToString(), dr["lvl1_program_name"].ToString());
                        AddTables(dr["lvl1_business_process"].ToString(), dr["lvl1_program_name"].ToString());
                        AddLevel2(dr["lvl1_business_process"].ToString(), dr["lvl1_program_name"].ToString());
                    }
                }
                // The grid is rebound only when every group succeeded. If any step throws,
                // BindGrid is skipped and the exception leaves the handler after its finally
                // block.
                BindGrid();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }

        /// <summary>
        /// Splits the column lists of each statement returned by SP_SelectSqlToConvert for one
        /// group and stores every item through SP_InsertQuerySeq. sql_type picks the branch: SELECT
        /// without FROM, ISELECT and CREATE produce entries, while UPDATE and any other type
        /// produce none. Each entry carries an alias (the text after 'END '), a sub-query flag ('Y'
        /// when the item contains SELECT, else 'N') and a position qs_col_no.
        /// </summary>
        private void AddColumn(string business_process, string program_name)
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_SelectSqlToConvert", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", business_process);
                cmd.Parameters.AddWithValue("@program_name", program_name);
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adp.Fill(ds);
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            // These values are declared inside the row loop, so numbering restarts
                            // for every row. The first item of a row gets qs_col_no 1 and stores
                            // sql_no in count; later items of that row find count equal to sql_no
                            // and add 1. Example: sql_no 7 with items A, B, C gives 1, 2, 3. If
                            // sql_no is 0, count stays 0 and every item gets 1.
                            string sql_sts = "";
                            int qs_col_no = 0;
                            string sub_query_sts = "";
                            int count = 0;
                            // Only a statement that starts with SELECT, ends with ';' and contains
                            // no FROM is split here. Any other SELECT row stores nothing. The test
                            // is made on the upper-cased text, so a lower-case 'select' also
                            // passes.
                            if (dr["sql_type"].ToString() == "SELECT")
                            {
                                if (dr["lvl1_program_text"].ToString().ToUpper().StartsWith("SELECT") && dr["lvl1_program_text"].ToString().ToUpper().EndsWith(";"))
                                {
                                    if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                    {

                                        //Create Sequence
                                        string startText = "SELECT";
                                        string endText = ";";
                                        // SeqText is everything between the first SELECT and the
                                        // first ';', upper-cased and not trimmed. Example: 'select
                                        // a, b;' gives ' A, B', which splits into ' A' and ' B'
                                        // with their leading spaces kept in col_name.
                                        int startIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                        int endIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText);
                                        string SeqText = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex, endIndex - startIndex);
                                        if (SeqText.Contains(","))
                                        {
                                            string[] commaseparated = SeqText.Split(',');

                                            foreach (string seqname in commaseparated)
                                            {
                                                SqlCommand Seqcmd = new SqlCommand("SP_InsertQuerySeq", con);
                                                Seqcmd.CommandType = CommandType.StoredProcedure;
                                                Seqcmd.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                Seqcmd.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                Seqcmd.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                Seqcmd.Parameters.AddWithValue("@col_name", seqname);
                                                string aliasname = "";
                                                // The alias is whatever follows the first 'END ' in
                                                // the item. 'CASE WHEN X=1 THEN 1 ELSE 0 END FLAG'
                                                // gets alias 'FLAG', and an item without 'END '
                                                // stores an empty alias.
                                                if (seqname.Contains("END "))
                                                {
                                                    aliasname = TextFollowing(seqname, "END ");
                                                }
                                                Seqcmd.Parameters.AddWithValue("@alias_name", aliasname);
                                                if (seqname.Contains("SELECT"))
                                                {
                                                    sub_query_sts = "Y";
                                                }
                                                else
                                                {
                                                    sub_query_sts = "N";
                                                }

                                                if (count == 0)
                                                {
                                                    qs_col_no = 1;
                                                    count = Convert.ToInt32(dr["sql_no"].ToString());
                                                }
                                                else
                                                {
                                                    if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                                    {
                                                        qs_col_no += 1;
                                                    }
                                                    else
                                                    {
                                                        qs_col_no = 1;
                                                        count = Convert.ToInt32(dr["sql_no"].ToString());
                                                    }
                                                }
                                                Seqcmd.Parameters.AddWithValue("@sub_query_sts", sub_query_sts);
                                                Seqcmd.Parameters.AddWithValue("@qs_col_no", qs_col_no);
                                                int tblcount = Seqcmd.ExecuteNonQuery();
                                            }

                                        }

                                        else
                                        {

                                            // Without a comma the whole SeqText is one entry.
                                            // sql_sts is still empty at this point, so the
                                            // sub-query flag comes from whether SeqText contains
                                            // SELECT.
                                            SqlCommand Seqcmd = new SqlCommand("SP_InsertQuerySeq", con);
                                            Seqcmd.CommandType = CommandType.StoredProcedure;
                                            Seqcmd.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            Seqcmd.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            Seqcmd.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            Seqcmd.Parameters.AddWithValue("@col_name", SeqText);
                                            string aliasname = "";
                                            if (SeqText.Contains("END "))
                                            {
                                                aliasname = TextFollowing(SeqText, "END ");
                                            }
                                            Seqcmd.Parameters.AddWithValue("@alias_name", aliasname);
                                            if (sql_sts != "")
                                            {
                                                sub_query_sts = sql_sts;
                                            }
                                            else
                                            {
                                                if (SeqText.Contains("SELECT"))
                                                {
                                                    sub_query_sts = "Y";
                                                }
                                                else
                                                {
                                                    sub_query_sts = "N";
                                                }
                                            }
                                            if (count == 0)
                                            {
                                                qs_col_no = 1;
                                                count = Convert.ToInt32(dr["sql_no"].ToString());
                                            }
                                            else
                                            {
                                                if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                                {
                                                    qs_col_no += 1;
                                                }
                                                else
                                                {
                                                    qs_col_no = 1;
                                                    count = Convert.ToInt32(dr["sql_no"].ToString());
                                                }
                                            }
                                            Seqcmd.Parameters.AddWithValue("@sub_query_sts", sub_query_sts);
                                            Seqcmd.Parameters.AddWithValue("@qs_col_no", qs_col_no);
                                            int tblcount = Seqcmd.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                            else if (dr["sql_type"].ToString() == "ISELECT")
                            {
                                // ISELECT rows assemble one select list in mainString from several
                                // candidate pieces, protect commas that sit inside parentheses,
                                // and store each list item as an entry. Which pieces get filled
                                // depends on how often FROM occurs and whether JOIN or WHERE
                                // appears.
                                string mainString = "";
                                string insertPart = "";
                                string selectPart = "";
                                string mainpart = "";
                                string beforeFrom = "";
                                string beforeSemicolon = "";
                                int counter = 0;
                                int counter2 = 0;
                                string startText = "SELECT";
                                string endText;
                                // When FROM is present, beforeFrom takes the text between the
                                // first SELECT and the first FROM, but only if that text holds no
                                // nested SELECT. The code relies on SELECT appearing before the
                                // first FROM; otherwise the Substring range is wrong or throws.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                {
                                    endText = "FROM";
                                    int startIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                    int endIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText);
                                    string SelectSegment = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex, endIndex - startIndex);
                                    if (!SelectSegment.Contains("SELECT"))
                                    {
                                        beforeFrom = SelectSegment;
                                    }
                                    int fromIndex = 0;
                                    string fromWord = "FROM";
                                    // This counts every FROM in the whole text, including FROMs in
                                    // sub-queries. IndexOf matches substrings, so FROM inside a
                                    // longer word counts too.
                                    while ((fromIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(fromWord, fromIndex)) != -1)
                                    {
                                        fromIndex += fromWord.Length;
                                        ++counter;

                                    }
                                    bool conFrom = false;
                                    // More than one FROM leads into the JOIN or WHERE handling
                                    // below: with JOIN the list is cut at the first JOIN,
                                    // otherwise at the first WHERE. Exactly one FROM leaves
                                    // beforeFrom as the only piece.
                                    if (counter > 1)
                                    {
                                        if (dr["lvl1_program_text"].ToString().ToUpper().Contains("JOIN"))
                                        {
                                            // A 'FROM(' derived table moves the start marker past
                                            // it. conFrom later turns each SELECT keyword in the
                                            // cut text into a comma, so the inner select list is
                                            // split together with the outer items.
                                            if (dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM("))
                                            {
                                                startText = "FROM(";
                                                conFrom = true;
                                            }

                                            endText = "JOIN";
                                            int startIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                            int endIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText);
                                            int searchIndex = 0;
                                            int lastFromIndex = 0;
                                            // mainString runs from the start marker to the first
                                            // JOIN. The loop records the last FROM inside it, so
                                            // insertPart keeps only what precedes that FROM. A
                                            // last FROM at index 0 counts as no FROM, and the
                                            // whole cut is kept.
                                            mainString = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex2, endIndex2 - startIndex2);
                                            while ((searchIndex = mainString.IndexOf("FROM", searchIndex)) != -1)
                                            {
                                                if (searchIndex != -1)
                                                {
                                                    lastFromIndex = searchIndex;
                                                }
                                                ++searchIndex;
                                            }
                                            if (lastFromIndex != 0)
                                            {
                                                insertPart = mainString.Remove(lastFromIndex);
                                                if (conFrom)
                                                {
                                                    insertPart = insertPart.Replace("SELECT", ",");
                                                }
                                            }
                                            else
                                            {
                                                insertPart = mainString;
                                            }
                                        }
                                        else
                                        {
                                            // Without JOIN, selectPart runs from the first SELECT
                                            // to the first WHERE, and mainpart drops everything
                                            // from its last FROM onward. The text must contain
                                            // WHERE after SELECT, or the Substring length goes
                                            // negative and throws.
                                            endText = "WHERE";
                                            int startIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                            int endIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText);
                                            selectPart = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex2, endIndex2 - startIndex2);
                                            int searchIndex = 0;

                                            while ((searchIndex = selectPart.ToUpper().IndexOf(fromWord, searchIndex)) != -1)
                                            {
                                                searchIndex += fromWord.Length;
                                                ++counter2;
                                            }
                                            int findex2 = 0;
                                            if (counter2 > 1)
                                            {
                                                findex2 = selectPart.ToUpper().LastIndexOf("FROM");
                                                mainpart = selectPart.ToUpper().Substring(0, findex2);

                                            }
                                            else if (counter2 == 1)
                                            {
                                                findex2 = selectPart.ToUpper().LastIndexOf("FROM");
                                                mainpart = selectPart.ToUpper().Substring(0, findex2);
                                            }
                                            else
                                            {
                                                mainpart = selectPart;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        endText = "FROM";

                                    }






                                }
                                else
                                {
                                    // Without any FROM, the list is taken from after the first
                                    // SELECT through the first ';', the semicolon included.
                                    // Example: 'INSERT INTO T SELECT 1, 2;' gives ' 1, 2;', so the
                                    // last item is stored as ' 2;'.
                                    endText = ";";
                                    int startIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                    int endIndex2 = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText) + endText.Length;
                                    beforeSemicolon = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex2, endIndex2 - startIndex2);



                                }

                                // The pieces are concatenated, but each is appended only when it
                                // differs from the text built so far, so a piece already copied
                                // into mainString is not added twice. Example: 'INSERT INTO T
                                // SELECT A, B FROM S WHERE X IN (SELECT Y FROM U);' gives mainpart
                                // ' A, B ' and beforeFrom ' A, B '. mainString therefore becomes '
                                // A, B ' once.
                                if (insertPart != "")
                                {
                                    mainString = insertPart;
                                }
                                if (mainString != mainpart)
                                {
                                    mainString += mainpart;
                                }
                                if (mainString != beforeFrom)
                                {
                                    mainString += beforeFrom;
                                }
                                if (mainString != beforeSemicolon)
                                {
                                    mainString += beforeSemicolon;
                                }

                                // check starts at 1, so the scan stops at the first point where
                                // ')' outnumbers '(' by one. The positions of '(' and ')' are
                                // recorded in the order they are met.
                                List<int> lstopenbrace = new List<int>();
                                List<int> lstclosebrace = new List<int>();
                                int check = 1;
                                char[] chars = mainString.ToUpper().ToCharArray();
                                for (int i = 0; i < chars.Length; i++)
                                {
                                    if (chars[i] == '(')
                                    {
                                        lstopenbrace.Add(i);
                                        check += 1;
                                    }
                                    else if (chars[i] == ')')
                                    {
                                        lstclosebrace.Add(i);
                                        check -= 1;
                                    }
                                    if (check == 0)
                                        break;
                                }

                                // The i-th '(' is paired with the i-th ')', and every comma
                                // between them becomes '~', so Split(',') below does not cut
                                // function arguments apart. Example: ' A, SUBSTR(B,1,2), C' is
                                // stored as ' A', ' SUBSTR(B,1,2)' and ' C'. Swapping ',' for '~'
                                // keeps the length, so the recorded positions still match for
                                // later pairs.
                                for (int i = 0; i < Math.Min(lstopenbrace.Count, lstclosebrace.Count); i++)
                                {
                                    string forSelect = mainString.ToUpper().Substring(lstopenbrace[i], lstclosebrace[i] - lstopenbrace[i]);
                                    if (forSelect.Contains(','))
                                    {
                                        string SelectSegment = forSelect.Replace(",", "~");
                                        mainString = mainString.Replace(forSelect, SelectSegment);
                                    }
                                }



                                // Commas in this exact literal sequence are also turned into '~',
                                // so the sequence stays inside one item when the list is split.
                                mainString = mainString.Replace("'0000000000',1,10", "'0000000000'~1~10");
                                // Each item follows the same alias, sub-query flag and numbering
                                // rules as the SELECT branch. '~' is turned back into ',' only in
                                // the stored col_name.
                                foreach (string seqname in mainString.Split(','))
                                {
                                    SqlCommand Seqcmd = new SqlCommand("SP_InsertQuerySeq", con);
                                    Seqcmd.CommandType = CommandType.StoredProcedure;
                                    Seqcmd.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                    Seqcmd.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                    Seqcmd.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                    Seqcmd.Parameters.AddWithValue("@col_name", seqname.Replace("~", ","));
                                    string aliasname = "";
                                    if (seqname.Contains("END "))
                                    {
                                        aliasname = TextFollowing(seqname, "END ");
                                    }
                                    Seqcmd.Parameters.AddWithValue("@alias_name", aliasname);

                                    if (seqname.Contains("SELECT"))
                                    {
                                        sub_query_sts = "Y";
                                    }
                                    else
                                    {
                                        sub_query_sts = "N";
                                    }

                                    if (count == 0)
                                    {
                                        qs_col_no = 1;
                                        count = Convert.ToInt32(dr["sql_no"].ToString());
                                    }
                                    else
                                    {
                                        if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                        {
                                            qs_col_no += 1;
                                        }
                                        else
                                        {
                                            qs_col_no = 1;
                                            count = Convert.ToInt32(dr["sql_no"].ToString());
                                        }
                                    }
                                    Seqcmd.Parameters.AddWithValue("@sub_query_sts", sub_query_sts);
                                    Seqcmd.Parameters.AddWithValue("@qs_col_no", qs_col_no);
                                    int tblcount = Seqcmd.ExecuteNonQuery();
                                }

                            }
                            else if (dr["sql_type"].ToString() == "CREATE")
                            {
                                // CREATE rows take the text between the first '(' and the first
                                // ')', so a type with its own parentheses ends the segment there.
                                // Example: 'CREATE TABLE T (ID INTEGER, NAME CHAR(10))' gives 'ID
                                // INTEGER, NAME CHAR(10'. The text needs a '(' before its first
                                // ')', otherwise Substring throws.
                                string startText = "(";
                                string endText = ")";
                                int startIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(startText) + startText.Length;
                                int endIndex = dr["lvl1_program_text"].ToString().ToUpper().IndexOf(endText);
                                string SelectSegment = dr["lvl1_program_text"].ToString().ToUpper().Substring(startIndex, endIndex - startIndex);
                                SelectSegment = SelectSegment.TrimStart();
                                if (SelectSegment.Contains(","))
                                {
                                    string[] commaseparated = SelectSegment.Split(',');
                                    List<string> strlist = new List<string>();
                                    // Only the first word of each comma piece is kept. 'ID
                                    // INTEGER' and ' NAME CHAR(10' give 'ID' and 'NAME'. A piece
                                    // with no space at all is dropped, so there can be fewer names
                                    // than pieces.
                                    foreach (string str in commaseparated)
                                    {
                                        if (str.Contains(" "))
                                        {
                                            string str1 = str.TrimStart().Split(' ')[0];
                                            strlist.Add(str1);
                                        }
                                    }
                                    SelectSegment = string.Join(",", strlist);
                                    // Joining and splitting again stores the names one entry each,
                                    // numbered 1, 2 and so on within the row.
                                    foreach (string seqname in SelectSegment.Split(','))
                                    {
                                        SqlCommand Seqcmd = new SqlCommand("SP_InsertQuerySeq", con);
                                        Seqcmd.CommandType = CommandType.StoredProcedure;
                                        Seqcmd.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        Seqcmd.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        Seqcmd.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        Seqcmd.Parameters.AddWithValue("@col_name", seqname);
                                        string aliasname = "";
                                        if (seqname.Contains("END "))
                                        {
                                            aliasname = TextFollowing(seqname, "END ");
                                        }
                                        Seqcmd.Parameters.AddWithValue("@alias_name", aliasname);
                                        if (seqname.Contains("SELECT"))
                                        {
                                            sub_query_sts = "Y";
                                        }
                                        else
                                        {
                                            sub_query_sts = "N";
                                        }
                                        if (count == 0)
                                        {
                                            qs_col_no = 1;
                                            count = Convert.ToInt32(dr["sql_no"].ToString());
                                        }
                                        else
                                        {
                                            if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                            {
                                                qs_col_no += 1;
                                            }
                                            else
                                            {
                                                qs_col_no = 1;
                                                count = Convert.ToInt32(dr["sql_no"].ToString());
                                            }
                                        }
                                        Seqcmd.Parameters.AddWithValue("@sub_query_sts", sub_query_sts);
                                        Seqcmd.Parameters.AddWithValue("@qs_col_no", qs_col_no);
                                        int tblcount = Seqcmd.ExecuteNonQuery();
                                    }
                                }
                                else
                                {


                                    // A single-column definition is stored whole, type included,
                                    // for example 'ID INTEGER', because no first-word cut is made
                                    // on this path.
                                    SqlCommand Seqcmd = new SqlCommand("SP_InsertQuerySeq", con);
                                    Seqcmd.CommandType = CommandType.StoredProcedure;
                                    Seqcmd.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                    Seqcmd.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                    Seqcmd.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                    Seqcmd.Parameters.AddWithValue("@col_name", SelectSegment);
                                    string aliasname = "";
                                    if (SelectSegment.Contains("END "))
                                    {
                                        aliasname = TextFollowing(SelectSegment, "END ");
                                    }
                                    Seqcmd.Parameters.AddWithValue("@alias_name", aliasname);
                                    if (sql_sts != "")
                                    {
                                        sub_query_sts = sql_sts;
                                    }
                                    else
                                    {
                                        if (SelectSegment.Contains("SELECT"))
                                        {
                                            sub_query_sts = "Y";
                                        }
                                        else
                                        {
                                            sub_query_sts = "N";
                                        }
                                    }
                                    if (count == 0)
                                    {
                                        qs_col_no = 1;
                                        count = Convert.ToInt32(dr["sql_no"].ToString());
                                    }
                                    else
                                    {
                                        if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                        {
                                            qs_col_no += 1;
                                        }
                                        else
                                        {
                                            qs_col_no = 1;
                                            count = Convert.ToInt32(dr["sql_no"].ToString());
                                        }
                                    }
                                    Seqcmd.Parameters.AddWithValue("@sub_query_sts", sub_query_sts);
                                    Seqcmd.Parameters.AddWithValue("@qs_col_no", qs_col_no);
                                    int tblcount = Seqcmd.ExecuteNonQuery();
                                }

                            }
                            else if (dr["sql_type"].ToString() == "UPDATE")
                            {

                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }

        /// <summary>
        /// Pulls table names out of each line returned by SP_SelectLevel1 for one group and stores
        /// them through SP_InsertQueryTbl. Each entry gets a sub-query flag, a table type ('V' for
        /// a volatile CREATE, else empty) and a qs_tbl_no that counts tables within one sql_no. The
        /// keyword tests run in a fixed order (FROM, JOIN, INSERT INTO, CREATE, UPDATE, DELETE),
        /// and the first keyword found decides. A line holding both CREATE and FROM is therefore
        /// handled as FROM.
        /// </summary>
        private void AddTables(string business_process, string program_name)
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_SelectLevel1", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", business_process);
                cmd.Parameters.AddWithValue("@program_name", program_name);
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adp.Fill(ds);
                foreach (DataTable dt in ds.Tables)
                {
                    // count, cnt1 and cntStsFrom live for a whole result table, so they carry
                    // across lines. The flags declared inside the row loop start false on every
                    // line. Example: lines with sql_no 3, 3, 4 that each name one table get
                    // qs_tbl_no 1, 2, 1.
                    int count = 0;
                    int cnt1 = 0;
                    bool cntStsFrom = false;
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            bool cntStsComma = false;
                            bool cntStsCommaWhere = false;
                            List<string> TblNames = new List<string>();
                            // tableName starts as the whole upper-cased line. Each branch narrows
                            // it or sets it to null, and a null or blank result stores nothing for
                            // the line.
                            string tableName = dr["lvl1_program_text"].ToString().ToUpper();
                            string sqlsts = "";
                            string tableType = "";
                            // A FROM line is flagged 'Y' when it also contains SELECT. The table
                            // text is everything after the first FROM, four characters past its
                            // index.
                            if (dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                            {
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    sqlsts = "Y";
                                }
                                else
                                {
                                    sqlsts = "N";
                                }
                                tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("FROM") + 4);
                                // A comma after FROM means a table list, and each piece keeps its
                                // second space-separated token. ' ORDERS O, ITEMS I' splits into '
                                // ORDERS O' and ' ITEMS I', whose leading spaces make token [1]
                                // 'ORDERS' and 'ITEMS'. A piece without spaces is kept whole. A
                                // ')' in the text sets cntStsFrom, which carries over to the next
                                // line.
                                if (tableName.Contains(","))
                                {
                                    cntStsComma = true;
                                    cntStsCommaWhere = true;
                                    if (tableName.Contains(")"))
                                    {
                                        cntStsFrom = true;
                                        cntStsCommaWhere = false;
                                    }
                                    foreach (string tblname in tableName.Split(','))
                                    {
                                        if (tblname.Contains(" "))
                                        {
                                            TblNames.Add(tblname.Split(' ')[1]);
                                        }
                                        else
                                        {
                                            TblNames.Add(tblname);
                                        }
                                    }


                                }
                                else
                                {
                                    // A single table takes token [1]. ' ORDERS O' splits into '',
                                    // 'ORDERS', 'O', so the leading space makes index 1 the name.
                                    // A FROM at the very end of the line leaves an empty string,
                                    // which is not stored.
                                    if (tableName.Contains(" "))
                                    {
                                        tableName = tableName.Split(' ')[1];
                                    }
                                }

                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("JOIN"))
                            {
                                // A JOIN line with no SELECT takes the table after the first JOIN
                                // in the same way. A JOIN line containing SELECT stores nothing
                                // and only sets the flag to 'Y'.
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("JOIN") + 4);
                                    if (tableName.Contains(" "))
                                    {
                                        tableName = tableName.Split(' ')[1];
                                    }
                                    sqlsts = "N";
                                }
                                else
                                {
                                    tableName = null;
                                    sqlsts = "Y";
                                }

                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("INSERT INTO"))
                            {
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    // The offset 10 lands on the last 'O' of 'INSERT INTO', so the
                                    // text begins 'O NAME ...' and token [1] is the table.
                                    // Example: 'INSERT INTO SALES VALUES' gives 'O SALES VALUES'
                                    // and then 'SALES'.
                                    tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("INSERT INTO") + 10);
                                    if (tableName.Contains(" "))
                                    {
                                        tableName = tableName.Split(' ')[1];
                                    }
                                    sqlsts = "N";
                                }
                                else
                                {
                                    tableName = null;
                                    sqlsts = "Y";
                                }
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("CREATE"))
                            {
                                // VOLATILE anywhere in a CREATE line sets the table type to 'V'.
                                // The name is token [1] after TABLE: 'CREATE VOLATILE TABLE VT1
                                // AS' gives ' VT1 AS' and then 'VT1'.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("VOLATILE"))
                                {
                                    tableType = "V";
                                }
                                tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("TABLE") + 5);
                                if (tableName.Contains(" "))
                                {
                                    tableName = tableName.Split(' ')[1];
                                }
                                sqlsts = "N";
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("UPDATE"))
                            {
                                // 'UPDATE T1 SET X = 1' becomes ' T1 SET X = 1' after the offset
                                // of 6, and token [1] is 'T1'.
                                tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("UPDATE") + 6);
                                if (tableName.Contains(" "))
                                {
                                    tableName = tableName.Split(' ')[1];
                                }
                                sqlsts = "N";
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("DELETE"))
                            {
                                // A DELETE line that also holds FROM is already taken by the FROM
                                // branch. Here 'DELETE T1' gives ' T1' and then 'T1'.
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                {
                                    tableName = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("DELETE") + 6);
                                    if (tableName.Contains(" "))
                                    {
                                        tableName = tableName.Split(' ')[1];
                                    }
                                    sqlsts = "N";
                                }

                            }
                            else
                            {
                                // A line with none of the keywords clears cntStsFrom when it was
                                // set by an earlier table list.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("WHERE"))
                                {
                                    cntStsCommaWhere = false;

                                }
                                if (cntStsFrom == false)
                                {
                                    if (cntStsComma)
                                    {
                                        tableName = dr["lvl1_program_text"].ToString().ToUpper().TrimStart();
                                        if (tableName.Contains(" "))
                                        {
                                            tableName = tableName.Split(' ')[0];
                                        }
                                        sqlsts = "N";
                                        cntStsComma = false;
                                        cntStsFrom = false;
                                    }
                                    else
                                    {
                                        if (cntStsCommaWhere)
                                        {
                                            tableName = dr["lvl1_program_text"].ToString().ToUpper().TrimStart();
                                            if (tableName.Contains(" "))
                                            {
                                                tableName = tableName.Split(' ')[0];
                                            }
                                            sqlsts = "N";
                                        }
                                        else
                                        {

                                            cntStsFrom = false;
                                            tableName = null;
                                        }
                                    }
                                }
                                else
                                {
                                    cntStsFrom = false;
                                    tableName = null;
                                }

                            }
                            // A table list stores every non-blank name, and each one advances the
                            // counter for its sql_no. Otherwise the single tableName is stored
                            // when it is neither null nor blank. All names from one line share
                            // that line's sqlsts and tableType.
                            if (TblNames.Count != 0)
                            {
                                foreach (string strtbl in TblNames)
                                {
                                    if (strtbl != null && strtbl.Trim() != "")
                                    {
                                        // cnt1 restarts at 1 when sql_no changes and counts up
                                        // while it repeats. A non-numeric sql_no makes
                                        // Convert.ToInt32 throw, and that exception leaves
                                        // Button1_Click.
                                        if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                        {
                                            cnt1 += 1;
                                        }
                                        else
                                        {
                                            cnt1 = 1;
                                            count = Convert.ToInt32(dr["sql_no"].ToString());
                                        }
                                        SqlCommand cmd2 = new SqlCommand("SP_InsertQueryTbl", con);
                                        cmd2.CommandType = CommandType.StoredProcedure;
                                        cmd2.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmd2.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmd2.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        cmd2.Parameters.AddWithValue("@qs_tbl_name", strtbl);
                                        cmd2.Parameters.AddWithValue("@sub_query_sts", sqlsts);
                                        cmd2.Parameters.AddWithValue("@qs_tbl_no", cnt1);
                                        cmd2.Parameters.AddWithValue("@qs_tbl_type", tableType);
                                        int cnt = cmd2.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                if (tableName != null && tableName.Trim() != "")
                                {
                                    if (count == Convert.ToInt32(dr["sql_no"].ToString()))
                                    {
                                        cnt1 += 1;
                                    }
                                    else
                                    {
                                        cnt1 = 1;
                                        count = Convert.ToInt32(dr["sql_no"].ToString());
                                    }
                                    SqlCommand cmd2 = new SqlCommand("SP_InsertQueryTbl", con);
                                    cmd2.CommandType = CommandType.StoredProcedure;
                                    cmd2.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                    cmd2.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                    cmd2.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                    cmd2.Parameters.AddWithValue("@qs_tbl_name", tableName);
                                    cmd2.Parameters.AddWithValue("@sub_query_sts", sqlsts);
                                    cmd2.Parameters.AddWithValue("@qs_tbl_no", cnt1);
                                    cmd2.Parameters.AddWithValue("@qs_tbl_type", tableType);
                                    int cnt = cmd2.ExecuteNonQuery();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }

                    }
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }
        /// <summary>
        /// Returns the part of searchTxt after the first occurrence of value. It returns null when
        /// either argument is null or empty, or when value is absent. Example: ('CASE WHEN A THEN 1
        /// END TOTAL', 'END ') returns 'TOTAL', and a value at the very end returns an empty
        /// string. The callers on this page call it only after Contains has found 'END ', so they
        /// always receive a string.
        /// </summary>
        public static string TextFollowing(string searchTxt, string value)
        {
            if (!string.IsNullOrEmpty(searchTxt) && !string.IsNullOrEmpty(value))
            {
                int i = searchTxt.IndexOf(value);
                if (-1 < i)
                {
                    int j = i + value.Length;
                    if (!(j > searchTxt.Length))
                        return searchTxt.Substring(j);
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds each statement of one group from its lines and stores the result line by line
        /// through SP_Insertlevel2. For every sql_no it fetches all lines of that statement with
        /// SP_Selectlevel1SqlGrp and joins them with '~ '. It then picks a rewrite by the
        /// statement's shape or its sql_type. After all rows, SP_ADD_VTL_PREFIX and
        /// SP_Insertlevel_user run once per call.
        /// </summary>
        private void AddLevel2(string business_process, string program_name)
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_SelectLevel1", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", business_process);
                cmd.Parameters.AddWithValue("@program_name", program_name);
                SqlDataAdapter adp = new SqlDataAdapter(cmd);
                DataSet ds = new DataSet();
                adp.Fill(ds);

                foreach (DataTable dt in ds.Tables)
                {
                    // cnt1 holds the last sql_no handled, so only the first row of a run of equal
                    // sql_no does the work. Later rows of the same statement still fetch the group
                    // but skip the body. Because cnt1 starts at 0, a statement whose sql_no is 0
                    // is skipped.
                    int cnt1 = 0;
                    foreach (DataRow dr in dt.Rows)
                    {
                        try
                        {
                            SqlCommand cmd2 = new SqlCommand("SP_Selectlevel1SqlGrp", con);
                            cmd2.CommandType = CommandType.StoredProcedure;
                            cmd2.Parameters.AddWithValue("@business_process", business_process);
                            cmd2.Parameters.AddWithValue("@program_name", program_name);
                            cmd2.Parameters.AddWithValue("@sqlno", dr["sql_no"].ToString());
                            SqlDataAdapter adp2 = new SqlDataAdapter(cmd2);
                            DataSet ds3 = new DataSet();
                            adp2.Fill(ds3);

                            foreach (DataTable dt2 in ds3.Tables)
                            {
                                List<string> programtexts = new List<string>();
                                string SelectSegment = "";
                                // Texts are kept in the order SP_Selectlevel1SqlGrp returns them,
                                // and that order becomes the order of the stored pieces.
                                foreach (DataRow dr1 in dt2.Rows)
                                {

                                    programtexts.Add(dr1["lvl1_program_text"].ToString().ToUpper()); //DATA LIST
                                }
                                if (cnt1 != Convert.ToInt32(dr["sql_no"].ToString()))
                                {
                                    cnt1 = Convert.ToInt32(dr["sql_no"].ToString());
                                    // Example: lines 'SELECT A,', 'B' and 'FROM T;' become 'SELECT
                                    // A,~ B~ FROM T;'. line_num, sql_fl and sql_type for every
                                    // stored piece come from the first row of the statement.
                                    string finalstr = string.Join("~ ", programtexts);
                                    // This shape test runs before any sql_type check, so every
                                    // statement that starts with SELECT and ends with ';' is
                                    // stored as one row. Without FROM, the '~' marks are removed,
                                    // ';' is trimmed from both ends and ' FROM DUAL;' is appended:
                                    // 'SELECT CURRENT_DATE;' becomes 'SELECT CURRENT_DATE FROM
                                    // DUAL;'. With FROM, only the '~' marks are removed.
                                    if (finalstr.StartsWith("SELECT") && finalstr.EndsWith(";"))
                                    {
                                        if (!finalstr.Contains("FROM"))
                                        {
                                            SelectSegment = finalstr.Replace("~", "").Trim(';') + " FROM DUAL;";
                                        }
                                        else
                                        {
                                            SelectSegment = finalstr.Replace("~", "");
                                        }
                                        SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                        cmd1.CommandType = CommandType.StoredProcedure;
                                        cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                        cmd1.Parameters.AddWithValue("@program_text", SelectSegment);
                                        cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                        cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                        int cnt = cmd1.ExecuteNonQuery();
                                    }
                                    else if (dr["sql_type"].ToString() == "ISELECT")
                                    {
                                        int startIndex = 0;
                                        // ISELECT stores the head of the statement, everything up
                                        // to and including the first SELECT, as one row per source
                                        // line. Example: 'INSERT INTO T~ SELECT A,~ B~ FROM S;'
                                        // gives 'INSERT INTO T' and ' SELECT'. The select list
                                        // itself is not stored by this code.
                                        int endIndex = finalstr.ToUpper().IndexOf("SELECT") + 6;

                                        SelectSegment = finalstr.ToUpper().Substring(startIndex, endIndex - startIndex);
                                        string[] segments = SelectSegment.Split('~');
                                        foreach (string SelectSegment2 in segments)
                                        {
                                            SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                            cmd1.CommandType = CommandType.StoredProcedure;
                                            cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                            cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                            cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                            int cnt = cmd1.ExecuteNonQuery();
                                        }

                                        int fromPosition = 0;

                                        // SP_CreateLevel2_cols runs once per ISELECT statement,
                                        // between storing the head rows and storing the FROM part.
                                        SqlCommand cmdCreateColmn = new SqlCommand("SP_CreateLevel2_cols", con);
                                        cmdCreateColmn.CommandType = CommandType.StoredProcedure;
                                        cmdCreateColmn.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmdCreateColmn.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmdCreateColmn.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        int cnt2 = cmdCreateColmn.ExecuteNonQuery();
                                        // The nested scans compare each FROM with the following
                                        // '(' and ')' positions to choose fromPosition. fromIndex
                                        // is advanced before any comparison, so fromPosition is
                                        // one past the 'F' of the chosen FROM, which is why
                                        // fromStart subtracts 1. With one FROM and no parentheses,
                                        // fromPosition is that FROM's index plus 1.
                                        if (finalstr.Contains("FROM"))
                                        {
                                            int fromIndex = 0, openIndex = 0, closeIndex = 0;
                                            bool fromInBrackets = false;
                                            bool fromOutBrackets = false;
                                            string fromWord = "FROM";
                                            while ((fromIndex = finalstr.IndexOf(fromWord, fromIndex)) != -1)
                                            {
                                                ++fromIndex;
                                                while ((openIndex = finalstr.IndexOf("(", openIndex)) != -1)
                                                {
                                                    ++openIndex;
                                                    while ((closeIndex = finalstr.IndexOf(")", closeIndex)) != -1)
                                                    {
                                                        ++closeIndex;
                                                        if ((fromIndex > openIndex) && (fromIndex < closeIndex))
                                                        {
                                                            fromInBrackets = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            fromPosition = fromIndex;
                                                            fromOutBrackets = true;
                                                            break;
                                                        }

                                                    }
                                                    if (fromInBrackets)
                                                    {
                                                        break;
                                                    }
                                                }
                                                if (fromOutBrackets)
                                                {
                                                    break;
                                                }
                                                fromPosition = fromIndex;
                                            }
                                            // With GROUP BY, the text from the chosen FROM up to
                                            // and including 'GROUP BY' is stored line by line. The
                                            // grouping list after it is handled separately.
                                            if (finalstr.Contains("GROUP BY"))
                                            {
                                                int fromStart = fromPosition - 1;
                                                int fromEnd = finalstr.ToUpper().IndexOf("GROUP BY") + 8;
                                                string fromText = finalstr.ToUpper().Substring(fromStart, fromEnd - fromStart);
                                                string[] fromSegments = fromText.Split('~');
                                                foreach (string SelectSegment2 in fromSegments)
                                                {
                                                    SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                    cmd1.CommandType = CommandType.StoredProcedure;
                                                    cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                    cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                                    cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                    int cnt = cmd1.ExecuteNonQuery();
                                                }
                                                // groupByEnd is the first ';' in the whole text, so
                                                // that ';' must come after GROUP BY or Substring
                                                // throws. The grouping list keeps its '~' marks; the
                                                // digit path removes them and the other path splits
                                                // on them.
                                                int groupByStart = finalstr.ToUpper().IndexOf("GROUP BY") + 8;
                                                int groupByEnd = finalstr.ToUpper().IndexOf(";");
                                                string groupbytext = finalstr.ToUpper().Substring(groupByStart, groupByEnd - groupByStart);
                                                // A grouping list with any digit goes to
                                                // SP_CreateLevel2_grp_cols with '~' removed and any
                                                // 'HAVING COUNT(*) > 1' stripped, and only a lone
                                                // ';' row is stored after it. A list without digits
                                                // is stored line by line instead. Example: ' 1, 2'
                                                // takes the first path and ' A, B' the second.
                                                if (groupbytext.Any(char.IsDigit))
                                                {
                                                    if (groupbytext.Contains("HAVING COUNT(*) > 1"))
                                                    {
                                                        groupbytext = groupbytext.Replace("HAVING COUNT(*) > 1", "");
                                                    }

                                                    SqlCommand cmdCreateColmn2 = new SqlCommand("SP_CreateLevel2_grp_cols", con);
                                                    cmdCreateColmn2.CommandType = CommandType.StoredProcedure;
                                                    cmdCreateColmn2.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmdCreateColmn2.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmdCreateColmn2.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmdCreateColmn2.Parameters.AddWithValue("@lvl1_line_num", dr["lvl1_line_num"].ToString());
                                                    cmdCreateColmn2.Parameters.AddWithValue("@groupbytext", groupbytext.Replace("~", ""));
                                                    int cnt3 = cmdCreateColmn2.ExecuteNonQuery();

                                                    SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                    cmd1.CommandType = CommandType.StoredProcedure;
                                                    cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                    cmd1.Parameters.AddWithValue("@program_text", ";");
                                                    cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                    int cnt = cmd1.ExecuteNonQuery();
                                                }
                                                else
                                                {
                                                    string[] groupwithoutnum = groupbytext.Split('~');
                                                    foreach (string SelectSegment2 in groupwithoutnum)
                                                    {
                                                        SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                        cmd1.CommandType = CommandType.StoredProcedure;
                                                        cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                        cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                        cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                        cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                                        cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                        cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                        cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                        int cnt = cmd1.ExecuteNonQuery();
                                                    }
                                                }




                                            }
                                            else
                                            {
                                                // Without GROUP BY, the text from the chosen FROM
                                                // through the first ';' is stored line by line. That
                                                // ';' must come after the FROM, or Substring throws.
                                                int fromStart = fromPosition - 1;
                                                int fromEnd = finalstr.ToUpper().IndexOf(";") + 1;
                                                string fromText = finalstr.ToUpper().Substring(fromStart, fromEnd - fromStart);
                                                string[] fromSegments = fromText.Split('~');
                                                foreach (string SelectSegment2 in fromSegments)
                                                {
                                                    SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                    cmd1.CommandType = CommandType.StoredProcedure;
                                                    cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                    cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                                    cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                    int cnt = cmd1.ExecuteNonQuery();
                                                }
                                            }

                                        }
                                    }
                                    else if (dr["sql_type"].ToString() == "CREATE")
                                    {
                                        // A CREATE containing VOLATILE is rewritten by Volatile
                                        // before splitting. Every other CREATE is stored line by
                                        // line unchanged.
                                        if (finalstr.ToUpper().Contains("VOLATILE"))
                                        {
                                            SelectSegment = Volatile(finalstr.ToUpper());
                                            string[] segments = SelectSegment.Split('~');
                                            foreach (string SelectSegment2 in segments)
                                            {
                                                SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                cmd1.CommandType = CommandType.StoredProcedure;
                                                cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                                cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                int cnt = cmd1.ExecuteNonQuery();
                                            }
                                        }
                                        else
                                        {
                                            string[] segments = finalstr.Split('~');
                                            foreach (string SelectSegment2 in segments)
                                            {
                                                SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                                cmd1.CommandType = CommandType.StoredProcedure;
                                                cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                                cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                                int cnt = cmd1.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    else if (dr["sql_type"].ToString() == "USELECT")
                                    {
                                        // USELECT statements are rewritten into a MERGE by
                                        // MergeUpdate. The '~' marks copied into its parts still
                                        // split the output into rows wherever source line breaks
                                        // fall inside those parts.
                                        SelectSegment = MergeUpdate(finalstr.ToUpper());
                                        string[] segments = SelectSegment.Split('~');
                                        foreach (string SelectSegment2 in segments)
                                        {
                                            SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                            cmd1.CommandType = CommandType.StoredProcedure;
                                            cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                            cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                            cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                            int cnt = cmd1.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        // Any other sql_type is stored as its lines were,
                                        // upper-cased, one row per source line.
                                        string[] segments = finalstr.Split('~');
                                        foreach (string SelectSegment2 in segments)
                                        {
                                            SqlCommand cmd1 = new SqlCommand("SP_Insertlevel2", con);
                                            cmd1.CommandType = CommandType.StoredProcedure;
                                            cmd1.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmd1.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                            cmd1.Parameters.AddWithValue("@program_text", SelectSegment2);
                                            cmd1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmd1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                                            int cnt = cmd1.ExecuteNonQuery();
                                        }
                                    }


                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }




                    }
                }

                // These two calls run once per AddLevel2 call, which means once per group row of
                // Button1_Click, after every statement of the group is stored. SP_Insertlevel_user
                // takes the page selections, not the business_process and program_name arguments
                // of this method.
                SqlCommand cmdPrefix = new SqlCommand("SP_ADD_VTL_PREFIX", con);
                cmdPrefix.CommandType = CommandType.StoredProcedure;
                int cntt = cmdPrefix.ExecuteNonQuery();
                SqlCommand cmd3 = new SqlCommand("SP_Insertlevel_user", con);
                cmd3.CommandType = CommandType.StoredProcedure;
                cmd3.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                cmd3.Parameters.AddWithValue("@program_name", DropDownListProg.SelectedValue);
                int cntUser = cmd3.ExecuteNonQuery();
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }

            }
        }
        /// <summary>
        /// Rewrites a VOLATILE CREATE TABLE statement into a PRIVATE TEMPORARY TABLE form by plain
        /// string replacement. First it removes the text from the first ',' up to the first '(', so
        /// 'CREATE VOLATILE TABLE T, OPT (A INTEGER)' becomes 'CREATE VOLATILE TABLE T(A INTEGER)'.
        /// The input needs a ',' before its first '(', otherwise Substring gets a negative start or
        /// length and throws.
        /// </summary>
        public static string Volatile(string str)
        {
            string startText = ",";
            string endText = "(";
            int startIndex = str.ToUpper().IndexOf(startText);
            int endIndex = str.ToUpper().IndexOf(endText);
            string removetext = str.ToUpper().Substring(startIndex, endIndex - startIndex);
            // Replace removes every occurrence of the cut text, not only the first one.
            string text = str.Replace(removetext, "");
            text = text.Replace("VOLATILE TABLE", "PRIVATE TEMPORARY TABLE");
            // Each Replace acts on every occurrence anywhere in the text. 'A INTEGER NOT NULL, B
            // CHAR(5)' becomes 'A NUMBER , B VARCHAR2(5)'.
            text = text.Replace("INTEGER", "NUMBER");
            text = text.Replace("NOT NULL", "");
            text = text.Replace(" CHAR", " VARCHAR2");
            text = text.Replace("PRESERVE ROWS", "PRESERVE DEFINITION");
            // Only when ON COMMIT is present, the index clause before it is cut out. The cut
            // starts at 'UNIQUE PRIMARY INDEX' when UNIQUE appears anywhere, otherwise at 'PRIMARY
            // INDEX', and ends where ON COMMIT starts. Example: '...) PRIMARY INDEX (A) ON COMMIT
            // PRESERVE DEFINITION' keeps '...) ON COMMIT PRESERVE DEFINITION'.
            if (text.Contains("ON COMMIT"))
            {
                int indexStart = 0;
                if (text.Contains("PRIMARY INDEX"))
                {
                    if (text.Contains("UNIQUE"))
                    {
                        indexStart = text.ToUpper().IndexOf("UNIQUE PRIMARY INDEX");
                    }
                    else
                    {
                        indexStart = text.ToUpper().IndexOf("PRIMARY INDEX");
                    }
                    int commitStart = text.ToUpper().IndexOf("ON COMMIT");
                    string piece = text.ToUpper().Substring(indexStart, commitStart - indexStart);
                    if (piece != "")
                    {
                        text = text.Replace(piece, "");
                    }
                }
            }
            return text;
        }
        /// <summary>
        /// Turns 'UPDATE target FROM source SET list WHERE condition;' into a MERGE. It cuts by
        /// fixed positions: the target starts at index 7, just past 'UPDATE ', and ends at the
        /// first FROM. The source ends at the first SET, and the list ends at the first WHERE after
        /// SET. The condition runs from six characters past that WHERE to the first ';'. Example:
        /// 'UPDATE T FROM S SET A = S.A WHERE T.ID = S.ID;' gives 'MERGE INTO T  USING  S  ON (
        /// T.ID = S.ID ) WHEN MATCHED THEN UPDATE SET  A = S.A  ;'.
        /// </summary>
        private string MergeUpdate(string InputQry)
        {
            string OupStr = "", TargetTbl = "", UsingTbl = "", OnRule = "", setpart;
            TargetTbl = InputQry.Substring(7, InputQry.IndexOf("FROM") - 7);
            UsingTbl = InputQry.Substring(InputQry.IndexOf("FROM") + 4, (InputQry.IndexOf("SET") - (InputQry.IndexOf("FROM") + 4)));
            OnRule = InputQry.Substring((InputQry.IndexOf("WHERE", InputQry.IndexOf("SET"))) + 6, (InputQry.IndexOf(";") - ((InputQry.IndexOf("WHERE", InputQry.IndexOf("SET"))) + 6)));
            setpart = InputQry.Substring((InputQry.IndexOf("SET") + 3), (InputQry.IndexOf("WHERE", InputQry.IndexOf("SET")) - (InputQry.IndexOf("SET") + 3)));
            OupStr = "MERGE INTO " + TargetTbl + " USING " + UsingTbl + " ON ( " + OnRule + " ) " + "WHEN MATCHED THEN UPDATE SET " + setpart + " ;";

            return OupStr;
        }
        /// <summary>
        /// Reports whether str has balanced parentheses: the running count must never drop below
        /// zero and must end at zero. Strings of length 0 or 1 give false. Examples: 'F(A(B))'
        /// gives true, ')(' gives false, and 'AB' gives true because it has no parentheses.
        /// </summary>
        private static bool checkParentheses(string str)
        {
            if (str.Length <= 1) return false;
            int count = 0;
            for (int i = 0; i < str.Length; i++)
            {
                switch (str[i])
                {
                    case '(':
                        count++;
                        break;
                    case ')':
                        count--;
                        if (count < 0) return false;
                        break;
                }
            }
            return count == 0;
        }

        /// <summary>
        /// Choosing a program first sets Button1 and divMsg from the stored status, then shows that
        /// program's current rows. The page state therefore matches the selection before any
        /// conversion starts.
        /// </summary>
        protected void DropDownListProg_SelectedIndexChanged(object sender, EventArgs e)
        {
            ChkCodeConvertSts();
            BindGrid();
        }

        /// <summary>
        /// Reads the status row for the selected pair. Only a first-row lvl_status of exactly '4'
        /// hides Button1 and shows divMsg. Any other value, or no row at all, shows the button and
        /// hides the message.
        /// </summary>
        private void ChkCodeConvertSts()
        {
            con = obj.Connect();
            SqlCommand cmd = new SqlCommand("ChkCodeConvertSts", con);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
            cmd.Parameters.AddWithValue("@program_name", DropDownListProg.SelectedValue);
            SqlDataAdapter adp = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();
            adp.Fill(dt);
            // The result is already copied into dt, so the checks below need no connection.
            con.Close();
            if (dt.Rows.Count > 0)
            {


                string code_convert = dt.Rows[0]["lvl_status"].ToString();


                if (code_convert == "4")
                {
                    Button1.Visible = false;
                    divMsg.Visible = true;
                }
                else
                {
                    Button1.Visible = true;
                    divMsg.Visible = false;
                }
            }
            else
            {
                Button1.Visible = true;
                divMsg.Visible = false;
            }
        }
    }
}
