using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// stubs/DriverServer in its own process, serving a packages folder
    /// </summary>
    sealed class DriverServerProcess : IDisposable
    {
        private readonly Process _process;

        public DriverServerProcess(string packagesFolder)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "DriverServer.dll"));
            info.ArgumentList.Add(port.ToString());
            info.ArgumentList.Add(packagesFolder);
            _process = Process.Start(info);
            _process.StandardOutput.ReadLine();
            Address = string.Format("http://127.0.0.1:{0}/", port);
        }

        /// <summary>
        /// What the DriverServer setting is set to
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// The folder above the repository's stubs/ folder
        /// </summary>
        public static string RepositoryRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(directory.FullName, "stubs")))
                directory = directory.Parent;
            return directory.FullName;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
