/*
 * Downloads one video's audio and/or video streams as chunks, then either feeds them through a
 * ProtocolClient or passes raw video bytes straight to DataReceived subscribers. Download picks a
 * Phase from the stream quality codes and starts the chosen downloaders on a pool thread. It
 * blocks the caller on CompletionEvent until a finish, a protocol error or a setup failure sets
 * the event. Chunk events send audio to Protocol, and send video either to Protocol or, in the
 * Stopping phase, directly to subscribers. State is shared across threads: Cancel sets it to 1,
 * and completion paths reset it to 0.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Linq;
using YoTube.Enums;
namespace App
{
	public class DownloadSession : IDisposable
	{
		protected AutoResetEvent CompletionEvent;
		protected ProtocolClient Protocol;
		protected ChunkDownloader VideoChunks;
		protected ChunkDownloader AudioChunks;
		protected Phase Mode;

		/// <summary>
		/// 0 while running normally and 1 after Cancel; after construction it is read and written
		/// only through Interlocked.
		/// </summary>
		protected long State;

		protected readonly ReaderWriterLockSlim StateLock = new ReaderWriterLockSlim();

		public DownloadSession(int blockSize = 2097152, int downloadThreads = 0)
		{
			CompletionEvent = new AutoResetEvent(initialState: false);
			State = 0L;
			Protocol = new ProtocolClient();
			Protocol.ItemFinished += OnItemFinished;
			Protocol.ErrorOccurred += OnProtocolError;
			VideoChunks = new ChunkDownloader(blockSize, downloadThreads);
			AudioChunks = new ChunkDownloader(blockSize, downloadThreads);
			VideoChunks.DownloadCompleted += OnChunkCompleted;
			VideoChunks.DownloadProgressChanged += OnChunkProgressChanged;
			AudioChunks.DownloadCompleted += OnChunkCompleted;
			AudioChunks.DownloadProgressChanged += OnChunkProgressChanged;
		}

		protected event Action<int, byte[], long, bool?> InternalDataReceived;

		public event Action<int, byte[], long, bool?> DataReceived
		{
			add
			{
				// Skips a handler that is already subscribed, so adding the same delegate twice
				// still delivers each event once.
				if (InternalDataReceived == null || !InternalDataReceived.GetInvocationList().Contains(value))
				{
					InternalDataReceived += value;
				}
			}
			remove
			{
				InternalDataReceived -= value;
			}
		}

		protected event Action<string> InternalStatus;

		public event Action<string> StatusChanged
		{
			add
			{
				if (InternalStatus == null || !InternalStatus.GetInvocationList().Contains(value))
				{
					InternalStatus += value;
				}
			}
			remove
			{
				InternalStatus -= value;
			}
		}

		public void Dispose()
		{
			lock (this)
			{
				Protocol?.Dispose();
				CompletionEvent.Reset();
				// Resetting State and the event lets a following Download start unsignalled and
				// uncancelled.
				Interlocked.Exchange(ref State, 0L);
			}
		}

		public void Cancel()
		{
			Interlocked.Exchange(ref State, 1L);
			lock (this)
			{
				// Audio chunks run in every phase except Stopping, and video chunks only in Idle
				// and Stopping, which matches the downloaders Download starts.
				if (AudioChunks != null && Mode != Phase.Stopping)
				{
					AudioChunks.Cancel();
				}
				if (VideoChunks != null && (Mode == Phase.Idle || Mode == Phase.Stopping))
				{
					VideoChunks.Cancel();
				}
			}
		}

		public void Download(VideoInfo info, bool includeAudio = false, bool writeTags = false)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				bool lockTaken = false;
				try
				{
					StateLock.EnterWriteLock();
					lockTaken = true;
					// Audio-only with includeAudio false becomes Stopping, so only the video
					// downloader runs, keyed by RealVideoQualityCode. If no branch matches, Mode
					// keeps its previous value.
					if (info.RealQuality == Quality._Audio)
					{
						Mode = (includeAudio ? Phase.Starting : Phase.Stopping);
					}
					else if (info.RealVideoQualityCode != 0 && info.RealAudioQualityCode != 0)
					{
						Mode = Phase.Idle;
					}
					else if (info.RealVideoQualityCode != 0 && info.RealAudioQualityCode == 0)
					{
						Mode = Phase.Stopping;
					}
					Dictionary<string, string> tags = new Dictionary<string, string>();
					if (writeTags)
					{
						tags.Add("Artist", info.Author);
						tags.Add("Album", info.Title);
					}
					// Protocol is started only when its output is needed; in Stopping, bytes pass
					// straight through instead.
					if (Mode.Equals(Phase.Idle) || Mode.Equals(Phase.Starting) || Mode.Equals(Phase.Active))
					{
						try
						{
							Protocol.Start(Mode, tags);
						}
						catch
						{
							// Each setup failure disposes, then signals CompletionEvent so the
							// blocked caller returns, then reports a status message.
							Dispose();
							CompletionEvent.Set();
							RaiseStatus("We cannot download this clip. The video is most likely listed as\n\t\t\t\t\t\t\t\t\tinappropriate on YouTube (based on it's age or content) and can only be downloaded-when\n\t\t\t\t\t\t\t\t\tconverting - with the option `Allow converting 'Adult' videos'. Please click abort below,\n\t\t\t\t\t\t\t\t\tclick on the `Filters' tab, and check this option, then try again.");
							return;
						}
					}
					if (!Mode.Equals(Phase.Stopping))
					{
						FormatStream audioFormat = info.FormatsData.FirstOrDefault((FormatStream p) => p.Itag == info.RealAudioQualityCode);
						if (audioFormat == null)
						{
							Dispose();
							CompletionEvent.Set();
							RaiseStatus("We cannot download the audio stream. Please click abort below,\n\t\t\t\t\t\t\t\t\t\t\tclick on the `Filters' tab, and disable the audio filter. This will allow to video stream\n\t\t\t\t\t\t\t\t\t\t\tto be downloaded without us getting blocked (for whatever reason). Then try again.");
							return;
						}
						AudioChunks.BeginDownload(audioFormat.Url, StreamType.Audio);
					}
					if (Mode.Equals(Phase.Stopping) || Mode.Equals(Phase.Idle))
					{
						FormatStream videoFormat = info.FormatsData.FirstOrDefault((FormatStream p) => p.Itag == info.RealVideoQualityCode);
						if (videoFormat == null)
						{
							Dispose();
							CompletionEvent.Set();
							RaiseStatus("We cannot download the video stream. Please click abort below,\n\t\t\t\t\t\t\t\t\t\t\t\tclick on the `Filters' tab, and disable the audio filter. This will allow to audio stream\n\t\t\t\t\t\t\t\t\t\t\t\tto be downloaded without us getting blocked (for whatever reason). Then try again.");
							return;
						}
						VideoChunks.BeginDownload(videoFormat.Url, StreamType.Video);
					}
				}
				finally
				{
					if (lockTaken)
					{
						StateLock.ExitWriteLock();
					}
				}
			});
			// Returns after a type 2 item, a Stopping-phase video completion, a protocol error or
			// a setup failure sets the event.
			CompletionEvent.WaitOne();
		}

		private void OnProtocolError(Exception ex)
		{
			CompletionEvent.Set();
			Dispose();
		}

		private void OnItemFinished(IntPtr targetPtr, int type, byte[] buffer, long idx)
		{
			// The flag passed to subscribers is true when Cancel has not run since the last reset.
			bool notCancelled = Interlocked.Read(ref State) == 0;
			RaiseDataReceived(type, buffer, idx, notCancelled);
			// Type 2 marks the final item; signalling here releases Download, and State is reset
			// for the next run.
			if (type == 2)
			{
				CompletionEvent.Set();
				Interlocked.Exchange(ref State, 0L);
			}
		}

		private void OnChunkCompleted(object sender, AsyncCompletedEventArgs e)
		{
			ChunkDownloader chunkDownloader = sender as ChunkDownloader;
			bool notCancelled = Interlocked.Read(ref State) == 0;
			if (chunkDownloader != null && chunkDownloader.Type.Equals(StreamType.Audio))
			{
				Protocol.Complete(StreamType.Audio);
			}
			else if (Mode.Equals(Phase.Stopping))
			{
				// In Stopping no Protocol runs, so the type 2 end marker, with no buffer, is
				// raised here instead.
				RaiseDataReceived(2, null, 0L, notCancelled);
				Interlocked.Exchange(ref State, 0L);
				CompletionEvent.Set();
			}
			else
			{
				Protocol.Complete(StreamType.Video);
			}
		}

		private void OnChunkProgressChanged(object sender, ProgressChangedEventArgs e, byte[] byteArray)
		{
			ChunkDownloader chunkDownloader = sender as ChunkDownloader;
			if (chunkDownloader != null && chunkDownloader.Type.Equals(StreamType.Audio))
			{
				Protocol.Write(byteArray, StreamType.Audio);
			}
			else if (Mode.Equals(Phase.Stopping))
			{
				// Raw video bytes go out as type 0, with their length as the index argument and a
				// null flag.
				RaiseDataReceived(0, byteArray, byteArray.Length, null);
			}
			else
			{
				Protocol.Write(byteArray, StreamType.Video);
			}
		}

		protected void RaiseDataReceived(int type, byte[] buffer, long idx, bool? isCancelled)
		{
			// Copying the delegate first keeps a handler that unsubscribes between the check and
			// the call from causing a null invoke.
			Action<int, byte[], long, bool?> action = InternalDataReceived;
			if (action != null)
			{
				action(type, buffer, idx, isCancelled);
			}
		}

		protected void RaiseStatus(string message)
		{
			Action<string> action = InternalStatus;
			if (action != null)
			{
				action(message);
			}
		}
	}

}
