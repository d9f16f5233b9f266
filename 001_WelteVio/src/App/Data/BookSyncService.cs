/*
 * Builds the book inventory of a device reached through an AfcClient, and provides the helpers
 * used when books are copied onto it. LoadBooks reads the purchases plist under the books folder
 * and registers each listed item. It then deletes every other item in that folder except the
 * Purchases subfolder. Finally it adds entries for the books section of a SyncRoot. Books of the
 * Locked kind are directories, and their length comes from a ZipFileStream built over a
 * relative-path-to-size map. ExtractArchive unpacks a zip into such a directory and builds the
 * same kind of map, and SavePurchases rewrites the plist.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common.Core.Synchronization;
using Common.WinInterop.Cryptography;
using Common.WinInterop.Compression.Zip;
using Common.WinInterop.Helpers;

using WelteVio.Media;

namespace App.Data
{
	public sealed class BookSyncService
	{
		/// <summary>
		/// Root of the books area on the device; every other path here is built from it by joining
		/// with "/".
		/// </summary>
		internal const string BooksFolder = "/Books";
		internal const string PurchasesFolder = BooksFolder + "/Purchases";
		/// <summary>
		/// Resolves to "/Books/Purchases/Purchases.plist".
		/// </summary>
		private const string iTunesBooksFilePath = PurchasesFolder + "/Purchases.plist";

		#region BooksInfo_Creation

		/// <summary>
		/// Returns null when fileSystem is null, or when the books folder is missing and cannot be
		/// created. The order of the passes matters: the folder sweep keeps only what the plist
		/// pass has already registered, and it runs before the section pass.
		/// </summary>
		internal static ItemStore LoadBooks(AfcClient fileSystem, SyncRoot sections)
		{
			if (fileSystem == null || (!AfcClient.IsDirectoryInfo(fileSystem.GetFileInfo(BooksFolder)) && !fileSystem.CreateDirectory(BooksFolder)))
				return null;

			ItemStore booksInfo = new ItemStore(fileSystem.Device.DevicePath);

			#region Load Files

			AfcFileStream stream;
			// If the plist cannot be opened, nothing is registered from it, so the sweep below
			// treats every item in the books folder as unregistered.
			if ((stream = fileSystem.OpenFile(iTunesBooksFilePath, FileAccess.Read, FileShare.ReadWrite, FileMode.Open)) != null)
			{
				Dictionary<object, object> library = NativeBridge.ReadPropertyListFromStream(stream) as Dictionary<object, object>;
				if (library != null)
				{
					object plist;
					if (library.TryGetValue("Purchases", out plist))
					{
						object[] arr;
						Dictionary<object, object> d;
						long length;
						DateTime? writeDate;
						Visibility type;
						Dictionary<string, string> dictionary;
						Dictionary<string, uint> hashDictionary;
						ZipFileStream content;
						CacheItem booksFile;
						object filepath;
						string filename;
						string actualFilename;
						object title;
						object isEncrypted;
						// Each element must be a dictionary holding a string "file-path" relative
						// to the books folder; any other shape is skipped without notice.
						if ((arr = plist as object[]) != null)
						{
							for (int i = 0; i < arr.Length; i++)
							{
								if ((d = arr[i] as Dictionary<object, object>) != null)
								{
									if (d.TryGetValue("file-path", out filepath))
									{
										string path;
										if ((path = filepath as string) != null)
										{
											string fullPath = BookSyncService.BooksFolder + "/" + path;
											if (BookSyncService.FindBooksTypeFromFilePath(fullPath, fileSystem, out type))
											{
												// Non-locked kinds are single files sized from their
												// file info. Locked kinds are directories, sized by
												// the ZipFileStream over their file map. A failed
												// walk yields length -1, and that item is never
												// added.
												if (type != Visibility.Locked)
												{
													Dictionary<string, string> info = fileSystem.GetFileInfo(fullPath);
													length = (long)AfcClient.GetFileSize(info);
													writeDate = AfcClient.GetModifiedTime(info);
													content = null;
												}
												else
												{
													dictionary = fileSystem.GetFileInfo(fullPath);
													writeDate = AfcClient.GetModifiedTime(dictionary);
													hashDictionary = BookSyncService.GetPDFAllFilesHashAndSize(fullPath, fileSystem);
													if (hashDictionary != null)
													{
														content = new ZipFileStream(hashDictionary, 0);
														length = content.Length;
													}
													else 
													{
														length = -1;
														content = null;
													}
												}
												if (length >= 0)
												{
													// A missing or non-string "file-name" gives null. A
													// missing or empty "itemName" falls back to that
													// name, else to the path without extension, e.g.
													// "x/My Book.epub" gives "My Book".
													if (!d.TryGetValue("file-name", out title) || ((filename = title as string) == null))
														filename = null;
													if (!d.TryGetValue("itemName", out title) || string.IsNullOrEmpty(actualFilename = title as string))
														actualFilename = filename ?? Path.GetFileNameWithoutExtension(path);

													// Defaults to false when the key is absent or not a
													// bool, so the cast below cannot throw.
													if (!d.TryGetValue("is-encrypted", out isEncrypted) || !(isEncrypted is bool))
														isEncrypted = false;

													booksFile = new CacheItem(actualFilename, filename, (bool)isEncrypted, fullPath, length, writeDate, d);
													booksFile.Content = content;
													booksInfo.AddEntry(booksFile);
												}
											}
										}
									}
								}
							}
						}
					}
				}
				fileSystem.CloseFile(stream);
			}

			List<string> iBooksFilePaths = fileSystem.ListDirectory(BooksFolder);
			if (iBooksFilePaths != null)
			{
				CancelationObject pack = new CancelationObject();
				for (int i = 0; i < iBooksFilePaths.Count; i++)
				{
					string iBooksFilePath = BookSyncService.BooksFolder + "/" + iBooksFilePaths[i];
					// Skipping the Purchases folder keeps the sweep from deleting the plist
					// itself.
					if (iBooksFilePath.Equals(PurchasesFolder, StringComparison.OrdinalIgnoreCase))
						continue;

					// ScanEntry deletes the item. The match on SourcePath ignores case, and the
					// single CancelationObject is marked finished on every call.
					if (booksInfo.FindEntry(f => f.SourcePath.Equals(iBooksFilePath, StringComparison.OrdinalIgnoreCase)) == null)
						BookSyncService.ScanEntry(iBooksFilePath, fileSystem, pack);
				}
			}

			#endregion Load Files
			TracksSection section;
			// Each child's SourceFileName is used directly as the device path. The empty catch
			// skips a child that throws and moves on to the next.
			if (sections != null && sections.TryGetSection(TracksSectionType.Book, out section) && section != null)
			{
				IList<MediaItem> list = section.Children;
				for (int i = 0; i < list.Count; i++)
				{
					try
					{
						MediaItem itunesFile = list[i];
						string filename = Path.GetFileNameWithoutExtension(itunesFile.SafeFileName);
						// Separators are converted first so Path can split the device path on the
						// host platform.
						string actualFilename = Path.GetFileNameWithoutExtension(BookSyncService.ConvertIOSPath(itunesFile.SourceFileName));
						Visibility type;
						if (BookSyncService.FindBooksTypeFromFilePath(itunesFile.SourceFileName, fileSystem, out type))
						{
							long length;
							DateTime? writeDate;
							ZipFileStream content;
							if (type != Visibility.Locked)
							{
								Dictionary<string, string> info = fileSystem.GetFileInfo(itunesFile.SourceFileName);
								length = (long)AfcClient.GetFileSize(info);
								writeDate = AfcClient.GetModifiedTime(info);
								content = null;
							}
							else
							{
								Dictionary<string, string> dictionary = fileSystem.GetFileInfo(itunesFile.SourceFileName);
								writeDate = AfcClient.GetModifiedTime(dictionary);
								Dictionary<string, uint> hashDictionary = BookSyncService.GetPDFAllFilesHashAndSize(itunesFile.SourceFileName, fileSystem);
								if (hashDictionary != null)
								{
									content = new ZipFileStream(hashDictionary, 0);
									length = content.Length;
								}
								else
								{
									length = -1;
									content = null;
								}
							}
							if (length >= 0)
							{
								CacheItem booksFile = new ReadOnlyCacheItem(filename, actualFilename, itunesFile.SourceFileName, length, writeDate, itunesFile);
								booksFile.Content = content;
								booksInfo.AddEntry(booksFile);
							}
						}
					}
					catch { }
				}
			}
			return booksInfo;
		}

		#endregion BooksInfo_Creation

		/// <summary>
		/// Walks the item's directory breadth-first and maps each regular file's path, relative to
		/// filePath, to its size. A root file "b.txt" gives key "b.txt", and "/Books/x.pdf/a/b.txt"
		/// gives "a/b.txt". It returns null if any listing fails, an entry is neither file nor
		/// directory, or anything throws.
		/// </summary>
		private static Dictionary<string, uint> GetPDFAllFilesHashAndSize(string filePath, AfcClient device)
		{
			Dictionary<string, uint> result;
			try
			{
				string IFilePath = ConvertIOSPath(filePath);
				string fileName = Path.GetFileName(IFilePath);
				Queue<string> queue = new Queue<string>();
				queue.Enqueue(filePath);
				bool succeeded = true;
				bool isFirstListing = true;
				result = new Dictionary<string, uint>();
				while (queue.Count > 0 && succeeded != false)
				{
					string directory = queue.Dequeue();
					string relativePath = directory.Remove(0, filePath.Length) + "/";
					string relativeDirectory = relativePath.TrimStart(new char[]
					{
						'/'
					});
					List<string> entries = device.ListDirectory(directory);
					if (entries != null)
					{
						// The first listing must contain the separator followed by the item's
						// name. If that entry is found after index 0 it is moved to the front,
						// with the others keeping their order, e.g. [a, S+name, b] becomes
						// [S+name, a, b]. If it is absent, the whole walk fails.
						if (isFirstListing)
						{
							int fileIndex = -1;
							if ((fileIndex = entries.IndexOf(Path.DirectorySeparatorChar + fileName)) > 0)
							{
								List<string> ordered = new List<string>(entries.Count);
								ordered.Add(entries[fileIndex]);
								ordered.AddRange(entries.GetRange(0, fileIndex));
								if (fileIndex < entries.Count - 1)
								{
									ordered.AddRange(entries.GetRange(fileIndex + 1, entries.Count - 1 - fileIndex));
								}
								entries = ordered;
							}
							else if (fileIndex == 0)
							{
								succeeded = true;
							}
							else
							{
								succeeded = false;
							}
							isFirstListing = false;
						}
						int i = 0;
						while (i < entries.Count && succeeded != false)
						{
							string entryPath = directory + "/" + entries[i];
							Dictionary<string, string> fileInfoDictionary = device.GetFileInfo(entryPath);
							if (AfcClient.IsDirectoryInfo(fileInfoDictionary))
							{
								queue.Enqueue(entryPath);
							}
							else if (AfcClient.IsRegularFileInfo(fileInfoDictionary))
							{
								string key = relativeDirectory + entries[i];
								uint value = (uint)AfcClient.GetFileSize(fileInfoDictionary);
								// A duplicate key makes Add throw, and the catch below turns that
								// into a null result.
								result.Add(key, value);
							}
							else
							{
								succeeded = false;
							}
							i++;
						}
					}
					else
					{
						succeeded = false;
					}
				}
				if (!succeeded)
				{
					result = null;
				}
			}
			catch
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// The kind is guessed from the file name alone. The method returns true only when the
		/// device entry has the matching shape: a directory for Locked, a regular file for any
		/// other kind.
		/// </summary>
		private static bool FindBooksTypeFromFilePath(string filePath, AfcClient device, out Visibility type)
		{
			string IFilePath = BookSyncService.ConvertIOSPath(filePath);
			string fileName = Path.GetFileName(IFilePath);
			type = CacheItem.DetectKind(fileName);
			Dictionary<string, string> fileInfoDictionary = device.GetFileInfo(filePath);
			if (type != Visibility.Locked)
			{
				return AfcClient.IsRegularFileInfo(fileInfoDictionary);
			}
			return AfcClient.IsDirectoryInfo(fileInfoDictionary);
		}

		/// <summary>
		/// Swaps device "/" separators for the host separator; where the host uses "/" this and
		/// ConvertAfcPath change nothing.
		/// </summary>
		private static string ConvertIOSPath(string AfcPath)
		{
			return AfcPath.Replace('/', Path.DirectorySeparatorChar);
		}
		private static string ConvertAfcPath(string IOSPath)
		{
			return IOSPath.Replace(Path.DirectorySeparatorChar, '/');
		}

		/// <summary>
		/// Builds a fresh GUID-named path in the books folder: ".pdf" for Locked, ".iBook" for
		/// Visible, otherwise filePath's own extension, which is empty if it has none. The path is
		/// not checked for existence.
		/// </summary>
		public static string CreateUniqueName(string filePath, Visibility type)
		{
			string newAFCFilePath;
			if (type == Visibility.Locked)
			{
				Guid guid = Guid.NewGuid();
				string lastFolder = guid.ToString() + ".pdf";
				newAFCFilePath = BookSyncService.BooksFolder + "/" + lastFolder;
			}
			else if (type == Visibility.Visible)
			{
				Guid guid2 = Guid.NewGuid();
				string lastFolder2 = guid2.ToString() + ".iBook";
				newAFCFilePath = BookSyncService.BooksFolder + "/" + lastFolder2;
			}
			else
			{
				string lastFolder3 = Guid.NewGuid().ToString() + Path.GetExtension(filePath);
				newAFCFilePath = BookSyncService.BooksFolder + "/" + lastFolder3;
			}
			return newAFCFilePath;
		}

		/// <summary>
		/// Deletes the item at AfcPath: a file is deleted, a directory tree is removed, and a
		/// missing or other kind of entry counts as success. An exception yields false, and pack is
		/// marked finished in every case.
		/// </summary>
		internal static bool ScanEntry(string AfcPath, AfcClient fileSystem, CancelationObject pack)
		{
			bool result;
			try
			{
				Dictionary<string, string> fileInfoDictionary = fileSystem.GetFileInfo(AfcPath);
				if (AfcClient.IsRegularFileInfo(fileInfoDictionary))
				{
					result = fileSystem.DeleteFile(AfcPath);
				}
				else if (AfcClient.IsDirectoryInfo(fileInfoDictionary))
				{
					result = fileSystem.DeleteDirectoryTree(AfcPath);
				}
				else
				{
					result = true;
				}
			}
			catch
			{
				result = false;
			}
			pack.SetFinished();
			return result;
		}

		/// <summary>
		/// Unpacks each file entry of the zip under filePath and returns a ZipFileStream over the
		/// map of relative path to entry size. The hash is the MD5 of the first ".inf" entry, which
		/// is buffered so the same bytes are both hashed and written. Files written before a
		/// failure are left in place.
		/// </summary>
		internal static bool ExtractArchive(Stream stream, string filePath, AfcClient fileSystem, CancelationObject pack, out string iPADeviceHash, out Stream outStream)
		{
			bool result;
			try
			{
				if (!AfcClient.IsDirectoryInfo(fileSystem.GetFileInfo(filePath)) && !fileSystem.CreateDirectory(filePath))
				{
					result = false;
					iPADeviceHash = null;
					outStream = null;
				}
				else
				{
					// Rewinds the caller's stream; with IsStreamOwner set, disposing the ZipFile
					// also closes it.
					stream.Position = 0L;
					using (ZipFile zipFile = new ZipFile(stream))
					{
						zipFile.IsStreamOwner = true;
						// Cancellation is checked before the first entry and after each write, and
						// it stops the loop with a false result.
						bool succeeded = !pack.IsCancelationRequested;
						bool hashRead = false;
						iPADeviceHash = null;
						Dictionary<string, uint> dictionary = new Dictionary<string, uint>();
						for (int i = 0; i < zipFile.Count; i++)
						{
							if (!succeeded)
							{
								break;
							}
							ZipEntry entryByIndex = zipFile.GetEntryByIndex(i);
							if (entryByIndex.IsFile)
							{
								// A single name with a ".." segment fails the whole extraction
								// before anything more is written.
								if (BookSyncService.HasParentSegment(entryByIndex.Name))
								{
									succeeded = false;
									break;
								}
								string IDevicePath = filePath + "/" + entryByIndex.Name;
								// The round trip through host separators turns backslashes in
								// entry names into "/" where the host separator is a backslash.
								// The map key is then the part after filePath and its "/", e.g.
								// "OPS/a.xhtml".
								string PCPath = BookSyncService.ConvertIOSPath(IDevicePath);
								IDevicePath = BookSyncService.ConvertAfcPath(PCPath);
								dictionary.Add(IDevicePath.Remove(0, filePath.Length + 1), (uint)entryByIndex.Size);
								string directoryName = Path.GetDirectoryName(PCPath);
								string IDeviceDirectory = BookSyncService.ConvertAfcPath(directoryName);
								// Directory entries are ignored; each file's parent directory is
								// created on demand instead.
								if (!AfcClient.IsDirectoryInfo(fileSystem.GetFileInfo(IDeviceDirectory)))
								{
									succeeded = fileSystem.CreateDirectory(IDeviceDirectory);
								}
								if (succeeded)
								{
									if (!hashRead && string.Equals(Path.GetExtension(PCPath), ".inf", StringComparison.OrdinalIgnoreCase))
									{
										MemoryStream memoryStream = new MemoryStream();
										try
										{
											StreamHelper.Copy(zipFile.GetInputStream(entryByIndex), memoryStream, 4096);
											memoryStream.Position = 0L;
											iPADeviceHash = HashesEvaluator.GetMD5HashString(memoryStream);
											hashRead = true;
											succeeded = (fileSystem.WriteFile(IDevicePath, memoryStream, 4096, true, pack.CreateNested()) && !pack.IsCancelationRequested);
										}
										catch
										{
											succeeded = false;
										}
										memoryStream.Close();
									}
									else
									{
										succeeded = (fileSystem.WriteFile(IDevicePath, zipFile.GetInputStream(entryByIndex), 4096, true, pack.CreateNested()) && !pack.IsCancelationRequested);
									}
								}
							}
						}
						result = succeeded;
						if (result)
						{
							outStream = new ZipFileStream(dictionary, 0);
						}
						else
						{
							outStream = null;
						}
					}
				}
			}
			catch
			{
				result = false;
				iPADeviceHash = null;
				outStream = null;
			}
			return result;
		}

		/// <summary>
		/// A null name counts as having a parent segment. "a/../b" or "a\..\b" give true, while
		/// "a..b" gives false.
		/// </summary>
		private static bool HasParentSegment(string entryName)
		{
			if (entryName == null)
				return true;
			foreach (string segment in entryName.Split('/', '\\'))
			{
				if (segment == "..")
					return true;
			}
			return false;
		}

		/// <summary>
		/// Downloads the whole file into memory and returns its MD5 string, or null on failure;
		/// pack is marked finished either way.
		/// </summary>
		internal static string GetMd5Hash(string filePath, AfcClient fileSystem, CancelationObject pack)
		{
			string result;
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				if (fileSystem.GetFile(filePath, memoryStream, 4096, false, pack.CreateNested()))
				{
					memoryStream.Position = 0L;
					result = HashesEvaluator.GetMD5HashString(memoryStream);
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
			memoryStream.Close();
			pack.SetFinished();
			return result;
		}

		/// <summary>
		/// Strips the books prefix plus the one character after it, e.g. "/Books/a.epub" becomes
		/// "a.epub"; null and other paths come back unchanged.
		/// </summary>
		internal static string RemoveBooksRoot(string str)
		{
			if (str != null)
			{
				if (str.StartsWith(BookSyncService.BooksFolder))
					return str.Remove(0, BookSyncService.BooksFolder.Length + 1);
			}
			return str;
		}

		/// <summary>
		/// Wraps the array under the "Purchases" key and truncates the plist before writing it. The
		/// result is true only if the write and the rename both succeed, and false if the file
		/// cannot be opened.
		/// </summary>
		internal static bool SavePurchases(object[] updatedFilesDictionary, AfcClient fileSystem)
		{
			bool result;
			Dictionary<object, object> dictionary = new Dictionary<object, object>();
			dictionary["Purchases"] = updatedFilesDictionary;
			AfcFileStream IPurchaseStream;
			if ((IPurchaseStream = fileSystem.OpenFile(BookSyncService.iTunesBooksFilePath, FileAccess.Write, FileShare.ReadWrite, FileMode.Create)) != null)
			{
				result = (NativeBridge.WritePropertyListToStream(IPurchaseStream, dictionary, false) && fileSystem.RenameFile(BookSyncService.iTunesBooksFilePath, BookSyncService.iTunesBooksFilePath));
				fileSystem.CloseFile(IPurchaseStream);
			}
			else
			{
				result = false;
			}
			return result;
		}
	}
}
