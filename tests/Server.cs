using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// priraZo.exe started as the README starts it: under Mono with MONO_IOMAP=all, stubs/ on PATH
    /// and a copy of the registry stand-in (or an empty registry), with a home folder of its own,
    /// on a free loopback port.
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>
        /// A fresh folder per instance, so a second Server started beside this one shares no files
        /// with it.
        /// </summary>
        public readonly string Home = Path.Combine(Path.GetTempPath(), "priraZo-" + Guid.NewGuid().ToString("N"));
        private readonly StringBuilder output = new StringBuilder();
        private readonly Process process;
        private readonly string url;

        public Server() : this(true) { }

        internal Server(bool officeInstalled)
        {
            // Walks up parent folders to the first one holding stubs/, splitting on '/' only.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            stubs = Path.Combine(stubs, "stubs");
            string registry = Path.Combine(Home, "registry");
            Directory.CreateDirectory(registry);
            if (officeInstalled)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(stubs, "registry"), "*.xml", SearchOption.AllDirectories))
                {
                    // Keeps the relative path: stubs/registry/a/b.xml is copied to
                    // Home/registry/a/b.xml.
                    string copy = registry + file.Substring(stubs.Length + "/registry".Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }

            // Port 0 makes the OS pick a free port. It is released again so priraZo can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)free.LocalEndpoint).Port);
            free.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "priraZo.exe");
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", exe, url));
            start.UseShellExecute = false;
            // Dispose ends the program by writing a line to it.
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            process = Process.Start(start);
            // Events arrive on another thread while WaitForOutput reads, so both sides lock on
            // output.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Waits until the exit prompt appears, which is taken as the sign that the server has
            // started.
            WaitForOutput("Press any key for exit ... ");
        }

        /// <summary>
        /// Waits up to 20 seconds for the program to print the text.
        /// </summary>
        public bool WaitForOutput(string text)
        {
            // 200 tries × 100 ms = 20 s.
            for (int i = 0; i < 200; i++)
            {
                lock (output) { if (output.ToString().Contains(text)) return true; }
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// Sends the fields, name and value in turn, form-urlencoded; answers the response body.
        /// </summary>
        public string Send(string method, string path, params string[] fields)
        {
            StringBuilder body = new StringBuilder();
            // fields must come in name/value pairs; an odd count throws IndexOutOfRangeException.
            // Only values are escaped, so names must already be URL-safe.
            for (int i = 0; i < fields.Length; i += 2)
                body.AppendFormat("{0}{1}={2}", i == 0 ? "" : "&", fields[i], Uri.EscapeDataString(fields[i + 1]));
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // A non-success status makes UploadString throw WebException, which the 404 test
                // relies on.
                return client.UploadString(url + path, method, body.ToString());
            }
        }

        public void Dispose()
        {
            process.StandardInput.WriteLine();
            // Home is deleted only after the process has ended or been killed, so none of its
            // files are still open.
            if (!process.WaitForExit(10000)) process.Kill();
            Directory.Delete(Home, true);
        }
    }
}
