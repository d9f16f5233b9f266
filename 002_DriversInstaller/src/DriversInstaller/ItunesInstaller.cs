using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using App.Navigation;

namespace DriversInstaller
{
    /// <summary>
    /// Downloads the driver packages of this platform and installs them with Windows Installer
    /// </summary>
    public sealed class ItunesInstaller
    {
        #region Fields
        private const int InstalledExitCode = 0;
        private const int RestartRequiredExitCode = 3010;
        private readonly string _updateUrl;
        private readonly string _productName;
        private volatile bool _installing;
        private volatile bool _cancelled;
        #endregion

        #region Events
        public event Action RestartApplication;
        public event Action<ulong, ulong> ProgressChanged;
        public event Action<bool> DownloadCompleted;
        public event EventHandler InstallComplete;
        public event Action<bool> Exited;
        public event Action<List<InstallationIssue>, Exception, bool, bool> InstallationFailed;
        public event Action<string> Message;
        public event Action<string> ExceptionOccurred;
        #endregion

        #region Constructor
        public ItunesInstaller(string updateUrl, string productName)
        {
            _updateUrl = updateUrl;
            _productName = productName;
        }
        #endregion

        #region Properties
        /// <summary>
        /// True once the server has told which packages to install
        /// </summary>
        public bool InstallIntroComplete { get; private set; }
        #endregion

        public bool IsInstalling()
        {
            return _installing;
        }

        public void CancelInstallation()
        {
            _cancelled = true;
        }

        /// <summary>
        /// Installs the packages that the install manual at <paramref name="uri"/> lists; returns when the installation ends
        /// </summary>
        public void Navigate(Uri uri)
        {
            _installing = true;
            _cancelled = false;
            string step = "Unable to get the list of drivers.";
            try
            {
                using (var client = new HttpClient())
                {
                    string manual = client.GetStringAsync(uri).GetAwaiter().GetResult();
                    var packages = new List<string>(manual.Split('\n', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
                    InstallIntroComplete = true;
                    if (packages.Count == 0)
                    {
                        InstallationFailed?.Invoke(new List<InstallationIssue> { new InstallationIssue { Title = "Unable to install", Description = "There are no drivers to install for this system." } }, null, false, true);
                        return;
                    }

                    string folder = Path.Combine(AppDirectories.WorkDirectoryPath, _productName);
                    Directory.CreateDirectory(folder);
                    var responses = new List<HttpResponseMessage>();
                    try
                    {
                        ulong total = 0;
                        foreach (string package in packages)
                        {
                            step = string.Format("Unable to download {0}.", package);
                            var request = new HttpRequestMessage(HttpMethod.Get, _updateUrl + "?file=" + Uri.EscapeDataString(package));
                            HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead);
                            responses.Add(response);
                            response.EnsureSuccessStatusCode();
                            total += (ulong)(response.Content.Headers.ContentLength ?? 0);
                        }

                        ulong done = 0;
                        var buffer = new byte[81920];
                        for (int i = 0; i < packages.Count; i++)
                        {
                            step = string.Format("Unable to download {0}.", packages[i]);
                            using (Stream source = responses[i].Content.ReadAsStream())
                            using (Stream target = File.Create(Path.Combine(folder, packages[i])))
                            {
                                int read;
                                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    if (_cancelled)
                                    {
                                        RestartApplication?.Invoke();
                                        return;
                                    }
                                    target.Write(buffer, 0, read);
                                    done += (ulong)read;
                                    ProgressChanged?.Invoke(done, total);
                                }
                            }
                        }
                    }
                    finally
                    {
                        responses.ForEach(response => response.Dispose());
                    }
                    DownloadCompleted?.Invoke(true);

                    bool allInstalled = true;
                    bool restartRequired = false;
                    for (int i = 0; i < packages.Count; i++)
                    {
                        if (_cancelled)
                        {
                            RestartApplication?.Invoke();
                            return;
                        }
                        step = string.Format("Unable to install {0}.", packages[i]);
                        Message?.Invoke(string.Format("Step {0} of {1}: {2}", i + 1, packages.Count, packages[i]));
                        var info = new ProcessStartInfo("msiexec", string.Format("/i \"{0}\" /qn /norestart", Path.Combine(folder, packages[i])))
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true
                        };
                        using (Process process = Process.Start(info))
                        {
                            process.WaitForExit();
                            if (process.ExitCode == RestartRequiredExitCode)
                                restartRequired = true;
                            else if (process.ExitCode != InstalledExitCode)
                                allInstalled = false;
                        }
                    }

                    if (allInstalled)
                        Exited?.Invoke(restartRequired);
                    else
                        InstallComplete?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionOccurred?.Invoke(ex.Message);
                InstallationFailed?.Invoke(new List<InstallationIssue> { new InstallationIssue { Title = "Installation Failed.", Description = step + " " + ex.Message } }, ex, true, true);
            }
            finally
            {
                _installing = false;
            }
        }
    }
}
