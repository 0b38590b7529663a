/*
 * GetWriter starts an empty MemoryStream, and each Write call appends a one-byte ObjType tag and
 * the value in BinaryWriter's format. AddToInfo then stores the whole array in the
 * SerializationInfo, and SerializationReader must make the matching calls in the same order.
 * WriteObject picks the tag from the runtime type code, so a boxed int gets the same bytes as
 * Write(int).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace IBosa
{
	/// <summary>
	/// Writes the fields of one object into a byte stream, each value behind its ObjType tag, and
	/// hands the stream to a SerializationInfo. Objects of other types are written with a
	/// BinaryFormatter of their own, so each one gets its own writer in turn.
	/// </summary>
	public class SerializationWriter
	{
		private readonly MemoryStream stream = new MemoryStream();
		private readonly BinaryWriter writer;

		private SerializationWriter()
		{
			writer = new BinaryWriter(stream);
		}

		public static SerializationWriter GetWriter()
		{
			return new SerializationWriter();
		}

		/// <summary>
		/// Stores everything written so far under one name, which SerializationReader.GetReader
		/// reads back.
		/// </summary>
		public void AddToInfo(SerializationInfo info)
		{
			// BinaryWriter may still hold bytes in its buffer, so flushing first makes ToArray see
			// everything written. ToArray copies the stream, so later writes do not change what
			// was stored.
			writer.Flush();
			info.AddValue(SerializationReader.DataName, stream.ToArray());
		}

		public void Write(DateTime value)
		{
			writer.Write((byte)ObjType.dateTimeType);
			writer.Write(value.ToBinary());
		}

		public void Write(int value)
		{
			writer.Write((byte)ObjType.int32Type);
			writer.Write(value);
		}

		public void Write(long value)
		{
			writer.Write((byte)ObjType.int64Type);
			writer.Write(value);
		}

		public void Write(string value)
		{
			// This goes through WriteObject so that a null string gets the nullType tag. A
			// non-null string is tagged stringType, and BinaryWriter writes its UTF-8 bytes behind
			// a 7-bit-encoded length.
			WriteObject(value);
		}

		public void Write(double value)
		{
			writer.Write((byte)ObjType.doubleType);
			writer.Write(value);
		}

		public void Write(bool value)
		{
			writer.Write((byte)ObjType.boolType);
			writer.Write(value);
		}

		/// <summary>
		/// Count, then tag and value of each item.
		/// </summary>
		public void Write(TagValueCollection tvc)
		{
			Write(tvc.Count);
			for (int i = 0; i < tvc.Count; i++)
			{
				Write(tvc[i].Tag);
				Write(tvc[i].Value);
			}
		}

		public void Write<T>(ICollection<T> values)
		{
			// Each element carries its own tag, so ReadList can read it back without knowing T.
			// For example, a list holding 3 and 7 becomes an int32-tagged 2, then an int32-tagged
			// 3 and an int32-tagged 7.
			Write(values.Count);
			foreach (T value in values)
				WriteObject(value);
		}

		public void Write<K, V>(IDictionary<K, V> values)
		{
			Write(values.Count);
			foreach (KeyValuePair<K, V> pair in values)
			{
				WriteObject(pair.Key);
				WriteObject(pair.Value);
			}
		}

		public void WriteObject(object value)
		{
			if (value == null) { writer.Write((byte)ObjType.nullType); return; }
			// GetTypeCode gives an enum its underlying type's code. An enum value is therefore
			// written as a plain integer, and ReadObject returns that integer, not the enum.
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean: Write((bool)value); return;
				case TypeCode.Byte: writer.Write((byte)ObjType.byteType); writer.Write((byte)value); return;
				case TypeCode.UInt16: writer.Write((byte)ObjType.uint16Type); writer.Write((ushort)value); return;
				case TypeCode.UInt32: writer.Write((byte)ObjType.uint32Type); writer.Write((uint)value); return;
				case TypeCode.UInt64: writer.Write((byte)ObjType.uint64Type); writer.Write((ulong)value); return;
				case TypeCode.SByte: writer.Write((byte)ObjType.sbyteType); writer.Write((sbyte)value); return;
				case TypeCode.Int16: writer.Write((byte)ObjType.int16Type); writer.Write((short)value); return;
				case TypeCode.Int32: Write((int)value); return;
				case TypeCode.Int64: Write((long)value); return;
				case TypeCode.Char: writer.Write((byte)ObjType.charType); writer.Write((char)value); return;
				case TypeCode.String: writer.Write((byte)ObjType.stringType); writer.Write((string)value); return;
				case TypeCode.Single: writer.Write((byte)ObjType.singleType); writer.Write((float)value); return;
				case TypeCode.Double: Write((double)value); return;
				case TypeCode.Decimal: writer.Write((byte)ObjType.decimalType); writer.Write((decimal)value); return;
				case TypeCode.DateTime: Write((DateTime)value); return;
			}
			if (value is byte[])
			{
				writer.Write((byte)ObjType.byteArrayType);
				writer.Write(((byte[])value).Length);
				writer.Write((byte[])value);
			}
			else if (value is char[])
			{
				writer.Write((byte)ObjType.charArrayType);
				writer.Write(((char[])value).Length);
				writer.Write((char[])value);
			}
			else
			{
				using (MemoryStream ms = new MemoryStream())
				{
					// The value is serialized into its own stream first, because its length must
					// be written ahead of the block. If the type is not serializable, Serialize
					// throws before the tag or any byte for this value has been written.
					new BinaryFormatter().Serialize(ms, value);
					writer.Write((byte)ObjType.otherType);
					writer.Write((int)ms.Length);
					writer.Write(ms.ToArray());
				}
			}
		}
	}
}
