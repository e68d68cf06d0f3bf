using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>
        /// A mail client set up from web.config's system.net/mailSettings/smtp. Mono's SmtpClient reads only the network
        /// settings of that section, so its delivery method and pickup folder are applied here.
        /// </summary>
        public static SmtpClient MailClient()
        {
            SmtpClient client = new SmtpClient();
            SmtpSection settings = ConfigurationManager.GetSection("system.net/mailSettings/smtp") as SmtpSection;
            if (settings != null && settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
            }
            return client;
        }
    }
}
