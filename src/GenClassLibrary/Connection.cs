/*
 * Opens connections from the "IMConn" connection string, resets the session and removes a
 * temporary activity record. Connect stores its new, opened connection in the Conn field.
 * TempActivityDelete then uses that field and closes and disposes it whatever the outcome, while
 * Connect exceptions reach the caller unhandled.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Configuration;

namespace GenClassLibrary
{
    public class Connection
    {
        string objCon;
        SqlConnection Conn;
        string strQuery;
        public Connection() { }

        public SqlConnection Connect()
        {
            objCon = ConfigurationManager.ConnectionStrings["IMConn"].ConnectionString;
            Conn = new SqlConnection(objCon);
            Conn.Open();
            return Conn;
        }

        /// <summary>
        /// Clears the session, expires the cookie and redirects to the login page without aborting
        /// the request; errors are swallowed.
        /// </summary>
        public void sessionreset()
        {
            try
            {
                System.Web.HttpContext.Current.Session.Clear();
                System.Web.HttpContext.Current.Session.Abandon();
                System.Web.HttpContext.Current.Response.Cookies.Add(new System.Web.HttpCookie("EltaVan", ""));
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].HttpOnly = true;
                System.Web.HttpContext.Current.Response.Cookies["EltaVan"].Expires = DateTime.Now.AddDays(-1);
                System.Web.HttpContext.Current.Response.Redirect("~/Contents/Login.aspx", false);
            }
            catch (Exception ex) { }
        }

        public void TempActivityDelete(string Id, string Activity)
        {
            Conn = Connect();
            try
            {

                // Calls Delete_TempActivity with the session id and activity name. Errors are
                // rethrown after finally has closed the connection.
                SqlCommand cmd = new SqlCommand("Delete_TempActivity", Conn);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.Add("@SessionID", System.Data.SqlDbType.VarChar, 50).Value = Id;
                cmd.Parameters.Add("@Activity", System.Data.SqlDbType.VarChar, 50).Value = Activity;
                cmd.ExecuteNonQuery();

            }
            catch (Exception err) { throw; }
            finally
            {
                Conn.Close();
                Conn.Dispose();
            }
        }





    }
}
