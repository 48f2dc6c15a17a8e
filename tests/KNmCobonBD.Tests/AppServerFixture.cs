/*
 * Runs the AppServer executable under mono as a child process, on a free loopback port, with a new
 * temporary database file and one user, ana with password secreta. Test classes use it to get a
 * logged-in KNmCobon. Start waits for the server's first output line, so tests connect only once
 * it is listening. Kill and then Start restart the server on the same port and database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KNmCobonBD;
using Xunit;

namespace KNmCobonBD.Tests
{
    /// <summary>The stand-in server under mono on a free loopback port, with a fresh database.</summary>
    public sealed class AppServerFixture : IDisposable
    {
        static readonly string exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/AppServer/bin/Debug/net48/AppServer.exe");

        public readonly string Port = FreePort();
        readonly string database = Path.GetTempFileName();
        Process server;

        public AppServerFixture()
        {
            Start();
        }

        /// <summary>
        /// Port 0 lets the OS choose an unused port. The listener is stopped at once so the server
        /// can bind that port.
        /// </summary>
        public static string FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Start()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
            foreach (string arg in new[] { exe, Port, database, "ana:secreta" })
                start.ArgumentList.Add(arg);
            server = Process.Start(start);
            // ReadLine blocks until the server prints its listening line, so no test connects
            // before the host is open.
            Assert.Contains("listening", server.StandardOutput.ReadLine());
        }

        public void Kill()
        {
            server.Kill();
            server.WaitForExit();
        }

        /// <summary>What a COM caller does first: create the class, point it at the server, log in.</summary>
        public KNmCobon Login()
        {
            KNmCobon cobon = new KNmCobon();
            cobon.Set_Appserver("localhost", Port);
            Assert.Equal(0, cobon.ProgramLogin(new object[] { "ana", "secreta" }, out _, out _));
            return cobon;
        }

        public void Dispose()
        {
            Kill();
            File.Delete(database);
        }
    }
}
