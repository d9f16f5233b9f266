/*
 * Runs DriversInstaller as a single-instance program. Main picks the file-lock loopback
 * implementation and passes the arguments to the inherited Run, whose result becomes the exit
 * code. The overrides supply the constant id, lock name and force-first switch, start the
 * application for the first instance and log unhandled exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.WinInterop.SingleInstance;

namespace App.Navigation
{
    public sealed class SingleInstanceProgram : SingleInstanceProgramBase
    {
        /// <summary>
        /// STAThread puts the main thread in a single-threaded apartment, which the UI and
        /// apartment-threaded COM objects require.
        /// </summary>
        [STAThread]
        public static int Main (string[] args)
        {
            var program = new SingleInstanceProgram { ImplementationUsed = SingleInstanceImplementation.FileLockLoopback };
            return program.Run (args);
        }

        public override string ProgramId
        {
            get => "DriversInstaller";
            set => throw new NotSupportedException ("Setting of program id is disabled because this value is constant");
        }

        public override string OtherProcessesExecutionLockingSemaphoreName
        {
            get => "LanletraDriversInstaller-SingleInstance-ExecutionLock";
            set => throw new NotSupportedException ("Setting of single-instance shared-execution-lock name is disabled because this value is constant");
        }

        public override string ForceFirstInstanceCommandLineArgument => "-forcefirst";

        public override int RunFirstInstance (List<string> argsList)
        {
            var app = new DriversInstaller.App ();
            app.InitializeComponent ();
            app.Run ();

            return GetStandardSuccessExitCode ();
        }


        public override int RunSecondInstance (List<string> argsList)
        {
            return GetStandardSuccessExitCode ();
        }

        public override void OnExternalArgumentsArrived (string[] args)
        {
            //the second instance sent its command line 

        }

        public override Common.Core.WCFHelpers.WCFUriBase GetSingleInstanceWcfUri (int processId)
        {
            return null;
        }

        public override bool OnUnhandledException (Exception ex)
        {
            // Each exception appends one line, local time plus ex.ToString() with its stack trace,
            // to logs/errors.log under the work directory. The folder is created first because
            // AppendAllText does not create missing folders.
            var logDir = Path.Combine (AppDirectories.WorkDirectoryPath, "logs");
            if (!Directory.Exists (logDir))
                Directory.CreateDirectory (logDir);
            File.AppendAllText (Path.Combine (logDir, "errors.log"), DateTime.Now + " " + ex + Environment.NewLine);

            return true;
        }
    }
}
