using System;
using System.Net.Mail;
using System.Reflection;
using System.Text;
using System.Web;
using framework_library;

namespace framework_business
{
    /// <summary>The custom actions a surface runs on its events (oSurface.surfaceActionId names the action).</summary>
    public static class xSurfaceCustomAction
    {
        /// <summary>
        /// The "Surface Save" action: mails the administrator that the user saved the item, with the item's values and
        /// the site's address (through System.Net.Mail and the mail settings of web.config).
        /// </summary>
        public static void SurfaceSave(oSurface surface, oSurfaceItem surfaceItem, int userId, string webAddress, string adminAddress, string fromAddress)
        {
            try
            {
                string userName = userId.ToString();
                foreach (ovUserShared user in xData.GetTypedByCriteriaSpecific("recId", typeof(ovUserShared), "recId", userId.ToString(), "", "pal_", false))
                    userName = user.userDisplay;

                StringBuilder body = new StringBuilder();
                body.AppendLine("<p>" + HttpUtility.HtmlEncode(userName) + " saved item " + surfaceItem.recId + " of " + HttpUtility.HtmlEncode(surface.name) + " on " + utils.fixDate(DateTime.Now) + ".</p>");
                body.AppendLine("<table>");
                // the form runs the action before it writes the item's query row: the values just saved are read from there
                xData.SaveSurfaceItemToQueryTable(surface.recId, surfaceItem.recId);
                foreach (string[] value in xSurfaceCustomMethod.ItemValues(surface.recId, surfaceItem.recId))
                    body.AppendLine("<tr><th align=\"left\">" + HttpUtility.HtmlEncode(value[0]) + "</th><td>" + HttpUtility.HtmlEncode(value[1]) + "</td></tr>");
                body.AppendLine("</table>");
                body.AppendLine("<p><a href=\"" + HttpUtility.HtmlAttributeEncode(webAddress) + "\">" + HttpUtility.HtmlEncode(webAddress) + "</a></p>");

                using (MailMessage message = new MailMessage(fromAddress, adminAddress))
                {
                    message.Subject = surface.name + ": item " + surfaceItem.recId + " saved";
                    message.Body = body.ToString();
                    message.IsBodyHtml = true;
                    using (SmtpClient client = utils.MailClient())
                        client.Send(message);
                }
            }
            catch (Exception ex)
            {
                exception.HandleException("surfaceCustomAction:", MethodBase.GetCurrentMethod().Name, ex, HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["user"] : null, true);
            }
        }
    }
}
