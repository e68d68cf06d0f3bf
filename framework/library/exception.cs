/*
 * Appends each caught error to errors.log under ~/App_Data (or the temp folder when that can't be
 * mapped), with time, severity, source, method, user and the exception text.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace framework_library
{
    /// <summary>Records the errors the pages catch in ~/App_Data/errors.log, one block an error, where they can be read back.</summary>
    public static class exception
    {
        private static readonly object logLock = new object();

        public static void HandleException(string source, string methodName, Exception ex, object user, bool isCritical = false)
        {
            // An oUser is logged as its id and email; any other value as its string, and null as
            // empty.
            string who = user is oUser ? ((oUser)user).recId + " " + ((oUser)user).email : Convert.ToString(user);
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}{3} user:{4}{5}{6}{5}",
                DateTime.Now, isCritical ? "CRITICAL" : "ERROR", source, methodName, who, Environment.NewLine, ex);
            string folder = HostingEnvironment.MapPath("~/App_Data") ?? Path.GetTempPath();
            // Serialises writers in this process, so concurrent requests don't interleave their
            // entries.
            lock (logLock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "errors.log"), entry);
            }
        }
    }
}
