using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CareLogger.Tests
{
    /// <summary>
    /// Runs the stand-in phone and the server replacement as a user does (README), each as its own
    /// process, built by the solution beside this project.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        static readonly string Root = FindRoot();
        static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)));

        readonly string folder = Path.Combine(Path.GetTempPath(), "carelogger-tests", Guid.NewGuid().ToString("N"));
        Process server;

        public Harness()
        {
            Directory.CreateDirectory(folder);
            PhoneData = Path.Combine(folder, "phone");
        }

        public string PhoneData { get; }

        public int Port { get; private set; }

        public string Server => $"127.0.0.1:{Port}";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CareLogger.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        static string Output(string project) => Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll");

        /// <summary>Starts the server replacement on a free port with a new database.</summary>
        public void StartServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder };
            foreach (var a in new[] { Output("CareServer"), "--urls", $"http://{Server}", "--db", Path.Combine(folder, "care.db") })
                start.ArgumentList.Add(a);
            server = Process.Start(start);
            server.OutputDataReceived += (s, e) => { };
            server.ErrorDataReceived += (s, e) => { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            var clock = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, Port);
                        return;
                    }
                }
                catch (SocketException) when (clock.Elapsed < TimeSpan.FromSeconds(60) && !server.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Stops the server replacement; StartServer starts it again on the same database.</summary>
        public void StopServer()
        {
            server.Kill(true);
            server.WaitForExit();
        }

        /// <summary>Starts the phone, types the commands, ends it and returns what it printed.</summary>
        public string Phone(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Output("PhoneHost"));
            start.ArgumentList.Add(PhoneData);
            if (Port != 0)
                start.Environment["http_proxy"] = $"http://{Server}";
            using (var phone = Process.Start(start))
            {
                var output = new StringBuilder();
                phone.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                phone.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                phone.BeginOutputReadLine();
                phone.BeginErrorReadLine();
                foreach (var command in commands)
                    phone.StandardInput.WriteLine(command);
                phone.StandardInput.Close();
                if (!phone.WaitForExit(180000))
                    phone.Kill(true);
                phone.WaitForExit();
                lock (output)
                    return output.ToString();
            }
        }

        /// <summary>Runs one statement on the server's own database (for what the phone cannot show) and returns its first value.</summary>
        public string Sql(string sql)
        {
            using var db = new SqliteConnection($"Data Source={Path.Combine(folder, "care.db")};Pooling=false");
            db.Open();
            using var command = db.CreateCommand();
            command.CommandText = sql;
            return command.ExecuteScalar()?.ToString();
        }

        /// <summary>The commands that point the phone's settings at the server replacement.</summary>
        public string[] Setup() => new[] { "tap Configure", "tap Settings", "type tbPIN 0000", "tap OK", $"type tbIP {Server}", "tap Save" };

        /// <summary>Setup, then log in with Enter in the password box (the Login button ends at the licence check).</summary>
        public string[] LogIn(string name, string password) => Setup().Concat(new[] { "tap Log In", $"type tbName {name}", $"type tbPassword {password}", "enter tbPassword" }).ToArray();

        /// <summary>The screen each show printed, in order.</summary>
        public static string[] Shows(string output) => output.Replace("\r\n", "\n").Split("> show\n").Skip(1)
            .Select(s => s.IndexOf("\n> ") < 0 ? s : s.Substring(0, s.IndexOf("\n> "))).ToArray();

        /// <summary>What the phone printed after the last time it was given this command, up to the end of the next screen shown.</summary>
        public static string After(string output, string command)
        {
            output = output.Replace("\r\n", "\n");
            string rest = output.Substring(output.LastIndexOf("> " + command + "\n") + command.Length + 3);
            int show = command == "show" ? 0 : rest.IndexOf("> show\n");
            int end = show < 0 ? -1 : rest.IndexOf("\n> ", show);
            return end < 0 ? rest : rest.Substring(0, end + 1);
        }

        public void Dispose()
        {
            if (server != null && !server.HasExited)
                server.Kill(true);
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
