/*
 * Stores a chunk's body as raw bytes under a caller-given tag. Reading takes totalLength minus
 * headerLength bytes after the header. Writing recomputes both lengths first, and
 * WriteHeaderFields writes the bytes after the base header fields.
 */
using System.IO;

namespace App.Data
{
	internal sealed class BinaryBlob : Chunk
	{
		private readonly string tag;
		private byte[] data;
		public override string Tag
		{
			get
			{
				return this.tag;
			}
		}
		public byte[] Data
		{
			get
			{
				return this.data;
			}
		}
		public BinaryBlob(string tag)
		{
			this.tag = tag;
		}
		protected override void ReadFrom(BinaryReader reader)
		{
			base.ReadFrom(reader);
			this.data = reader.ReadBytes(checked(this.totalLength - this.headerLength));
		}
		protected override void WriteTo(BinaryWriter writer)
		{
			if (this.data == null)
			{
				this.data = new byte[0];
			}
			if (this.headerLength <= 0)
			{
				// A missing header length defaults to 12 plus any remainder bytes, so 4 remainder
				// bytes give 16.
				this.headerLength = ((this.remainder != null) ? checked(this.remainder.Length + 12) : 12);
			}
			this.totalLength = checked(this.data.Length + this.headerLength);
			base.WriteTo(writer);
		}
		protected override void WriteHeaderFields(BinaryWriter writer)
		{
			base.WriteHeaderFields(writer);
			writer.Write(this.data);
		}
	}
}
