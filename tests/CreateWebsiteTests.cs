/*
 * The test builds an IIS config file and a registry folder inside a temp folder, runs
 * CreateWebsite.exe against them twice, and checks both the resulting applicationHost.config and
 * the program's console output. Both runs share the same config file and registry folder, so the
 * second run sees everything the first one wrote. Its output must report that work as already
 * done, and several asserts demand a single matching entry where a repeat would have added a
 * duplicate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace TMR.Tests
{
    public class CreateWebsiteTests
    {
        [Fact]
        public void ConfiguresTheSampleConfigurationAndFindsItsOwnWorkOnASecondRun()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // The loop walks up from the test binaries until it finds TMR.sln. For example,
            // /a/b/bin/ trims to /a/b/bin and then goes up to /a/b; without TrimEnd, a trailing
            // slash would make GetDirectoryName return the same folder.
            while (!File.Exists(Path.Combine(root, "TMR.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string web = Path.Combine(temp, "web");
            foreach (string folder in new[] { "report", "data", "scripts", "settings", "recorder" })
            {
                Directory.CreateDirectory(Path.Combine(web, "res", folder));
            }
            string config = Path.Combine(temp, "applicationHost.config");
            File.Copy(Path.Combine(root, "stubs", "Microsoft.Web.Administration", "applicationHost.config"), config);
            // MONO_REGISTRY_PATH points Mono's registry at these folders under temp. Each key
            // reads its values from its values.xml, and WebDirectory is asserted below as the
            // physicalPath.
            string tmrKey = Path.Combine(temp, "registry", "LocalMachine", "software", "alvovel", "tmr");
            string iisKey = Path.Combine(temp, "registry", "LocalMachine", "software", "microsoft", "inetstp");
            Directory.CreateDirectory(tmrKey);
            Directory.CreateDirectory(iisKey);
            File.WriteAllText(Path.Combine(tmrKey, "values.xml"), "<values><value name=\"WebDirectory\" type=\"string\">" + web + "</value></values>");
            File.WriteAllText(Path.Combine(iisKey, "values.xml"), "<values><value name=\"MajorVersion\" type=\"int\">10</value></values>");

            string firstRun = Run(root, temp, config);
            string secondRun = Run(root, temp, config);

            XElement xml = XDocument.Load(config).Root;
            Func<XElement, string, string> attribute = (element, name) => (string)element.Attribute(name);
            XElement webServer = xml.Element("system.webServer");
            // Every handler except StaticFile must require Execute access.
            Assert.All(webServer.Element("handlers").Elements("add").Where(e => attribute(e, "name") != "StaticFile"),
                e => Assert.Equal("Execute", attribute(e, "requireAccess")));
            // Site.Start in Sites.cs writes serverAutoStart, so "true" here shows that the site
            // was started.
            XElement site = xml.Descendants("site").Single(e => attribute(e, "name") == "TMR");
            Assert.Equal("true", attribute(site, "serverAutoStart"));
            Assert.Equal("*:999:", attribute(site.Descendants("binding").Single(), "bindingInformation"));
            XElement application = site.Elements("application").Single(e => attribute(e, "path") == "/TMR");
            // XLinq attribute names are case-sensitive, so this checks for the exact lowercase
            // name "applicationpool".
            Assert.Equal("TMRPool", attribute(application, "applicationpool"));
            Assert.Equal(web, attribute(application.Element("virtualDirectory"), "physicalPath"));
            XElement pool = xml.Descendants("applicationPools").Single().Elements("add").Single(e => attribute(e, "name") == "TMRPool");
            Assert.Equal("Classic", attribute(pool, "managedPipelineMode"));
            Assert.Equal("ApplicationPoolIdentity", attribute(pool.Element("processModel"), "identityType"));
            Assert.Equal("true", attribute(webServer.Element("asp"), "enableParentPaths"));
            // Assert.Single with a filter demands exactly one match, so a duplicate entry added by
            // the second run fails here.
            Assert.Single(webServer.Descendants("isapiCgiRestriction").Elements("add"), e => attribute(e, "path").EndsWith(@"\res\applet\TMservercom.dll"));
            Assert.Single(webServer.Descendants("fileExtensions").Elements("add"), e => attribute(e, "fileExtension") == ".dll" && attribute(e, "allowed") == "true");
            XElement location = xml.Elements("location").Single(e => attribute(e, "path") == "TMR");
            Assert.Equal("true", attribute(location.Descendants("anonymousAuthentication").Single(), "enabled"));
            Assert.Contains("processed file: " + web + "/res/recorder", firstRun);
            Assert.Contains("TMservercom.dll......Enable", firstRun);
            // The second run must detect the restriction and extension that the first run added,
            // instead of adding them again.
            Assert.Contains("TMservercom.dll......Already Enabled", secondRun);
            Assert.Contains(".dll......Already Added", secondRun);
            Directory.Delete(temp, true);
        }

        private static string Run(string root, string temp, string config)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CreateWebsite.exe"));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["IIS_APPLICATIONHOST_CONFIG"] = config;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(temp, "registry");
            // stubs/bin goes first on PATH, using ':' as the separator, so any command the program
            // starts is looked up there first.
            start.EnvironmentVariables["PATH"] = Path.Combine(root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit; otherwise the child could block on a full
                // redirected pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
