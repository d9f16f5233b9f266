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
        private readonly Brush _defaultprogressBarBrush;
        private static ItunesInstaller InstallationManager;
        private Exception _exception;
        #endregion

        #region Properties
        public static readonly DependencyProperty WndwTitleProperty = DependencyProperty.Register(
        "WndwTitle", typeof(string), typeof(FrameworkElement), new FrameworkPropertyMetadata("Dormetia Driver Installer"));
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
        public string WndwTitle
        {
            get { return (string)GetValue(WndwTitleProperty); }
            set { SetValue(WndwTitleProperty, value); }
        }

        public static ItunesInstaller ItunesInstallationManager
        {
            get { return InstallationManager; }
        }
        #endregion

        #region Constructor
        public MainWindow()
        {
            DataContext = this;
            InitializeComponent();
            Activate();

            _defaultprogressBarBrush = progressBar.Foreground;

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
            InstallationManager.RestartApplication += delegate
            {
                var disp = Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = string.Format(" Exiting");
                    WndwTitle = statusText.Text;
                    progressBar.IsIndeterminate = true;
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Indeterminate);
                    }
                });
            };
            InstallationManager.ProgressChanged += SetProgress;
            InstallationManager.DownloadCompleted += SetProgressComplete;
            InstallationManager.InstallComplete += (s, e) =>
            {
                object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = string.Format("Installation Failed.");
                    WndwTitle = "Installation Failed.";
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Paused);
                    }
                    progressBar.IsIndeterminate = true;
                });
            };
            InstallationManager.Exited += RestartMachine;
            InstallationManager.InstallationFailed += InstallationFailed;
            InstallationManager.Message += SetMessage;
            InstallationManager.ExceptionOccured += ExceptionOccured;
        }

        void RestartMachine(bool restartRequired)
        {
            if (restartRequired)
            {
                object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
                {
                    statusText.Text = string.Format("You need to restart the system.");
                    WndwTitle = "Restarting the system.";
                    if (ItunesInstallationManager.InstallIntroComplete)
                    {
                        TaskbarProgress.SetTaskbarProgressState(Application.Current.MainWindow, TaskbarNativeTypes.TaskbarProgressState.Indeterminate);
                    }
                });

                Process proc = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = PathExpander.InvertPath(@"bin\restart.exe");
                proc.StartInfo = info;
                bool isStarted = ProcessHelper.SafeStartProcess(proc);
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                Application.Current.Shutdown(0);
            });
        }

        void ExceptionOccured(string message)
        {
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = string.Format("{0}", message.Contains("Step") ? "Extracting installation package(s)." : message);
            });
        }

        void InstallationFailed(List<InstallationIssue> errors, Exception error, bool displayReportButton, bool displayReTryButton)
        {
            _exception = error;
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Foreground = new SolidColorBrush(Colors.Red);
                if (errors != null)
                {
                    if (errors.Count > 0)
                    {
                        statusText.Text = string.Format(errors[0].Discription);
                        WndwTitle = string.Format(errors[0].Title);
                    }
                    else
                    {
                        statusText.Text = "Unable to install";
                        WndwTitle = "Unable to install";
                    }
                }
                else
                {
                    statusText.Text = "Unable to install";
                    WndwTitle = "Unable to install";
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
            InstallationManager = new ItunesInstaller(updateURL, "Driver Installer");
        }

        public void StartDownload(string url)
        {
            InstallationManager.Navigate(new Uri(url));
        }
        #endregion

        #region Events
        void SetProgress(ulong bytesDownloaded, ulong totalByteLengh)
        {
            float value = (float)bytesDownloaded / (float)totalByteLengh * 100f;
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                if (progressBar.IsIndeterminate)
                {
                    progressBar.IsIndeterminate = false;
                }

                statusText.Text = string.Format("Download {0}%.", (byte)value);
                WndwTitle = string.Format("Download ({0}%)", (byte)value);
                progressBar.Value = value;
                if (ItunesInstallationManager.InstallIntroComplete)
                {
                    TaskbarProgress.SetTaskbarProgress(Application.Current.MainWindow, value);
                }
            });

        }

        void SetProgressComplete(bool completed)
        {
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = string.Format("Installing the drivers. Please wait...");
                progressBar.IsIndeterminate = true;
            });
        }

        void SetMessage(string message)
        {
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                statusText.Text = string.Format("{0}", message.Contains("Step") ? "Extracting installation package(s)." : message);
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
                    DirectoryInfo directory = Directory.CreateDirectory(pathForProductReport);
                }
            }

            Application.Current.Shutdown(1);
        }

        void TryAgainBtn_OnClick(object sender, RoutedEventArgs e)
        {
            object o = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate
            {
                TryAgainVisibility = Visibility.Collapsed;
                statusText.Foreground = new SolidColorBrush(Colors.Black);
                progressBar.Foreground = _defaultprogressBarBrush;
            });

            ThreadPool.QueueUserWorkItem(delegate(object obj)
            {
                StartInstallation();
            });
        }
    }
}
