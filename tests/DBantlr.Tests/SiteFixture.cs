/*
 * Shared by every test class in the "site" collection through SiteCollection, so xUnit builds it
 * once before the first such test and disposes it after the last. Root is found by walking up from
 * the test binaries to the folder holding start.sh, and every command is run through bash from
 * there. Dispose stops the site, then removes the probe page and the upload and error folders that
 * the probe's calls fill.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Xunit;

namespace DBantlr.Tests
{
    // Starts the program the way the README's start command does, and stops what it started.
    public class SiteFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public const string Url = "http://127.0.0.1:8085/";

        public static readonly string WebRoot = Path.Combine(Root, "src", "ConvertApp");

        // The probe page calls the libraries inside a real request; it and what it writes go after.
        public SiteFixture()
        {
            File.Copy(Path.Combine(Root, "tests", "DBantlr.Tests", "LibraryProbe.aspx"), Path.Combine(WebRoot, "LibraryProbe.aspx"), true);
            Run("start.sh");
        }

        public void Dispose()
        {
            Run("start.sh stop");
            File.Delete(Path.Combine(WebRoot, "LibraryProbe.aspx"));
            foreach (string dir in new[] { "UploadFile", "Error" })
            {
                if (Directory.Exists(Path.Combine(WebRoot, dir))) Directory.Delete(Path.Combine(WebRoot, dir), true);
            }
        }

        public static string Get(string path)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = client.GetAsync(Url + path).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                // The body goes into the failure message so a broken page shows its error.
                Assert.True(response.IsSuccessStatusCode, path + ": " + body);
                return body;
            }
        }

        static void Run(string command)
        {
            // Output is read to the end before WaitForExit, since waiting first could block once
            // the redirected pipe fills; a nonzero exit throws with that output.
            ProcessStartInfo info = new ProcessStartInfo("bash", Path.Combine(Root, command));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(command + " failed: " + output);
                }
            }
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "start.sh")))
            {
                // BaseDirectory ends with a slash, and without the trim GetDirectoryName would
                // return the same folder instead of its parent.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
