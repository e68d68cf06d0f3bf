using System;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Web;
using framework_library;

namespace framework_business
{
    /// <summary>Asks the licence server (setting licenceServer) whom a licence key belongs to.</summary>
    public static class licenceHandler
    {
        /// <summary>The customer the server names for the key (the body of its answer); a refusal gives a pCustomers with no customer.</summary>
        public static pCustomers GetLicence(string licenceKey)
        {
            pCustomers customers = new pCustomers();
            try
            {
                using (WebClient client = new WebClient())
                    customers.customerCode = client.DownloadString(ConfigurationManager.AppSettings["licenceServer"] + "?key=" + HttpUtility.UrlEncode(licenceKey)).Trim();
            }
            catch (WebException ex)
            {
                // an answer with a refusal status is the server's "no"; anything else is a fault worth recording
                if (ex.Response == null)
                    exception.HandleException("licenceHandler:", MethodBase.GetCurrentMethod().Name, ex, HttpContext.Current.Session["user"], true);
            }
            return customers;
        }
    }
}
