using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using App.Navigation;
using Common.UI.Controls;
using Common.WinInterop.Helpers;
using Application = System.Windows.Application;
using Common;
using Common.UI;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DriversInstaller
{
    public sealed partial class MainWindow : AdvancedWindow
    {
        #region Fields
        private readonly Brush _defaultProgressBarBrush;
        private static ItunesInstaller _installationManager;
        private Exception _exception;
        #endregion

        #region Properties
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register(
        "WindowTitle", typeof(string), typeof(FrameworkElement), new FrameworkPropertyMetadata("Dormetia Driver Installer"));
        public static readonly DependencyProperty SendReportVisibilityProperty = DependencyProperty.Register(
        "SendReportVisibility", typeof(Visibility), typeof(FrameworkElement), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty TryAgainVisibilityProperty = DependencyProperty.Register(
        "TryAgainVisibility", typeof(Visibility), typeof(FrameworkElement), new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility TryAgainVisibility
        {
            get { return (Visibility)GetValue(TryAgainVisibilityProperty); }
            set { SetValue(TryAgainVisibilityProperty, value); }
        }
        public Visibility SendReportVisibility
        {
            get { return (Visibility)GetValue(SendReportVisibilityProperty); }
            set { SetValue(SendReportVisibilityProperty, value); }
        }
        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public static ItunesInstaller ItunesInstallationManager
        {
            get { return _installationManager; }
        }
        #endregion

        #region Constructor
        public MainWindow()
        {
            DataContext = this;
            InitializeComponent();
            Activate();

            _defaultProgressBarBrush = progressBar.Foreground;

            Closing += (s, e) =>
            {
                if (ItunesInstallationManager.IsInstalling())
                {
                    if (MessageBox.Show("Do you want to stop the installation?", string.Empty, MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        ItunesInstallationManager.CancelInstallation();
                        return;
                    }

                    e.Cancel = true;
                }
            };

            ThreadPool.QueueUserWorkItem(delegate
            {
                StartInstallation();
            });
        }
        #endregion

        #region InstallationMethods
        void StartInstallation()
        {
            CreateInstallationManager(MideRel.Properties.Settings.Default.DriverServer + "get_driver.php");
            InitializeInstallationEvents();
            string url = string.Format(MideRel.Properties.Settings.Default.DriverServer + "driver_install_manual.php?platfrom={0}", SystemInfo.OsPlatform == Platform.Windows64 ? "windows64" : "windows32");
            StartDownload(url);

            if (ItunesInstallationManager.InstallIntroComplete)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.NoProgress);
                });
            }
        }

        void InitializeInstallationEvents()
        {
            _installationManager.RestartApplication += delegate
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = " Exiting";
                    WindowTitle = statusText.Text;
                    progressBar.IsIndeterminate = true;
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Indeterminate);
                    }
                });
            };
            _installationManager.ProgressChanged += SetProgress;
            _installationManager.DownloadCompleted += SetProgressComplete;
            _installationManager.InstallComplete += (s, e) =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = "Installation Failed.";
                    WindowTitle = "Installation Failed.";
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Paused);
                    }
                    progressBar.IsIndeterminate = true;
                });
            };
            _installationManager.Exited += RestartMachine;
            _installationManager.InstallationFailed += InstallationFailed;
            _installationManager.Message += SetMessage;
            _installationManager.ExceptionOccurred += ExceptionOccurred;
        }

        void RestartMachine(bool restartRequired)
        {
            if (restartRequired)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = "You need to restart the system.";
                    WindowTitle = "Restarting the system.";
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Indeterminate);
                    }
                });

                Process proc = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = PathExpander.InvertPath(@"bin\restart.exe");
                proc.StartInfo = info;
                ProcessHelper.SafeStartProcess(proc);
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                Application.Current.Shutdown(0);
            });
        }

        void ExceptionOccurred(string message)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = message.Contains("Step") ? "Extracting installation package(s)." : message;
            });
        }

        void InstallationFailed(List<InstallationIssue> errors, Exception error, bool displayReportButton, bool displayReTryButton)
        {
            _exception = error;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Foreground = new SolidColorBrush(Colors.Red);
                if (errors != null)
                {
                    if (errors.Count > 0)
                    {
                        statusText.Text = string.Format(errors[0].Description);
                        WindowTitle = string.Format(errors[0].Title);
                    }
                    else
                    {
                        statusText.Text = "Unable to install";
                        WindowTitle = "Unable to install";
                    }
                }
                else
                {
                    statusText.Text = "Unable to install";
                    WindowTitle = "Unable to install";
                }
                progressBar.IsIndeterminate = false;
                progressBar.Value = 5;
                progressBar.Foreground = new SolidColorBrush(Colors.Red);
                SendReportVisibility = displayReportButton ? Visibility.Visible : Visibility.Collapsed;
                TryAgainVisibility = displayReTryButton ? Visibility.Visible : Visibility.Collapsed;
                if (ItunesInstallationManager.InstallIntroComplete)
                {
                    TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Error);
                }
            });
        }

        public void CreateInstallationManager(string updateURL)
        {
            _installationManager = new ItunesInstaller(updateURL, "Driver Installer");
        }

        public void StartDownload(string url)
        {
            _installationManager.Navigate(new Uri(url));
        }
        #endregion

        #region Events
        void SetProgress(ulong bytesDownloaded, ulong totalByteLength)
        {
            float value = (float)bytesDownloaded / totalByteLength * 100f;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (progressBar.IsIndeterminate)
                {
                    progressBar.IsIndeterminate = false;
                }

                statusText.Text = string.Format("Download {0}%.", (byte)value);
                WindowTitle = string.Format("Download ({0}%)", (byte)value);
                progressBar.Value = value;
                if (ItunesInstallationManager.InstallIntroComplete)
                {
                    TaskbarProgress.SetTaskbarProgress(Application.Current.MainWindow, value);
                }
            });

        }

        void SetProgressComplete(bool completed)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = "Installing the drivers. Please wait...";
                progressBar.IsIndeterminate = true;
            });
        }

        void SetMessage(string message)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = message.Contains("Step") ? "Extracting installation package(s)." : message;
            });
        }
        #endregion

        void SendReportBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (_exception != null)
            {
                string pathForProductReport = Path.Combine(AppDirectories.WorkDirectoryPath, "Log");
                if (!Directory.Exists(pathForProductReport))
                {
                    Directory.CreateDirectory(pathForProductReport);
                }
            }

            Application.Current.Shutdown(1);
        }

        void TryAgainBtn_OnClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                TryAgainVisibility = Visibility.Collapsed;
                statusText.Foreground = new SolidColorBrush(Colors.Black);
                progressBar.Foreground = _defaultProgressBarBrush;
            });

            ThreadPool.QueueUserWorkItem(delegate(object obj)
            {
                StartInstallation();
            });
        }
    }
}
