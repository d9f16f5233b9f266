using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using App.Navigation;
using Common.WinInterop.Helpers;
using DriversInstaller;
using Xunit;

namespace Tests
{
    public sealed class ItunesInstallerTests : IDisposable
    {
        private static readonly byte[] InstallerSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private readonly string _packages = Path.Combine(Path.GetTempPath(), "driver-packages-" + Guid.NewGuid().ToString("N"));
        private readonly string _installedLog;
        private readonly string _platformFolder;

        public ItunesInstallerTests()
        {
            _platformFolder = Path.Combine(_packages, SystemInfo.OsPlatform == Platform.Windows64 ? "windows64" : "windows32");
            Directory.CreateDirectory(_platformFolder);
            _installedLog = Path.Combine(_packages, "installed.log");
            Environment.SetEnvironmentVariable("MSIEXEC_LOG", _installedLog);
            string stubs = Path.Combine(DriverServerProcess.RepositoryRoot(), "stubs");
            if (!Environment.GetEnvironmentVariable("PATH").StartsWith(stubs))
                Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public void Dispose()
        {
            Directory.Delete(_packages, true);
        }

        private void AddPackage(string name, int size, bool isInstaller = true)
        {
            var content = new byte[size];
            new Random(size).NextBytes(content);
            if (isInstaller)
                InstallerSignature.CopyTo(content, 0);
            File.WriteAllBytes(Path.Combine(_platformFolder, name), content);
        }

        /// <summary>
        /// Runs the installation as MainWindow starts it, against stubs/DriverServer
        /// </summary>
        private ItunesInstaller Install(Action<ItunesInstaller> subscribe)
        {
            using (var server = new DriverServerProcess(_packages))
            {
                var installer = new ItunesInstaller(server.Address + "get_driver.php", "Driver Installer");
                subscribe(installer);
                installer.Navigate(new Uri(string.Format(server.Address + "driver_install_manual.php?platfrom={0}", SystemInfo.OsPlatform == Platform.Windows64 ? "windows64" : "windows32")));
                return installer;
            }
        }

        [Fact]
        public void DownloadsAndInstallsEveryPackage()
        {
            AddPackage("audio.msi", 200000);
            AddPackage("usb.msi", 1000);
            var progress = new List<ulong>();
            ulong total = 0;
            bool? restartRequired = null;
            var messages = new List<string>();

            var installer = Install(i =>
            {
                i.ProgressChanged += (done, all) => { progress.Add(done); total = all; };
                i.Message += messages.Add;
                i.Exited += restart => restartRequired = restart;
                i.InstallComplete += (s, e) => Assert.Fail("an installer package was not installed");
                i.InstallationFailed += (issues, ex, report, retry) => Assert.Fail(issues[0].Description);
            });

            Assert.Equal(201000UL, total);
            Assert.Equal(total, progress[progress.Count - 1]);
            Assert.Equal(new[] { "Step 1 of 2: audio.msi", "Step 2 of 2: usb.msi" }, messages);
            Assert.False(restartRequired);
            Assert.Equal(new[] { "audio.msi", "usb.msi" }, File.ReadAllLines(_installedLog));
            Assert.True(installer.InstallIntroComplete);
            Assert.False(installer.IsInstalling());
        }

        [Fact]
        public void PackageThatIsNoInstallerCompletesWithoutExit()
        {
            AddPackage("broken.msi", 500, isInstaller: false);
            bool complete = false, exited = false;

            Install(i =>
            {
                i.InstallComplete += (s, e) => complete = true;
                i.Exited += restart => exited = true;
            });

            Assert.True(complete);
            Assert.False(exited);
        }

        [Fact]
        public void FailuresOfTheServerReportIssuesWithRetry()
        {
            // listed by the install manual, but the server has no content for it
            File.CreateSymbolicLink(Path.Combine(_platformFolder, "missing.msi"), Path.Combine(_packages, "absent"));
            List<InstallationIssue> issues = null;
            Exception error = null;
            bool report = false, retry = false;
            string occured = null;

            Install(i =>
            {
                i.ExceptionOccurred += message => occured = message;
                i.InstallationFailed += (list, ex, showReport, showRetry) => { issues = list; error = ex; report = showReport; retry = showRetry; };
            });

            Assert.Contains("missing.msi", Assert.Single(issues).Description);
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<HttpRequestException>(error).StatusCode);
            Assert.NotNull(occured);
            Assert.True(report && retry);

            // an empty package list
            File.Delete(Path.Combine(_platformFolder, "missing.msi"));
            issues = null;
            Install(i => i.InstallationFailed += (list, ex, showReport, showRetry) => { issues = list; retry = showRetry; });
            Assert.Single(issues);
            Assert.True(retry);
        }

        [Fact]
        public void CancelStopsTheDownloadAndRestartsTheApplication()
        {
            AddPackage("audio.msi", 300000);
            AddPackage("usb.msi", 300000);
            bool restart = false, downloaded = false;

            Install(i =>
            {
                i.ProgressChanged += (done, all) => i.CancelInstallation();
                i.RestartApplication += () => restart = true;
                i.DownloadCompleted += completed => downloaded = true;
            });

            Assert.True(restart);
            Assert.False(downloaded);
            Assert.False(File.Exists(_installedLog));
        }
    }
}
