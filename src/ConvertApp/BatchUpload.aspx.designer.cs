namespace ConvertApp
{
    public partial class BatchUpload
    {
        protected global::System.Web.UI.WebControls.DropDownList DropDownListlogicalgrp;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button btnUpload;

        protected global::System.Web.UI.WebControls.Label lblSuccess;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListBusProc;

        protected global::System.Web.UI.WebControls.DropDownList DropDownListProg;

        protected global::System.Web.UI.WebControls.Button Button1;

        protected global::System.Web.UI.WebControls.GridView GridView1;
    }
}
