using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Core.WCFHelpers;

namespace Common.WinInterop.SingleInstance
{
    /// <summary>
    /// Program that runs once: the first instance runs the program, the next ones hand it their arguments
    /// </summary>
    public abstract class SingleInstanceProgramBase
    {
        #region Properties
        public SingleInstanceImplementation ImplementationUsed { get; set; }

        public abstract string ProgramId { get; set; }

        public abstract string OtherProcessesExecutionLockingSemaphoreName { get; set; }

        public abstract string ForceFirstInstanceCommandLineArgument { get; }

        private string LockFilePath => Path.Combine (Path.GetTempPath (), ProgramId + "-" + OtherProcessesExecutionLockingSemaphoreName + ".lock");

        private string PortFilePath => LockFilePath + ".port";
        #endregion

        #region Overridables
        public abstract int RunFirstInstance (List<string> argsList);

        public abstract int RunSecondInstance (List<string> argsList);

        public abstract void OnExternalArgumentsArrived (string[] args);

        public abstract WCFUriBase GetSingleInstanceWcfUri (int processId);

        public abstract bool OnUnhandledException (Exception ex);
        #endregion

        public int GetStandardSuccessExitCode ()
        {
            return 0;
        }

        public int Run (string[] args)
        {
            var argsList = new List<string> (args);
            try
            {
                if (argsList.Remove (ForceFirstInstanceCommandLineArgument))
                    return RunFirstInstance (argsList);

                var executionLock = TryTakeExecutionLock ();
                if (executionLock == null)
                {
                    SendArgumentsToFirstInstance (args);
                    return RunSecondInstance (argsList);
                }

                using (executionLock)
                using (var listener = new TcpListener (IPAddress.Loopback, 0))
                {
                    listener.Start ();
                    File.WriteAllText (PortFilePath, ((IPEndPoint)listener.LocalEndpoint).Port.ToString ());
                    new Thread (() => ReceiveArguments (listener)) { IsBackground = true }.Start ();
                    return RunFirstInstance (argsList);
                }
            }
            catch (Exception ex) when (OnUnhandledException (ex))
            {
                return 1;
            }
        }

        private FileStream TryTakeExecutionLock ()
        {
            try
            {
                return new FileStream (LockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return null;
            }
        }

        private void SendArgumentsToFirstInstance (string[] args)
        {
            // the first instance may hold the lock before it has written its port
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (var client = new TcpClient ())
                    {
                        client.Connect (IPAddress.Loopback, int.Parse (File.ReadAllText (PortFilePath)));
                        using (var writer = new BinaryWriter (client.GetStream ()))
                        {
                            writer.Write (args.Length);
                            foreach (var arg in args)
                                writer.Write (arg);
                        }
                    }
                    return;
                }
                catch (Exception ex) when (attempt < 50 && (ex is IOException || ex is FormatException || ex is SocketException))
                {
                    Thread.Sleep (100);
                }
            }
        }

        private void ReceiveArguments (TcpListener listener)
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient ())
                    using (var reader = new BinaryReader (client.GetStream ()))
                    {
                        string[] args;
                        try
                        {
                            args = new string[reader.ReadInt32 ()];
                            for (int i = 0; i < args.Length; i++)
                                args[i] = reader.ReadString ();
                        }
                        catch (Exception ex) when (ex is IOException || ex is FormatException || ex is OverflowException)
                        {
                            // the other instance closed early or sent no whole message
                            continue;
                        }
                        OnExternalArgumentsArrived (args);
                    }
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // the listener was stopped when the first instance ended
            }
        }
    }
}
