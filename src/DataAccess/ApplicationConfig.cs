/*
 * Loads lookup rows from SQL Server stored procedures through
 * DataAccessUtility.SelectDataSetViaStoreProcedureParam, then either binds them to a Web Forms
 * drop-down list or returns them to the caller. Each binder builds its parameter list, runs one
 * procedure, names the text and value columns it expects, binds, and then clears and disposes the
 * DataSet in a finally block. On failure the local is set to null before rethrowing, so the
 * finally block skips disposal and the exception reaches the caller with its stack trace intact.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace DataAccess
{
    public class ApplicationConfig
    {
        /// <summary>
        /// These properties describe one application form: its id, title, description, type and
        /// required page range. None of the methods in this class read them.
        /// </summary>
        public int int_app_formid { get; set; }
        public string vchr_app_formtitle { get; set; }
        public string vchr_app_form_desc { get; set; }
        public string vchr_app_form_type { get; set; }
        public int int_req_min_pages { get; set; }
        public int int_req_max_pages { get; set; }
        public void BindDropdown(string param, System.Web.UI.WebControls.DropDownList ddl, string cond = null)
        {
            DataSet ds = new DataSet();
            try
            {
                try
                {
                    List<SqlParameter> list = new List<SqlParameter>();
                    list.Add(new SqlParameter("@param", param));
                    ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SetupParameter", list);
                    ddl.DataSource = ds;
                    ddl.DataTextField = "Name";
                    ddl.DataValueField = "Id";
                    ddl.DataBind();
                }
                catch (Exception err)
                {
                    // With ds null, the finally block does no Clear or Dispose, and the bare throw
                    // rethrows the original exception.
                    ds = null;
                    throw;
                }
            }
            finally
            {
                if (ds != null)
                {
                    // DataBind has already copied the rows into the control's items, so the
                    // DataSet can be emptied and released here.
                    ds.Clear();
                    ds.Dispose();
                }
            }
        }
        /// <summary>
        /// Runs the same procedure with the same parameter and column names as BindDropdown, so for
        /// equal input it yields the same items.
        /// </summary>
        public void BindDropdownAppType(string param, System.Web.UI.WebControls.DropDownList ddl, string cond = null)
        {
            DataSet ds = new DataSet();
            try
            {
                try
                {
                    List<SqlParameter> list = new List<SqlParameter>();
                    list.Add(new SqlParameter("@param", param));
                    ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SetupParameter", list);
                    ddl.DataSource = ds;
                    ddl.DataTextField = "Name";
                    ddl.DataValueField = "Id";
                    ddl.DataBind();
                }
                catch (Exception err)
                {
                    ds = null;
                    throw;
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
        }
        public void BindLocTypeDropdown(System.Web.UI.WebControls.DropDownList ddl)
        {
            DataSet ds = new DataSet();
            try
            {
                try
                {
                    List<SqlParameter> list = new List<SqlParameter>();
                    // The list stays empty because this procedure is called with no parameters.
                    // Text comes from vchr_loc_type and values from int_loc_type_id.
                    ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_SelectLocationType_ForConfig", list);
                    ddl.DataSource = ds;
                    ddl.DataTextField = "vchr_loc_type";
                    ddl.DataValueField = "int_loc_type_id";
                    ddl.DataBind();

                }
                catch (Exception err)
                {
                    ds = null;
                    throw;
                }
            }
            finally
            {
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
        }
        public DataSet SelectApplicationconfig(ApplicationConfig objconfig, int loctypid, string apptyp,string type)
        {
            DataSet ds = new DataSet();
            try
            {
                List<SqlParameter> list = new List<SqlParameter>();
                list.Add(new SqlParameter("@loctypeid", loctypid));
                list.Add(new SqlParameter("@apptyp", apptyp));
                list.Add(new SqlParameter("@type", type));
                ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_GetAllConfig", list);
            }
            catch (Exception err)
            {
                ds = null;
                throw;
            }
            finally
            {
            }
            // An exception is always rethrown, so this line only runs after a successful call.
            return ds;
        }
        public void BindDropdownAppForm(System.Web.UI.WebControls.DropDownList ddl, int applicationid, string cond = null)
        {
            DataSet ds = new DataSet();
            try
            {
                try
                {
                    List<SqlParameter> list = new List<SqlParameter>();
                    list.Add(new SqlParameter("@int_application_id", applicationid));
                    ds = DataAccessUtility.SelectDataSetViaStoreProcedureParam("SP_SelectForm", list);
                    ddl.DataSource = ds;
                    ddl.DataTextField = "Name";
                    ddl.DataValueField = "Id";
                    ddl.DataBind();
                }
                catch (Exception err)
                {
                    ds = null;
                    throw;
                }
            }
            finally
            {
                // ds is null here only after a failure, so a successful bind always frees the
                // DataSet.
                if (ds != null)
                {
                    ds.Clear();
                    ds.Dispose();
                }
            }
        }
    }
}
