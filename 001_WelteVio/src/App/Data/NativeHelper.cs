/*
 * Converts between managed .NET values and Core Foundation objects through P/Invoke: strings,
 * numbers, booleans, data, arrays and dictionaries in both directions, plus encoding and parsing
 * property lists. ConvertFromCFType picks a per-type reader from the object's runtime type ID, and
 * the array and dictionary readers call back into it for each element, so nested trees are walked
 * recursively; ConvertToCFType does the reverse by managed type. Most readers take a release flag
 * that, when true, releases the input after reading, while nested children are always read with
 * release false because their container owns them. Calls whose native range or count is
 * pointer-sized choose a 64-bit or 32-bit overload from MobileDeviceEnvironment.ProcessPlatform.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Common.WinInterop.Win32;
using Common.WinInterop.Helpers;
using System.Text;


namespace App.Data
{

	/// <summary>
	/// Holds no instance state; every member is static, and the private nested enums and structs
	/// exist only to shape arguments for the native calls below.
	/// </summary>
	public sealed class NativeBridge
	{

		/// <summary>
		/// Internal rather than private, so other types in the assembly can query a raw native
		/// dictionary by key without converting the whole dictionary first.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryContainsKey", CallingConvention = CallingConvention.Cdecl)]
		static internal extern bool DictionaryContainsKey(IntPtr theDict, IntPtr key);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetValue", CallingConvention = CallingConvention.Cdecl)]
		static internal extern IntPtr DictionaryGetValue (IntPtr theDict, IntPtr key);

		#region CFSTRING
		/// <summary>
		/// Takes a NUL-terminated byte buffer with no length argument, so MakeConstantString feeds
		/// it the output of GetNullTerminatedUtf8Bytes.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "__CFStringMakeConstantString", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFStringMakeConstantString (byte[] cStr);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringCreateWithBytes", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFStringCreateWithBytes(IntPtr allocator, byte[] bytes, int numBytes, StringEncoding encoding, bool isExternalRepresentation);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringCreateWithCString", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFStringCreateWithCString(IntPtr allocator, byte[] cStr, StringEncoding encoding);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetLength", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFStringGetLength (IntPtr theString);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetCString", CallingConvention = CallingConvention.Cdecl)]
		static extern bool CFStringGetCString (IntPtr theString, IntPtr buffer, int bufferSize, StringEncoding encoding);

		/// <summary>
		/// CFRange holds two CFIndex fields, which are 64-bit in a 64-bit process, so this overload
		/// takes Int64Range2; callers choose it only when ProcessPlatform is X64.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetBytes", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFStringGetBytes(IntPtr theString, Int64Range2 range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, int maxBufferLength, out int usedBufferLength);
		/// <summary>
		/// Same entry point with a 32-bit range struct, used only when ProcessPlatform is X86.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetBytes", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFStringGetBytes(IntPtr theString, Int32Range range, StringEncoding encoding, byte lossByte, bool isExternalRepresentation, IntPtr buffer, int maxBufferLength, out int usedBufferLength);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetCStringPtr", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFStringGetCStringPtr (IntPtr theString, StringEncoding encoding);
		#endregion
		#region CFDICTIONARY
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetCount", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFDictionaryGetCount (IntPtr theDict);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetKeysAndValues", CallingConvention = CallingConvention.Cdecl)]
		static extern void CFDictionaryGetKeysAndValues(IntPtr theDict, IntPtr[] keys, IntPtr[] values);

		/// <summary>
		/// numValues is a CFIndex, so the long overload is used in a 64-bit process and the int
		/// overload in a 32-bit one.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, long numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFDictionaryCreate(IntPtr allocator, IntPtr[] keys, IntPtr[] values, int numValues, IntPtr keyCallBacks, IntPtr valueCallBacks);
		#endregion
		#region CFBOOLEAN
		[DllImport("CoreFoundation.dll", EntryPoint = "CFBooleanGetValue", CallingConvention = CallingConvention.Cdecl)]
		static extern bool CFBooleanGetValue (IntPtr boolean);
		#endregion
		#region CFNUMBER
		[DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetType", CallingConvention = CallingConvention.Cdecl)]
		static extern NumberType CFNumberGetType (IntPtr number);

		/// <summary>
		/// Writes the number into the memory at valuePtr in the requested type; NumberFromCF
		/// supplies an 8-byte buffer for it.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetValue", CallingConvention = CallingConvention.Cdecl)]
		static extern bool CFNumberGetValue (IntPtr number, NumberType theType, IntPtr valuePtr);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFNumberCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFNumberCreate (IntPtr allocator, NumberType theType, IntPtr valuePtr);
		#endregion
		#region CFARRAY
		[DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetCount", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFArrayGetCount (IntPtr theArray);

		/// <summary>
		/// Range overloads follow the same 32-bit versus 64-bit split as CFStringGetBytes.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetValues", CallingConvention = CallingConvention.Cdecl)]
		static extern void CFArrayGetValues (IntPtr theArray, Int32Range range, IntPtr[] values);
		[DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetValues", CallingConvention = CallingConvention.Cdecl)]
		static extern void CFArrayGetValues(IntPtr theArray, Int64Range2 range, IntPtr[] values);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFArrayCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFArrayCreate (IntPtr allocator, IntPtr[] values, int numValues, IntPtr callBacks);
		#endregion
		#region CFDATA
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDataCreate", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFDataCreate (IntPtr allocator, byte[] bytes, int length);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetLength", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFDataGetLength (IntPtr theData);

		/// <summary>
		/// Internal so other types can reach the raw bytes of a data object; the pointer is only
		/// valid while that object is alive, which is why DataToBytes copies before releasing.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetBytePtr", CallingConvention = CallingConvention.Cdecl)]
		static internal extern IntPtr  DataGetBytePtr (IntPtr theData);
		#endregion
		#region CFPROPERTYLIST
		/// <summary>
		/// Callers in this class pass zero for both format and error, so neither the detected
		/// format nor any parse error detail is reported; failure shows up only as a zero result.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFPropertyListCreateWithData", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFPropertyListCreateWithData (IntPtr allocator, IntPtr data, PropertyListMutability options, IntPtr format, IntPtr error);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFPropertyListCreateData", CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr CFPropertyListCreateData (IntPtr allocator, IntPtr propertyList, PropertyListFormat format, int options, IntPtr error);
		#endregion
		#region CFTYPEID
		/// <summary>
		/// Each object's type ID is compared against the per-type ID functions below to decide how
		/// ConvertFromCFType reads it.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFGetTypeID (IntPtr cf);

		[DllImport("CoreFoundation.dll", EntryPoint = "CFStringGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFStringGetTypeID ();

		[DllImport("CoreFoundation.dll", EntryPoint = "CFNumberGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFNumberGetTypeID ();

		[DllImport("CoreFoundation.dll", EntryPoint = "CFBooleanGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFBooleanGetTypeID ();

		[DllImport("CoreFoundation.dll", EntryPoint = "CFDictionaryGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFDictionaryGetTypeID ();

		[DllImport("CoreFoundation.dll", EntryPoint = "CFArrayGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFArrayGetTypeID ();

		[DllImport("CoreFoundation.dll", EntryPoint = "CFDataGetTypeID", CallingConvention = CallingConvention.Cdecl)]
		static extern int CFDataGetTypeID ();
		#endregion
		#region CFRelease
		/// <summary>
		/// Called only through ReleaseCFObject, which filters out zero pointers first.
		/// </summary>
		[DllImport("CoreFoundation.dll", EntryPoint = "CFRelease", CallingConvention = CallingConvention.Cdecl)]
		static extern void CFRelease (IntPtr cf);
		#endregion

		#region AFCKeyValue read
		/// <summary>
		/// StringDictionaryFromCF treats a return of 0 as a successful read and reads both out
		/// pointers as NUL-terminated UTF-8 text.
		/// </summary>
		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueRead", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCKeyValueRead(IntPtr dictionary, out IntPtr key, out IntPtr value);

		[DllImport("iTunesMobileDevice.dll", EntryPoint = "AFCKeyValueClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern int AFCKeyValueClose(IntPtr dictionary);
		#endregion

		#region Functions
		/// <summary>
		/// Produces UTF-8 bytes plus one trailing zero byte for native calls that find the end of
		/// the text by scanning, such as CFStringCreateWithCString.
		/// </summary>
		private static byte[] GetNullTerminatedUtf8Bytes (string value)
		{
			// encode as UTF-8
			byte[] byteArray = System.Text.Encoding.UTF8.GetBytes (value);
			// A new byte array is zero-filled, so copying the encoded bytes into all but the last
			// slot leaves that slot as the terminator; for "abc" the 3 encoded bytes become a
			// 4-byte array ending in 0.
			byte[] result = new byte[byteArray.Length + 1];
            System.Array.Copy((System.Array)byteArray, 0, (System.Array)result, 0, byteArray.Length);
			// last byte MUST be endString since we're not specifying a length
            return result;
		}

		/// <summary>
		/// No terminator is added; callers pair this with an explicit byte count.
		/// </summary>
		public static byte[] GetUtf8Bytes(string value)
		{
			return System.Text.Encoding.UTF8.GetBytes(value);
		}

		/// <summary>
		/// The byte count is passed explicitly, so no terminator is needed, and external
		/// representation is false so no byte order mark is expected. The string is created under
		/// the Create rule, so the caller owns it and must release it.
		/// </summary>
		public static IntPtr CreateStringRef(string value)
		{
            byte[] bytes = GetUtf8Bytes(value);
			return (CFStringCreateWithBytes(IntPtr.Zero, bytes, bytes.Length, StringEncoding.Utf8, false));
		}

		private static IntPtr MakeConstantString (string value)
		{
			// convert string to UTF8 bytes
			byte[] bytes = GetNullTerminatedUtf8Bytes (value);
			return (CFStringMakeConstantString(bytes));
		}

		/// <summary>
		/// The C-string variant has no length argument and stops at the first zero byte, which is
		/// why the terminated buffer is required here.
		/// </summary>
		private static IntPtr CreateStringWithCString(string value)
		{
			byte[] bytes = GetNullTerminatedUtf8Bytes(value);
			return CFStringCreateWithCString(IntPtr.Zero, bytes, StringEncoding.Utf8);
		}
		
		/// <summary>
		/// Copies a native string into a managed one through CFStringGetBytes. Returns null for a
		/// zero pointer or if any step throws, and the empty string if nothing was converted or the
		/// platform is neither X64 nor X86. The release flag releases the input after a successful
		/// read.
		/// </summary>
		public static string StringFromCFString (IntPtr cfString, bool release = true)
		{
            string result = string.Empty;
            if (cfString != System.IntPtr.Zero)
            {
                IntPtr buffer = IntPtr.Zero;
                try
                {
                    // The length is in UTF-16 units, not bytes.
                    int length = CFStringGetLength(cfString);
                    // Each UTF-16 unit needs at most 3 UTF-8 bytes, and a surrogate pair needs 4
                    // bytes for 2 units, so length * 3 + 1 always fits; a 4-unit string gets a
                    // 13-byte buffer.
                    buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(length * 3 + 1);
                    if (MobileDeviceEnvironment.ProcessPlatform == Platform.X64)
                    {
                        // The range covers the whole string, and usedLength gives the exact byte
                        // count written, so only that many bytes are decoded and no terminator is
                        // needed.
                        int converted = CFStringGetBytes(cfString, new Int64Range2 { Length = length, Location = 0 }, StringEncoding.Utf8, 95, false, buffer, length * 3 + 1, out int usedLength);
                        // A zero return means no characters were converted, as for an empty
                        // string, so result keeps its empty-string value.
                        if (converted > 0)
                        {
                            byte[] bytes = new byte[usedLength];
                            System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, usedLength);
                            result = System.Text.Encoding.UTF8.GetString(bytes);
                        }
                    }
                    else if (MobileDeviceEnvironment.ProcessPlatform == Platform.X86)
                    {
                        int converted32 = CFStringGetBytes(cfString, new Int32Range { Length = length, Location = 0 }, StringEncoding.Utf8, 95, false, buffer, length * 3 + 1, out int usedLength32);
                        if (converted32 > 0)
                        {
                            byte[] bytes32 = new byte[usedLength32];
                            System.Runtime.InteropServices.Marshal.Copy(buffer, bytes32, 0, usedLength32);
                            result = System.Text.Encoding.UTF8.GetString(bytes32);
                        }
                    }
                    // Release happens only after the bytes are copied out, because the buffer was
                    // filled from the live object. An exception before this point skips the
                    // release and falls to the catch.
                    if (release)
                    {
                        ReleaseCFObject(cfString);
                    }
                }
                catch
                {
                    result = null;
                }
                finally
                {
                    // The unmanaged buffer is freed on every path, including after an exception.
                    if (buffer != System.IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
                    }
                }
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		/// Same contract as StringFromCFString but uses CFStringGetCString, which writes a
		/// NUL-terminated string into the buffer; the decoder then stops at that terminator. A
		/// false return, for example when the text does not fit or cannot be encoded, yields the
		/// empty string.
		/// </summary>
		public static string StringFromCFStringBuffer(IntPtr cfString, bool release = true)
		{
            string result;
			if (cfString != System.IntPtr.Zero)
			{
				System.IntPtr buffer = System.IntPtr.Zero;
				try
				{
					int length = CFStringGetLength(cfString);
					int bufferSize = length * 3 + 1;
					buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufferSize);
					if (CFStringGetCString(cfString, buffer, bufferSize, StringEncoding.Utf8))
					{
						// Passing bufferSize bounds the copy to the allocated buffer; the
						// terminator inside it then marks the real end.
						result = StringFromNativeUtf8(buffer, bufferSize);
					}
					else
					{
						result = "";
					}
					if (release)
					{
						ReleaseCFObject(cfString);
					}
				}
				catch
				{
					result = null;
				}
				finally
				{
					if (buffer != System.IntPtr.Zero)
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal (buffer);
					}
				}
			}
			else
			{
				result = null;
			}
            return result;
		}

		/// <summary>
		/// Like StringFromCFStringBuffer but takes no release flag and never releases the input, so
		/// ownership stays with the caller; the decoder scans for the terminator rather than
		/// copying a fixed size.
		/// </summary>
		public static string StringFromCFStringAuto(System.IntPtr cfString)
		{
			string result;
			if (cfString != System.IntPtr.Zero)
			{
				System.IntPtr buffer = System.IntPtr.Zero;
				try
				{
					int length = CFStringGetLength(cfString);
					buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(length * 3 + 1);
					if (CFStringGetCString(cfString, buffer, length * 3 + 1, StringEncoding.Utf8))
					{
						result = StringFromNativeUtf8(buffer, -1);
					}
					else
					{
						result = "";
					}
				}
				catch
				{
					result = null;
				}
				finally
				{
					if (buffer != System.IntPtr.Zero)
					{
						System.Runtime.InteropServices.Marshal.FreeHGlobal (buffer);
					}
				}
			}
			else
			{
				result = null;
			}
            return result;
		}

		/// <summary>
		/// Copies length bytes starting 17 bytes past the object's address and decodes them as
		/// UTF-8, without calling a conversion function; the input is never released.
		/// </summary>
		public static string StringFromInlineCFString(IntPtr cfString)
		{
			string result;
			if (cfString != System.IntPtr.Zero)
			{
				int length = CFStringGetLength(cfString);
				byte[] bytes = new byte[length];
				// A zero length returns the empty string without touching the object's memory.
				if (length > 0)
				{
					System.Runtime.InteropServices.Marshal.Copy(new System.IntPtr(cfString.ToInt64() + 17L), bytes, 0, length);
					result = System.Text.Encoding.UTF8.GetString(bytes);
				}
				else
				{
					result = "";
				}
			}
			else
			{
				result = null;
			}
            return result;
		}

		/// <summary>
		/// Reads UTF-8 text from unmanaged memory and returns null for a zero pointer.
		/// </summary>
		public static string StringFromNativeUtf8(IntPtr pointer, int length = -1)
		{

			string result;
			if (pointer != System.IntPtr.Zero)
			{
				// With a negative length the bytes are counted one by one up to the first zero
				// byte, and only those are copied.
				if (length < 0)
				{
					int count = 0;
					while (System.Runtime.InteropServices.Marshal.ReadByte(pointer, count) != 0)
					{
						count++;
					}
					byte[] bytes = new byte[count];
					System.Runtime.InteropServices.Marshal.Copy(pointer, bytes, 0, bytes.Length);
					result = System.Text.Encoding.UTF8.GetString(bytes);
				}
				else
				{
					// With a length, that many bytes are copied and decoding stops at the first
					// zero inside them; a 13-byte buffer holding "hi" followed by a zero decodes
					// as "hi".
					byte[] buffer = new byte[length];
					System.Runtime.InteropServices.Marshal.Copy(pointer, buffer, 0, buffer.Length);
					int end = 0;
					while (buffer[end] != 0)
					{
						end++;
					}
					result = System.Text.Encoding.UTF8.GetString(buffer, 0, end);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Reads key/value pairs from a key-value reader handle, not a native dictionary object,
		/// and returns them as strings; a zero handle yields null.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, string> StringDictionaryFromCF(IntPtr dictionary)
		{
			System.Collections.Generic.Dictionary<string, string> result;
			if (dictionary != System.IntPtr.Zero)
			{
                try
                {
                    result = new System.Collections.Generic.Dictionary<string,string>();
                    System.IntPtr keyPointer;
                    System.IntPtr valuePointer;
                    string key;
                    string value;
                    // The loop ends on the first failed read, an empty or null key, or a null
                    // value, and short-circuit order means key and value are only decoded after a
                    // successful read.
                    while (AFCKeyValueRead(dictionary, out keyPointer, out valuePointer) == 0
                        && !string.IsNullOrEmpty(key = StringFromNativeUtf8(keyPointer, -1))
                        && (value = StringFromNativeUtf8(valuePointer, -1)) != null)
                    {
                        // Add throws on a repeated key; the exception propagates, after the
                        // finally block has closed the handle.
                        result.Add(key, value);
                    }
                }
                finally
                {
                    // The handle is closed on every path once reading starts, so it cannot be read
                    // again after this call.
                    AFCKeyValueClose(dictionary);
                }
			}
			else
			{
				result = null;
			}
			return result;
		}
		
		/// <summary>
		/// Converts a native dictionary to a managed one keyed by string. Entries whose key is not
		/// a native string, or whose key cannot be decoded, are dropped silently.
		/// </summary>
		public static System.Collections.Generic.Dictionary<string, object> ManagedDictionaryFromCF (IntPtr cfDictionary, bool release = true)
		{
            System.Collections.Generic.Dictionary<string, object> result;
            if (cfDictionary != System.IntPtr.Zero)
            {
                int count = CFDictionaryGetCount(cfDictionary);
                // The count is used as the initial capacity and as the size of both pointer
                // arrays.
                result = new System.Collections.Generic.Dictionary<string, object>(count);
                IntPtr[] keys = new IntPtr[count];
                IntPtr[] values = new IntPtr[count];
                // The native call fills both arrays in matching order, so keys[i] pairs with
                // values[i].
                CFDictionaryGetKeysAndValues(cfDictionary, keys, values);
                for (int index = 0; index < count; index++)
                {
                    if (CFGetTypeID(keys[index]) == CFStringGetTypeID())
                    {
                        string key;
                        if ((key = StringFromCFString(keys[index], false)) != null)
                        {
                            // Children are read with release false because they belong to the
                            // dictionary, which is released as a whole below.
                            object value = ConvertFromCFType(values[index], false);
                            result.Add(key, value);
                        }
                    }
                }
                if (release)
                {
                    ReleaseCFObject(cfDictionary);
                }
            }
            else
            {
                result = null;
            }
			return result;
		}

		/// <summary>
		/// Like ManagedDictionaryFromCF but accepts any key type ConvertFromCFType understands;
		/// keys of unsupported types convert to null and their entries are dropped.
		/// </summary>
		public static System.Collections.Generic.Dictionary<object, object> ObjectDictionaryFromCF(IntPtr cfDictionary, bool release = true)
		{
			System.Collections.Generic.Dictionary<object, object> result;
			if (cfDictionary != System.IntPtr.Zero)
			{
				int count = CFDictionaryGetCount(cfDictionary);
				result = new System.Collections.Generic.Dictionary<object, object>(count);
				System.IntPtr[] keys = new System.IntPtr[count];
				System.IntPtr[] values = new System.IntPtr[count];
				CFDictionaryGetKeysAndValues(cfDictionary, keys, values);
				for (int index = 0; index < count; index++)
				{
                    object key;
                    if ((key = ConvertFromCFType(keys[index], false)) != null)
                    {
                        object value = ConvertFromCFType(values[index], false);
                        // Indexer assignment rather than Add, so two native keys that convert to
                        // equal managed keys keep the last value instead of throwing.
                        result [key] = value;
                    }
				}
				if (release)
				{
					ReleaseCFObject(cfDictionary);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Builds a native dictionary from any IDictionary by converting each key and value through
		/// ConvertToCFType. An entry is kept only when both sides convert to a nonzero pointer, so
		/// unsupported types are skipped. A null dictionary, or a platform other than X64 or X86,
		/// yields zero.
		/// </summary>
		public static System.IntPtr DictionaryToCFDictionary(System.Collections.IDictionary dictionary)
		{
			IntPtr result = System.IntPtr.Zero;
			if (dictionary != null)
			{
				System.Collections.Generic.List<IntPtr> keys = new System.Collections.Generic.List<IntPtr>();
				System.Collections.Generic.List<IntPtr> values = new System.Collections.Generic.List<IntPtr>();
				System.Collections.IDictionaryEnumerator enumerator = dictionary.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry) enumerator.Current;
						System.IntPtr key;
						System.IntPtr value;
						bool hasKey = (key = ConvertToCFType (entry.Key)) != System.IntPtr.Zero;
						if (hasKey)
						{
							bool hasValue = (value = ConvertToCFType (entry.Value)) != System.IntPtr.Zero;
							if (hasValue)
							{
								keys.Add (key);
								values.Add (value);
							}
						}
					}
				}
				finally
				{
					// Disposes the enumerator when it implements IDisposable, the same cleanup a
					// foreach loop performs.
					System.IDisposable disposable = enumerator as System.IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				if (MobileDeviceEnvironment.ProcessPlatform == Platform.X64)
				{
					// The key and value callback arguments are the addresses of two exported
					// symbols, resolved by name at run time through GetExportedSymbolAddress.
					result = CFDictionaryCreate(System.IntPtr.Zero, keys.ToArray(), values.ToArray(), (long) keys.Count, GetExportedSymbolAddress(StringTable.ReadString(28719)), GetExportedSymbolAddress(StringTable.ReadString(28778)));
				}
				else if (MobileDeviceEnvironment.ProcessPlatform == Platform.X86)
				{
					result = CFDictionaryCreate(System.IntPtr.Zero, keys.ToArray(), values.ToArray(), keys.Count, GetExportedSymbolAddress(StringTable.ReadString(28719)), GetExportedSymbolAddress(StringTable.ReadString(28778)));
				}
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Dispatches on the object's type ID: strings become string, numbers a boxed numeric from
		/// NumberFromCF, booleans bool, dictionaries Dictionary&lt;object, object&gt;, arrays
		/// object[] and data byte[]. Any other type, or a zero pointer, yields null, and in that
		/// case the object is not released even if release is true.
		/// </summary>
		public static object ConvertFromCFType (System.IntPtr cfObject, bool release = true)
		{
            object result = null;
            if (cfObject != System.IntPtr.Zero)
            {
                int typeId = CFGetTypeID(cfObject);
                if (typeId == CFStringGetTypeID())
                {
                    result = StringFromCFString(cfObject, release);
                }
                else if (typeId == CFNumberGetTypeID())
                {
                    result = NumberFromCF(cfObject, release);
                }
                else if (typeId == CFBooleanGetTypeID())
                {
                    result = BooleanFromCF(cfObject, release);
                }
                else if (typeId == CFDictionaryGetTypeID())
                {
                    result = ObjectDictionaryFromCF(cfObject, release);
                }
                else if (typeId == CFArrayGetTypeID())
                {
                    result = ArrayToObjects(cfObject, release);
                }
                else if (typeId == CFDataGetTypeID())
                {
                    result = DataToBytes(cfObject, release);
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		/// Maps a managed value to a new native object by its runtime type; the caller owns any
		/// nonzero result. Null, and types not listed such as char, sbyte or decimal, give zero.
		/// </summary>
		public static System.IntPtr ConvertToCFType(object value)
		{
			System.IntPtr result;
			if (value != null)
			{
				if (value is string)
				{
					result = CreateStringRef((string) value);
				}
				else if (value is System.Byte)
				{
					result = CreateNumberRef((byte) value);
				}
				else if (value is System.Int16)
				{
					result = CreateNumberRef((short) value);
				}
				else if (value is System.UInt16)
				{
					result = CreateNumberRef((ushort) value);
				}
				else if (value is System.Int32)
				{
					result = CreateNumberRef((int) value);
				}
				else if (value is System.UInt32)
				{
					result = CreateNumberRef((uint) value);
				}
				else if (value is System.Int64)
				{
					result = CreateNumberRef((long) value);
				}
				else if (value is System.UInt64)
				{
					result = CreateNumberRef((ulong) value);
				}
				else if (value is System.Single)
				{
					result = CreateNumberRef((float) value);
				}
				else if (value is System.Double)
				{
					result = CreateNumberRef((double) value);
				}
				else if (value is System.Boolean)
				{
					result = CreateBooleanRef((bool) value);
				}
				else if (value is byte[])
				{
                    // byte[] is tested before System.Array, so a byte array becomes one data
                    // object rather than an array of numbers.
                    result = CreateDataRef((byte[])value, -1);
				}
				else if (value is System.Array)
				{
					// Arrays and dictionaries recurse through ConvertToCFType for each element.
					result = ArrayToCFArray((System.Array) value);
				}
				else if (value is System.Collections.IDictionary)
				{
					result = DictionaryToCFDictionary((System.Collections.IDictionary) value);
				}
				else
				{
					result = System.IntPtr.Zero;
				}
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Copies a data object's contents into a new managed array, so the result stays valid
		/// after the object is released. A zero length gives an empty array without asking for the
		/// byte pointer, a zero byte pointer gives null, and a zero input gives null.
		/// </summary>
		public static byte[] DataToBytes(IntPtr cfData, bool release = true)
		{
			byte[] result;
			if (cfData != System.IntPtr.Zero)
			{
				int length = CFDataGetLength(cfData);
                if (length == 0)
                {
                    result = new byte[0];
                }
                else
                {
                    System.IntPtr bytePointer = DataGetBytePtr(cfData);
                    if (bytePointer != System.IntPtr.Zero)
                    {
                        result = new byte[length];
                        System.Runtime.InteropServices.Marshal.Copy(bytePointer, result, 0, length);
                    }
                    else
                    {
                        result = null;
                    }
                }
				if (release)
				{
					ReleaseCFObject(cfData);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// A negative length means the whole array. A length longer than the array, or a null
		/// array, gives zero; for a 10-byte array, length 4 wraps the first 4 bytes and length 12
		/// gives zero.
		/// </summary>
		public static System.IntPtr CreateDataRef(byte[] data, int length = -1)
		{
			System.IntPtr result;
			if (data != null && data.Length >= length)
			{
                result = CFDataCreate(System.IntPtr.Zero, data, length < 0 ? data.Length : length);
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Reads every element of a native array into an object array, converting each with release
		/// false since the array owns them. Elements of unsupported types stay in the result as
		/// null at their index, so the result length always equals the native count.
		/// </summary>
		public static object[] ArrayToObjects(System.IntPtr cfArray, bool release = true)
		{
            object[] result;
            if (cfArray != System.IntPtr.Zero)
            {
                int count = CFArrayGetCount(cfArray);
                var range64 = new Int64Range2 { Location = 0, Length = count };
                var range32 = new Int32Range { Location = 0, Length = count };
                System.IntPtr[] values = new System.IntPtr[count];
                // On a platform other than X64 or X86 no values are fetched, so every slot stays
                // zero and converts to null.
                if (MobileDeviceEnvironment.ProcessPlatform.Equals(Platform.X64))
                {
                    CFArrayGetValues(cfArray, range64, values);
                }
                else if (MobileDeviceEnvironment.ProcessPlatform.Equals(Platform.X86))
                {
                    CFArrayGetValues(cfArray, range32, values);
                }
                result = new object[count];
                int index;
                for (index = 0; index < count; index++)
                {
                    result[index] = ConvertFromCFType(values[index], false);
                }
                if (release)
                {
                    ReleaseCFObject(cfArray);
                }
            }
            else
            {
                result = null;
            }
            return result;
		}

		/// <summary>
		/// Builds a native array from a one-dimensional managed array; multi-dimensional or null
		/// input gives zero. Elements that do not convert are left out, so later elements shift
		/// down: {1, null, 2} becomes a two-element array.
		/// </summary>
		public static IntPtr ArrayToCFArray (System.Array array)
		{
			System.IntPtr result;
			if (array != null && array.Rank == 1)
			{
				System.Collections.Generic.List<IntPtr> values = new System.Collections.Generic.List<IntPtr>();
				int index = 0;
				while (index < array.Length)
				{
					System.IntPtr value = ConvertToCFType(array.GetValue(index));
					if (value != System.IntPtr.Zero)
					{
						values.Add(value);
					}
					index++;
				}
                // The callbacks argument is the address of an exported symbol, resolved by name at
                // run time.
                result = CFArrayCreate(System.IntPtr.Zero, values.ToArray(), values.Count, GetExportedSymbolAddress(StringTable.ReadString(28841)));
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Returns null for a zero pointer, so callers can tell a missing value from false.
		/// </summary>
		public static bool? BooleanFromCF(System.IntPtr cfBoolean, bool release = true)
		{
			System.Nullable<bool> result;
			if (cfBoolean != System.IntPtr.Zero)
			{
				result = CFBooleanGetValue(cfBoolean);
				if (release)
				{
					ReleaseCFObject(cfBoolean);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Does not create anything: it reads the object pointer stored at one of two exported
		/// symbols, chosen by the value, and gives zero if either the module or the symbol is not
		/// found.
		/// </summary>
		public static System.IntPtr CreateBooleanRef(bool value)
		{
			return ReadExportedPointer(value ? StringTable.ReadString(28915) : StringTable.ReadString(28884));
		}

		/// <summary>
		/// Reads a native number and returns it boxed as the managed type matching its reported
		/// number type, or null for unlisted types, a failed read or an exception.
		/// </summary>
		public static object NumberFromCF(IntPtr cfNumber, bool release = true)
		{
            object result;
            if (cfNumber != System.IntPtr.Zero)
            {
                try
                {
                    var numberType = CFNumberGetType(cfNumber);
                    // Eight bytes hold the largest value type read here, so any supported number
                    // fits.
                    IntPtr valueBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal (8);
                    if (CFNumberGetValue(cfNumber, numberType, valueBuffer))
                    {
                        byte[] bytes = new byte[8];
                        System.Runtime.InteropServices.Marshal.Copy(valueBuffer, bytes, 0, bytes.Length);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal (valueBuffer);
                        // The reported type decides how the 8 bytes are reinterpreted;
                        // BitConverter reads them in the process's byte order, so an SInt32 of 300
                        // stored as 2C 01 00 00 reads back as 300. SInt8 and Char come back as a
                        // boxed byte.
                        switch (numberType)
                        {
                            case NumberType.SInt8:
                            case NumberType.Char:
                                result = bytes[0];
                                break;
                            case NumberType.SInt16:
                            case NumberType.Short:
                                result = System.BitConverter.ToInt16(bytes, 0);
                                break;
                            case NumberType.SInt32:
                            case NumberType.NativeInt:
                            case NumberType.NativeLong:
                            case NumberType.CFIndex:
                            case NumberType.NSInteger:
                                result = System.BitConverter.ToInt32(bytes, 0);
                                break;
                            case NumberType.SInt64:
                            case NumberType.LongLong:
                                result = System.BitConverter.ToInt64(bytes, 0);
                                break;
                            case NumberType.Float32:
                            case NumberType.Float:
                            case NumberType.CGFloat:
                                result = System.BitConverter.ToSingle(bytes, 0);
                                break;
                            case NumberType.Float64:
                            case NumberType.Double:
                                result = System.BitConverter.ToDouble(bytes, 0);
                                break;
                            default:
                                result = null;
                                break;
                        }
                    }
                    else
                    {
                        result = null;
                    }
                }
                catch
                {
                    result = null;
                }
                // Release runs after the try/catch, so the number is released even when reading it
                // failed.
                if (release)
                {
                    ReleaseCFObject(cfNumber);
                }
            }
            else
            {
                result = null;
            }
            return result;
		}

        /// <summary>
        /// Each public overload boxes the value and pairs it with the number type of the same byte
        /// width; unsigned types use the signed type of their width, so the native side stores the
        /// same bits read as signed.
        /// </summary>
        public static System.IntPtr CreateNumberRef(double value)
        {
            return CreateNumberRef((object) value, NumberType.Float64);
        }

        public static System.IntPtr CreateNumberRef(float value)
        {
            return CreateNumberRef((object) value, NumberType.Float32);
        }

        public static System.IntPtr CreateNumberRef(long value)
        {
            return CreateNumberRef((object) value, NumberType.SInt64);
        }

        public static System.IntPtr CreateNumberRef(ulong value)
        {
            return CreateNumberRef((object) value, NumberType.SInt64);
        }

        public static System.IntPtr CreateNumberRef(int value)
        {
            return CreateNumberRef((object) value, NumberType.SInt32);
        }

        public static System.IntPtr CreateNumberRef(uint value)
        {
            return CreateNumberRef((object) value, NumberType.SInt32);
        }

        public static System.IntPtr CreateNumberRef(short value)
        {
            return CreateNumberRef((object) value, NumberType.SInt16);
        }

        public static System.IntPtr CreateNumberRef(ushort value)
        {
            return CreateNumberRef((object) value, NumberType.SInt16);
        }

        public static System.IntPtr CreateNumberRef(byte value)
        {
            return CreateNumberRef((object) value, NumberType.SInt8);
        }

        /// <summary>
        /// Pins the boxed value so its address stays fixed while CFNumberCreate reads from it; the
        /// native call copies the value into the new number, so the pin is released as soon as it
        /// returns.
        /// </summary>
        private static System.IntPtr CreateNumberRef(object value, NumberType numberType)
        {
            IntPtr result;
            System.Runtime.InteropServices.GCHandle handle;
            handle = default(System.Runtime.InteropServices.GCHandle);
            try
            {
                handle = System.Runtime.InteropServices.GCHandle.Alloc(value, System.Runtime.InteropServices.GCHandleType.Pinned);
                result = CFNumberCreate(System.IntPtr.Zero, numberType, handle.AddrOfPinnedObject());
            }
            catch
            {
                result = System.IntPtr.Zero;
            }
            finally
            {
                handle.Free();
            }
            return result;
        }

        /// <summary>
        /// Copies the whole stream into memory in 4096-byte blocks, wraps the bytes in a native
        /// data object and parses it as a property list. Returns null for a null stream or when the
        /// copy reports failure; the memory buffer is closed on every path.
        /// </summary>
        public static object ReadPropertyListFromStream(AfcFileStream stream)
		{
			object result;
			System.IO.MemoryStream buffer = new System.IO.MemoryStream ();
			try
			{
				if (stream != null && stream.CopyFrom (buffer, 4096, false))
				{
                    IntPtr data = CreateDataRef(buffer.ToArray(), -1);
					// Release is true, so the temporary data object created just above is released
					// after parsing.
					result = ReadPropertyListFromData(data, true);
				}
				else
				{
					result = null;
				}
			}
			finally
			{
				buffer.Close();
			}
			return result;
		}

		/// <summary>
		/// Parses a native data object as an immutable property list and converts the resulting
		/// tree to managed objects. The parsed tree is always released; if parsing fails the zero
		/// result converts to null.
		/// </summary>
		public static object ReadPropertyListFromData(System.IntPtr cfData, bool release = true)
		{
			object result;
			if (cfData != System.IntPtr.Zero)
			{
				System.IntPtr propertyList = CFPropertyListCreateWithData(System.IntPtr.Zero, cfData, PropertyListMutability.Immutable, System.IntPtr.Zero, System.IntPtr.Zero);
				result = ConvertFromCFType(propertyList, true);
				if (release)
				{
					ReleaseCFObject(cfData);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Serializes a managed value to XML, or to binary when binary is true, and writes the
		/// bytes to the stream in 4096-byte blocks. Returns false for a null stream or when the
		/// value cannot be serialized.
		/// </summary>
		public static bool WritePropertyListToStream(AfcFileStream stream, object value, bool binary = false)
		{
			bool result;
			if (stream != null)
			{
				System.IntPtr data = ConvertObjectToPropertyListData(value, binary);
				// DataToBytes with release true frees the serialized data object once its bytes
				// are copied.
				byte[] bytes = DataToBytes(data, true);
				if (bytes != null)
				{
					result = stream.CopyTo(new System.IO.MemoryStream(bytes), 4096, true);
				}
				else
				{
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Builds a temporary native tree from the value, serializes it and releases the tree, so
		/// only the returned data object remains and the caller owns it. A value that cannot be
		/// converted gives zero.
		/// </summary>
		public static System.IntPtr ConvertObjectToPropertyListData(object value, bool binary = false)
		{
            IntPtr result;
            IntPtr propertyList = ConvertToCFType(value);
            if (propertyList != System.IntPtr.Zero)
            {
                PropertyListFormat format = binary ? PropertyListFormat.BinaryFormat : PropertyListFormat.XmlFormat;
                result = CFPropertyListCreateData(System.IntPtr.Zero, propertyList, format, 0, System.IntPtr.Zero);
                ReleaseCFObject(propertyList);
            }
            else
            {
                result = System.IntPtr.Zero;
            }
			return result;
		}

		/// <summary>
		/// The symbol's address points at a stored pointer, and that stored pointer, not the
		/// address, is returned; a missing symbol gives zero.
		/// </summary>
		private static System.IntPtr ReadExportedPointer(string symbolName)
		{
			IntPtr result;
            IntPtr address = GetExportedSymbolAddress (symbolName);
			if (address != System.IntPtr.Zero)
			{
                result = System.Runtime.InteropServices.Marshal.ReadIntPtr(address);
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Looks up a module by name and then the named export within it; if either lookup yields
		/// zero the result is zero, and every caller passes that zero on unchanged.
		/// </summary>
		private static System.IntPtr GetExportedSymbolAddress(string symbolName)
		{
			System.IntPtr result;
            IntPtr module = Common.WinInterop.Win32.NativeCode.GetModuleHandle(StringTable.ReadString(28050));
			if (module != System.IntPtr.Zero)
			{
                result = Common.WinInterop.Win32.NativeCode.GetProcAddress(module, symbolName);
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}
		
		/// <summary>
		/// Zero pointers are skipped, because CFRelease must not be given NULL.
		/// </summary>
		public static void ReleaseCFObject(IntPtr cfObject)
		{
			if (cfObject != System.IntPtr.Zero)
			{
				CFRelease(cfObject);
			}
		}

		/// <summary>
		/// Returns the object pointer stored at a fixed exported symbol, or zero if it cannot be
		/// found.
		/// </summary>
		internal static System.IntPtr GetExportedConstantPointer ()
		{
			return ReadExportedPointer (StringTable.ReadString (28944));
		}

		/// <summary>
		/// Parses bytes into a raw native property list without converting it to managed objects.
		/// The temporary data object is released here; the returned property list belongs to the
		/// caller and is zero for null input or a failed parse.
		/// </summary>
		public static IntPtr CreatePropertyListFromBytes(byte[] data)
		{
			System.IntPtr result;
			IntPtr cfData = CreateDataRef(data, -1);
			if (cfData != System.IntPtr.Zero)
			{
                result = CFPropertyListCreateWithData(System.IntPtr.Zero, cfData, PropertyListMutability.Immutable, System.IntPtr.Zero, System.IntPtr.Zero);
				ReleaseCFObject(cfData);
			}
			else
			{
				result = System.IntPtr.Zero;
			}
			return result;
		}

		/// <summary>
		/// Serializes a native property list to XML bytes; the intermediate data object is released
		/// by DataToBytes, and the input is released when release is true.
		/// </summary>
		public static byte[] ExportPropertyListAsXml (System.IntPtr propertyList, bool release = true)
		{
			System.Byte[] result;
			if (propertyList != System.IntPtr.Zero)
			{
				result = DataToBytes(CFPropertyListCreateData(System.IntPtr.Zero, propertyList, PropertyListFormat.XmlFormat, 0, System.IntPtr.Zero), true);
				if (release)
				{
					ReleaseCFObject(propertyList);
				}
			}
			else
			{
				result = null;
			}
			return result;
		}
		#endregion

		#region Enums
		/// <summary>
		/// Values passed straight to CFNumberCreate and returned by CFNumberGetType; CGFloatAlias
		/// shares the value 16 with CGFloat.
		/// </summary>
		private enum NumberType
		{
			SInt8 = 1,
			SInt16 = 2,
			SInt32 = 3,
			SInt64 = 4,
			Float32 = 5,
			Float64 = 6,
			Char = 7,
			Short = 8,
			NativeInt = 9,
			NativeLong = 10,
			LongLong = 11,
			Float = 12,
			Double = 13,
			CFIndex = 14,
			NSInteger = 15,
			CGFloat = 16,
			CGFloatAlias = 16
		}

		/// <summary>
		/// Passed through as the native encoding argument; only Utf8 is used by the calls in this
		/// class.
		/// </summary>
		private enum StringEncoding
		{
			Invalid = -1,
			MacRoman = 0,
			WindowsLatin1 = 1280,
			Utf16BigEndian = 513,
			Iso2022Japanese = 2817,
			MacArabic = 1536,
			Unicode = 256,
			Utf8 = 134217984,
			MacCyrillic = 3071,
			UnicodeAlias = 256,
			Utf8Alias = 268435712,
			Encoding335544576 = 335544576,
			Encoding201326848 = 201326848,
			Encoding402653440 = 402653440,
			Encoding469762304 = 469762304
		}

		/// <summary>
		/// Only Immutable is passed by the parse calls here.
		/// </summary>
		private enum PropertyListMutability
		{
			Immutable = 0,
			MutableContainers = 1,
			MutableContainersAndLeaves = 2
		}

		/// <summary>
		/// XmlFormat and BinaryFormat are the two formats the serialization calls choose between.
		/// </summary>
		private enum PropertyListFormat
		{
			OpenStepFormat = 1,
			XmlFormat = 100,
			BinaryFormat = 200
		}
		#endregion

		#region Structs
		/// <summary>
		/// Field order matters: Location then Length, laid out sequentially, matching a native
		/// range whose fields are 64-bit.
		/// </summary>
		private struct Int64Range2
		{
			public long Location;

			public long Length;
		}

		/// <summary>
		/// The 32-bit counterpart of Int64Range2, with the same field order, used when
		/// ProcessPlatform is X86.
		/// </summary>
		private struct Int32Range
		{
			public int Location;

			public int Length;
		}
		#endregion
	}
}
