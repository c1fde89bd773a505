namespace ConvertApp
{
    public partial class _Default
    {
        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Label lblSuccess;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListBusProc;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListProg;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
