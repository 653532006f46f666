/*
 * Starts the example host as a child bash process running example/run, with the HTTP port,
 * directory-server port, folder and a no-build flag passed as environment variables. The
 * constructor blocks until the script prints a line beginning "Ready:". Tests then read pages with
 * Get and submit forms with PostBack, which rebuilds what a browser would post from the rendered
 * hidden fields and select lists. Dispose signals the script, waits, and deletes the folder only
 * if the parameterless constructor created it.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Jaldevex.ParentSelector.Tests
{
    /// <summary>
    /// Runs example/run (without its build: the test run has built) on a free port and a folder of
    /// its own, and talks to it over HTTP.
    /// </summary>
    public class ExampleHost : IDisposable
    {
        public const string LicensePage = "/_admin/Jaldevex.ParentSelectorPL/ProductLicense.aspx?fid=1b42a1b1-0b9d-4cea-a181-a0f914c0e47f";

        readonly Process process;
        readonly int port;
        bool ownsHostDir;

        internal ExampleHost(string hostDir)
        {
            HostDir = hostDir;
            port = FreePort();
            LdapPort = FreePort();

            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(RepoRoot(), "example/run"));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["LDAP_PORT"] = LdapPort.ToString();
            start.EnvironmentVariables["HOST_DIR"] = hostDir;
            start.EnvironmentVariables["NO_BUILD"] = "1";
            process = Process.Start(start);
            string line;
            // The loop stops at the first line starting "Ready:" or at the end of output (null);
            // the check below tells these two cases apart.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("Ready:"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("example/run ended before the host was ready; see " + hostDir);
            }
        }

        public ExampleHost()
            : this(NewHostDir())
        {
            // Only a folder made by NewHostDir is owned; Dispose leaves a folder passed to the
            // internal constructor in place.
            ownsHostDir = true;
        }

        public string HostDir { get; private set; }

        /// <summary>
        /// The port of the host's directory server.
        /// </summary>
        public int LdapPort { get; private set; }

        static int FreePort()
        {
            // Binding port 0 makes the OS choose an unused loopback port, and the listener is
            // stopped at once so the child process can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + port; }
        }

        public string Get(string path)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(BaseUrl + path);
            }
        }

        /// <summary>
        /// Posts the form of a page back with its hidden fields and the given fields
        /// ("name=value", the name as the page renders it).
        /// </summary>
        public string PostBack(string path, string page, params string[] fields)
        {
            NameValueCollection form = new NameValueCollection();
            // Only hidden inputs whose attributes come in the order name, id, value are matched.
            // Values are HTML-decoded because the page attribute-encodes them, so "&amp;" posts as
            // "&".
            foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\""))
            {
                form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
            }
            foreach (Match select in Regex.Matches(page, "<select name=\"([^\"]+)\"([^>]*)>(.*?)</select>", RegexOptions.Singleline))
            {
                // As a browser does: the selected option, else the first; nothing from a disabled list.
                Match option = Regex.Match(select.Groups[3].Value, "selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success)
                {
                    option = Regex.Match(select.Groups[3].Value, "value=\"([^\"]*)\"");
                }
                if (option.Success && !select.Groups[2].Value.Contains("disabled"))
                {
                    form[select.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
                }
            }
            // The given fields are applied last, so they override a hidden or select value of the
            // same name. Splitting at the first '=' keeps later '=' signs in the value: "a=b=c"
            // sets a to "b=c".
            foreach (string field in fields)
            {
                int split = field.IndexOf('=');
                form[field.Substring(0, split)] = field.Substring(split + 1);
            }
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(BaseUrl + path, form));
            }
        }

        /// <summary>
        /// Stops the host as Ctrl+C would, so that example/run stops nginx and the FastCGI server.
        /// </summary>
        public void Dispose()
        {
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            // The script gets up to a minute to stop before the folder is deleted.
            process.WaitForExit(60000);
            if (ownsHostDir)
            {
                Directory.Delete(HostDir, true);
            }
        }

        public static string NewHostDir()
        {
            return Path.Combine(Path.GetTempPath(), "jaldevex-host-" + Guid.NewGuid().ToString("N"));
        }

        public static string RepoRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until a folder holds the solution file.
            // TrimEnd('/') stops a trailing slash from giving back the same folder:
            // "/r/tests/bin/" becomes "/r/tests/bin", then "/r/tests".
            while (!File.Exists(Path.Combine(folder, "Jaldevex.ParentSelector.sln")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
