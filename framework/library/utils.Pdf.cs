using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;

namespace framework_library
{
    public static partial class utils
    {
        /// <summary>
        /// Writes the HTML page at the source (a file path or a URL) as a PDF file to the destination, through the
        /// wkhtmltopdf program (Debian package wkhtmltopdf). Portrait or landscape pages, an optional header and footer
        /// line, in colour or greyscale. True when the PDF file was written.
        /// </summary>
        public static bool ConvertHTMLToPDFFile(string source, string destinationFile, bool portrait, string headerText, string footerText, bool grayscale)
        {
            try
            {
                List<string> arguments = new List<string> { "--quiet", "--encoding", "utf-8", "--orientation", portrait ? "Portrait" : "Landscape" };
                if (!string.IsNullOrEmpty(headerText)) arguments.AddRange(new[] { "--header-center", headerText });
                if (!string.IsNullOrEmpty(footerText)) arguments.AddRange(new[] { "--footer-center", footerText });
                if (grayscale) arguments.Add("--grayscale");
                arguments.Add(source);
                arguments.Add(destinationFile);

                if (File.Exists(destinationFile)) File.Delete(destinationFile);

                ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf", string.Join(" ", arguments.ConvertAll(QuoteArgument)));
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                start.RedirectStandardError = true;
                using (Process converter = Process.Start(start))
                {
                    System.Threading.Tasks.Task<string> errors = converter.StandardError.ReadToEndAsync();
                    converter.StandardOutput.ReadToEnd();
                    if (!converter.WaitForExit(120000))
                    {
                        converter.Kill();
                        throw new TimeoutException("wkhtmltopdf did not finish converting " + source);
                    }
                    if (converter.ExitCode != 0 || !File.Exists(destinationFile))
                        throw new InvalidOperationException("wkhtmltopdf exited with " + converter.ExitCode + " converting " + source + ": " + errors.Result);
                }
                return true;
            }
            catch (Exception ex)
            {
                object user = HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session["user"] : null;
                exception.HandleException("utils:", MethodBase.GetCurrentMethod().Name, ex, user, false);
                return false;
            }
        }

        /// <summary>One command-line argument in double quotes, as Mono's process start splits the line (shell rules).</summary>
        private static string QuoteArgument(string argument)
        {
            return "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
