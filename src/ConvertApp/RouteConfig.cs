/*
 * Turns on friendly URL routing at startup, so pages can be reached without their .aspx extension;
 * automatic redirects to the extensionless form are switched off.
 */
using Microsoft.AspNet.FriendlyUrls;
using System.Web;
using System.Web.Routing;

namespace ConvertApp
{
    public static class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            var settings = new FriendlyUrlSettings();
            settings.AutoRedirectMode = RedirectMode.Off;
            routes.EnableFriendlyUrls(settings);
        }
    }
}
