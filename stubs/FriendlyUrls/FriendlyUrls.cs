// Stand-in for Microsoft.AspNet.FriendlyUrls, which NuGet does not serve here: just the members
// RouteConfig calls. EnableFriendlyUrls routes an extensionless URL such as /About to the page
// ~/About.aspx when that page exists; every other URL, the .aspx ones included, passes through.
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.UI;

namespace Microsoft.AspNet.FriendlyUrls
{
    public enum RedirectMode
    {
        Off
    }

    public class FriendlyUrlSettings
    {
        public RedirectMode AutoRedirectMode { get; set; }
    }

    public static class RouteCollectionExtensions
    {
        public static void EnableFriendlyUrls(this RouteCollection routes, FriendlyUrlSettings settings)
        {
            routes.Add(new FriendlyUrlRoute());
        }
    }

    class FriendlyUrlRoute : RouteBase, IRouteHandler
    {
        public override RouteData GetRouteData(HttpContextBase httpContext)
        {
            string path = httpContext.Request.AppRelativeCurrentExecutionFilePath.TrimEnd('/');
            if (path == "~" || System.IO.Path.HasExtension(path) || !HostingEnvironment.VirtualPathProvider.FileExists(path + ".aspx"))
            {
                return null;
            }
            RouteData data = new RouteData(this, this);
            data.DataTokens["page"] = path + ".aspx";
            return data;
        }

        public override VirtualPathData GetVirtualPath(RequestContext requestContext, RouteValueDictionary values)
        {
            return null;
        }

        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return (IHttpHandler)BuildManager.CreateInstanceFromVirtualPath((string)requestContext.RouteData.DataTokens["page"], typeof(Page));
        }
    }
}
