// Stand-in for the licence server behind licenceHandler.GetLicence: it always refuses, whatever key it is asked about.
using System.Net;

namespace StubServers
{
    public static class LicenceServer
    {
        public static void Handle(HttpListenerContext context)
        {
            Program.Reply(context, 403, "licence refused");
        }
    }
}
