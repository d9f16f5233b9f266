/*
 * Base node for a tree of media containers that stores a raw name with a sanitized copy, holds
 * MediaItem children and keeps two aggregates in step with them. AddChild and RemoveChild keep
 * TotalSize as the sum of the children's DurationTicks and LastModified as the newest child
 * Timestamp. A subscription to each child's DurationChanged keeps that sum current after
 * insertion. Parent links let FindVolume climb to the enclosing SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

using Common.Core;

using TagLib;

namespace App.Data {
	public abstract class FileSystemNode {
		private FileSystemNode parent = null;
		private String name;
		private String rawName;
		private Boolean isNameGenerated;
		private Int64 totalSize = 0;
		protected List<MediaItem> ChildNodes = new List<MediaItem>();
		private DateTime lastModified = new DateTime(1904, 1, 1); // Default to start date of Mac OS 

		public FileSystemNode() : this(null) { }
		public FileSystemNode(String name) {
			if (name == null) {
				isNameGenerated = true;
				// The Name setter calls Replace on its value, so a null name must be replaced here
				// before RawName is assigned.
				name = GenerateDefaultName();
			}

			RawName = name;
		}


		private static Char[] invalidFileNameChars = Path.GetInvalidFileNameChars(); // Usually includes ":", "/", "\"


		// The node that holds this one
		internal virtual FileSystemNode Parent {
			get { return parent; }
			set { parent = value; }
		}

		public virtual String Name {
			get { return name; }
			private set {
				String cleanName = value;

				// Strip invalid characters
				for (Int32 i = 0; i < invalidFileNameChars.Length; i++) {
					// Each invalid character becomes '_' before surrounding whitespace is trimmed,
					// so " a/b " becomes "a_b".
					cleanName = cleanName.Replace(invalidFileNameChars[i], '_');
				}
				cleanName = cleanName.Trim();

				name = cleanName;
			}
		}
		public String RawName {
			get { return rawName; }
			private set {
				rawName = value;

				// Setting RawName always refreshes Name, so the raw and sanitized forms never
				// drift apart.
				Name = value;
			}
		}
		public Boolean IsNameGenerated {
			get { return isNameGenerated; }
		}

		public IList<MediaItem> Children {
			get { return ChildNodes.AsReadOnly(); }
		}
		public Int64 TotalSize {
			get { return totalSize; }
		}
		public DateTime LastModified {
			get { return lastModified; }
		}

		protected virtual String GenerateDefaultName() {
			return StringTable.ReadString(9462);
		}

		internal virtual void AddChild(MediaItem item) {
			ChildNodes.Add(item);

			totalSize += item.DurationTicks;
			// The subscription lets later duration changes adjust totalSize by their difference,
			// and RemoveChild detaches it again.
			item.DurationChanged += OnChildDurationChanged;

			// Propogate the latest creation date up
			if (lastModified < item.Timestamp) {
				lastModified = item.Timestamp;
			}
		}
		internal virtual Boolean RemoveChild(MediaItem item) {
			Boolean removed = ChildNodes.Remove(item);

			if (removed) {
				totalSize -= item.DurationTicks;
				item.DurationChanged -= OnChildDurationChanged;

				// If the item removed was the latest, need to find the next latest
				if (lastModified == item.Timestamp) {
					DateTime latest = new DateTime(1904, 1, 1);

					for (Int32 i = 0; i < ChildNodes.Count; i++) {
						if (latest < ChildNodes[i].Timestamp) {
							latest = ChildNodes[i].Timestamp;
						}
					}

					lastModified = latest;
				}
			}

			return removed;
		}

		private void OnChildDurationChanged(MediaItem item, Int64 newValue, Int64 oldValue) {
			// A child going from 300 to 450 ticks adds 150 to the total.
			totalSize += newValue - oldValue;
		}

		public virtual MediaItem FindChild(Predicate<MediaItem> match) {
			return ChildNodes.Find(match);
		}
		public virtual List<MediaItem> FindChildren(Predicate<MediaItem> match) {
			return ChildNodes.FindAll(match);
		}

		internal virtual SyncRoot FindVolume() {
			for (FileSystemNode node = this; node != null; node = node.Parent) {
				if (node is SyncRoot) {
					return (SyncRoot) node;
				}
			}

			return null;
		}

		public Boolean HasFiles {
			get {
				return FindChild(isActiveFile) != null;
			}
		}
		private static Predicate<MediaItem> isActiveFile = IsActiveFile;
		private static Boolean IsActiveFile(MediaItem item) {
			// HasFiles is true when at least one child is complete and has no close request.
			return item.IsComplete && !item.CloseRequested;
		}
	}
}
