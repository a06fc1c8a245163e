/*
 * Starts a dynalite server under node on a free loopback port and offers its HTTP address as
 * Endpoint. The constructor finds the package directory, picks the port, launches node and blocks
 * until the port accepts connections; Dispose ends the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Scopa.Host
{
    /// <summary>
    /// dynalite (npm, from the repo's node_modules): the DynamoDB server on a free loopback port, for a run or the tests.
    /// </summary>
    public sealed class Dynalite : IDisposable
    {
        readonly Process node;
        public readonly string Endpoint;

        public Dynalite()
        {
            string root = AppContext.BaseDirectory;
            // Climbs one directory per pass; at the filesystem root GetDirectoryName gives null
            // and the search ends with the exception. TrimEnd makes a trailing separator not count
            // as a level.
            while (!File.Exists(Path.Combine(root, "node_modules", "dynalite", "cli.js")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar)) ?? throw new InvalidOperationException("run npm ci: no node_modules/dynalite");
            // Port 0 lets the system choose a free port; the listener stops so that node can bind
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            node = Process.Start(new ProcessStartInfo("node", "node_modules/dynalite/cli.js --host 127.0.0.1 --port " + port + " --createTableMs 0") { WorkingDirectory = root, RedirectStandardOutput = true });
            Endpoint = "http://127.0.0.1:" + port;
            // Polls every 50 ms and rethrows the connection error once 10 seconds have passed.
            for (var sw = Stopwatch.StartNew(); ; Thread.Sleep(50))
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) { if (sw.Elapsed.TotalSeconds > 10) throw; }
        }

        public void Dispose()
        {
            // Kill(true) also ends the process's children.
            if (!node.HasExited) node.Kill(true);
            node.WaitForExit();
        }
    }
}
