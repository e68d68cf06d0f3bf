using System;
using System.Web;
using framework_library;

namespace framework_business
{
    /// <summary>What the pages ask of the current request: the signed-in user, the setup row, route values and permissions.</summary>
    public static partial class handler
    {
        /// <summary>The active setup row of this installation.</summary>
        public static oSetup ReturnSetup(bool flag = false)
        {
            return (oSetup)xData.GetTypedByCriteriaSpecific("recId", typeof(oSetup), "isActive", "1", "recId")[0];
        }

        /// <summary>The user signed in on this session, or null.</summary>
        public static oUser ReturnUser()
        {
            return HttpContext.Current.Session["user"] as oUser;
        }

        /// <summary>The value of the route parameter of the current request, or null.</summary>
        public static string GetRoutedData(string key)
        {
            object value;
            return HttpContext.Current.Request.RequestContext.RouteData.Values.TryGetValue(key, out value) ? Convert.ToString(value) : null;
        }

        /// <summary>True when an active row of pal_oPermission lets the signed-in user's userType open the page (its app-relative path).</summary>
        public static bool ValidatePermission(string appRelativeVirtualPath)
        {
            oUser user = ReturnUser();
            return user != null && xData.GetTypedByCriteriaSpecific("recId", typeof(oPermission), "pagePath,userType,isActive", appRelativeVirtualPath + "," + user.userType + ",1").Count > 0;
        }
    }
}
