/*
 * Loads uploaded SQL script files into database tables through stored procedures and shows the
 * stored lines in a grid. Browse_Click reads each posted file twice: once to find its script name,
 * then line by line to store every line tagged with a statement number and type. It then strips
 * comments, splits column and table names out of the stored statements, and writes the statements
 * again regrouped. All rows for a file are keyed by a business process taken from the first file's
 * folder and by the script name. The Bind methods refill the two lists and the grid from select
 * procedures; BindProgram and BindGrid read the current list selections, so the business process
 * must be selected first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using GenClassLibrary;
using DataAccess;


namespace ConvertApp
{
    public partial class _Default : Page
    {
        /// <summary>
        /// Shared by BindBusinessProcess, BindProgram and BindGrid: each assigns a new connection
        /// from obj.Connect() and closes it in its own finally block, so no open connection is kept
        /// between those calls.
        /// </summary>
        SqlConnection con;
        /// <summary>
        /// Source of every connection on this page; a new GenClass is created with each page
        /// instance, that is, on every request.
        /// </summary>
        GenClass obj = new GenClass();

        /// <summary>
        /// On the first request only, seeds both lists with a "-Select-" item whose value is "0"
        /// and fills the business process list; on postbacks nothing here runs, so the lists are
        /// not refilled.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                DropDownListBusProc.Items.Insert(0, new ListItem("-Select-", "0"));
                // The program list stays at this placeholder until a business process is chosen or
                // an upload finishes, since only BindProgram fills it.
                DropDownListProg.Items.Insert(0, new ListItem("-Select-", "0"));
                BindBusinessProcess();
            }
        }
        /// <summary>
        /// Runs the whole conversion inside one try: any exception, from a malformed line or a
        /// database call, ends the processing at that point and puts the exception message in
        /// lblSuccess, leaving rows already written for earlier lines and files in place, since no
        /// transaction wraps the calls. The stages per file run in a fixed order, because each
        /// later stage reads rows back through a select procedure for the same business process and
        /// script name after the earlier inserts.
        /// </summary>
        protected void Browse_Click(object sender, EventArgs e)
        {
            SqlConnection con = null; //this upload's own connection: the Bind methods open and close the field
            try
            {

                // Every command and adapter in this method uses this single connection, across all
                // posted files.
                con = obj.Connect();

                // Declared outside the file loop because after the loop they pick the list entries
                // to select; by then they hold the values of the last file processed.
                string scriptname = "";
                string busprocessname = "";

                // The sql_type rows returned here are the keywords that can start a statement;
                // they are read once and reused for every line of every file in this upload.
                SqlCommand cmdsqlt = new SqlCommand("SP_SelectSql_Type", con);
                cmdsqlt.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adptersqlt = new SqlDataAdapter(cmdsqlt);
                DataSet dssqlt = new DataSet();
                adptersqlt.Fill(dssqlt);
                // The business process comes from the folder of the first posted file only and is
                // applied to all files. Splitting the directory on backslashes works like this:
                // "C:\Scripts\Sales\a.sql" gives directory "C:\Scripts\Sales" and parts ["C:",
                // "Scripts", "Sales"]. When the client sends a bare file name, the directory is
                // empty, the split yields [""], and the folder name stays empty.
                string[] foldername = Path.GetDirectoryName(FileUpload1.PostedFile.FileName).Split('\\', '\\');
                string foldnminitial = "";

                // Two parts with an empty last one means the file sat at a drive root: "C:\a.sql"
                // gives directory "C:\" and parts ["C:", ""], so the drive "C:" is used instead of
                // the empty part. Otherwise the last folder name is taken.
                if (foldername.Length == 2)
                {
                    if (foldername[1].Length==0)
                    {
                        foldnminitial = foldername[0];
                    }
                    else
                    {
                        foldnminitial = foldername[foldername.Length - 1];
                    } 
                }
                else
                {
                    foldnminitial = foldername[foldername.Length - 1];
                }
              
                

                // Each posted file goes through all stages before the next one starts; the
                // counters and statement state below are reset per file, so statement numbers
                // restart at 1 in every file.
                foreach (HttpPostedFile HP in FileUpload1.PostedFiles)
                {
                    // sqlno counts statements started so far in this file; int_exec_cnt is 1 while
                    // a statement is open (started, but no line of it has ended with ';' yet) and
                    // 0 otherwise; lvlsqlcnt is the 1-based line number.
                    int sqlno = 0;    //To increment sql
                    int sqlnoval = 0;
                    int int_exec_cnt = 0;
                    int lvlsqlcnt = 0;
                    string line;
                    string sqlFl = ""; //To identify if we have to continue else discard
                    string sqlType = "";// To identify type of sql running
                    string lvl1prgtxt = "";
                    // sqlmatch stops the keyword loop once a row of the type table has matched the
                    // current line.
                    bool sqlmatch = false;
                    // Reset per file, so a file without a script-name line gets an empty name
                    // rather than the previous file's name.
                    scriptname = "";

                    StreamReader reader = new StreamReader(HP.InputStream);
                    while ((line = reader.ReadLine()) != null)
                    {
                        // The script name comes from the first line that has one of these four
                        // spellings and a colon, keeping only the text between the first and
                        // second colon: "-- Script Name: LOAD_SALES.sql" gives " LOAD_SALES.sql".
                        // Other casings such as "Script NAME" are not recognised, and the search
                        // stops at the first hit.
                        if ((line.Contains("Script Name") || line.Contains("Script name") || line.Contains("SCRIPT NAME") || line.Contains("script name")) && line.Contains(":"))
                        {
                            scriptname = line.Split(':')[1];
                            break;
                        }  
                    }
                    // Spaces and '#' characters are removed everywhere in the name, not only at
                    // the ends, so " LOAD SALES #1" becomes "LOADSALES1"; this same name later
                    // selects the program in its list.
                    scriptname = scriptname.Replace(" ", "");
                    scriptname = scriptname.Replace("#", "");
                    // Rewinds for the second pass. Moving the stream back to 0 is not enough on
                    // its own, because the reader still holds characters it buffered during the
                    // first pass; discarding them makes the next ReadLine start at the first line
                    // again. The upload stream has to be seekable for this.
                    reader.BaseStream.Position = 0;
                    reader.DiscardBufferedData();
                    // Second pass: every line of the file, blank ones included, becomes one row
                    // through SP_Insertlevel1, so line_num follows the file's own line numbering.
                    while ((line = reader.ReadLine()) != null)
                    {
                        sqlmatch = false;
                        SqlCommand cmdInsert = new SqlCommand("SP_Insertlevel1", con);
                        cmdInsert.CommandType = CommandType.StoredProcedure;
                        // With no folder name the fixed business process "Busp1" is used; either
                        // way the value is the same for every line of every file in this upload.
                        if (foldnminitial != "")
                        {
                            busprocessname = foldnminitial;
                        }
                        else
                        {
                            busprocessname = "Busp1";
                        }
                            
                        
                        cmdInsert.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                        lvlsqlcnt++;
                        lvl1prgtxt = line;
                        // The script name has no spaces left at this point, so Trim only removes
                        // other whitespace such as tabs.
                        cmdInsert.Parameters.AddWithValue("@program_name", scriptname.Trim());
                        cmdInsert.Parameters.AddWithValue("@line_num", lvlsqlcnt);
                        cmdInsert.Parameters.AddWithValue("@program_text", lvl1prgtxt);
                        // Statement detection. Outside a statement, a line starts a new one when
                        // its trimmed uppercase text begins with one of the sql_type keywords,
                        // checked in table order, and the first match wins. Inside a statement
                        // every line belongs to it until one ends with ';'. Trace with types
                        // SELECT and COMMIT: "select a," starts statement 1 and leaves it open; "b
                        // from t;" continues and closes it; "commit;" starts and closes statement
                        // 2; a following "-- done" line gets flag N but keeps number 2 and type
                        // COMMIT.
                        foreach (DataTable dt in dssqlt.Tables)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                if (sqlmatch == false)
                                {                    
                                    
                                    // When the type table has no rows no branch runs, and sqlFl
                                    // keeps the value of the previous line ("" on the first line
                                    // of the file).
                                    if (int_exec_cnt == 0)
                                    {
                                        if (line.ToUpper().Trim().StartsWith(dr["sql_type"].ToString().ToUpper().Trim()))
                                        {
                                            // Every branch stores the same uppercase, trimmed
                                            // keyword from the type table, so the recorded type is
                                            // the matched keyword whether or not the line mentions
                                            // INSERT or SELECT.
                                            if (line.ToUpper().Trim().Contains("INSERT"))
                                            {
                                                if (line.ToUpper().Trim().Contains("SELECT"))
                                                {
                                                    sqlType = dr["sql_type"].ToString().ToUpper().Trim();
                                                }
                                                else
                                                {
                                                    sqlType = dr["sql_type"].ToString().ToUpper().Trim();
                                                }
                                            }
                                            else
                                            {
                                                sqlType = dr["sql_type"].ToString().ToUpper().Trim();
                                            }                                                
                                            // Opens and numbers a statement; if this same line
                                            // also ends with ';' the statement is closed again at
                                            // once, so the next line is tested for a new keyword.
                                            int_exec_cnt = 1;
                                            sqlFl = "Y";
                                                

                                            sqlno++;
                                            if (line.Trim().EndsWith(";"))
                                            {
                                                int_exec_cnt = 0;
                                            }
                                            sqlmatch = true;
                                            
                                        }
                                        else
                                        {
                                            // Set for each keyword that does not match, so after
                                            // the loop the line is N only if no keyword matched; a
                                            // later match overwrites it with Y because sqlmatch
                                            // stays false until then.
                                            sqlFl = "N";                                                
                                            sqlnoval = 0;
                                        }
                                    }
                                    else if (int_exec_cnt == 1)
                                    {
                                        sqlFl = "Y";
                                        if (line.Trim().EndsWith(";"))
                                        {
                                            int_exec_cnt = 0;
                                        }
                                        sqlmatch = true;
                                    }                                        
                                        
                                       

                                }
                            }

                        }
                        // sql_no is the current statement count, so lines outside any statement
                        // carry the number of the statement before them, or 0 before the first
                        // one.
                        cmdInsert.Parameters.AddWithValue("@sql_fl", sqlFl);
                        cmdInsert.Parameters.AddWithValue("@sql_no", sqlno);
                        cmdInsert.Parameters.AddWithValue("@sqlnoval", sqlnoval);
                        cmdInsert.Parameters.AddWithValue("@sql_type", sqlType);
                        int rowInserted = cmdInsert.ExecuteNonQuery();
                    }

                    // Runs once per file, after all its lines are stored, scoped to this business
                    // process and script name.
                    SqlCommand cmdUpdsql = new SqlCommand("SP_UPDlevel1_SQLTYPE", con);
                    cmdUpdsql.CommandType = CommandType.StoredProcedure;
                    cmdUpdsql.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                    cmdUpdsql.Parameters.AddWithValue("@program_name", scriptname.Trim());
                    int rowupdated = cmdUpdsql.ExecuteNonQuery();


                    //Check and Remove unwanted comments from level1
                    SqlCommand cmdlvl = new SqlCommand("SP_SelectLevel0", con);
                    cmdlvl.CommandType = CommandType.StoredProcedure;
                    cmdlvl.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                    cmdlvl.Parameters.AddWithValue("@program_name", scriptname.Trim());
                    // Reads back this file's stored lines for comment removal; the order of the
                    // returned rows decides how block comments spanning several lines are handled.
                    SqlDataAdapter adapterlvl = new SqlDataAdapter(cmdlvl);
                    DataSet dslv = new DataSet();
                    adapterlvl.Fill(dslv);

                    foreach (DataTable dt in dslv.Tables)
                    {
                        bool status = false;
                        foreach (DataRow dr in dt.Rows)
                        {
                            // skiprow is reset to false for every row, so the comment handling
                            // below always runs.
                            bool skiprow = false;
                            // Removes line comments: with Multiline, $ matches at the end of the
                            // text, and the lazy .*? still reaches it, so everything from the
                            // first "--" onwards is dropped; "x = 1 -- note" becomes "x = 1 " with
                            // its trailing space, since trimming happened before the replace.
                            Regex rgx = new Regex(@"--.*?$", RegexOptions.Multiline);
                            string strprogtxt = rgx.Replace(dr["program_text"].ToString().Trim(), "");


                            if (skiprow == false)
                            {
                                if (strprogtxt.Contains("/*"))
                                {
                                    status = !strprogtxt.Contains("*/");
                                    strprogtxt = strprogtxt.Substring(0, strprogtxt.IndexOf("/*")) + (status ? "" : strprogtxt.Substring(strprogtxt.IndexOf("*/") + 2));
                                }
                                
                                else if(status)
                                {
                                    if (strprogtxt.Contains("*/"))
                                    {
                                        strprogtxt = strprogtxt.Substring(strprogtxt.IndexOf("*/") + 2);
                                        skiprow = true;
                                        status = false;
                                    }
                                    else
                                    {
                                        strprogtxt = "";
                                    }
                                }
                                else
                                {
                                    // A line not touched by a block comment keeps the
                                    // line-comment-stripped text, computed again in the same way.
                                    strprogtxt = rgx.Replace(dr["program_text"].ToString().Trim(), "");
                                }
                           
                            }


                            // Copies every level-0 row, blanked or not, with its original line
                            // number, statement number, flag and type, replacing only the text
                            // with the comment-free version.
                            SqlCommand cmdinslvl1 = new SqlCommand("SP_InsertRefnlevel1", con);
                            cmdinslvl1.CommandType = CommandType.StoredProcedure;
                            cmdinslvl1.Parameters.AddWithValue("@lvl1_business_process", dr["business_process"].ToString().Trim());
                            cmdinslvl1.Parameters.AddWithValue("@lvl1_program_name", dr["program_name"].ToString().Trim());
                            cmdinslvl1.Parameters.AddWithValue("@lvl1_line_num", dr["line_num"].ToString().Trim());
                            
                            cmdinslvl1.Parameters.AddWithValue("@lvl1_program_text", strprogtxt);
                            
                            cmdinslvl1.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                            cmdinslvl1.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                            cmdinslvl1.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());

                            int rowInserted = cmdinslvl1.ExecuteNonQuery();
                        }
                    }


                    //Spliting each select column and Insert into SQl_Seq
                    string joinstr = "";
                    // Column pass: each returned row is handled by its sql_type. SELECT, ISELECT
                    // and CREATE rows produce column rows through SP_InsertQuerySeq, and every
                    // row, of any type, then gets SP_UPD_SQLColumns. joinstr, declared just above,
                    // is filled only by the ISELECT JOIN branch and cleared after each row.
                    SqlCommand cmdcolsplit = new SqlCommand("SP_SelectSqlToConvert", con);
                    cmdcolsplit.CommandType = CommandType.StoredProcedure;
                    cmdcolsplit.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                    cmdcolsplit.Parameters.AddWithValue("@program_name", scriptname.Trim());
                    SqlDataAdapter adaptercolsplt = new SqlDataAdapter(cmdcolsplit);
                    DataSet dscolsplt = new DataSet();
                    adaptercolsplt.Fill(dscolsplt);

                    foreach (DataTable dt_seq in dscolsplt.Tables)
                    {
                        foreach (DataRow dr_seq in dt_seq.Rows)
                        {
                            // These are reset for every row, so column numbering restarts with
                            // each row: seqno starts at 0, the first column sets colno to 1 and
                            // seqno to the row's sql_no, and later columns of the same row count
                            // up 2, 3 and so on. With sql_no 0, seqno stays 0 and every column
                            // gets colno 1. trmdstr stays empty, so the checks on it always take
                            // their else branch.
                            string substr = "";
                            string trmdstr = "";
                            int seqno = 0;
                            string subqrysts = "";
                            int colno = 0;
                            // The comparison is exact and case-sensitive against the stored type,
                            // which SP_Insertlevel1 received as the uppercase, trimmed keyword.
                            if (dr_seq["sql_type"].ToString() == "SELECT")
                            {
                                

                                // Only a one-line SELECT that ends with ';' and has no FROM is
                                // split here; other SELECT rows produce no column rows.
                                if (dr_seq["lvl1_program_text"].ToString().ToUpper().StartsWith("SELECT") && dr_seq["lvl1_program_text"].ToString().ToUpper().EndsWith(";") && !dr_seq["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                {
                                    string FirstWordF = "SELECT";
                                    string SecondWordF = ";";
                                    // The column list is the text from just after the first SELECT
                                    // up to the first ';'. Trace: "SELECT A,CASE WHEN B=1 THEN 2
                                    // END FLAG;" gives " A,CASE WHEN B=1 THEN 2 END FLAG", which
                                    // the comma split turns into " A" with no alias (TextFollowing
                                    // returns null) and "CASE WHEN B=1 THEN 2 END FLAG" with alias
                                    // "FLAG".
                                    int startindexF = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(FirstWordF) + FirstWordF.Length;
                                    int endindexF = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(SecondWordF);
                                    substr = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindexF, endindexF - startindexF);

                                    // Every comma splits, without regard to brackets or quotes,
                                    // and the column texts are passed untrimmed, leading spaces
                                    // included.
                                    if (substr.Contains(","))
                                    {
                                        foreach (var col in substr.Split(','))
                                        {
                                            SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQuerySeq", con);
                                            cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                            cmdInsertTbl.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                                            cmdInsertTbl.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                                            cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                                            cmdInsertTbl.Parameters.AddWithValue("@col_name", col);
                                            string aliastxt = TextFollowing(col, "END ");
                                            cmdInsertTbl.Parameters.AddWithValue("@alias_name", aliastxt);
                                            // A column is marked as a subquery whenever its text
                                            // contains SELECT anywhere.
                                            if (col.Contains("SELECT"))
                                            {
                                                subqrysts = "Y";
                                            }
                                            else
                                            {
                                                subqrysts = "N";
                                            }
                                            if (seqno == 0)
                                            {
                                                colno = 1;
                                                seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                            }
                                            else
                                            {
                                                if (seqno == Convert.ToInt32(dr_seq["sql_no"].ToString()))
                                                {
                                                    colno = colno + 1;
                                                }
                                                else
                                                {
                                                    colno = 1;
                                                    seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                                }
                                            }
                                            cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                            cmdInsertTbl.Parameters.AddWithValue("@qs_col_no", colno);
                                            int rowInserted = cmdInsertTbl.ExecuteNonQuery();

                                        }
                                    }
                                    else
                                    {
                                        // Without a comma the whole list is stored as one column,
                                        // numbered 1.
                                        SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQuerySeq", con);
                                        cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                        cmdInsertTbl.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                                        cmdInsertTbl.Parameters.AddWithValue("@col_name", substr);

                                        string aliastxt = TextFollowing(substr, "END ");
                                        cmdInsertTbl.Parameters.AddWithValue("@alias_name", aliastxt);

                                        if (trmdstr != "")
                                        {
                                            subqrysts = trmdstr;
                                        }
                                        else
                                        {
                                            if (substr.Contains("SELECT"))
                                            {
                                                subqrysts = "Y";
                                            }
                                            else
                                            {
                                                subqrysts = "N";
                                            }
                                        }
                                        if (seqno == 0)
                                        {
                                            colno = 1;
                                            seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                        }
                                        else
                                        {
                                            if (seqno == Convert.ToInt32(dr_seq["sql_no"].ToString()))
                                            {
                                                colno = colno + 1;
                                                
                                            }
                                            else
                                            {
                                                colno = 1;
                                                seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                            }
                                        }
                                        cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                        cmdInsertTbl.Parameters.AddWithValue("@qs_col_no", colno);
                                        int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                    }

                                }
                            }
                            else if (dr_seq["sql_type"].ToString() == "ISELECT")
                            {

                                // subqry1 collects the final column list; subqry2 and seqno1 come
                                // from the branch with several FROMs and no JOIN; Strsubstr5 holds
                                // the plain select list; firstFrom is the marker the list starts
                                // after, SELECT unless a JOIN statement has "FROM(".
                                string subqry1 = "";
                                string subqry2 = "";
                                string Strsubstr5 = "";
                                int seqno1 = 0;
                                string firstFrom = "SELECT";
                                string middleStrF;
                                if (dr_seq["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                {

                                    middleStrF = "FROM";
                                    // Text between the end of the first SELECT and the first FROM.
                                    // Trace: "INSERT INTO T SELECT A, B FROM S;" gives " A, B ".
                                    // If FROM comes before the first SELECT the length is
                                    // negative, Substring throws, and the outer catch ends the
                                    // processing.
                                    int startindexFS = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(firstFrom) + firstFrom.Length;
                                    int endindexFS = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(middleStrF);
                                    string substr5 = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindexFS, endindexFS - startindexFS);


                                    // Kept only when it contains no nested SELECT, that is, when
                                    // it is a plain column list.
                                    if (!substr5.Contains("SELECT"))
                                    {
                                        Strsubstr5 = substr5;
                                    }


                                    // Counts non-overlapping occurrences of the letters FROM, also
                                    // inside longer words, to tell a statement with one FROM from
                                    // one with subqueries.
                                    int occurrences2 = 0;
                                    int startindex2 = 0;
                                    string str2 = "FROM";
                                    while ((startindex2 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(str2, startindex2)) != -1)
                                    {
                                        startindex2 += str2.Length;
                                        occurrences2++;
                                    }

                                    bool flag = false;
                                    if (occurrences2 > 1)
                                    {
                                        

                                        // With a JOIN the list comes from the text before the
                                        // first JOIN. If the statement contains "FROM(" with no
                                        // space, the start marker moves past it, so the inner
                                        // SELECT list of the bracketed source is used.
                                        if (dr_seq["lvl1_program_text"].ToString().ToUpper().Contains("JOIN"))
                                        {
                                            if (dr_seq["lvl1_program_text"].ToString().ToUpper().Contains("FROM("))
                                            {
                                                firstFrom = "FROM(";
                                                flag = true;
                                            }

                                            middleStrF = "JOIN";
                                            int startindex1 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(firstFrom) + firstFrom.Length;
                                            int endindex1 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(middleStrF);
                                            int sIndex1 = 0;
                                            int occurrences1 = 0;

                                            substr = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindex1, endindex1 - startindex1);

                                            // Finds the last FROM in the pre-JOIN text (each hit
                                            // overwrites occurrences1) and cuts there. Trace:
                                            // "SELECT A FROM T JOIN ..." gives " A FROM T ", cut
                                            // to " A ". With "FROM(": "... FROM(SELECT A, B FROM
                                            // S) Q JOIN R ..." gives "SELECT A, B FROM S) Q ", cut
                                            // to "SELECT A, B ", then SELECT becomes a comma: ",
                                            // A, B ". A FROM at index 0 counts as not found and
                                            // the whole text is kept.
                                            while ((sIndex1 = substr.IndexOf("FROM", sIndex1)) != -1)
                                            {
                                                if (sIndex1 != -1)
                                                {
                                                    occurrences1 = sIndex1;
                                                }
                                                sIndex1 = sIndex1 + 1;
                                            }

                                            if (occurrences1 != 0)
                                            {
                                                joinstr = substr.Remove(occurrences1);
                                                if (flag)
                                                {
                                                    joinstr = joinstr.Replace("SELECT", ",");
                                                }
                                            }
                                            else
                                            {
                                                joinstr = substr;
                                            }
                                            
                                        }
                                        else
                                        {
                                            // Without a JOIN the range runs from after the first
                                            // SELECT to the first WHERE, which must come later or
                                            // Substring throws; seqno1 counts its FROMs and the
                                            // range is cut at the first FROM. Trace: "SELECT A,
                                            // (SELECT MAX(B) FROM U) M FROM T WHERE X=1" gives "
                                            // A, (SELECT MAX(B) FROM U) M FROM T ", seqno1 2, then
                                            // " A, (SELECT MAX(B) ".
                                            middleStrF = "WHERE";
                                            int startindex1 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(firstFrom) + firstFrom.Length;
                                            int endindex1 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(middleStrF);

                                            subqry2 = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindex1, endindex1 - startindex1);

                                            int startindex = 0;
                                            while ((startindex = subqry2.ToUpper().IndexOf(str2, startindex)) != -1)
                                            {
                                                startindex += str2.Length;
                                                seqno1++;
                                            }
                                            
                                            if (subqry2.Contains("FROM"))
                                            {
                                                subqry2 = subqry2.Remove(subqry2.IndexOf("FROM"));
                                            }

                                        }

                                    }
                                    else
                                    {
                                        // Exactly one FROM: the fallback list runs from after
                                        // SELECT up to that FROM.
                                        middleStrF = "FROM";
                                    }



                                }
                                else
                                {
                                    // No FROM at all: the fallback list runs up to the first ';'.
                                    middleStrF = ";";
                                }


                                // substr is the fallback column list, used only when the pieces
                                // combined below are all empty.
                                int startindex6 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(firstFrom) + firstFrom.Length;
                                int endindex6 = 0;

                                if (seqno1 > 1)
                                {
                                    endindex6 = subqry2.ToUpper().LastIndexOf("FROM");
                                    substr = subqry2.ToUpper().Substring(0, endindex6);
                                }
                                else
                                {
                                    endindex6 = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(middleStrF);
                                    substr = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindex6, endindex6 - startindex6);
                                }


                                // Pieces are appended in the order subqry2, Strsubstr5, joinstr,
                                // with Strsubstr5 left out when it equals subqry2. Trace for
                                // "INSERT INTO T SELECT A, B FROM S;": subqry2 and joinstr are
                                // empty and Strsubstr5 is " A, B ", so subqry1 becomes " A, B ".
                                // For a statement without FROM all three are empty and the
                                // fallback is used.
                                if (Strsubstr5 == subqry2)
                                {
                                    subqry1 = subqry1 + subqry2 + joinstr;
                                }
                                else
                                {
                                    subqry1 = subqry1 + subqry2 + Strsubstr5 + joinstr;

                                }



                                
                                if (subqry1=="")
                                {
                                    subqry1 = substr;
                                }


                                // Bracket scan over the column list. openCnt starts at 1, so the
                                // scan stops early only at a ')' that closes one more bracket than
                                // were opened before it, as left over when the list was cut out of
                                // a larger bracketed text; positions up to that point are
                                // recorded.
                                List<int> openBracket = new List<int>();
                                List<int> closeBracket = new List<int>();

                                var openCnt = 1;
                                char[] charArray = subqry1.ToUpper().ToCharArray();
                                for (int i = 0; i < charArray.Length; i++)
                                {
                                    if (charArray[i] == '(')
                                    {
                                        openBracket.Add(i);
                                        openCnt = openCnt + 1;
                                    }
                                    else if (charArray[i] == ')')
                                    {
                                        closeBracket.Add(i);
                                        openCnt = openCnt - 1;
                                    }

                                    if (openCnt == 0)
                                    {
                                        break;
                                    }
                                }



                                // Pairs the i-th '(' with the i-th ')', as many pairs as the
                                // shorter list allows, and turns commas inside each pair into '~'
                                // so function arguments stay in one column. Trace: in " A,
                                // SUBSTR(C,1,2) D" the slice "(C,1,2" becomes "(C~1~2", so the
                                // split yields " A" and " SUBSTR(C~1~2) D". Every piece of subqry1
                                // came from uppercased text, so the uppercase slice is found by
                                // Replace.
                                for (int i = 0; i < Math.Min(openBracket.Count, closeBracket.Count); i++)
                                {
                                    string fromData = subqry1.ToUpper().Substring(openBracket[i], closeBracket[i] - openBracket[i]);

                                    if (fromData.Contains(','))
                                    {
                                        string repLData = fromData.Replace(",", "~");
                                        subqry1 = subqry1.Replace(fromData, repLData);
                                    }
                                }


                                // Turns the commas of this exact literal argument text into '~' as
                                // well, so it is not split into separate columns below.
                                subqry1 = subqry1.Replace("'0000000000',1,10", "'0000000000'~1~10");



                                // One column row per comma-separated piece. The alias is the text
                                // after "END " and, failing that, after "AS ": " SUBSTR(C~1~2) AS
                                // D" gives "D"; a piece with neither gets null.
                                foreach (var col in subqry1.Split(','))
                                {
                                    SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQuerySeq", con);
                                    cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                    cmdInsertTbl.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                                    cmdInsertTbl.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                                    cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                                    cmdInsertTbl.Parameters.AddWithValue("@col_name", col);
                                    string aliastxt = TextFollowing(col, "END ");
                                    if (string.IsNullOrEmpty(aliastxt))
                                    {
                                        aliastxt = TextFollowing(col, "AS ");
                                    }
                                    cmdInsertTbl.Parameters.AddWithValue("@alias_name", aliastxt);

                                    if (col.Contains("SELECT"))
                                    {
                                        subqrysts = "Y";
                                    }
                                    else
                                    {
                                        subqrysts = "N";
                                    }
                                    if (seqno == 0)
                                    {
                                        colno = 1;
                                        seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                    }
                                    else
                                    {
                                        if (seqno == Convert.ToInt32(dr_seq["sql_no"].ToString()))
                                        {
                                            colno = colno + 1;
                                        }
                                        else
                                        {
                                            colno = 1;
                                            seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                        }
                                    }
                                    cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                    cmdInsertTbl.Parameters.AddWithValue("@qs_col_no", colno);
                                    int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                }

                            }
                            else if (dr_seq["sql_type"].ToString() == "CREATE")
                            {


                                // Column names of a CREATE come from the text between the first
                                // '(' and the first ')'. Trace: "CREATE TABLE T (ID INTEGER, NAME
                                // VARCHAR(20));" gives "ID INTEGER, NAME VARCHAR(20"; each comma
                                // piece keeps its first word, giving "ID,NAME", so two rows ID and
                                // NAME numbered 1 and 2 for a non-zero sql_no. With no '(' the
                                // slice starts at the beginning; with no ')' the length is
                                // negative and Substring throws.
                                string FirstWord = "(";
                                string SecondWord = ")";
                                int startindex = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(FirstWord) + FirstWord.Length;
                                int endindex = dr_seq["lvl1_program_text"].ToString().ToUpper().IndexOf(SecondWord);

                                substr = dr_seq["lvl1_program_text"].ToString().ToUpper().Substring(startindex, endindex - startindex);
                                substr = substr.TrimStart();

                                if (substr.Contains(","))
                                {
                                    string[] strarr1 = substr.Split(',');

                                    List<string> firstword = new List<string>();
                                    foreach (var v in strarr1)
                                    {
                                        // A piece without any space is dropped; if every piece is
                                        // dropped the joined text is empty and the split below
                                        // still yields one column with an empty name.
                                        if (v.Contains(" "))
                                        {
                                            string firstword1 = v.TrimStart().Split(' ')[0];
                                            firstword.Add(firstword1);
                                        }
                                    }

                                    substr = string.Join(",", firstword);


                                    foreach (var col in substr.Split(','))
                                    {
                                        SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQuerySeq", con);
                                        cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                        cmdInsertTbl.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                                        cmdInsertTbl.Parameters.AddWithValue("@col_name", col);
                                        string aliastxt = TextFollowing(col, "END ");                                        
                                        cmdInsertTbl.Parameters.AddWithValue("@alias_name", aliastxt);

                                        if (col.Contains("SELECT"))
                                        {
                                            subqrysts = "Y";
                                        }
                                        else
                                        {
                                            subqrysts = "N";
                                        }
                                        if (seqno == 0)
                                        {
                                            colno = 1;
                                            seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                        }
                                        else
                                        {
                                            if (seqno == Convert.ToInt32(dr_seq["sql_no"].ToString()))
                                            {
                                                colno = colno + 1;
                                            }
                                            else
                                            {
                                                colno = 1;
                                                seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                            }
                                        }
                                        cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                        cmdInsertTbl.Parameters.AddWithValue("@qs_col_no", colno);
                                        int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                    }

                                }
                                else
                                {
                                    // Without a comma the whole trimmed slice, type included, is
                                    // stored as one column numbered 1: "(ID INTEGER)" gives "ID
                                    // INTEGER".
                                    SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQuerySeq", con);
                                    cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                    cmdInsertTbl.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                                    cmdInsertTbl.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                                    cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                                    cmdInsertTbl.Parameters.AddWithValue("@col_name", substr);
                                    string aliastxt = TextFollowing(substr, "END ");
                                    cmdInsertTbl.Parameters.AddWithValue("@alias_name", aliastxt);

                                    if (trmdstr != "")
                                    {
                                        subqrysts = trmdstr;
                                    }
                                    else
                                    {
                                        if (substr.Contains("SELECT"))
                                        {
                                            subqrysts = "Y";
                                        }
                                        else
                                        {
                                            subqrysts = "N";
                                        }
                                    }
                                    if (seqno == 0)
                                    {
                                        colno = 1;
                                        seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                    }
                                    else
                                    {
                                        if (seqno == Convert.ToInt32(dr_seq["sql_no"].ToString()))
                                        {
                                            colno = colno + 1;
                                        }
                                        else
                                        {
                                            colno = 1;
                                            seqno = Convert.ToInt32(dr_seq["sql_no"].ToString());
                                        }
                                    }
                                    cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                    cmdInsertTbl.Parameters.AddWithValue("@qs_col_no", colno);
                                    int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                }

                            }


                            // Called for every row, whatever its type, after that row's column
                            // rows are written.
                            SqlCommand cmdSqlColumns = new SqlCommand("SP_UPD_SQLColumns", con);
                            cmdSqlColumns.CommandType = CommandType.StoredProcedure;
                            cmdSqlColumns.Parameters.AddWithValue("@business_process", dr_seq["lvl1_business_process"].ToString().Trim());
                            cmdSqlColumns.Parameters.AddWithValue("@program_name", dr_seq["lvl1_program_name"].ToString().Trim());
                            cmdSqlColumns.Parameters.AddWithValue("@sql_no", dr_seq["sql_no"].ToString());
                            int rowUpd = cmdSqlColumns.ExecuteNonQuery();

                            // joinstr lives outside the row loop, so it is cleared here to keep
                            // one row's JOIN text out of the next row's column list.
                            joinstr = "";
                        }
                    }




                    //Split Table names and Insert into SQL_Seq
                    SqlCommand cmdlvl1 = new SqlCommand("SP_SelectLevel1", con);
                    // Table-name pass: reads this file's rows again and stores table names through
                    // SP_InsertQueryTbl. A line is classified by the first keyword it contains, in
                    // the order FROM, JOIN, INSERT INTO, CREATE, UPDATE, DELETE; these are
                    // substring tests, so a longer word containing a keyword also matches.
                    cmdlvl1.CommandType = CommandType.StoredProcedure;
                    cmdlvl1.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                    cmdlvl1.Parameters.AddWithValue("@program_name", scriptname.Trim());
                    SqlDataAdapter adapterlvl1 = new SqlDataAdapter(cmdlvl1);
                    DataSet dslv1 = new DataSet();
                    adapterlvl1.Fill(dslv1);
                    foreach (DataTable dt in dslv1.Tables)
                    {
                        // Per-table state carried from row to row: seq_no and qs_tbl_no number the
                        // tables within each statement, while flag, flag1 and From follow a FROM
                        // line with a comma whose list may continue on the lines after it.
                        int seq_no = 0;
                        int qs_tbl_no = 0;
                        bool From = false;
                        bool flag = false;
                        bool flag1 = false;
                        foreach (DataRow dr in dt.Rows)
                        {

                            List<string> substr = new List<string>();

                            string tbname = dr["lvl1_program_text"].ToString().ToUpper();
                            string subqrysts = "";

                            string qs_tbl_type = "";



                            if (dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                            {

                                // A FROM line that also contains SELECT is marked as a subquery.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    subqrysts = "Y";
                                }
                                else
                                {
                                    subqrysts = "N";
                                }
                                
                                // Table names are the text after the first FROM. Each comma piece
                                // containing a space yields its second space-separated word: "
                                // SALES S, REGION R" splits into " SALES S" and " REGION R", whose
                                // leading spaces make index 1 the table name, giving SALES and
                                // REGION. A single table " SALES S" gives SALES.
                                tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("FROM") + 4);
                                

                                
                                if (tbname.Contains(","))
                                {
                                    // A comma means the list may go on: flag takes the next plain
                                    // line's first word, and flag1 keeps taking first words until
                                    // a WHERE line. A ')' on the same line sets From instead, so
                                    // the next plain line is skipped.
                                    flag1 = true;
                                    flag = true;
                                    
                                    if (tbname.Contains(")"))
                                    {
                                        From = true;
                                        flag = false;
                                    }

                                    
                                    foreach (var arr in tbname.Split(','))
                                    {
                                        if (arr.Contains(" "))
                                        {
                                            substr.Add(arr.Split(' ')[1]);
                                        }
                                        else
                                        {
                                            substr.Add(arr);
                                        }
                                        
                                    }
                                }
                                else
                                {
                                    if (tbname.Contains(" "))
                                    {
                                        tbname = tbname.Split(' ')[1];
                                    }
                                }
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("JOIN"))
                            {
                                // A JOIN line without SELECT gives the word after JOIN: "LEFT JOIN
                                // REGION R ON X=Y" leaves " REGION R ON X=Y", whose second word is
                                // REGION. A JOIN line with SELECT stores no table name.
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("JOIN") + 4);
                                    if (tbname.Contains(" "))
                                    {
                                        tbname = tbname.Split(' ')[1];
                                    }
                                    subqrysts = "N";
                                }
                                else
                                {
                                    tbname = null;
                                    subqrysts = "Y";
                                }
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("INSERT INTO"))
                            {
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("SELECT"))
                                {
                                    // The offset 10 stops on the final O of INTO, which is 11
                                    // letters with its space, so the text starts with "O" and the
                                    // second space-separated word is still the table: "INSERT INTO
                                    // T_X VALUES (1)" gives "O T_X VALUES (1)" and T_X.
                                    tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("INSERT INTO") + 10);
                                    if (tbname.Contains(" "))
                                    {
                                        tbname = tbname.Split(' ')[1];
                                    }
                                    subqrysts = "N";
                                }
                                else
                                {
                                    tbname = null;
                                    subqrysts = "Y";
                                }
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("CREATE"))
                            {
                                // qs_tbl_type is V only for a CREATE line containing VOLATILE and
                                // empty for every other row. The name follows TABLE: "CREATE
                                // VOLATILE TABLE TMP_A AS (" gives " TMP_A AS (" and TMP_A.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("VOLATILE"))
                                {
                                    qs_tbl_type = "V";
                                }
                                tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("TABLE") + 5);
                                if (tbname.Contains(" "))
                                {
                                    tbname = tbname.Split(' ')[1];
                                }
                                subqrysts = "N";
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("UPDATE"))
                            {
                                // "UPDATE SALES SET X=1" gives " SALES SET X=1" and SALES.
                                tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("UPDATE") + 6);
                                if (tbname.Contains(" "))
                                {
                                    tbname = tbname.Split(' ')[1];
                                }
                                subqrysts = "N";
                            }
                            else if (dr["lvl1_program_text"].ToString().ToUpper().Contains("DELETE"))
                            {
                                // A line reaching this branch never contains FROM, since the first
                                // branch takes those, so "DELETE FROM T" is handled there and
                                // gives T, and only the DELETE form without FROM is read here.
                                if (!dr["lvl1_program_text"].ToString().ToUpper().Contains("FROM"))
                                {
                                    tbname = dr["lvl1_program_text"].ToString().ToUpper().Substring(dr["lvl1_program_text"].ToString().ToUpper().IndexOf("DELETE") + 6);
                                    if (tbname.Contains(" "))
                                    {
                                        tbname = tbname.Split(' ')[1];
                                    }
                                    subqrysts = "N";
                                }
                            }
                            else
                            {

                                // Lines with no keyword continue a FROM list, and a WHERE line
                                // ends it by clearing flag1 before the checks below. Trace after
                                // "FROM SALES S,": "REGION R" gives REGION through flag and clears
                                // flag; "CITY C" gives CITY through flag1; "WHERE X=1" stores
                                // nothing; later plain lines store nothing until another FROM line
                                // with a comma.
                                if (dr["lvl1_program_text"].ToString().ToUpper().Contains("WHERE"))
                                {
                                    flag1 = false;
                                }

                                if (!From)
                                {
                                    if (flag)
                                    {
                                        tbname = dr["lvl1_program_text"].ToString().ToUpper().TrimStart();
                                        if (tbname.Contains(" "))
                                        {
                                            tbname = tbname.Split(' ')[0];
                                        }

                                        subqrysts = "N";
                                        flag = false;
                                        From = false;
                                    }
                                    else
                                    {
                                        if (flag1)
                                        {
                                            tbname = dr["lvl1_program_text"].ToString().ToUpper().TrimStart();
                                            if (tbname.Contains(" "))
                                            {
                                                tbname = tbname.Split(' ')[0];
                                            }
                                            subqrysts = "N";
                                        }
                                        else
                                        {
                                            From = false;

                                            tbname = null;
                                        }
                                    }

                                }
                                else
                                {
                                    From = false;

                                    tbname = null;
                                }
                            }


                            // A comma list inserts each non-blank name; otherwise the single name
                            // is inserted when present. qs_tbl_no counts up while consecutive
                            // inserts share sql_no and restarts at 1 on a new one, across rows:
                            // statement 3 with "FROM SALES S, REGION R" then "JOIN CITY C ON ..."
                            // numbers SALES 1, REGION 2, CITY 3, and statement 4's first table
                            // gets 1.
                            if (substr.Count != 0)
                            {
                                foreach (var str in substr)
                                {
                                    if (str != null)
                                    {
                                        if (str.Trim() != "")
                                        {
                                            if (seq_no == Convert.ToInt32(dr["sql_no"].ToString()))
                                            {
                                                qs_tbl_no = qs_tbl_no + 1;
                                            }
                                            else
                                            {
                                                qs_tbl_no = 1;
                                                seq_no = Convert.ToInt32(dr["sql_no"].ToString());
                                            }

                                            SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQueryTbl", con);
                                            cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                            cmdInsertTbl.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmdInsertTbl.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_name", str);
                                            cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                            cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_no", qs_tbl_no);
                                            cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_type", qs_tbl_type);
                                            int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (tbname != null)
                                {
                                    if (tbname.Trim() != "")
                                    {
                                        if (seq_no == Convert.ToInt32(dr["sql_no"].ToString()))
                                        {
                                            qs_tbl_no = qs_tbl_no + 1;
                                        }
                                        else
                                        {
                                            qs_tbl_no = 1;
                                            seq_no = Convert.ToInt32(dr["sql_no"].ToString());
                                        }

                                        SqlCommand cmdInsertTbl = new SqlCommand("SP_InsertQueryTbl", con);
                                        cmdInsertTbl.CommandType = CommandType.StoredProcedure;
                                        cmdInsertTbl.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmdInsertTbl.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_name", tbname);
                                        cmdInsertTbl.Parameters.AddWithValue("@sub_query_sts", subqrysts);
                                        cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_no", qs_tbl_no);
                                        cmdInsertTbl.Parameters.AddWithValue("@qs_tbl_type", qs_tbl_type);
                                        int rowInserted = cmdInsertTbl.ExecuteNonQuery();
                                    }
                                }
                            }

                        }



                        // Regrouping pass over the same rows: for each row the lines of its
                        // statement are fetched with SP_Selectlevel1SqlGrp, but they are processed
                        // only when sql_no differs from the last statement handled, so a run of
                        // rows of one statement is written once; this relies on those rows lying
                        // next to each other.
                        int sql_no = 0;
                        foreach (DataRow dr in dt.Rows)
                        {

                            SqlCommand cmdDB3Tables = new SqlCommand("SP_Selectlevel1SqlGrp", con);
                            cmdDB3Tables.CommandType = CommandType.StoredProcedure;
                            cmdDB3Tables.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                            cmdDB3Tables.Parameters.AddWithValue("@program_name", scriptname.Trim());
                            cmdDB3Tables.Parameters.AddWithValue("@sqlno", dr["sql_no"].ToString());
                            SqlDataAdapter adapterDB3Tables = new SqlDataAdapter(cmdDB3Tables);
                            DataSet dsDB3Tables = new DataSet();
                            adapterDB3Tables.Fill(dsDB3Tables);
                            foreach (DataTable dt2 in dsDB3Tables.Tables)
                            {

                                List<string> substr = new List<string>();
                                string qry = "";
                                foreach (DataRow dr1 in dt2.Rows)
                                {
                                    // Every line is uppercased here, so all level-2 text and
                                    // grouping text written below is uppercase.
                                    substr.Add(dr1["lvl1_program_text"].ToString().ToUpper());

                                }


                                if (sql_no != Convert.ToInt32(dr["sql_no"].ToString()))
                                {
                                    sql_no = Convert.ToInt32(dr["sql_no"].ToString());
                                    // The statement's lines are joined with '~' so they can be
                                    // split back into separate lines when level-2 rows are
                                    // written.
                                    string str = String.Join("~", substr);

                                    // A complete SELECT becomes one level-2 row with the
                                    // separators removed, so its lines are concatenated without
                                    // spaces. Without FROM, ';' is trimmed from both ends and "
                                    // FROM DUAL;" added: "SELECT CURRENT_DATE;" becomes "SELECT
                                    // CURRENT_DATE FROM DUAL;".
                                    if (str.StartsWith("SELECT") && str.EndsWith(";"))
                                    {
                                        if (!str.Contains("FROM"))
                                        {
                                            qry = str.Replace("~", "").Trim(';') + " FROM DUAL;";
                                        }
                                        else
                                        {
                                            qry = str.Replace("~", "");
                                        }
                                        

                                        // Every level-2 row of this statement carries the line
                                        // number of the row that triggered it, not the numbers of
                                        // the lines it came from.
                                        SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                        cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                        cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                        cmdDB3Select.Parameters.AddWithValue("@program_text", qry);
                                        cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                        cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                        int rowInserted = cmdDB3Select.ExecuteNonQuery();

                                    }
                                    else if (dr["sql_type"].ToString() == "ISELECT")
                                    {

                                        // Head of the statement: everything up to and including
                                        // the first SELECT, split back into lines. Trace: "INSERT
                                        // INTO T~SELECT A,~B~FROM S;" gives "INSERT INTO
                                        // T~SELECT", stored as the rows "INSERT INTO T" and
                                        // "SELECT".
                                        int startindex3 = 0;
                                        int endindex3 = str.ToUpper().IndexOf("SELECT") + 6;
                                        qry = str.ToUpper().Substring(startindex3, endindex3 - startindex3);
                                        foreach (var fqry in qry.Split('~'))
                                        {
                                            SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                            cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                            cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@program_text", fqry);
                                            cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                            int rowInserted = cmdDB3Select.ExecuteNonQuery();
                                        }





                                        int endindex4 = 0;
                                        // Runs after the head rows are written and before the FROM
                                        // tail, once for each ISELECT statement processed.
                                        SqlCommand cmdDB3Select2 = new SqlCommand("SP_CreateLevel2_cols", con);
                                        cmdDB3Select2.CommandType = CommandType.StoredProcedure;
                                        cmdDB3Select2.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                        cmdDB3Select2.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                        cmdDB3Select2.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                        int rowInserted2 = cmdDB3Select2.ExecuteNonQuery();

                                        // Finds where the FROM tail starts. endindex4 is only ever
                                        // set to sIndex after it has moved one past a FROM, which
                                        // is why the tail is cut from endindex4 - 1. Traces: in
                                        // "SELECT A~FROM S;" the only FROM is at 9, endindex4 is
                                        // 10 and the tail is "FROM S"; in "SELECT F(X)~FROM S;"
                                        // the FROM at 12 lies after the ')' and the scan stops
                                        // there; in "SELECT (SELECT X FROM U) Y~FROM S;" the first
                                        // FROM lies inside the brackets, so the one at 27 is used.
                                        if (str.Contains("FROM"))
                                        {
                                            int sIndex = 0;
                                            int sIndex2 = 0;
                                            int endcB = 0;

                                            bool frominbrkt = false;
                                            bool fromoutbrkt = false;

                                            while ((sIndex = str.IndexOf("FROM", sIndex)) != -1)
                                            {
                                                sIndex = sIndex + 1;

                                                while ((sIndex2 = str.IndexOf("(", sIndex2)) != -1)
                                                {
                                                    sIndex2 = sIndex2 + 1;
                                                    while ((endcB = str.IndexOf(")", endcB)) != -1)
                                                    {
                                                        endcB = endcB + 1;
                                                        


                                                        if (sIndex > sIndex2 && sIndex < endcB)
                                                        {
                                                            frominbrkt = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            endindex4 = sIndex;
                                                            fromoutbrkt = true;
                                                            break;
                                                        }




                                                    }


                                                    if (frominbrkt)
                                                    {
                                                        break;
                                                    }

                                                }

                                                if (fromoutbrkt)
                                                {

                                                    break;
                                                }
                                                else
                                                {
                                                    endindex4 = sIndex;
                                                }
                                                    
                                                
                                            }



                                            // With GROUP BY, the lines from the chosen FROM
                                            // through the words GROUP BY are stored one by one,
                                            // and the text after GROUP BY up to the first ';' is
                                            // handled separately; a ';' must follow GROUP BY or
                                            // the negative length makes Substring throw.
                                            if (str.Contains("GROUP BY"))
                                            {

                                                int startindex6 = endindex4 - 1;
                                                int endindex6 = str.ToUpper().IndexOf("GROUP BY") + 8;
                                                string substr6 = str.ToUpper().Substring(startindex6, endindex6 - startindex6);

                                                foreach (var gqry in substr6.Split('~'))
                                                {
                                                    SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                                    cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                                    cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@program_text", gqry);
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                                    int rowInserted = cmdDB3Select.ExecuteNonQuery();
                                                }




                                                int startindex5 = str.ToUpper().IndexOf("GROUP BY") + 8;
                                                int endindex5 = str.ToUpper().IndexOf(";");
                                                string substr5 = str.ToUpper().Substring(startindex5, endindex5 - startindex5);

                                                // Any digit character in the grouping text, such as
                                                // the positions in "GROUP BY 1,2", sends the whole
                                                // text, separators removed, to
                                                // SP_CreateLevel2_grp_cols in one call; otherwise
                                                // each of its lines becomes a level-2 row. A column
                                                // name containing a digit also takes the first path.
                                                if (substr5.Any(char.IsDigit))
                                                {

                                                    SqlCommand cmdDB3GroupCols = new SqlCommand("SP_CreateLevel2_grp_cols", con);
                                                    cmdDB3GroupCols.CommandType = CommandType.StoredProcedure;
                                                    cmdDB3GroupCols.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmdDB3GroupCols.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmdDB3GroupCols.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmdDB3GroupCols.Parameters.AddWithValue("@lvl1_line_num", dr["lvl1_line_num"].ToString());
                                                    cmdDB3GroupCols.Parameters.AddWithValue("@groupbytext", substr5.Replace("~", ""));
                                                    int rowInsertedGroupCols = cmdDB3GroupCols.ExecuteNonQuery();
                                                }
                                                else
                                                {

                                                    foreach (var vqry in substr5.Split('~'))
                                                    {
                                                        SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                                        cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                                        cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                        cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                        cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                        cmdDB3Select.Parameters.AddWithValue("@program_text", vqry);
                                                        cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                        cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                        cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                                        int rowInserted = cmdDB3Select.ExecuteNonQuery();
                                                    }

                                                }



                                            }
                                            else
                                            {

                                                // Without GROUP BY the tail runs from the chosen
                                                // FROM to just before the first ';', so the ';'
                                                // itself is not stored: "FROM S~WHERE X=1;" gives
                                                // the rows "FROM S" and "WHERE X=1".
                                                int startindex6 = endindex4 - 1;
                                                int endindex6 = str.ToUpper().IndexOf(";");
                                                string substr6 = str.ToUpper().Substring(startindex6, endindex6 - startindex6);

                                                foreach (var qry2 in substr6.Split('~'))
                                                {
                                                    SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                                    cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                                    cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                                    cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                                    cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@program_text", qry2);
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                                    cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                                    int rowInserted = cmdDB3Select.ExecuteNonQuery();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Every other statement, including a SELECT that does not
                                        // end with ';', is stored back line by line by splitting
                                        // on '~'.
                                        foreach (var qry1 in str.Split('~'))
                                        {
                                            SqlCommand cmdDB3Select = new SqlCommand("SP_Insertlevel2", con);
                                            cmdDB3Select.CommandType = CommandType.StoredProcedure;
                                            cmdDB3Select.Parameters.AddWithValue("@business_process", dr["lvl1_business_process"].ToString().Trim());
                                            cmdDB3Select.Parameters.AddWithValue("@program_name", dr["lvl1_program_name"].ToString().Trim());
                                            cmdDB3Select.Parameters.AddWithValue("@line_num", dr["lvl1_line_num"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@program_text", qry1);
                                            cmdDB3Select.Parameters.AddWithValue("@sql_fl", dr["sql_fl"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@sql_no", dr["sql_no"].ToString());
                                            cmdDB3Select.Parameters.AddWithValue("@sql_type", dr["sql_type"].ToString());
                                            int rowInserted = cmdDB3Select.ExecuteNonQuery();
                                        }
                                    }

                                }

                            }
                        }


                        //logic to add updated_user
                        SqlCommand cmdupdusr = new SqlCommand("SP_Insertlevel_user", con);
                        // Runs once for each table returned by SP_SelectLevel1, after that table's
                        // statements are regrouped.
                        cmdupdusr.CommandType = CommandType.StoredProcedure;
                        cmdupdusr.Parameters.AddWithValue("@business_process", busprocessname.Trim());
                        cmdupdusr.Parameters.AddWithValue("@program_name", scriptname);
                        int rowupdusr = cmdupdusr.ExecuteNonQuery();
                    }
                }
                // After all files the lists are refilled and set to the last file's business
                // process and script name; the business process is selected before BindProgram,
                // which filters by it, and both before BindGrid, which reads both selections.
                BindBusinessProcess();
                DropDownListBusProc.SelectedValue = busprocessname;

                BindProgram();
                DropDownListProg.SelectedValue = scriptname.Replace(" ", "");

                BindGrid();

                // Reached only when every file and the rebinding went through without an
                // exception; the count is the number of posted files.
                lblSuccess.Text = string.Format("{0} files have been converted successfully.", FileUpload1.PostedFiles.Count);

            }
            catch (Exception ex)
            {
                // On failure the lists and grid are not rebound in this request, because the Bind
                // calls sit before this catch.
                lblSuccess.Text = ex.Message;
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
        /// Fills the business process list from SP_Select_BP. After DataBind the "-Select-" item
        /// with value "0" is inserted at index 0, above the bound names; with no rows the list
        /// holds only that item. Exceptions go to the caller: Page_Load on the first request, or
        /// Browse_Click, whose catch shows the message.
        /// </summary>
        private void BindBusinessProcess()
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_Select_BP", con);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    DropDownListBusProc.DataSource = dt;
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
        /// Fills the program list with the programs of the selected business process; with
        /// "-Select-" selected, the value "0" is sent. Unlike BindBusinessProcess, no "-Select-"
        /// item is inserted after binding a non-empty result; an empty result leaves only that
        /// item.
        /// </summary>
        private void BindProgram()
        {
            try
            {
                con = obj.Connect();
                SqlCommand cmd = new SqlCommand("SP_Select_PRG_NM", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@business_process", DropDownListBusProc.SelectedValue);
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                if (dt.Rows.Count > 0)
                {
                    DropDownListProg.DataSource = dt;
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
                if (con != null && con.State == ConnectionState.Open)
                {
                    con.Close();
                }
            }
        }
        /// <summary>
        /// Only the program list is refreshed when the business process changes; the grid keeps its
        /// data until Button1 or an upload rebinds it.
        /// </summary>
        protected void DropDownListBusProc_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindProgram();

        }
        /// <summary>
        /// Shows the stored lines of the selected business process and program, read from
        /// SP_Select_LVL1_CODE through DataAccessUtility. When the first result table has no rows
        /// the grid's source is set to null before binding, so it renders empty; the procedure must
        /// return at least one table.
        /// </summary>
        private void BindGrid()
        {

            try
            {
                con = obj.Connect();
                DataSet dsbind = new DataSet();
                List<System.Data.SqlClient.SqlParameter> parms = new List<System.Data.SqlClient.SqlParameter>();

                parms.Add(new System.Data.SqlClient.SqlParameter("@business_process", DropDownListBusProc.SelectedValue.Trim()));
                parms.Add(new System.Data.SqlClient.SqlParameter("@program_name", DropDownListProg.SelectedValue.Trim()));

                dsbind = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_Select_LVL1_CODE", parms);


                if (dsbind.Tables[0].Rows.Count == 0)
                {
                    GridView1.DataSource = null;                    
                }
                else
                {
                    GridView1.DataSource = dsbind;                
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
        /// Rebinds the grid for the current selections of both lists.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            BindGrid();
        }
        /// <summary>
        /// Returns the text after the first occurrence of value, or null when either string is null
        /// or empty or value is not found. Used for column aliases: ("CASE X END FLAG", "END ")
        /// gives "FLAG"; a value at the very end, as in "X END ", gives an empty string rather than
        /// null. string.IndexOf(string) compares culture-sensitively.
        /// </summary>
        public static string TextFollowing(string searchTxt, string value)
        {
            // Check for null.
            if (String.IsNullOrEmpty(searchTxt) || String.IsNullOrEmpty(value))
            {
                return null;
            }


            // Search for the term, and get the index after it.
            int index = searchTxt.IndexOf(value);
            if (-1 < index)
            {
                // Get next index.
                int start = index + value.Length;
                if (start <= searchTxt.Length)
                {
                    // Extract substring after.
                    return searchTxt.Substring(start);
                }
            }

            // Not found.
            return null;
        }
    }
}
