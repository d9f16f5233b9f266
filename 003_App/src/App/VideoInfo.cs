/*
 * Picks, from a video's list of available format streams, a video stream code and an audio stream
 * code that best fit a requested quality, and holds the rest of the video's metadata as plain
 * properties. SetDesiredQuality is the entry point: it calls one of four selection methods. Each
 * selection method tries its own itags in a fixed order and, if none is present, falls through to
 * the next lower tier, down to SelectLowQuality. A chosen video code usually pulls in an audio
 * code through SelectAudioForVideo. FormatsData must be filled before selection runs, and the
 * results land in RealQuality, RealVideoQualityCode and RealAudioQualityCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using YoTube.Enums;

namespace App
{
	public class VideoInfo
	{
		public string InitialUrl
		{
			get
			{
				return this.initialUrl;
			}
			set
			{
				this.initialUrl = value;
			}
		}

		public string Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public string HostLanguage
		{
			get
			{
				return this.hostLanguage;
			}
			set
			{
				this.hostLanguage = value;
			}
		}

		public string Country
		{
			get
			{
				return this.country;
			}
			set
			{
				this.country = value;
			}
		}

		public string HostLocale
		{
			get
			{
				return this.hostLocale;
			}
			set
			{
				this.hostLocale = value;
			}
		}

		public string Rvs
		{
			get
			{
				return this.rvs;
			}
			set
			{
				this.rvs = value;
			}
		}

		public uint ViewCount
		{
			get
			{
				return this.viewCount;
			}
			set
			{
				this.viewCount = value;
			}
		}

		public double AvgRating
		{
			get
			{
				return this.avgRating;
			}
			set
			{
				this.avgRating = value;
			}
		}

		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = value;
			}
		}

		public string PreviewUrl
		{
			get
			{
				return this.previewUrl;
			}
			set
			{
				this.previewUrl = value;
			}
		}

		public uint Duration
		{
			get
			{
				return this.duration;
			}
			set
			{
				this.duration = value;
			}
		}

		/// <summary>
		/// Every selection method searches this list by Itag. It must be non-null before
		/// SetDesiredQuality runs, because FirstOrDefault throws ArgumentNullException on a null
		/// source.
		/// </summary>
		public List<FormatStream> FormatsData
		{
			get
			{
				return this.formatsData;
			}
			set
			{
				this.formatsData = value;
			}
		}

		public string VideoId
		{
			get
			{
				return this.videoId;
			}
			set
			{
				this.videoId = value;
			}
		}

		public string Author
		{
			get
			{
				return this.author;
			}
			set
			{
				this.author = value;
			}
		}

		public bool Limited
		{
			get
			{
				return this.limited;
			}
			set
			{
				this.limited = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		public List<string> Tags
		{
			get
			{
				return this.tags;
			}
			set
			{
				this.tags = value;
			}
		}

		public string OutgoingFilename
		{
			get
			{
				return this.outgoingFilename;
			}
			set
			{
				this.outgoingFilename = value;
			}
		}

		public System.Windows.Media.Imaging.BitmapImage Preview
		{
			get
			{
				return this.preview;
			}
			set
			{
				this.preview = value;
			}
		}

		public System.Windows.Media.Imaging.BitmapImage AudioPreview
		{
			get
			{
				return this.audioPreview;
			}
			set
			{
				this.audioPreview = value;
			}
		}

		public Quality DesiredQuality
		{
			get
			{
				return this.desiredQuality;
			}
			set
			{
				this.desiredQuality = value;
			}
		}

		public Quality RealQuality
		{
			get
			{
				return this.realQuality;
			}
			set
			{
				this.realQuality = value;
			}
		}

		/// <summary>
		/// Written by the selection methods. The _Audio case sets it to 0 when no video stream is
		/// used.
		/// </summary>
		public int RealVideoQualityCode
		{
			get
			{
				return this.realVideoQualityCode;
			}
			set
			{
				this.realVideoQualityCode = value;
			}
		}

		/// <summary>
		/// Holds 0 when there is no separate audio code. It is cleared when video code 18 or 22 is
		/// chosen, and SelectAudioForVideo reads 0 as "nothing found yet".
		/// </summary>
		public int RealAudioQualityCode
		{
			get
			{
				return this.realAudioQualityCode;
			}
			set
			{
				this.realAudioQualityCode = value;
			}
		}

		/// <summary>
		/// First tries for the best of 141, 140 and 139, and falls back to 18 only when the code is
		/// still 0. SelectBestAudio writes nothing on a miss, so a nonzero code left over from an
		/// earlier call also blocks the fallback.
		/// </summary>
		private void SelectAudioForVideo()
		{
			this.SelectBestAudio();
			if (this.RealAudioQualityCode != 0)
			{
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 18u) != null)
			{
				this.RealAudioQualityCode = 18;
			}
		}

		/// <summary>
		/// Checks 141, then 140, then 139, and stores the first one present. If none is present,
		/// the current audio code is left unchanged.
		/// </summary>
		private void SelectBestAudio()
		{
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 141u) != null)
			{
				this.RealAudioQualityCode = 141;
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 140u) != null)
			{
				this.RealAudioQualityCode = 140;
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 139u) != null)
			{
				this.RealAudioQualityCode = 139;
			}
		}

		/// <summary>
		/// Lowest tier and the end of every fallback chain. Code 18 is taken alone with the audio
		/// code cleared, while 134, 133 and 160 each get a paired audio code. If none of the four
		/// is present, RealQuality and both codes keep their previous values.
		/// </summary>
		private void SelectLowQuality()
		{
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 18u) != null)
			{
				this.RealQuality = Quality._360p;
				this.RealVideoQualityCode = 18;
				this.RealAudioQualityCode = 0;
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 134u) != null)
			{
				this.RealQuality = Quality._360p;
				this.RealVideoQualityCode = 134;
				this.SelectAudioForVideo();
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 133u) != null)
			{
				this.RealQuality = Quality._240p;
				this.RealVideoQualityCode = 133;
				this.SelectAudioForVideo();
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 160u) != null)
			{
				this.RealQuality = Quality._144p;
				this.RealVideoQualityCode = 160;
				this.SelectAudioForVideo();
			}
		}

		/// <summary>
		/// Uses 298 only when allowHighFrameRate is true; otherwise it tries 22, 136 and 135, then
		/// drops to SelectLowQuality. Example with itags {136, 140, 18} and no high frame rate: 298
		/// is skipped, 22 is absent and 136 is found. The result is _720p with video code 136 and
		/// audio code 140.
		/// </summary>
		private void SelectMediumQuality(bool allowHighFrameRate)
		{
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 298u) != null && allowHighFrameRate)
			{
				this.RealQuality = Quality._720p60;
				this.RealVideoQualityCode = 298;
				this.SelectAudioForVideo();
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 22u) != null)
			{
				this.RealQuality = Quality._720p;
				this.RealVideoQualityCode = 22;
				this.RealAudioQualityCode = 0;
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 136u) != null)
			{
				this.RealQuality = Quality._720p;
				this.RealVideoQualityCode = 136;
				this.SelectAudioForVideo();
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 135u) != null)
			{
				this.RealQuality = Quality._480p;
				this.RealVideoQualityCode = 135;
				this.SelectAudioForVideo();
				return;
			}
			this.SelectLowQuality();
		}

		/// <summary>
		/// Tries 299 only when allowHighFrameRate is true, then 137. Otherwise it continues in
		/// SelectMediumQuality with the same flag.
		/// </summary>
		private void SelectHighQuality(bool allowHighFrameRate)
		{
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 299u) != null && allowHighFrameRate)
			{
				this.RealQuality = Quality._FullHd60;
				this.RealVideoQualityCode = 299;
				this.SelectAudioForVideo();
				return;
			}
			if (this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 137u) != null)
			{
				this.RealQuality = Quality._FullHD;
				this.RealVideoQualityCode = 137;
				this.SelectAudioForVideo();
				return;
			}
			this.SelectMediumQuality(allowHighFrameRate);
		}

		private void SelectHighestQuality(bool allowHighFrameRate)
		{
			// Whichever of 138 or 266 comes first in FormatsData order wins, and its own itag
			// becomes the video code.
			FormatStream formatStream = this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 138u || format.Itag == 266u);
			if (formatStream != null)
			{
				this.RealQuality = Quality._4k;
				this.RealVideoQualityCode = (int)formatStream.Itag;
				this.SelectAudioForVideo();
				return;
			}
			formatStream = this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 308u);
			// 308 counts only when high frame rates are allowed, even if the stream exists.
			if (formatStream != null && allowHighFrameRate)
			{
				this.RealQuality = Quality._1440p60;
				this.RealVideoQualityCode = 308;
				this.SelectAudioForVideo();
				return;
			}
			formatStream = this.FormatsData.FirstOrDefault((FormatStream format) => format.Itag == 264u);
			if (formatStream != null)
			{
				this.RealQuality = Quality._1440p;
				this.RealVideoQualityCode = 264;
				this.SelectAudioForVideo();
				return;
			}
			// Example: with only 135 and 139 present and _4k requested, every check fails down to
			// 135 in SelectMediumQuality, which gives _480p with audio code 139.
			this.SelectHighQuality(allowHighFrameRate);
		}

		/// <summary>
		/// Records the request, then fills RealQuality and the codes. Only _Audio, _360p, _720p,
		/// _FullHD and _4k are handled; any other value updates DesiredQuality only and leaves the
		/// real fields as they were.
		/// </summary>
		public void SetDesiredQuality(Quality quality, bool allowHighFrameRate)
		{
			this.DesiredQuality = quality;
			switch (quality)
			{
			case Quality._Audio:
				// Audio only: an audio code is chosen through the usual audio order and the video
				// code is then cleared to 0.
				this.RealQuality = Quality._Audio;
				this.SelectAudioForVideo();
				this.RealVideoQualityCode = 0;
				return;
			case Quality._360p:
				this.SelectLowQuality();
				return;
			case Quality._720p:
				this.SelectMediumQuality(allowHighFrameRate);
				return;
			case Quality._FullHD:
				this.SelectHighQuality(allowHighFrameRate);
				return;
			case Quality._4k:
				this.SelectHighestQuality(allowHighFrameRate);
				return;
			default:
				return;
			}
		}

		public static string GetQualityLabel(Quality quality, bool alternative = false)
		{
			// Every quality other than _Audio gets the same table string; _Audio gets one of two,
			// picked by alternative.
			if (quality != Quality._Audio)
			{
				return StringTable.GetString(11537);
			}
			if (!alternative)
			{
				return StringTable.GetString(11544);
			}
			return StringTable.GetString(11551);
		}

		public static string SanitizeFileName(string fileName)
		{
			// Builds one character set from the invalid file-name chars, the invalid path chars
			// and an extra table string. Aggregate then replaces every occurrence of each char in
			// fileName with the replacement string. A char that appears twice in the set just
			// causes a second Replace that changes nothing. A null fileName throws
			// NullReferenceException at the first Replace.
			return (new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars()) + StringTable.GetString(11558)).Aggregate(fileName, (string current, char invalidChar) => current.Replace(invalidChar.ToString(System.Globalization.CultureInfo.InvariantCulture), StringTable.GetString(18239)));
		}

		private string initialUrl;

		private string status;

		private string hostLanguage;

		private string country;

		private string hostLocale;

		private string rvs;

		private uint viewCount;

		private double avgRating;

		private string title;

		private string previewUrl;

		private uint duration;

		private List<FormatStream> formatsData;

		private string videoId;

		private string author;

		private bool limited;

		private string description;

		private List<string> tags;

		private string outgoingFilename;

		private System.Windows.Media.Imaging.BitmapImage preview;

		private System.Windows.Media.Imaging.BitmapImage audioPreview;

		private Quality desiredQuality;

		private Quality realQuality;

		private int realVideoQualityCode;

		private int realAudioQualityCode;
	}
}
