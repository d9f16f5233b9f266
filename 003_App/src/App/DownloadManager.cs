/*
 * Bridges a CancellationToken to a StreamDownloader by polling: a one-shot timer checks the token
 * every 500 ms and cancels the downloader once cancellation is requested.
 */
using System;
using System.Threading;
namespace App
{
	public class DownloadManager : IDisposable
	{
		private StreamDownloader downloader;

		private CancellationToken cancelationToken;

		private readonly Timer timer;

		public DownloadManager(CancellationToken cancelationToken)
		{
			Downloader = new StreamDownloader(2097152, 0);
			CancelationToken = cancelationToken;
			// A due time of 500 with an Infinite period fires the timer once; OnTimerTick re-arms
			// it, so ticks never overlap.
			timer = new Timer(OnTimerTick, null, 500, Timeout.Infinite);
		}

		public StreamDownloader Downloader
		{
			get
			{
				return downloader;
			}
			internal set
			{
				downloader = value;
			}
		}

		public CancellationToken CancelationToken
		{
			get
			{
				return cancelationToken;
			}
			internal set
			{
				cancelationToken = value;
			}
		}

		public void Dispose()
		{
			timer.Dispose();
			Downloader.Dispose();
		}

		private void OnTimerTick(object state)
		{
			// After cancellation the timer is not re-armed, so polling stops for good.
			if (CancelationToken.IsCancellationRequested)
			{
				Downloader.Cancel(false, false);
			}
			else
			{
				timer.Change(500, Timeout.Infinite);
			}
		}
	}
}
