/*
 * Groups TrackRecord chunks under a tag looked up from StringTable, and uses totalLength as a
 * record count rather than a byte length. Reading parses that many chunks and keeps the
 * TrackRecords. Writing serializes every item to a memory buffer first, then writes the group
 * header and appends the buffer.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace App.Data
{
	internal sealed class BlockContainer : GroupBase
	{
		protected List<TrackRecord> items = new List<TrackRecord>();
		public override string Tag
		{
			get
			{
				return StringTable.ReadString(9356);
			}
		}
		public List<TrackRecord> Items
		{
			get
			{
				return this.items;
			}
		}
		protected override void ReadFrom(BinaryReader reader)
		{
			base.ReadFrom(reader);
			for (int i = 0; i < this.totalLength; i = checked(i + 1))
			{
				// Chunks of other types are still read, which advances the stream, but they are
				// dropped.
				TrackRecord record = Chunk.ReadChunk(reader) as TrackRecord;
				if (record != null)
				{
					this.items.Add(record);
				}
			}
		}
		protected override void WriteTo(BinaryWriter writer)
		{
			using (BinaryWriter binaryWriter = new BinaryWriter(new MemoryStream()))
			{
				int num = 0;
				while (num < this.items.Count)
				{
					binaryWriter.Write(Chunk.ToBytes(this.items[num]));
					num = checked(num + 1);
				}
				if (this.headerLength <= 0)
				{
					this.headerLength = 92;
				}
				this.totalLength = this.items.Count;
				base.WriteTo(writer);
				writer.Write(((MemoryStream)((BinaryWriter)binaryWriter).BaseStream).ToArray());
			}
		}
	}
}
