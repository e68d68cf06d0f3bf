// Stand-in for the medical-aid switch behind MediSwitch (isOnline, MSVPatientDataSingle): it answers
// member checks (MSV) from the made-up schemes and members in members.txt beside it.
//   GET /mediswitch/online                                      -> 200 "online"
//   GET /mediswitch/msv?scheme=CODE&member=NO&dependant=CODE    -> reply lines, fields split by '|':
//     M|scheme|member|patients found|...|main scheme (field 15)
//     P|member|first|middle|last|dependant code|email|tel|cell|record code|status   (one per dependant found)
//     RV|validation result (02: the scheme validates directly)||disclaimer|||validation method (01 CDV, 02 CHF, 03 SO)
//     E|message   (a scheme the switch does not know)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace StubServers
{
    public static class MediSwitchServer
    {
        private static readonly string[][] records = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "members.txt"))
            .Where(line => line.Length > 0 && !line.StartsWith("#")).Select(line => line.Split('|')).ToArray();

        public static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/mediswitch/online")
                Program.Reply(context, 200, "online");
            else if (path == "/mediswitch/msv")
                Program.Reply(context, 200, MemberCheck(context.Request.QueryString["scheme"] ?? "", context.Request.QueryString["member"] ?? "",
                    context.Request.QueryString["dependant"] ?? ""));
            else
                Program.Reply(context, 404, "no such request");
        }

        private static string MemberCheck(string scheme, string member, string dependant)
        {
            string[] found = records.FirstOrDefault(r => r[0] == "scheme" && r[1] == scheme);
            if (found == null)
                return "E|scheme " + scheme + " is not known to the switch\n";
            List<string[]> patients = records.Where(r => r[0] == "patient" && r[1] == scheme && r[2] == member
                && (dependant.Length == 0 || r[6] == dependant)).ToList();

            string[] m = new string[16];
            m[0] = "M"; m[1] = scheme; m[2] = member; m[3] = patients.Count.ToString(); m[15] = found[2];
            string reply = string.Join("|", m.Select(f => f ?? "")) + "\n";
            foreach (string[] p in patients)
                reply += "P|" + string.Join("|", p.Skip(2)) + "\n";
            return reply + "RV|" + found[3] + "||" + found[5] + "|||" + found[4] + "\n";
        }
    }
}
