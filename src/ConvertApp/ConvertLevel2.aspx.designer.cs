namespace ConvertApp
{
    public partial class ConvertLevel2
    {
        protected global::System.Web.UI.WebControls.DropDownList DropDownListBusProc;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListProg;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMsg;

        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
