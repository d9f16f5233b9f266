/*
 * Runs a batch of SyncTask jobs on separate threads and caps how many run at once. StartTask takes
 * a semaphore slot on the calling thread before it launches a worker, and the worker returns the
 * slot and signals its own event when done. Once the cap is reached, RunAll blocks while
 * launching, then waits on each task's event in start order.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Data
{
    public sealed class ThrottledSyncRunner
    {
        private ushort maxThreads;
        private Semaphore semaphore;
        private List<WaitHandle> waitHandles = new List<WaitHandle>();

        public ThrottledSyncRunner(ushort threadCount)
        {
            maxThreads = threadCount;
            // The semaphore is created with zero free slots and then released by the full count,
            // which leaves maxThreads slots free; a threadCount of zero is rejected by the
            // Semaphore constructor.
            semaphore = new Semaphore(0, maxThreads);

            // enable threads
            Int32 prevCnt = semaphore.Release(maxThreads);
        }

        public void RunAll(SyncTask[] tasks)
        {
            // Cleared first, so only this call's events are waited on.
            waitHandles.Clear();
            for (Int32 i = 0; i < tasks.Length; i++)
            {
                StartTask(tasks[i]);
            }

            Int32 index = 0;
            while (index < waitHandles.Count)
            {
                waitHandles[index].WaitOne();
                index++;
            }
        }

        void StartTask(SyncTask task)
        {
            // Each task gets its own event, which RunAll waits on once, so an auto-reset event is
            // enough.
            AutoResetEvent doneEvent = new AutoResetEvent(false);
            waitHandles.Add(doneEvent);

            semaphore.WaitOne();

            Thread worker = new Thread(delegate()
            {
                Boolean result = task.someNewMethod(
                    task.CurrDataClassName,
                    task.TrackUpdateInfo,
                    task.AssetIdStr,
                    task.SentFiles,
                    task.writeFilesCallback);

                semaphore.Release();
                doneEvent.Set();
            });
            worker.Start();
        }
    }
}
