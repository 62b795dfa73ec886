using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace KAcReporBD.Tests
{
    /// <summary>
    /// Runs the stand-in server under mono on a free port and keeps the lines it prints.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public readonly string Server = "localhost:" + FreePort();
        readonly List<string> lines = new List<string>();
        Process process;

        public StandIn()
        {
            Start();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        void Start()
        {
            // Cleared so that lines from the killed process cannot satisfy a later WaitForLine.
            lock (lines) lines.Clear();
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KAcReporWCF/bin/Debug/net48/KAcReporWCF.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Server.Split(':')[1]) { RedirectStandardOutput = true });
            // Output arrives on another thread, hence the lock. A null Data marks the end of the
            // stream.
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            WaitForLine("Listening at net.tcp://" + Server + "/KAcReporWCF");
        }

        /// <summary>Kills the server, which drops every session, and starts it again on the same port.</summary>
        public void Restart()
        {
            Dispose();
            Start();
        }

        public void WaitForLine(string line)
        {
            // 300 tries 50 ms apart give about 15 seconds before the test fails.
            for (int i = 0; i < 300; i++)
            {
                lock (lines) if (lines.Contains(line)) return;
                Thread.Sleep(50);
            }
            Assert.Fail("The stand-in did not print: " + line);
        }

        public void Dispose()
        {
            // WaitForExit makes sure the old process is gone before Start binds the same port
            // again.
            process.Kill();
            process.WaitForExit();
        }
    }
}
