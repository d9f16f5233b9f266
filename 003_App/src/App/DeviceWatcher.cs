/*
 * Polls a media device until it reports trust. A one-shot timer first fires after 2000 ms, and
 * each tick queues CheckTrustState on the thread pool. The check re-arms the timer every 200 ms
 * until trust is reported, the device disconnects, or Dispose clears the fields. Dispose and the
 * check lock on the same instance, so they never overlap.
 */
using System;
using System.Threading;
namespace App
{
	internal class DeviceWatcher : IDisposable
	{
 
        internal DeviceWatcher(MediaDevice device, Action<string> trustTappedCallback, WatchArgs args)
        {
            this.Args = args;
            this.Device = device;
            // The period is Timeout.Infinite, so the timer fires once; only CheckTrustState
            // re-arms it with Change.
            this.Timer = new Timer(OnTimerTick, null, 2000, Timeout.Infinite);
            this.TrustTappedCallback = trustTappedCallback;
        }

        public WatchArgs Args { get; private set; }

        private MediaDevice Device { set; get; }
        private Timer Timer { set; get; }
        private Action<string> TrustTappedCallback { set; get; }

        private void OnTimerTick(object state)
        {
            ThreadPool.QueueUserWorkItem(CheckTrustState);
        }


        public void Dispose()
        {
            lock (this)
            {
                Timer.Dispose();
                Timer = null;
                Device = null;
                TrustTappedCallback = null;
            }
        }

        private void CheckTrustState(object state)
        {
            lock (this)
            {
                // Dispose sets Device to null, so a check queued before disposal does nothing.
                if (MediaDevice.NotEquals(Device, null))
                {
                    if (!Device.IsDisconnected)
                    {
                        // Once trust is reported the timer is not re-armed, so the callback runs
                        // at most once. A disconnected device also ends polling without a
                        // callback.
                        if (Device.CheckTrust())
                        {
                            if (TrustTappedCallback != null)
                            {
                                TrustTappedCallback(Device.DeviceId);
                            }
                        }
                        else
                        {
                            Timer.Change(200, Timeout.Infinite);
                        }
                    }
                }
            }
        }

         
    }
}
