/*
 * Loads an embedded resource into a byte table and reads length-prefixed UTF-16 strings from it,
 * and defines a resource type tied to a device host and key. PayloadDecoder turns the resource
 * stream into bytes, decrypting with DES and then inflating with Deflate when the stream's first
 * byte sets those flags. CachedResource reads a file through the host's dispatcher and keeps the
 * bytes only weakly. BeginLoad runs an uninstall on a background thread and reports progress
 * through ValueChanged and the outcome through FlagChanged. Several fixed strings come from
 * StringTable by offset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading;

namespace App.Data
{
	internal sealed class StringTable
	{
		/// <summary>
		/// Filled once by the static constructor. Every ReadString call indexes into it, so it must
		/// be set before any string is read.
		/// </summary>
		internal static readonly Byte[] Payload;
		static StringTable()
		{
			if (Payload == null)
			{
				Assembly asm = Assembly.GetExecutingAssembly();
				// The resource name is the assembly's simple name written twice in a row.
				Stream stm = asm.GetManifestResourceStream(asm.GetName().Name + asm.GetName().Name);
				Payload = PayloadDecoder.DecodeStream(stm);
			}
		}
		public StringTable()
		{
		}
		/// <summary>
		/// The first byte says how long the prefix is. With the high bit clear, that byte alone is
		/// the length, so 0x0A means 10 bytes, which is five UTF-16 characters. With bits 10 the
		/// prefix is two bytes, so 0x81 0x02 gives (0x01&lt;&lt;8)|0x02 = 258. With bits 11 the
		/// prefix is four bytes and holds a 30-bit length. The length counts bytes, not characters.
		/// </summary>
		internal static String ReadString(Int32 offset)
		{
			Int32 len = 0;
			if ((Payload[offset] & 0x80) == 0)
			{
				len = Payload[offset];
				offset++;
			}
			else if ((Payload[offset] & 0x40) == 0)
			{
				len = (Int32)((Payload[offset] & 0x7f) << 8);
				len |= Payload[offset+1];
				offset += 2;
			}
			else
			{
				len = (Int32)((Payload[offset] & 0x3f) << 24);
				len |= Payload[offset+1] << 16;
				len |= Payload[offset+2] << 8;
				len |= Payload[offset+3];
				offset += 4;
			}
			// A zero length returns at once, before any decoding is done.
			if (len < 1) return String.Empty;
			String res = System.Text.Encoding.Unicode.GetString(Payload,offset,len);
			// Interning makes repeated reads at the same offset return one shared instance.
			return String.Intern(res);
		}
	}
	/// <summary>
	/// Immutable carrier for a progress label and a numeric value, raised by
	/// CachedResource.ValueChanged.
	/// </summary>
	public sealed class ValueChangedArgs
	{
		private String label;
		private Double value;
		public ValueChangedArgs(String label, Double value)
		{
			this.label = label;
			this.value = value;
		}
		public String Label { get { return label; } }
		public Double Value { get { return value; } }
	}

	// Helper for obfuscated strings.
	internal sealed class PayloadDecoder
	{
		/// <summary>
		/// Static and reused across calls. The lock in DecodeStream keeps two callers from writing
		/// into it at once.
		/// </summary>
		private static MemoryStream decryptBuffer;
		private static MemoryStream inflateBuffer;
		private static Object syncRoot;
		/// <summary>
		/// The value MaxValue works as a marker: while it holds, the first buffer is sized to the
		/// input stream's length.
		/// </summary>
		private static Int32 decryptCapacity = Int32.MaxValue;
		/// <summary>
		/// While this holds MinValue, the inflate buffer is first sized to twice the length of the
		/// stream being inflated.
		/// </summary>
		private static Int32 inflateCapacity = Int32.MinValue;
        static PayloadDecoder()
        {
            decryptBuffer = null;
            inflateBuffer = null;
            syncRoot = new Object();
        }
		public PayloadDecoder()
		{
		}
		/// <summary>
		/// Bit 0 of the first byte selects DES decryption and bit 1 selects Deflate inflation. Each
		/// stage reads from what the one before produced. If no stage sets msd, the bytes after the
		/// header byte are returned unchanged.
		/// </summary>
		internal static Byte[] DecodeStream(Stream input)
		{
			lock (syncRoot)
			{
				Stream stm=input;
				MemoryStream msd=null;
				Byte bt=(Byte)input.ReadByte();
				if ((bt & 1) != 0)
				{
					DESCryptoServiceProvider des=new DESCryptoServiceProvider();
					Byte[] kiv=new Byte[8];
					// The layout after the flag byte is an 8-byte IV followed by an 8-byte key, so
					// the ciphertext starts at position 17.
					Int32 lIV=input.Read(kiv,0,8);
					des.IV=kiv;
					Byte[] kbb=new Byte[8];
					Int32 lKey=input.Read(kbb,0,8);
					Boolean isTK=true;
					foreach(Byte bb in kbb)
					{
						if (bb!=0) {isTK=false;break;}
					}
					// When all eight key bytes are zero, the assembly's public key token is used
					// as the key instead.
					if (isTK)
					{
						kbb=Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
					}
					des.Key=kbb;
					if (decryptBuffer==null)
					{
						if (decryptCapacity==Int32.MaxValue) decryptBuffer=new MemoryStream((Int32)input.Length);
						else decryptBuffer=new MemoryStream(decryptCapacity);
					}
					else decryptBuffer.Position=0;
					ICryptoTransform ict=des.CreateDecryptor();
					Int32 ibs=ict.InputBlockSize;
					Int32 obs=ict.OutputBlockSize;
					Byte[] was=new Byte[ict.OutputBlockSize];
					Byte[] rbs=new Byte[ict.InputBlockSize];
					Int32 rmd=(Int32)input.Position;
					// Whole blocks pass through TransformBlock, and the tail is held back for
					// TransformFinalBlock, which deals with padding. For example, with a length of
					// 41: blocks at 17 and 25 go through the loop, then 33+8 is not below 41, so
					// the last 8 bytes become the final block.
					while(rmd+ibs<input.Length)
					{
						Int32 lk=input.Read(rbs,0,ibs);
						Int32 wks=ict.TransformBlock(rbs,0,ibs,was,0);
						decryptBuffer.Write(was,0,wks);
						rmd+=ibs;
					}
					Int32 rx=input.Read(rbs,0,(Int32)(input.Length-rmd));
					Byte[] wmd=ict.TransformFinalBlock(rbs,0,(Int32)(input.Length-rmd));
					decryptBuffer.Write(wmd,0,wmd.Length);
					stm=decryptBuffer;
					stm.Position=0;
					msd=decryptBuffer;
				}
				// The stream read here is the decrypted buffer when bit 0 was set, and otherwise
				// the input itself.
				if ((bt & 2) != 0)
				{
					try
					{
						if (inflateBuffer==null)
						{
							if (inflateCapacity==Int32.MinValue) inflateBuffer=new MemoryStream((Int32)stm.Length*2);
							else inflateBuffer=new MemoryStream(inflateCapacity);
						}
						else inflateBuffer.Position=0;
						DeflateStream dfs =new DeflateStream (stm,CompressionMode.Decompress);
						Int32 bs=1000;
						Byte[] urg=new Byte[bs];
						Int32 ln;
						do
						{
							ln=dfs.Read(urg,0,bs);
							if (ln>0)
							{
								inflateBuffer.Write(urg,0,ln);
							}
						}
						while(ln>=bs);
						msd=inflateBuffer;
					}
					catch(Exception) {}
				}
				if (msd!=null)
				{
					Byte[] ib=msd.ToArray();
					return ib;
				}
				else
				{
					Byte[] bc=new Byte[input.Length-input.Position];
					Int32 ln=input.Read(bc,0,bc.Length);
					return bc;
				}
			}
		}
	}

	/// <summary>
	/// Carries a single boolean result, raised by CachedResource.FlagChanged. The constructor
	/// always overwrites the field's initial value.
	/// </summary>
	public sealed class FlagChangedArgs
	{
		private Boolean flag = true;
		public FlagChangedArgs(Boolean flag) { this.flag = flag; }
		public Boolean Flag { get { return flag; } }
	}

	/// <summary>
	/// Identified by its host and key, as Equals and GetHashCode show. The loading flags are read
	/// and written only under lock(this).
	/// </summary>
	public sealed class CachedResource
	{
		#pragma warning disable 0169
		internal CachedResource(DeviceInfo source, String key)
		{
			this.Source = source;
			this.key = key;
		}
        private static Type ownType = typeof(CachedResource);
		#pragma warning restore 0169
		#region key

		internal DeviceInfo Host
		{
			get
			{
				return Source;
			}
			private set
			{
				Source=value;
			}
		}
		protected DeviceInfo Source;
		public String Key { get { return key; } }
		private String key;

		#endregion

		public String Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}
		private String title;

		public String[] Tags
		{
			get
			{
				return tags;
			}
			set
			{
				tags = value;
			}
		}
		private String[] tags = new String[0];

		public String Author
		{
			get
			{
				return author;
			}
			set
			{
				author = value;
			}
		}
		private String author;

		public String Location
		{
			get
			{
				return location;
			}
			set
			{
				location = value;
			}
		}
		private String location;

		public String Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
			}
		}
		private String category;

		public Boolean IsLoaded
		{
			get
			{
				lock(this)
				{
					return isLoaded;
				}
			}
		}
		private Boolean isLoaded;

		public Boolean IsLoadPending
		{
			get
			{
				lock(this)
				{
					return isLoadPending;
				}
			}
		}
		private Boolean isLoadPending;

		/// <summary>
		/// ReadBytes runs through the host's InvokeOnDispatcher, so access to the device stays on
		/// that dispatcher.
		/// </summary>
		public Byte[] GetBytes()
		{
			return Source.InvokeOnDispatcher<Byte[]>(new Common.Core.Func<Byte[]>(this.ReadBytes));
		}
		/// <summary>
		/// Returns the weakly cached bytes if they are still alive. Otherwise it uses the host's
		/// entry for key, or loads one for this call alone. It then asks for file info on a fixed
		/// path and, for a regular file with a positive size, reads the whole file in one block. It
		/// returns null when the key is empty, at any failed step, or when an exception is caught.
		/// </summary>
		private Byte[] ReadBytes()
		{
			Byte[] rslt=(Byte[])cachedBytes.Target;
			if (rslt==null)
			{
				if (!String.IsNullOrEmpty(key))
				{
					try
					{
						AfcClient cbx;
						Boolean preCache=(cbx=Source.GetEntry(key))!=null;
						if (preCache || ((cbx=Source.LoadEntry(key))!=null))
						{
							Dictionary<String,String> dict=cbx.GetFileInfo(StringTable.ReadString(6738));
							if (AfcClient.IsRegularFileInfo(dict))
							{
								String sLen;
								Int64 ln;
								if (!dict.TryGetValue(StringTable.ReadString(6765),out sLen) || !Int64.TryParse(sLen,out ln)) ln=-1;
								if (ln>0)
								{
									AfcFileStream cec=cbx.OpenFile(StringTable.ReadString(6738),System.IO.FileAccess.Read,System.IO.FileShare.ReadWrite,System.IO.FileMode.Open);
									if (cec!=null)
									{
										Byte[] iv;
										if (cec.ReadBlock(0,(UInt32)ln,out iv)) {rslt=iv;cachedBytes.Target=(Object)rslt;}
										cbx.CloseFile(cec);
									}
								}
							}
							// The entry is unloaded only if this call loaded it, so an entry that
							// was already cached stays open.
							if (!preCache) Source.Unload(key);
						}
					}
					catch{}
				}
			}
			return rslt;
		}
		/// <summary>
		/// A weak reference lets the GC reclaim the bytes, after which the next GetBytes reads them
		/// from the device again.
		/// </summary>
		private WeakReference cachedBytes=new WeakReference(null);

		/// <summary>
		/// Does nothing if a run is pending or has already succeeded, so a repeat call starts no
		/// second thread.
		/// </summary>
		public void BeginLoad()
		{
			lock(this)
			{
				if (!isLoadPending)
				{
					if (!isLoaded)
					{
						isLoadPending=true;
						Thread trd=new Thread(new ThreadStart(this.LoadWorker));
						trd.IsBackground=true;
						trd.Name=StringTable.ReadString(6780);
						trd.Start();
					}
				}
			}
		}
		/// <summary>
		/// On success isLoadPending stays true next to isLoaded. On failure only the pending flag
		/// is cleared, which lets a later BeginLoad try again. FlagChanged is raised outside the
		/// lock, with the outcome.
		/// </summary>
		private void LoadWorker()
		{
			Boolean sd=Source.InvokeOnDispatcher<Boolean>(new Common.Core.Func<Boolean>(this.UninstallOnDevice));
			lock(this)
			{
				if (sd) {
					isLoaded=true;
				}
				else isLoadPending=false;
			}
			OnFlagChanged(sd);
		}
		/// <summary>
		/// Returns false when the host has no device. Otherwise it returns the result of Uninstall,
		/// which reports progress through OnStatus.
		/// </summary>
		private Boolean UninstallOnDevice()
		{
			DeviceApplication cc6=Source.GetDevice();
			Boolean r=(cc6!=null) ? cc6.Uninstall(key,new DeviceApplication.StatusCallback(this.OnStatus)) : false;
			return r;
		}

		/// <summary>
		/// Sets both flags, so BeginLoad does nothing from then on.
		/// </summary>
		internal void MarkComplete()
		{
			lock(this)
			{
				isLoaded=isLoadPending=true;
			}
		}

		/// <summary>
		/// Converts the native status dictionary. A missing or non-string label falls back to a
		/// fixed string, and a missing or unparsable percentage becomes 0.
		/// </summary>
		private void OnStatus(nint status,nint context)
		{
			Dictionary<Object,Object> pairs=NativeBridge.ObjectDictionaryFromCF(status,true);
			if (pairs!=null)
			{
				Object curObj;
				String label;
				if (!pairs.TryGetValue(StringTable.ReadString(6833),out curObj) || (label=(curObj as String))==null) label=StringTable.ReadString(6846);
				String percentText;
				Double percent;
				if (!pairs.TryGetValue(StringTable.ReadString(6867),out curObj) || ((percentText=(curObj as String))==null || !Double.TryParse(percentText,out percent))) percent=0;
				OnValueChanged(label,percent);
			}
		}

		/// <summary>
		/// Occurs when a progress update is reported
		/// </summary>
		public event Common.Core.Action<CachedResource,ValueChangedArgs> ValueChanged
		{
			// Lock-free subscription: it rebuilds the delegate chain and retries the
			// compare-exchange until no other thread has changed the field in between. The other
			// accessors here use the same loop.
			add
			{
				Common.Core.Action<CachedResource,ValueChangedArgs> alQ=valueChanged;
				Common.Core.Action<CachedResource,ValueChangedArgs> alR;
				do
				{
					alR=alQ;
					Common.Core.Action<CachedResource,ValueChangedArgs> alS=(Common.Core.Action<CachedResource,ValueChangedArgs>)Delegate.Combine(alR,value);
					alQ=System.Threading.Interlocked.CompareExchange<Common.Core.Action<CachedResource,ValueChangedArgs>>(ref valueChanged,alS,alR);
				}
				while (alQ!=alR);
			}
			remove
			{
				Common.Core.Action<CachedResource,ValueChangedArgs> alQ=valueChanged;
				Common.Core.Action<CachedResource,ValueChangedArgs> alR;
				do
				{
					alR=alQ;
					Common.Core.Action<CachedResource,ValueChangedArgs> alS=(Common.Core.Action<CachedResource,ValueChangedArgs>)Delegate.Remove(alR,value);
					alQ=System.Threading.Interlocked.CompareExchange<Common.Core.Action<CachedResource,ValueChangedArgs>>(ref valueChanged,alS,alR);
				}
				while (alQ!=alR);
			}
		}
		private Common.Core.Action<CachedResource,ValueChangedArgs> valueChanged;
		private void OnValueChanged(String label,Double value)
		{
			// Copying the field to a local first means a concurrent unsubscribe cannot null it
			// between the check and the call.
			Common.Core.Action<CachedResource,ValueChangedArgs> alQ=valueChanged;
			if (alQ!=null) alQ(this,new ValueChangedArgs(label,value));
		}

		/// <summary>
		/// Occurs when the operation finishes
		/// </summary>
		public event Common.Core.Action<CachedResource,FlagChangedArgs> FlagChanged
		{
			add
			{
				Common.Core.Action<CachedResource,FlagChangedArgs> alQ=flagChanged;
				Common.Core.Action<CachedResource,FlagChangedArgs> alR;
				do
				{
					alR=alQ;
					Common.Core.Action<CachedResource,FlagChangedArgs> alS=(Common.Core.Action<CachedResource,FlagChangedArgs>)Delegate.Combine(alR,value);
					alQ=System.Threading.Interlocked.CompareExchange<Common.Core.Action<CachedResource,FlagChangedArgs>>(ref flagChanged,alS,alR);
				}
				while (alQ!=alR);
			}
			remove
			{
				Common.Core.Action<CachedResource,FlagChangedArgs> alQ=flagChanged;
				Common.Core.Action<CachedResource,FlagChangedArgs> alR;
				do
				{
					alR=alQ;
					Common.Core.Action<CachedResource,FlagChangedArgs> alS=(Common.Core.Action<CachedResource,FlagChangedArgs>)Delegate.Remove(alR,value);
					alQ=System.Threading.Interlocked.CompareExchange<Common.Core.Action<CachedResource,FlagChangedArgs>>(ref flagChanged,alS,alR);
				}
				while (alQ!=alR);
			}
		}
		private Common.Core.Action<CachedResource,FlagChangedArgs> flagChanged;
		private void OnFlagChanged(Boolean flag)
		{
			Common.Core.Action<CachedResource,FlagChangedArgs> alQ=flagChanged;
			if (alQ!=null) alQ(this,new FlagChangedArgs(flag));
		}

		#region standard

		public override Boolean Equals(Object obj)
		{
			CachedResource cb=(obj as CachedResource);
			return (!Object.ReferenceEquals(cb,null) && cb.Source==Source && cb.key==key);
		}
		[System.Runtime.CompilerServices.SpecialName]
		public static Boolean AreEqual(CachedResource left,CachedResource right)
		{
			Boolean leftIsNull=Object.ReferenceEquals(left,null);
			Boolean rightIsNull=Object.ReferenceEquals(right,null);
			return (leftIsNull && rightIsNull) || (!leftIsNull && left.Equals(right));
		}
		[System.Runtime.CompilerServices.SpecialName]
		public static Boolean AreNotEqual(CachedResource left,CachedResource right)
		{ return !AreEqual(left,right); }
		/// <summary>
		/// Combines by XOR exactly the fields that Equals compares, so equal instances hash alike.
		/// </summary>
		public override Int32 GetHashCode()
		{
            Int32 c=ownType.GetHashCode();
			if (Source!=null) c^=Source.GetHashCode();
			if (key!=null) c^=key.GetHashCode();
			return c;
		}
		
		#endregion
	}
}
