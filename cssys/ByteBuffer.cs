/*
 * Keeps one growable byte array with a single cursor for both writing and reading. Each Put
 * reserves its bytes through Write, which grows the array and moves _position forward. Each Get
 * takes its bytes through Read, which refuses to pass _length. A buffer built over an existing
 * array reads from the given offset up to that array's end. Length-prefixed values write null as
 * length -1, and any negative length reads back as null.
 */
using System;
using System.Buffers.Binary;
using System.Text;

namespace cssys
{
	/// <summary>
	/// A growable binary writer and positioned reader. Numbers are little-endian (int 4 bytes,
	/// short 2, bool 1); PutBytes and PutString write an int length first (-1 for null), so
	/// GetBytes and GetString need none. PutByteArray and GetByteArray are raw.
	/// </summary>
	public class ByteBuffer
	{
		/// <summary>
		/// Only the first _length bytes are data; the rest is spare capacity left by growth.
		/// </summary>
		private byte[] _data;
		private int _position;
		/// <summary>
		/// The furthest position ever written, or the wrapped array's length; reads stop here and
		/// ToArray copies this many bytes.
		/// </summary>
		private int _length;

		public ByteBuffer(int capacity)
		{
			_data = new byte[Math.Max(capacity, 16)];
		}

		public ByteBuffer(byte[] data, int offset = 0)
		{
			_data = data;
			_length = data.Length;
			_position = offset;
		}

		private Span<byte> Write(int size)
		{
			// Growth at least doubles, e.g. a 16-byte array at position 14 asked for 8 bytes grows
			// to 32.
			if (_position + size > _data.Length)
				Array.Resize(ref _data, Math.Max(_data.Length * 2, _position + size));
			var span = _data.AsSpan(_position, size);
			_position += size;
			_length = Math.Max(_length, _position);
			return span;
		}

		private ReadOnlySpan<byte> Read(int size)
		{
			// A negative size or a read past _length throws rather than handing back spare
			// capacity bytes.
			if (size < 0 || _position + size > _length)
				throw new IndexOutOfRangeException("ByteBuffer: read past the end.");
			var span = _data.AsSpan(_position, size);
			_position += size;
			return span;
		}

		public void PutBool(bool v) { Write(1)[0] = (byte)(v ? 1 : 0); }
		public void PutByte(byte v) { Write(1)[0] = v; }
		public void PutShort(short v) { BinaryPrimitives.WriteInt16LittleEndian(Write(2), v); }
		public void PutUShort(ushort v) { BinaryPrimitives.WriteUInt16LittleEndian(Write(2), v); }
		public void PutInt(int v) { BinaryPrimitives.WriteInt32LittleEndian(Write(4), v); }
		public void PutLong(long v) { BinaryPrimitives.WriteInt64LittleEndian(Write(8), v); }
		public void PutFloat(float v) { BinaryPrimitives.WriteSingleLittleEndian(Write(4), v); }
		public void PutDouble(double v) { BinaryPrimitives.WriteDoubleLittleEndian(Write(8), v); }
		public void PutByteArray(byte[] v) { v.CopyTo(Write(v.Length)); }

		public void PutBytes(byte[] v)
		{
			PutInt(v == null ? -1 : v.Length);
			if (v != null)
				PutByteArray(v);
		}

		public void PutString(string v, Encoding enc = null)
		{
			PutBytes(v == null ? null : (enc ?? Encoding.UTF8).GetBytes(v));
		}

		public bool GetBool() { return Read(1)[0] != 0; }
		public byte GetByte() { return Read(1)[0]; }
		public short GetShort() { return BinaryPrimitives.ReadInt16LittleEndian(Read(2)); }
		public ushort GetUShort() { return BinaryPrimitives.ReadUInt16LittleEndian(Read(2)); }
		public int GetInt() { return BinaryPrimitives.ReadInt32LittleEndian(Read(4)); }
		public long GetLong() { return BinaryPrimitives.ReadInt64LittleEndian(Read(8)); }
		public float GetFloat() { return BinaryPrimitives.ReadSingleLittleEndian(Read(4)); }
		public double GetDouble() { return BinaryPrimitives.ReadDoubleLittleEndian(Read(8)); }
		public byte[] GetByteArray(int length) { return Read(length).ToArray(); }

		public byte[] GetBytes()
		{
			var length = GetInt();
			// Every negative length, not only -1, yields null after consuming just the 4-byte
			// prefix.
			return length < 0 ? null : GetByteArray(length);
		}

		public string GetString(Encoding enc = null)
		{
			var bytes = GetBytes();
			return bytes == null ? null : (enc ?? Encoding.UTF8).GetString(bytes);
		}

		/// <summary>The bytes written so far.</summary>
		public byte[] ToArray()
		{
			// Copies the written length only, so spare capacity from growth never appears in the
			// result.
			return _data.AsSpan(0, _length).ToArray();
		}
	}
}
