/*
 * Drives the mediswitch page through Browser while a separate stub host process answers the
 * switch. Check loads the page and posts a scheme and member number with the search button; the
 * first two tests read the rendered patient list or message. The third kills the stub process,
 * checks that the page greys out its globe and disables its inputs, and then restarts the host and
 * waits until it answers before returning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace SiteTests
{
    /// <summary>
    /// Turning off parallelization keeps tests in this collection from running beside the others
    /// while the stub host is down.
    /// </summary>
    [CollectionDefinition("stub host", DisableParallelization = true)]
    public class StubHostCollection { }

    [Collection("stub host")]
    public class MediSwitchTests
    {
        private static Browser Check(string scheme, string memberNo)
        {
            var browser = new Browser().Get("/pages/mediswitch");
            // Field turns a control's short id into the name the page posts it under.
            return browser.PostBack(new Dictionary<string, string> { { browser.Field("ddMedicalAids"), scheme }, { browser.Field("txtMemberNo"), memberNo } },
                browser.Field("btnSearch"));
        }

        [Fact]
        public void KnownMemberListsDependantsWithValidationAndDisclaimer()
        {
            var browser = Check("HARB01", "1001");
            // The placeholder option comes first, then one option per dependant ("P|member|name…")
            // in order, closing the select.
            Assert.Matches("<option value=\"\">select patient..</option>\\s*<option value=\"P\\|1001\\|John[^\"]*\">John Smith - 00</option>\\s*"
                + "<option value=\"P\\|1001\\|Jane[^\"]*\">Jane Smith - 01</option>\\s*</select>", browser.Html);
            Assert.Contains("CHF - Card Holder File", browser.Html);
            Assert.Contains("Details as held by the scheme on the day of the check; confirm them with the patient.", browser.Html);
            Assert.Contains(">Harbour Health</span>", browser.Html);
            Assert.DoesNotContain("No Valid Patient Information Found.", browser.Html);
        }

        [Fact]
        public void MemberWithoutPatientsIsNotFoundOrValidatedDirectly()
        {
            var browser = Check("COAST1", "1001");
            Assert.Contains("No Valid Patient Information Found.", browser.Html);
            Assert.DoesNotContain("select patient..", browser.Html);

            browser = Check("RIDGE1", "5005");
            Assert.Contains("The member number is valid, however, no patients details are transferrable from the medical aid.", browser.Html);
        }

        [Fact]
        public void SwitchThatDoesNotAnswerDisablesTheCheck()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "scripts", "start.sh"))) root = Path.GetDirectoryName(root);
            string run = Path.Combine(root, ".run");
            // start.sh leaves the stub host's process id in .run/stubs.pid.
            var stubs = Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(run, "stubs.pid")).Trim()));
            stubs.Kill();
            // Waiting for exit makes sure the page load below finds no switch answering.
            stubs.WaitForExit();
            try
            {
                var browser = new Browser().Get("/pages/mediswitch");
                Assert.Matches("<span id=\"[^\"]*globe\"[^>]*style=\"color:Red;\"", browser.Html);
                Assert.Matches("<select name=\"[^\"]*ddMedicalAids\"[^>]*disabled=\"disabled\"", browser.Html);
                Assert.Matches("<input name=\"[^\"]*txtMemberNo\"[^>]*disabled=\"disabled\"", browser.Html);
                Assert.Matches("<input type=\"submit\" name=\"[^\"]*btnSearch\"[^>]*disabled=\"disabled\"", browser.Html);
            }
            finally
            {
                // the same command scripts/start.sh starts the stub host with
                Process.Start("bash", "-c 'nohup mono \"" + root + "/stubs/StubServers/bin/StubServers.exe\" http://127.0.0.1:8090/ > \"" + run
                    + "/stubs.log\" 2>&1 & echo $! > \"" + run + "/stubs.pid\"'").WaitForExit();
                // Polls the stub's online endpoint up to 100 times at 100 ms, about ten seconds,
                // so later tests find it running again. A refused connection surfaces through
                // Result as an AggregateException and is ignored.
                using (var client = new HttpClient())
                    for (int i = 0; i < 100; i++)
                    {
                        try { if (client.GetAsync("http://127.0.0.1:8090/mediswitch/online").Result.IsSuccessStatusCode) break; }
                        catch (AggregateException) { }
                        Thread.Sleep(100);
                    }
            }
        }
    }
}
