/*
 * Serializes values into a growable byte array and reads them back with a moving read cursor,
 * forming a simple binary message buffer. Writing appends bytes after dataSize, growing the array
 * in whole 1024-byte blocks through WriteBytes and Alloc; reading starts at readPos and advances
 * it, and startReadPos is the point ResetReadPos rewinds to. Write(Object) and Read(Type) must
 * agree on layout: arrays, strings and nested streams carry a 4-byte count prefix, scalars and
 * Unity structs are fixed width, and NetSerializable subclasses serialize themselves through this
 * stream. Numbers go through BitConverter, so byte order follows the machine's endianness. Failed
 * reads log through Networking.InternalLogError and return null, an empty string or a default
 * value instead of throwing.
 */
using System;

using UnityEngine;
using Object = System.Object;

namespace EvvoVo
{
	/// <summary>
	/// Holds one array and two cursors: the write end (dataSize) and the read position. Reading
	/// never removes bytes, so written data stays until Clear.
	/// </summary>
	public class NetByteStream
	{
		/// <summary>
		/// Growth step: WriteBytes rounds every reallocation up to a multiple of this, and the
		/// default constructor starts with exactly one block.
		/// </summary>
		protected const int blockSize = 1024;

		/// <summary>
		/// Backing array; its Length is the capacity. After Attach it is the caller's own array, so
		/// writes land there until growth replaces it.
		/// </summary>
		protected byte[] data;
		/// <summary>
		/// Count of valid bytes from index 0; writes append here and reads stop here, whatever the
		/// array's length.
		/// </summary>
		protected int dataSize;

		/// <summary>
		/// Position ResetReadPos rewinds to; set only by SetStartReadPos and zeroed by Clear.
		/// </summary>
		protected int startReadPos;
		/// <summary>
		/// Next byte to read; each successful Read advances it by the bytes consumed.
		/// </summary>
		protected int readPos;

		// default constructor
		public NetByteStream()
		{
			// dataSize is still zero here, so Alloc just creates a fresh empty block.
			Alloc(blockSize);
		}

		// constructor with start buffer size
		public NetByteStream(int reserveSize)
		{
			// Only pre-sizes the array; WriteBytes still grows it later when needed.
			Alloc(reserveSize);
		}

		// constructor with custom buffer
		public NetByteStream(byte[] _data)
		{
			Clear();
			// Attach sets dataSize to the whole array length, so the entire buffer counts as
			// readable data.
			Attach(_data);
		}

		// constructor with custom buffer
		public NetByteStream(byte[] _data, int _dataSize)
		{
			Clear();
			// Only the first _dataSize bytes count as data; Attach clamps an oversized count to
			// the array length.
			Attach(_data, _dataSize);
		}

		// attach data buffer
		public void Attach(byte[] _data)
		{
			Clear();

			// The array is shared, not copied: later writes go into the caller's array until it
			// runs out of room.
			data = _data;
			// A null buffer gives length zero, so reads fail their size checks and log.
			dataSize = data != null ? data.Length : 0;
		}

		// attach data buffer with known size of useful data
		public void Attach(byte[] _data, int _dataSize)
		{
			Clear();

			data = _data;

			int dataBufferSize = data != null ? data.Length : 0;

			// Example: a 10-byte array with _dataSize 16 logs and keeps 10, so reads stay inside
			// the array.
			if (_dataSize > dataBufferSize)
			{
				Networking.InternalLogError("NetByteStream.Attach: dataSize too big: " + _dataSize + ",  max is " + dataBufferSize);
				_dataSize = dataBufferSize;
			}

			dataSize = _dataSize;
		}

		// detach attached data buffer
		public void Detach()
		{
			Clear();
			// Attach a buffer again before writing, since WriteBytes reads data.Length.
			data = null;
		}

		// return pointer to data buffer (can be with attached data)
		public byte[] GetData()
		{
			// The array usually has spare capacity past GetLength(), so callers must pair the two,
			// as WriteRawBytes(NetByteStream) does.
			return data;
		}

		// returns copy of internal buffer data
		public byte[] CloneData()
		{
			if (data == null)
			{
				return new byte[0];
			}

			// Copies only the valid prefix, leaving out spare capacity.
			byte[] clone = new byte[GetLength()];
			Array.Copy(data, 0, clone, 0, GetLength());
			return clone;
		}

		// returns length of available data in buffer
		public int GetLength()
		{
			// This is the written size, not the unread remainder; see GetLeftReadLength.
			return dataSize;
		}

		// clear data in buffer (only as mark, data not realy cleared)
		public void Clear()
		{
			// The array and its capacity are kept, so the next write reuses the same memory; old
			// bytes remain but lie outside dataSize.
			dataSize = 0;
			startReadPos = 0;
			readPos = 0;
		}

		// change current read position (for next read)
		public void ResetReadPos()
		{
			// Lets the same values be read again starting from startReadPos.
			readPos = startReadPos;
		}

		// returns current read position (for next read)
		public int GetReadPos()
		{
			return readPos;
		}

		// setup custom read start position
		public void SetStartReadPos(int pos)
		{
			// Does not move readPos; the new position takes effect on the next ResetReadPos.
			startReadPos = pos;
		}

		// returns count of unread data (from current read position
		public int GetLeftReadLength()
		{
			// Example: 20 valid bytes with readPos 8 leaves 12.
			return dataSize - readPos;
		}

		/// <summary>
		/// Replaces the content with the given bytes and no length prefix; if the stream is
		/// attached to a caller's array, the bytes are written into that array.
		/// </summary>
		public void Copy(byte[] data)
		{
			Clear();
			WriteBytes(data);
		}

		// universal write generic object
		public void Write(Object arg)
		{
			// arg must be non-null since GetType is called on it. Branches match exact runtime
			// types, so something like a List<int> falls to the unknown-type error.
			System.Type type = arg.GetType();

			if (type == typeof(byte[]))
			{
				// Layout: 4-byte element count, then the raw bytes; the byte[] branch of Read
				// expects the same.
				WriteBytes(BitConverter.GetBytes(((byte[])arg).Length));
				WriteBytes((byte[])arg);
			}
			else if (type == typeof(String[]))
			{
				// Count prefix, then each string with its own length prefix. Example: {"a"} writes
				// count 1, length 1, then one UTF-8 byte, 9 bytes in total.
				WriteBytes(BitConverter.GetBytes(((String[])arg).Length));

				for (int i = 0; i < ((String[])arg).Length; i++)
				{
					Write(((String[])arg)[i]);
				}
			}
			else if (type == typeof(int[]))
			{
				// Each element is boxed and recurses into the int branch; a 3-element array takes
				// 4 + 12 bytes.
				WriteBytes(BitConverter.GetBytes(((int[])arg).Length));

				for (int i = 0; i < ((int[])arg).Length; i++)
				{
					Write(((int[])arg)[i]);
				}
			}
			else if (type == typeof(uint[]))
			{
				WriteBytes(BitConverter.GetBytes(((uint[])arg).Length));

				for (int i = 0; i < ((uint[])arg).Length; i++)
				{
					Write(((uint[])arg)[i]);
				}
			}
			else if (type == typeof(short[]))
			{
				// Elements are 2 bytes each, which is why the short[] reader divides the remaining
				// bytes by 2.
				WriteBytes(BitConverter.GetBytes(((short[])arg).Length));

				for (int i = 0; i < ((short[])arg).Length; i++)
				{
					Write(((short[])arg)[i]);
				}
			}
			else if (type == typeof(float[]))
			{
				WriteBytes(BitConverter.GetBytes(((float[])arg).Length));

				for (int i = 0; i < ((float[])arg).Length; i++)
				{
					Write(((float[])arg)[i]);
				}
			}
			else if (type == typeof(NetByteStream))
			{
				// Embeds only the other stream's valid bytes, ignoring its read position; the
				// reader rebuilds them as a new stream.
				WriteBytes(BitConverter.GetBytes(((NetByteStream)arg).GetLength()));
				WriteBytes(((NetByteStream)arg).GetData(), ((NetByteStream)arg).GetLength());
			}
			else if (type.IsSubclassOf(typeof(NetSerializable)))
			{
				((NetSerializable)arg).Write(this);
			}
			else if (type == typeof(String))
			{
				// The prefix is the UTF-8 byte count, not the character count; an empty string
				// writes only a zero count.
				byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes((String)arg);
				WriteBytes(BitConverter.GetBytes(stringBytes.Length));
				if (stringBytes.Length > 0)
					WriteBytes(stringBytes);
			}
			else if (type == typeof(byte))
			{
				// One raw byte with no prefix.
				WriteBytes(new byte[] { (byte)arg });
			}
			else if (type == typeof(sbyte))
			{
				// The cast keeps the two's-complement bit pattern, so -1 is stored as 255 and read
				// back as -1.
				WriteBytes(new byte[] { (byte)(sbyte)arg });
			}
			else if (type == typeof(char))
			{
				// Two bytes, one UTF-16 code unit.
				WriteBytes(BitConverter.GetBytes((char)arg));
			}
			else if (type == typeof(bool))
			{
				// Stored as 1 or 0; the reader treats any nonzero byte as true.
				WriteBytes(new byte[] { (byte)((bool)arg ? 1 : 0) });
			}
			else if (type == typeof(short))
			{
				WriteBytes(BitConverter.GetBytes((short)arg));
			}
			else if (type == typeof(ushort))
			{
				WriteBytes(BitConverter.GetBytes((ushort)arg));
			}
			else if (type == typeof(int))
			{
				WriteBytes(BitConverter.GetBytes((int)arg));
			}
			else if (type == typeof(uint))
			{
				WriteBytes(BitConverter.GetBytes((uint)arg));
			}
			else if (type == typeof(long))
			{
				WriteBytes(BitConverter.GetBytes((long)arg));
			}
			else if (type == typeof(ulong))
			{
				WriteBytes(BitConverter.GetBytes((ulong)arg));
			}
			else if (type == typeof(float))
			{
				WriteBytes(BitConverter.GetBytes((float)arg));
			}
			else if (type == typeof(double))
			{
				WriteBytes(BitConverter.GetBytes((double)arg));
			}
			else if (type == typeof(Vector2))
			{
				// Unity structs are written component by component as 4-byte floats, 8 bytes for
				// Vector2, matching GetTypeSize.
				WriteBytes(BitConverter.GetBytes(((Vector2)arg).x));
				WriteBytes(BitConverter.GetBytes(((Vector2)arg).y));
			}
			else if (type == typeof(Vector3))
			{
				WriteBytes(BitConverter.GetBytes(((Vector3)arg).x));
				WriteBytes(BitConverter.GetBytes(((Vector3)arg).y));
				WriteBytes(BitConverter.GetBytes(((Vector3)arg).z));
			}
			else if (type == typeof(Vector4))
			{
				WriteBytes(BitConverter.GetBytes(((Vector4)arg).x));
				WriteBytes(BitConverter.GetBytes(((Vector4)arg).y));
				WriteBytes(BitConverter.GetBytes(((Vector4)arg).z));
				WriteBytes(BitConverter.GetBytes(((Vector4)arg).w));
			}
			else if (type == typeof(Color))
			{
				// Order r, g, b, a; Read restores the same order.
				WriteBytes(BitConverter.GetBytes(((Color)arg).r));
				WriteBytes(BitConverter.GetBytes(((Color)arg).g));
				WriteBytes(BitConverter.GetBytes(((Color)arg).b));
				WriteBytes(BitConverter.GetBytes(((Color)arg).a));
			}
			else if (type == typeof(Quaternion))
			{
				// Order x, y, z, w, 16 bytes in all.
				WriteBytes(BitConverter.GetBytes(((Quaternion)arg).x));
				WriteBytes(BitConverter.GetBytes(((Quaternion)arg).y));
				WriteBytes(BitConverter.GetBytes(((Quaternion)arg).z));
				WriteBytes(BitConverter.GetBytes(((Quaternion)arg).w));
			}
			else if (type == typeof(PacketType))
			{
				// The class goes out as one byte; the reader takes the type from the next two
				// bytes, and GetTypeSize counts 3 in total.
				WriteBytes(new byte[] { (byte)((PacketType)arg).GetPacketClass() });
				WriteBytes(BitConverter.GetBytes(((PacketType)arg).GetPacketType()));
			}
			else
			{
				// Nothing is written for an unsupported type, so a reader expecting a value here
				// would read the following bytes instead.
				Networking.InternalLogError("NetByteStream.Write: unknown type " + type);
			}
		}

		// for complete sure, do not encode data, write raw data to stream
		public void WriteRawBytes(byte[] arg)
		{
			// No length prefix is added, so the reader must learn the length some other way.
			WriteBytes(arg);
		}

		// for complete sure, do not encode data, write raw data to stream
		public void WriteRawBytes(byte[] arg, int length)
		{
			WriteBytes(arg, length);
		}

		// for complete sure, do not encode data, write raw data to stream
		public void WriteRawBytes(NetByteStream arg)
		{
			// Copies only the source's valid bytes, not its spare capacity.
			WriteBytes(arg.GetData(), arg.GetLength());
		}

		// clear data and write to buffer generic object
		public void ClearWrite(Object arg)
		{
			// Starts the content again at offset zero while reusing the array.
			Clear();
			Write(arg);
		}

		public void Write(params Object[] args)
		{
			// A String[] passed directly arrives as the params array itself through array
			// covariance; forwarding it as one Object writes it with a count prefix. Separate
			// string arguments arrive in an Object[] and are written one by one.
			if (args is String[])
			{
				Write((Object)args);
				return;
			}

			// Arguments are written back to back with no count, so the reader must read the same
			// types in the same order.
			foreach (object arg in args)
				Write(arg);
		}

		public void ClearWrite(params Object[] args)
		{
			Clear();
			// Binds to the params overload, so the String[] special case applies here too.
			Write(args);
		}

		// read from stream with needed without conversion
		public T Read<T>()
		{
			// On failure reference types come back null or empty, while supported value types come
			// back as their GetDefaultValue.
			return (T)Read(typeof(T));
		}

		public void Read(ref byte[] arg)
		{
			// The ref overloads let call sites read into existing variables with the type taken
			// from the variable.
			arg = Read<byte[]>();
		}

		public void Read(ref String[] arg)
		{
			arg = Read<String[]>();
		}

		public void Read(ref int[] arg)
		{
			arg = Read<int[]>();
		}

		public void Read(ref uint[] arg)
		{
			arg = Read<uint[]>();
		}

		public void Read(ref short[] arg)
		{
			arg = Read<short[]>();
		}

		public void Read(ref float[] arg)
		{
			arg = Read<float[]>();
		}

		public void Read(ref NetByteStream arg)
		{
			arg = Read<NetByteStream>();
		}

		public void Read(ref NetSerializable arg)
		{
			// The runtime type of the current value decides what to create, so arg must already
			// hold an instance; it is replaced by a new object, not filled in.
			arg = (NetSerializable)Read(arg.GetType());
		}

		public void Read(ref String arg)
		{
			arg = Read<String>();
		}

		public void Read(ref byte arg)
		{
			arg = Read<byte>();
		}

		public void Read(ref sbyte arg)
		{
			arg = Read<sbyte>();
		}

		public void Read(ref char arg)
		{
			arg = Read<char>();
		}

		public void Read(ref bool arg)
		{
			arg = Read<bool>();
		}

		public void Read(ref short arg)
		{
			arg = Read<short>();
		}

		public void Read(ref ushort arg)
		{
			arg = Read<ushort>();
		}

		public void Read(ref int arg)
		{
			arg = Read<int>();
		}

		public void Read(ref uint arg)
		{
			arg = Read<uint>();
		}

		public void Read(ref long arg)
		{
			arg = Read<long>();
		}

		public void Read(ref ulong arg)
		{
			arg = Read<ulong>();
		}

		public void Read(ref float arg)
		{
			arg = Read<float>();
		}

		public void Read(ref double arg)
		{
			arg = Read<double>();
		}

		public void Read(ref Vector2 arg)
		{
			arg = Read<Vector2>();
		}

		public void Read(ref Vector3 arg)
		{
			arg = Read<Vector3>();
		}

		public void Read(ref Vector4 arg)
		{
			arg = Read<Vector4>();
		}

		public void Read(ref Color arg)
		{
			arg = Read<Color>();
		}

		public void Read(ref Quaternion arg)
		{
			arg = Read<Quaternion>();
		}

		public void Read(ref PacketType arg)
		{
			arg = Read<PacketType>();
		}

		// read from stream with needed without conversion
		public Object Read(System.Type type)
		{
			Object result = null;

			if (type == typeof(byte[]))
			{
				// Width of the Int32 count prefix.
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: byte[] length - not enough data in buffer for read");
					return null;
				}

				// The prefix is consumed before the payload check, so a failed payload check still
				// leaves readPos 4 bytes further on.
				int length = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				// Rejects negative counts and counts longer than the remaining bytes. Example: 10
				// bytes left and a count of 12 returns null.
				if (length < 0 || dataSize - readPos < length)
				{
					Networking.InternalLogError("NetByteStream.Read: byte[] data - not enough data in buffer for read");
					return null;
				}

				byte[] tmp = new byte[length];
				Array.Copy(data, readPos, tmp, 0, length);
				readPos += length;

				result = tmp;
			}
			else if (type == typeof(String[]))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: string[] length - not enough data in buffer for read");
					return null;
				}

				int arrLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				// Each string needs at least its own 4-byte prefix, so the count is capped at
				// remaining/4 before allocating. Example: 10 bytes left allows at most 2 strings.
				if (arrLength < 0 || arrLength > (dataSize - readPos) / 4)
				{
					Networking.InternalLogError("NetByteStream.Read: string[] data - not enough data in buffer for read");
					return null;
				}

				String[] tmp = new String[arrLength];

				for (int i = 0; i < arrLength; i++)
				{
					// A string that fails to read becomes String.Empty and the loop goes on.
					Read(ref tmp[i]);
				}

				result = tmp;
			}
			else if (type == typeof(int[]))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: int[] length - not enough data in buffer for read");
					return null;
				}

				int arrLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				if (arrLength < 0 || arrLength > (dataSize - readPos) / 4)
				{
					Networking.InternalLogError("NetByteStream.Read: int[] data - not enough data in buffer for read");
					return null;
				}

				int[] tmp = new int[arrLength];

				for (int i = 0; i < arrLength; i++)
				{
					Read(ref tmp[i]);
				}

				result = tmp;
			}
			else if (type == typeof(uint[]))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: uint[] length - not enough data in buffer for read");
					return null;
				}

				int arrLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				if (arrLength < 0 || arrLength > (dataSize - readPos) / 4)
				{
					Networking.InternalLogError("NetByteStream.Read: uint[] data - not enough data in buffer for read");
					return null;
				}

				uint[] tmp = new uint[arrLength];

				for (int i = 0; i < arrLength; i++)
				{
					Read(ref tmp[i]);
				}

				result = tmp;
			}
			else if (type == typeof(short[]))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: short[] length - not enough data in buffer for read");
					return null;
				}

				int arrLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				// Shorts are 2 bytes, so the cap is remaining/2 rather than /4.
				if (arrLength < 0 || arrLength > (dataSize - readPos) / 2)
				{
					Networking.InternalLogError("NetByteStream.Read: short[] data - not enough data in buffer for read");
					return null;
				}

				short[] tmp = new short[arrLength];

				for (int i = 0; i < arrLength; i++)
				{
					Read(ref tmp[i]);
				}

				result = tmp;
			}
			else if (type == typeof(float[]))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: float[] length - not enough data in buffer for read");
					return null;
				}

				int arrLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				if (arrLength < 0 || arrLength > (dataSize - readPos) / 4)
				{
					Networking.InternalLogError("NetByteStream.Read: float[] data - not enough data in buffer for read");
					return null;
				}

				float[] tmp = new float[arrLength];

				for (int i = 0; i < arrLength; i++)
				{
					Read(ref tmp[i]);
				}

				result = tmp;
			}
			else if (type == typeof(NetByteStream))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: NetByteStream length - not enough data in buffer for read");
					return null;
				}

				int dataLength = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				// Same negative and bounds check as the byte[] branch.
				if (dataLength < 0 || dataSize - readPos < dataLength)
				{
					Networking.InternalLogError("NetByteStream.Read: NetByteStream data - not enough data in buffer for read");
					return null;
				}

				// The new stream gets its own copy in a fresh array with readPos 0, independent of
				// this buffer.
				NetByteStream tmp = new NetByteStream();
				tmp.WriteBytes(data, readPos, dataLength);
				readPos += dataLength;

				result = tmp;
			}
			else if (type.IsSubclassOf(typeof(NetSerializable)))
			{
				// Needs a public parameterless constructor; the object then reads its own fields
				// from this stream, advancing readPos.
				NetSerializable tmp = (NetSerializable)Activator.CreateInstance(type);
				tmp.Read(this);

				result = tmp;
			}
			else if (type == typeof(String))
			{
				int byteLength = 4;

				if (dataSize - readPos < byteLength)
				{
					Networking.InternalLogError("NetByteStream.Read: string length - not enough data in buffer for read");
					// String failures return String.Empty, unlike the array branches, which return
					// null.
					return String.Empty;
				}

				int length = BitConverter.ToInt32(data, readPos);
				readPos += byteLength;

				if (length < 0 || dataSize - readPos < length)
				{
					Networking.InternalLogError("NetByteStream.Read: string data - not enough data in buffer for read");
					return String.Empty;
				}

				// Decodes exactly length bytes as UTF-8, then moves past them.
				string tmp = System.Text.Encoding.UTF8.GetString(data, readPos, length);
				readPos += length;

				result = tmp;
			}
			else // general simple types
			{
				// An unknown type gives size 0, passes the check below and reaches the
				// unknown-type branch.
				int size = GetTypeSize(type);

				// On a shortfall readPos stays where it is and the type's default is returned.
				if (dataSize - readPos < size)
				{
					Networking.InternalLogError("NetByteStream.Read: " + type + " - not enough data in buffer for read");
					return GetDefaultValue(type);
				}

				// readPos moves by the full size up front; pos is a local cursor over the value's
				// parts.
				int pos = readPos;
				readPos += size;

				if (type == typeof(byte))
				{
					result = data[pos];
				}
				else if (type == typeof(sbyte))
				{
					result = (sbyte)data[pos];
				}
				else if (type == typeof(char))
				{
					result = BitConverter.ToChar(data, pos);
				}
				else if (type == typeof(bool))
				{
					// Any nonzero byte reads as true.
					result = data[pos] != 0;
				}
				else if (type == typeof(short))
				{
					result = BitConverter.ToInt16(data, pos);
				}
				else if (type == typeof(ushort))
				{
					result = BitConverter.ToUInt16(data, pos);
				}
				else if (type == typeof(int))
				{
					result = BitConverter.ToInt32(data, pos);
				}
				else if (type == typeof(uint))
				{
					result = BitConverter.ToUInt32(data, pos);
				}
				else if (type == typeof(long))
				{
					result = BitConverter.ToInt64(data, pos);
				}
				else if (type == typeof(ulong))
				{
					result = BitConverter.ToUInt64(data, pos);
				}
				else if (type == typeof(float))
				{
					result = BitConverter.ToSingle(data, pos);
				}
				else if (type == typeof(double))
				{
					result = BitConverter.ToDouble(data, pos);
				}
				else if (type == typeof(Vector2))
				{
					// Fields come back in the x, y order Write used, pos stepping 4 bytes per
					// float.
					Vector2 tmp = Vector2.zero;
					tmp.x = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.y = BitConverter.ToSingle(data, pos);
					pos += 4;

					result = tmp;
				}
				else if (type == typeof(Vector3))
				{
					Vector3 tmp = Vector3.zero;
					tmp.x = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.y = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.z = BitConverter.ToSingle(data, pos);
					pos += 4;

					result = tmp;
				}
				else if (type == typeof(Vector4))
				{
					Vector4 tmp = Vector4.zero;
					tmp.x = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.y = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.z = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.w = BitConverter.ToSingle(data, pos);
					pos += 4;

					result = tmp;
				}
				else if (type == typeof(Color))
				{
					// The start value is overwritten in full; only the field order matters.
					Color tmp = Color.clear;
					tmp.r = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.g = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.b = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.a = BitConverter.ToSingle(data, pos);
					pos += 4;

					result = tmp;
				}
				else if (type == typeof(Quaternion))
				{
					Quaternion tmp = Quaternion.identity;
					tmp.x = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.y = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.z = BitConverter.ToSingle(data, pos);
					pos += 4;
					tmp.w = BitConverter.ToSingle(data, pos);
					pos += 4;

					result = tmp;
				}
				else if (type == typeof(PacketType))
				{
					// One byte for the class, then a 2-byte type, 3 bytes in all as GetTypeSize
					// says.
					PacketClass packetClass = (PacketClass)data[pos];
					pos += 1;
					Int16 packetType = BitConverter.ToInt16(data, pos);
					pos += 2;

					PacketType tmp = new PacketType(packetClass, packetType);

					result = tmp;
				}
				else
				{
					Networking.InternalLogError("NetByteStream.Read: unknown type " + type);
					// Types reaching here had size 0, so readPos has not moved.
					result = GetDefaultValue(type);
				}
			}

			return result;
		}

		/// <summary>
		/// Replaces the array with one of the given size, keeping the first dataSize bytes; a size
		/// below dataSize is raised to dataSize so no data is lost.
		/// </summary>
		protected void Alloc(int size)
		{
			if (size < dataSize)
			{
				Networking.InternalLogError("NetByteStream.Alloc: size < dataSize");
				size = dataSize;
			}

			byte[] tmp = new byte[size];

			// Skips the copy when empty, which also covers constructor calls where data is still
			// null.
			if (dataSize > 0)
				Array.Copy(data, tmp, dataSize);

			data = tmp;
		}

		protected void WriteBytes(byte[] newData, int startPos, int newDataLength)
		{
			// Rejects lengths beyond the source array; a null source counts as length 0, so any
			// positive length is refused.
			if (newDataLength > (newData != null ? newData.Length : 0))
			{
				Networking.InternalLogError("NetByteStream.WriteBytes: newDataLength > newData.Length");
				return;
			}

			// A zero-length write changes nothing and leaves the array untouched.
			if (newDataLength == 0)
				return;

			// Example: dataSize 1000 in a 1024 array, writing 100: 100 > 24, so Alloc((1000 + 100
			// + 1023) / 1024 * 1024) = 2048.
			if (newDataLength > (data.Length - dataSize))
			{
				// round the new size up to a multiple of blockSize
				Alloc((dataSize + newDataLength + blockSize - 1) / blockSize * blockSize);
			}

			// Appends at dataSize, then widens the valid region.
			Array.Copy(newData, startPos, data, dataSize, newDataLength);
			dataSize += newDataLength;
		}

		protected void WriteBytes(byte[] newData, int newDataLength)
		{
			WriteBytes(newData, 0, newDataLength);
		}

		protected void WriteBytes(byte[] newData)
		{
			// newData must be non-null because its Length is read here.
			WriteBytes(newData, newData.Length);
		}

		// return basic type size
		protected int GetTypeSize(System.Type type)
		{
			// Sizes must match both what Write emits and what Read consumes; Unity structs count 4
			// bytes per float component.
			if (type == typeof(byte))
				return 1;
			else if (type == typeof(sbyte))
				return 1;
			else if (type == typeof(char))
				return 2;
			else if (type == typeof(bool))
				return 1;
			else if (type == typeof(short))
				return 2;
			else if (type == typeof(ushort))
				return 2;
			else if (type == typeof(int))
				return 4;
			else if (type == typeof(uint))
				return 4;
			else if (type == typeof(long))
				return 8;
			else if (type == typeof(ulong))
				return 8;
			else if (type == typeof(float))
				return 4;
			else if (type == typeof(double))
				return 8;
			else if (type == typeof(Vector2))
				return 8;
			else if (type == typeof(Vector3))
				return 12;
			else if (type == typeof(Vector4))
				return 16;
			else if (type == typeof(Color))
				return 16;
			else if (type == typeof(Quaternion))
				return 16;
			else if (type == typeof(PacketType))
				return 3;
			else
			{
				// Returning 0 lets Read's shortfall check pass for unknown types.
				Networking.InternalLogError("NetByteStream.GetTypeSize: unknown type " + type);
				return 0;
			}
		}

		// return default value for basic type
		protected Object GetDefaultValue(System.Type type)
		{
			// Values returned when a fixed-size read lacks data; Color.clear and
			// Quaternion.identity match the start values in Read.
			if (type == typeof(byte))
				return (byte)0;
			else if (type == typeof(sbyte))
				return (sbyte)0;
			else if (type == typeof(char))
				return '\0';
			else if (type == typeof(bool))
				return false;
			else if (type == typeof(short))
				return (short)0;
			else if (type == typeof(ushort))
				return (ushort)0;
			else if (type == typeof(int))
				return 0;
			else if (type == typeof(uint))
				return (uint)0;
			else if (type == typeof(long))
				return (long)0;
			else if (type == typeof(ulong))
				return (ulong)0;
			else if (type == typeof(float))
				return (float)0;
			else if (type == typeof(double))
				return (double)0;
			else if (type == typeof(Vector2))
				return Vector2.zero;
			else if (type == typeof(Vector3))
				return Vector3.zero;
			else if (type == typeof(Vector4))
				return Vector4.zero;
			else if (type == typeof(Color))
				return Color.clear;
			else if (type == typeof(Quaternion))
				return Quaternion.identity;
			else if (type == typeof(PacketType))
				return new PacketType(PacketClass.Session, 0);
			else
			{
				// For a value type, Read<T> then unboxes this null and throws.
				Networking.InternalLogError("NetByteStream.GetDefaultValue: unknown type " + type);
				return null;
			}
		}

	};
};
