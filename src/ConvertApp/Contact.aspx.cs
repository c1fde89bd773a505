/*
 * Code-behind for the Contact page; its Page_Load does nothing on any request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ConvertApp
{
    public class Contact : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
