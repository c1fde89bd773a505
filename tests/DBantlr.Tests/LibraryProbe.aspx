<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="System.Security.Principal" %>
<%@ Import Namespace="System.Web.Security" %>
<%@ Import Namespace="GenClassLibrary" %>
<%@ Import Namespace="DataAccess" %>
<script runat="server">
    // The tests' probe: calls the libraries' request-bound members inside a real request of the site. The grid
    // and HttpUtility calls run here too: outside a request, Mono's System.Web swaps the process' configuration.
    protected void Page_Load(object sender, EventArgs e)
    {
        GenClass obj = new GenClass();
        string result = "";
        switch (Request["call"])
        {
            case "grids":
                DataAccessUtility.BindGridViewWithConditionViaProcedure("lib_list", null, Grid);
                result = Grid.Rows.Count + " " + Grid.Rows[2].Cells[0].Text;
                SqlCommand cmd = new SqlCommand("SELECT pname FROM lib_items WHERE pvalue = @v");
                cmd.Parameters.AddWithValue("@v", "g");
                obj.bindgrid_byParam(cmd, Grid);
                result += " " + Grid.Rows.Count + " " + Grid.Rows[0].Cells[0].Text;
                break;
            case "encode":
                result = obj.encode(Request["text"]) + " " + obj.decode(obj.encode(Request["text"])) + " " + (obj.encode("") == null) + " " + (obj.decode("not base64!") == null);
                break;
            case "sessionreset":
                obj.sessionreset();
                break;
            case "sessionreset-opt":
                obj.sessionreset(Request["opt"]);
                break;
            case "connection-sessionreset":
                new Connection().sessionreset();
                break;
            case "session-cookie":
                obj.SetSessionCookie();
                result = FormsAuthentication.Decrypt((string)Session["AuthTokenPage"]).Name;
                break;
            case "expired":
                result = GenClass.IsSessionExpired().ToString();
                break;
            case "user":
                Context.User = new GenericPrincipal(new GenericIdentity(Request["name"]), null);
                result = DataAccessUtility.CurrentUser;
                break;
            case "error":
                ExceptionHandler.WriteException(Request["message"], "12");
                result = System.IO.File.ReadAllText(Server.MapPath("/Error/") + DateTime.Today.ToString("dd-MM-yyyy") + ".txt");
                break;
            case "image":
                result = obj.VALIDIMAGE_TYPE(Upload).ToString();
                break;
            case "upload":
                obj.createdir(Server.MapPath("~/UploadFile/u1"));
                result = obj.fileupload(Upload, "u1", "doc_");
                break;
        }
        Response.Write("[" + result + "]");
        Response.End();
    }
</script>
<form runat="server"><asp:FileUpload ID="Upload" runat="server" /><asp:GridView ID="Grid" runat="server" /></form>
