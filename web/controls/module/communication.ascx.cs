using System;
using System.Net.Mail;
using System.Reflection;
using System.Web.UI;

using framework_library;

/// <summary>Sends the site's mails through System.Net.Mail (web.config: system.net/mailSettings).</summary>
public partial class controls_module_communication : UserControl
{
    /// <summary>Sends the mail (HTML body) with the subject; true when it was handed to the mail settings' delivery.</summary>
    public bool SendAnEmail(oEmail email, string subject)
    {
        try
        {
            using (MailMessage message = new MailMessage())
            {
                message.From = new MailAddress(email.fromAddress);
                message.To.Add(email.toAddress);
                if (!string.IsNullOrEmpty(email.bccAddress)) message.Bcc.Add(email.bccAddress);
                message.Subject = subject ?? "";
                message.Body = email.Body ?? "";
                message.IsBodyHtml = true;

                using (SmtpClient client = utils.MailClient())
                    client.Send(message);
            }
            return true;
        }
        catch (Exception ex)
        {
            exception.HandleException("communication:", MethodBase.GetCurrentMethod().Name, ex, Session["user"], false);
            return false;
        }
    }
}
