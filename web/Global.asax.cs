/*
 * Registers the site's routes once when the application starts, so redirects to /admin, /home,
 * /error and /pages/{title} reach their pages.
 */
using System;
using System.Web;
using System.Web.Routing;

/// <summary>Starts the site: the routes that the pages redirect to.</summary>
public class Global : HttpApplication
{
    protected void Application_Start(object sender, EventArgs e)
    {
        RouteTable.Routes.MapPageRoute("admin", "admin", "~/Login.aspx");
        RouteTable.Routes.MapPageRoute("home", "home", "~/Home.aspx");
        RouteTable.Routes.MapPageRoute("error", "error", "~/Error.aspx");
        // The title segment is read back under the key canvas-title, for example by the grid
        // options save when it reopens the same canvas.
        RouteTable.Routes.MapPageRoute("canvas", "pages/{canvas-title}", "~/Canvas.aspx");
    }
}
