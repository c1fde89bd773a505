/*
 * Shared data-access, session, upload and mail helpers for ASP.NET Web Forms pages. Connect opens
 * a new SqlConnection from the "conn" connection string and stores it in the Conn field, which
 * each call overwrites. Database helpers either open their own connection through Connect and
 * close it themselves, or take a caller-owned open connection and leave it open. Query results
 * pass through SqlDataAdapter into a DataTable or DataSet that is bound to a DropDownList or
 * GridView, or returned. Session, cookie, upload and redirect helpers read HttpContext.Current, so
 * they only work while a web request is being served.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;
using System.IO;
using System.Web.UI.WebControls;
using System.Web;
using System.Globalization;
using System.Web.Security;
using System.Net.Mail;
using System.Net;




namespace GenClassLibrary
{
    /// <summary>
    /// The base class ValidateData supplies validateEmptyString, which createdir and SendMail call.
    /// </summary>
    public class GenClass : ValidateData
    {
        string objCon;
        SqlConnection Conn;
        string strQuery;
        /// <summary>
        /// Intermediate result of dateformat; it is reset to null at the start of each call, so a
        /// failed parse falls through to DateTime.MinValue.
        /// </summary>
        private DateTime? strreturndate = null;



        /// <summary>
        /// Returns a new, already opened connection on every call; the caller must close it.
        /// </summary>
        public SqlConnection Connect()
        {
            try
            {
                objCon = ConfigurationManager.ConnectionStrings["conn"].ConnectionString;
                Conn = new SqlConnection(objCon);
                if (Conn.State == ConnectionState.Closed)
                {
                    Conn.Open();
                }
            }
            catch (Exception ex)
            {
                // Clears the field before rethrowing, so a failed Open leaves no unopened
                // connection in Conn, and the caller still gets the exception.
                Conn = null;
                throw;
            }
            return Conn;



        }

        /// <summary>
        /// The exception must already have been thrown; otherwise StackTrace is null and
        /// LastIndexOf throws.
        /// </summary>
        public int GetLineNumber(Exception ex)
        {
            int lineNumber = 0;
            int startPosition = ex.StackTrace.LastIndexOf(":line ");
            if (startPosition != -1)
            {
                string errorLocation = ex.StackTrace.Substring(startPosition + ":line ".Length);
                // TryParse fails when anything follows the digits, and lineNumber then stays 0.
                if (int.TryParse(errorLocation, out lineNumber))
                {
                    // Success!
                }
            }

            return lineNumber;
        }

        /// <summary>
        /// The caller owns the open connection, and this method leaves it open.
        /// </summary>
        public DataTable Returndata(string query, SqlConnection conn)
        {

            DataTable dt = new DataTable();
            SqlCommand cmd = new SqlCommand(query, conn);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(dt);
            cmd.Dispose();
            return dt;
        }

        public void Filldropdown(string query, DropDownList ddlCategory)
        {
            // Connect sits outside the try, so a connection failure reaches the caller instead of
            // being swallowed.
            SqlConnection con = Connect();
            DataTable dt = new DataTable();
            try
            {
                dt = Returndata(query, con);
                ddlCategory.DataSource = dt;
                // The query must return at least two columns: column 0 supplies the displayed text
                // and column 1 the item value. Otherwise the exception is caught and the list
                // stays unbound.
                ddlCategory.DataTextField = dt.Columns[0].ToString();
                ddlCategory.DataValueField = dt.Columns[1].ToString();
                ddlCategory.DataBind();
                // The "[Select]" item with value "0" is inserted after DataBind, because binding
                // replaces the list's items.
                ListItem li = new ListItem("[Select]", "0");
                ddlCategory.Items.Insert(0, li);
            }
            catch (Exception ex) { }
            finally
            {
                con.Close();
                dt.Clear();
                dt.Dispose();

            }

        }

        /// <summary>
        /// Returns 0 when a matching row exists, 1 when none does, and -1 on any failure, including
        /// a failed Connect.
        /// </summary>
        public int chkDuplicateID(string tblnm, string colnm, string cond)
        {
            try
            {
                SqlConnection con = Connect();
                // The table and column names are inserted into the SQL text as given; only the
                // compared value travels as the @cond parameter.
                string qry = "select " + colnm + " from " + tblnm + " where " + colnm + " = @cond";
                SqlDataReader dr = null;

                SqlCommand cmd = new SqlCommand(qry, con);
                cmd.Parameters.Add(new SqlParameter("@cond", cond));
                dr = cmd.ExecuteReader();

                // A single matching row is enough: tblnm "Users", colnm "Email" and an existing
                // address give 0.
                if (dr.Read())
                {
                    con.Close();
                    return 0;
                }
                else
                {
                    con.Close();
                    return 1;
                }
            }
            catch (Exception exe)
            {
                return -1;
            }
        }

        //get one value check with 2 condition
        public int chkDuplicateID(string tblnm, string colnm, string cond, string colnm1, string cond1)
        {
            SqlConnection con = Connect();
            // Both conditions must hold on the same row for a 0 result. This overload has no
            // catch, so errors reach the caller.
            string qry = "select " + colnm + " from " + tblnm + " where " + colnm + " = @cond and " + colnm1 + " = @cond1";
            SqlDataReader dr = null;

            SqlCommand cmd = new SqlCommand(qry, con);
            cmd.Parameters.Add(new SqlParameter("@cond", cond));
            cmd.Parameters.Add(new SqlParameter("@cond1", cond1));
            dr = cmd.ExecuteReader();

            if (dr.Read())
            {
                con.Close();
                return 0;
            }
            else
            {
                con.Close();
                return 1;
            }
        }

        public int chkDuplicateID1(string tblnm, string colnm, string cond, string cond2)
        {
            SqlConnection con = Connect();
            // cond2 is appended verbatim as an extra SQL predicate. For example, cond2 "IsActive =
            // 1" produces "... where code = @cond and IsActive = 1". The 0 and 1 return codes are
            // the same as in chkDuplicateID.
            string qry = "select " + colnm + " from " + tblnm + " where " + colnm + " = @cond and " + cond2 ?? "";
            SqlDataReader dr = null;
            SqlCommand cmd = new SqlCommand(qry, con);
            cmd.Parameters.Add(new SqlParameter("@cond", cond));
            dr = cmd.ExecuteReader();

            if (dr.Read())
            {
                con.Close();
                return 0;
            }
            else
            {
                con.Close();
                return 1;
            }
        }

        public string encode(string code)
        {
            string encode = null;

            try
            {
                // An empty string returns null rather than an empty encoding.
                if (code != "")
                {
                    // ASCII encoding turns each non-ASCII character into '?', so decode cannot
                    // restore such characters.
                    byte[] encodearray = System.Text.Encoding.ASCII.GetBytes(code);
                    string base64encode = Convert.ToBase64String(encodearray);
                    // "ab" becomes bytes 97,98, then Base64 "YWI=", then URL-encoded "YWI%3d",
                    // which can go safely into a query string.
                    encode = HttpUtility.UrlEncode(base64encode);
                }
            }
            catch (Exception ex)
            {
            }
            return encode;
        }

        public string decode(string code)
        {
            string decode = null;
            try
            {
                if (code != "")
                {
                    // This reverses encode: URL-decode, Base64-decode, then read the bytes as
                    // ASCII. Invalid Base64 or null input throws inside the try and returns null.
                    string replace = HttpUtility.UrlDecode(code);
                    byte[] decodearray = Convert.FromBase64String(replace);
                    decode = System.Text.Encoding.ASCII.GetString(decodearray);
                }
            }
            catch (Exception ex)
            {
            }
            return decode;
        }


        public void sessionreset(string opt)
        {
            try
            {
                System.Web.HttpContext.Current.Session.Clear();
                System.Web.HttpContext.Current.Session.Abandon();
                // Overwriting the cookie with an empty value that expired a day ago makes the
                // browser discard it.
                System.Web.HttpContext.Current.Response.Cookies.Add(new System.Web.HttpCookie("EltaVan", ""));
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].HttpOnly = true;
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].Expires = DateTime.Now.AddDays(-1);
                // Passing false keeps the current request running instead of aborting the thread.
                // A null opt throws at Trim after the session is already cleared, and the
                // exception is swallowed with no redirect.
                System.Web.HttpContext.Current.Response.Redirect("~/Contents/logout.aspx?opt="+ opt.Trim(), false);
            }
            catch (Exception ex) { }
        }

        public void sessionreset()
        {
            try
            {
                System.Web.HttpContext.Current.Session.Clear();
                System.Web.HttpContext.Current.Session.Abandon();
                System.Web.HttpContext.Current.Response.Cookies.Add(new System.Web.HttpCookie("EltaVan", ""));
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].HttpOnly = true;
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].Expires = DateTime.Now.AddDays(-1);
                // This overload sends the user to the logout page without an opt query value.
                System.Web.HttpContext.Current.Response.Redirect("~/Contents/logout.aspx", false);
            }
            catch (Exception ex) { }
        }

       

        public DateTime dateformat(string Date_to_convert)
        {
            try { 
                strreturndate = null;
                if (Date_to_convert != "")
                {
                    // Accepts only the exact dd/MM/yyyy form with the invariant culture, so day 5
                    // must be written "05" and '-' separators fail.
                    var strtDateTime = DateTime.ParseExact(Date_to_convert, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None);
                    // Round-trips through the current culture's ToString and Convert.ToDateTime,
                    // which keeps the same date as long as that culture can read its own output.
                    strreturndate = Convert.ToDateTime(strtDateTime.ToString());
                }
            }
            catch (Exception ey) { }
            // Convert.ToDateTime of a null value yields DateTime.MinValue, so empty or unparseable
            // input returns MinValue instead of throwing.
            return Convert.ToDateTime(strreturndate);
        }

        public void SetSessionCookie()
        {
            try
            {
                // Builds a version-1, non-persistent ticket that is issued now, expires in ten
                // minutes and carries empty user data.
                FormsAuthenticationTicket authTicket = new FormsAuthenticationTicket(1, "EltaVan", DateTime.Now, DateTime.Now.AddMinutes(10), false, "");
                string hashCookies = FormsAuthentication.Encrypt(authTicket);
                // The encrypted ticket is stored in the session under "AuthTokenPage"; no cookie
                // is added to the response.
                System.Web.HttpContext.Current.Session["AuthTokenPage"] = hashCookies;
            }
            catch (Exception ex) { }
        }

        public void createdir(string path)
        {
            try
            {
                // The path is skipped when validateEmptyString returns true.
                if (validateEmptyString(path) == false)
                {
                    if (Directory.Exists(path))
                    {
                        return;
                    }
                    // CreateDirectory also creates any missing parent folders; failures are
                    // swallowed.
                    DirectoryInfo di = Directory.CreateDirectory(path);
                }
            }
            catch (DirectoryNotFoundException doesntexist)
            {
            }
            catch (Exception ex)
            {
            }
        }

        public string fileupload(FileUpload uploadfile, string userid, string extensionname)
        {
            string serverPath;
            string filename;
            string extension;
            string filePath;


            DateTime YourDateTime = DateTime.Now;
            string format = "dd.MM.yyyy_HH.mm.ss_fff_tt";
            string res = null;
            try
            {
                // Each user's uploads go into a folder named after userid under ~/UploadFile, and
                // that folder must already exist (createdir can create it).
                serverPath = System.Web.HttpContext.Current.Server.MapPath("~/UploadFile/" + userid.ToString());

                filename = Path.GetFileName(uploadfile.PostedFile.FileName).Replace(" ", "");

                extension = Path.GetExtension(uploadfile.PostedFile.FileName);
                // Prefix, then timestamp, then the original name without spaces: prefix "doc" and
                // "my file.pdf" give "doc" + the timestamp + "myfile.pdf". The millisecond part
                // reduces the chance of name collisions.
                filename = extensionname.ToString() + YourDateTime.ToString(format) + filename;
                filePath = Path.Combine(serverPath, filename);
                uploadfile.PostedFile.SaveAs(filePath);
                res = filename;

            }
            catch (DirectoryNotFoundException doesntexist)
            {
            }
            catch (Exception ex)
            {
            }

            // Returns the saved file name, or null when anything fails, such as a missing user
            // folder.
            return res;
        }

        public bool VALIDIMAGE_TYPE(FileUpload f1)
        {
            try
            {
                System.IO.BinaryReader b = new System.IO.BinaryReader(f1.PostedFile.InputStream);
                // The first two bytes are turned into decimal text and concatenated, so bytes 12
                // and 34 give "1234". A stream shorter than two bytes throws, and the method then
                // returns false.
                string binData = b.ReadByte().ToString();
                binData += b.ReadByte().ToString();
                if (binData == "7173" || binData == "255216" || binData == "6677" || binData == "13780" || binData == "255224") // jpg - gif - bmp - png - jpeg image extensions
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (DirectoryNotFoundException doesntexist)
            {
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        /*Database connection related function*/
         
        public void bindgrid_byParam(SqlCommand cmd, GridView grid)
        {
            // Connect is outside the try, so a connection failure propagates. The caller's command
            // is forced to CommandType.Text.
            SqlConnection con = Connect();
            DataSet ds = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter();
            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                grid.DataSource = ds;
                grid.DataBind();
                ds.Clear();
                ds.Dispose();
            }
            catch (Exception ex) { }
            finally
            {
                con.Close();
                // The caller's command is disposed here, so the caller cannot reuse it after
                // binding.
                cmd.Dispose(); ds = null; adapter.Dispose();
            }
        }

        /// <summary>
        /// The caller owns the open connection. Any query failure returns null instead of throwing,
        /// so callers must check for null.
        /// </summary>
        public DataTable GetData_byParam(SqlCommand cmd, SqlConnection con)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter();
            cmd.CommandType = CommandType.Text;
            cmd.Connection = con;
            try
            {
                adapter.SelectCommand = cmd;
                adapter.Fill(dt);
                return dt;
            }
            catch (Exception ee) { return null; }
            finally
            {
                adapter.Dispose();
            }
        }

        /// <summary>
        /// Same as GetData_byParam, but the command text must be a stored procedure name.
        /// </summary>
        public DataTable GetData_byParam_pr(SqlCommand cmd, SqlConnection con)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter();
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = con;
            try
            {
                adapter.SelectCommand = cmd;
                adapter.Fill(dt);
                return dt;
            }
            catch (Exception ee) { return null; }
            finally
            {
                adapter.Dispose();
            }
        }

        /// <summary>
        /// Runs on the caller's open connection and rethrows any error, so the caller handles both
        /// the failure and closing the connection.
        /// </summary>
        public void executecommand_byParam(SqlCommand cmd, SqlConnection con)
        {
            cmd.CommandType = CommandType.Text;
            cmd.Connection = con;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception ee) { throw; }
        }

        

        /// <summary>
        /// Parameterised variant of the string Filldropdown: it uses the first result table, with
        /// column 0 as text and column 1 as value, and inserts the "[Select]" placeholder after
        /// binding.
        /// </summary>
        public void Filldropdown(SqlCommand cmd, DropDownList ddlCategory)
        {
            SqlConnection con = Connect();
            DataSet ds = new DataSet();
            SqlDataAdapter adapter = new SqlDataAdapter();
            cmd.CommandType = CommandType.Text;
            cmd.Connection = con;
            try
            {
                adapter.SelectCommand = cmd;
                adapter.Fill(ds);
                ddlCategory.DataSource = ds;
                ddlCategory.DataTextField = ds.Tables[0].Columns[0].ToString();
                ddlCategory.DataValueField = ds.Tables[0].Columns[1].ToString();
                ddlCategory.DataBind();
                ListItem li = new ListItem("[Select]", "0");
                ddlCategory.Items.Insert(0, li);
            }
            catch (Exception ex) { }
            finally
            {
                // The null check guards the close in finally; Connect itself runs before the try.
                if (con != null) con.Close();
                ds.Clear();
                ds.Dispose();
                adapter.Dispose();
            }

        }

        public void TempActivityDelete(string uid, string time)
        {
            // Uses and then closes the shared Conn field, so a connection previously returned by
            // Connect on this instance is no longer held there.
            Conn = Connect();
            try
            {

                SqlCommand cmd = new SqlCommand("sp_adm_logintrans", Conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The string values are converted to Int and DateTime when the command executes. A
                // non-numeric uid or an unparseable time throws, and the exception propagates
                // after finally closes the connection.
                cmd.Parameters.Add("@int_userid", System.Data.SqlDbType.Int).Value = uid;
                cmd.Parameters.Add("@vchr_loginstarttime", System.Data.SqlDbType.DateTime).Value = time;
                cmd.Parameters.Add("@vchr_logouttime", System.Data.SqlDbType.DateTime).Value = DateTime.Now;
                cmd.Parameters.Add("@vchr_logouttype", System.Data.SqlDbType.VarChar, 100).Value = "BROWSERCLOSED";
                cmd.Parameters.Add("@action", System.Data.SqlDbType.VarChar, 100).Value = "logout";
                cmd.Parameters.Add("@Flag", System.Data.SqlDbType.Int);
                // The output parameter is read only after ExecuteNonQuery has returned.
                cmd.Parameters["@Flag"].Direction = System.Data.ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                int i = Convert.ToInt32(cmd.Parameters["@Flag"].Value);

            }
            catch (Exception err) { throw; }
            finally
            {
                Conn.Close();
                Conn.Dispose();
            }
        }

        /// <summary>
        /// Returns true when the session is brand new even though the request carried an
        /// ASP.NET_SessionId cookie. This means the browser still holds a session the server no
        /// longer has; a first visit without that cookie returns false.
        /// </summary>
        public static bool IsSessionExpired()
        {
            if (HttpContext.Current.Session != null)
            {
                if (HttpContext.Current.Session.IsNewSession)
                {
                    string cookie = HttpContext.Current.Request.Headers["Cookie"];
                    if ((cookie != null) && (cookie.IndexOf("ASP.NET_SessionId") >= 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public string getEmailId()
        {
            string Mail = "";
            SqlConnection conn = Connect();
            try
            {
                SqlCommand cmd;
                string qry = "sp_setup_selectsystemparameter";
                cmd = new SqlCommand(qry, conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Asks the stored procedure for the "AdminEmail" system parameter.
                cmd.Parameters.Add("@ParameterName", SqlDbType.VarChar, 50).Value = "AdminEmail";
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                sda.Fill(dt);
                // The loop starts at index 1, so rows a, b, c yield "b,c", and a single row yields
                // "".
                for (int i = 1; i < dt.Rows.Count; i++)
                {
                    Mail = Mail + dt.Rows[i][0].ToString() + ",";
                }
                // Removes the separator left after the last address.
                Mail = Mail.TrimEnd(',');
                cmd.Dispose();
            }
            catch (Exception error)
            {
                // Wraps only the message text of the original error, extended with a hint about
                // the database read.
                throw new Exception(error.Message + " Possibly due to failed database read.");
            }
            finally
            {
                conn.Close();
            }
            return Mail;

        }

        public bool SendMail(string to, string cc, string subject, string messageBody)
        {
            try
            {

                SmtpClient smtp = new SmtpClient();
                MailMessage objMessage = new MailMessage();

                // SMTP settings come from appSettings. A missing Port converts to 0, and a missing
                // EnableSsl converts to false.
                string Host = ConfigurationManager.AppSettings["Host"];
                bool Ssl = Convert.ToBoolean(ConfigurationManager.AppSettings["EnableSsl"]);
                string UserMail = ConfigurationManager.AppSettings["UserName"];
                string Passwrd = ConfigurationManager.AppSettings["Password"];
                int port = Convert.ToInt32(ConfigurationManager.AppSettings["Port"]);

                MailAddress from = new MailAddress(UserMail, "Eltavan");


                smtp.Host = Host;
                smtp.Port = port;
                smtp.EnableSsl = Ssl;
                smtp.Credentials = new NetworkCredential(UserMail, Passwrd);
                objMessage.From = from;
                // Each comma-separated recipient is parsed as a MailAddress; one invalid entry
                // throws, and the method returns false with nothing sent.
                string[] split_data = to.Split(new char[] { ',' });
                foreach (string str in split_data)
                {
                    objMessage.To.Add(new MailAddress(str));
                }
                // CC addresses are added only when validateEmptyString returns false for cc.
                if (validateEmptyString(cc) == false)
                {
                    foreach (string str in cc.Split(new char[] { ',' }))
                    {
                        objMessage.CC.Add(new MailAddress(str));
                    }
                }
                objMessage.Subject = subject;
                objMessage.IsBodyHtml = true;
                objMessage.Body = messageBody;
                // A fixed HTML signature is appended after the caller's body, which is sent as
                // HTML.
                objMessage.Body += "<Br/><br/>Thanks <br/> Admin, Eltavan.";
                smtp.Send(objMessage);
                return true;
            }
            catch (Exception exe)
            {
                // Any failure in configuration, address parsing or sending is reported only as
                // false.
                return false;
            }

        }






    }//classend

}
