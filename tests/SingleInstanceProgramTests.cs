using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Common.Core.WCFHelpers;
using Common.WinInterop.SingleInstance;
using Xunit;

namespace Tests
{
    public sealed class SingleInstanceProgramTests
    {
        /// <summary>
        /// A program run as SingleInstanceProgram runs, whose first instance runs until it is released
        /// </summary>
        sealed class Program : SingleInstanceProgramBase
        {
            public readonly ManualResetEventSlim Started = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public readonly ManualResetEventSlim ArgumentsArrived = new ManualResetEventSlim();
            public string Ran;
            public List<string> RunArgs;
            public string[] ExternalArgs;
            public Exception Unhandled;
            public Exception Throw;

            public Program(string id)
            {
                ImplementationUsed = SingleInstanceImplementation.FileLockLoopback;
                ProgramId = id;
            }

            public override string ProgramId { get; set; }
            public override string OtherProcessesExecutionLockingSemaphoreName { get; set; } = "Tests-ExecutionLock";
            public override string ForceFirstInstanceCommandLineArgument => "-forcefirst";

            public override int RunFirstInstance(List<string> argsList)
            {
                Ran = "first";
                RunArgs = argsList;
                Started.Set();
                if (Throw != null)
                    throw Throw;
                Release.Wait(TimeSpan.FromSeconds(30));
                return GetStandardSuccessExitCode();
            }

            public override int RunSecondInstance(List<string> argsList)
            {
                Ran = "second";
                RunArgs = argsList;
                return GetStandardSuccessExitCode();
            }

            public override void OnExternalArgumentsArrived(string[] args)
            {
                ExternalArgs = args;
                ArgumentsArrived.Set();
            }

            public override WCFUriBase GetSingleInstanceWcfUri(int processId) => null;

            public override bool OnUnhandledException(Exception ex)
            {
                Unhandled = ex;
                return true;
            }
        }

        [Fact]
        public void SecondInstanceHandsItsArgumentsToTheFirst()
        {
            string id = "DriversInstaller-" + Guid.NewGuid().ToString("N");
            var first = new Program(id);
            var firstRun = new Thread(() => first.Run(new[] { "a" }));
            firstRun.Start();
            Assert.True(first.Started.Wait(TimeSpan.FromSeconds(10)));

            // a client that closes before its message is whole leaves the first instance listening
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), id + "-Tests-ExecutionLock.lock.port"))));
                client.GetStream().Write(BitConverter.GetBytes(2));
            }

            var second = new Program(id);
            Assert.Equal(0, second.Run(new[] { "open", "file name" }));

            Assert.Equal("second", second.Ran);
            Assert.True(first.ArgumentsArrived.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { "open", "file name" }, first.ExternalArgs);

            // -forcefirst runs as first while the lock is held
            var forced = new Program(id) { Throw = new InvalidOperationException() };
            Assert.Equal(1, forced.Run(new[] { "-forcefirst", "b" }));
            Assert.Equal("first", forced.Ran);
            Assert.Equal(new[] { "b" }, forced.RunArgs);
            Assert.Same(forced.Throw, forced.Unhandled);

            first.Release.Set();
            firstRun.Join();

            // once the first has ended, the next start is first again
            var next = new Program(id);
            next.Release.Set();
            next.Run(new string[0]);
            Assert.Equal("first", next.Ran);
        }

        [Fact]
        public void DriversInstallerLogsAnUnhandledException()
        {
            var error = new InvalidOperationException("unhandled " + Guid.NewGuid());

            Assert.True(new App.Navigation.SingleInstanceProgram().OnUnhandledException(error));

            Assert.Contains(error.Message, File.ReadAllText(Path.Combine(App.Navigation.AppDirectories.WorkDirectoryPath, "logs", "errors.log")));
        }
    }
}
