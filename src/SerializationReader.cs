/*
 * GetReader takes the byte array that SerializationWriter.AddToInfo stored under DataName and
 * wraps it in a BinaryReader. Each Read call then consumes one tagged value from the current
 * position, so only the order of the calls ties a value to its field. The typed readers check the
 * tag through Expect, while ReadObject branches on it. Collections come as an Int32 count followed
 * by that many values, each read through ReadObject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Krs.Ats.IBNet;

namespace IBosa
{
	/// <summary>
	/// Reads back, in the same order, what SerializationWriter wrote for one object. A value whose
	/// ObjType tag is not the one asked for stops the read with a SerializationException.
	/// </summary>
	public class SerializationReader
	{
		/// <summary>
		/// This is the only entry name in the SerializationInfo. SerializationWriter.AddToInfo
		/// stores its bytes under the same constant, so data written under a different name can no
		/// longer be found.
		/// </summary>
		internal const string DataName = "data";

		private readonly BinaryReader reader;

		private SerializationReader(byte[] data)
		{
			reader = new BinaryReader(new MemoryStream(data));
		}

		public static SerializationReader GetReader(SerializationInfo info)
		{
			// GetValue throws SerializationException when the info has no entry of this name, for
			// instance when the info was not filled by AddToInfo.
			return new SerializationReader((byte[])info.GetValue(DataName, typeof(byte[])));
		}

		private void Expect(ObjType type)
		{
			ObjType found = (ObjType)reader.ReadByte();
			if (found != type)
				throw new SerializationException(string.Format("Expected {0}, found {1}", type, found));
		}

		public DateTime ReadDateTime()
		{
			Expect(ObjType.dateTimeType);
			// ToBinary and FromBinary keep the DateTimeKind. A Local value is stored as UTC ticks
			// and turned back into local time on reading, so it follows the reading machine's time
			// zone.
			return DateTime.FromBinary(reader.ReadInt64());
		}

		public int ReadInt32()
		{
			Expect(ObjType.int32Type);
			return reader.ReadInt32();
		}

		public long ReadInt64()
		{
			Expect(ObjType.int64Type);
			return reader.ReadInt64();
		}

		public string ReadString()
		{
			// Strings go through ReadObject because SerializationWriter.Write(string) uses
			// WriteObject, which tags a null as nullType. That is why a null passes here and any
			// other non-string value is rejected.
			object value = ReadObject();
			if (value != null && !(value is string))
				throw new SerializationException("Expected a string, found " + value.GetType());
			return (string)value;
		}

		public double ReadDouble()
		{
			Expect(ObjType.doubleType);
			return reader.ReadDouble();
		}

		public bool ReadBoolean()
		{
			Expect(ObjType.boolType);
			return reader.ReadBoolean();
		}

		public TagValueCollection ReadTagValueCollection()
		{
			TagValueCollection tvc = new TagValueCollection();
			int n = ReadInt32();
			for (int i = 0; i < n; i++)
				tvc.Add(new TagValue(ReadString(), ReadString()));
			return tvc;
		}

		public List<T> ReadList<T>()
		{
			int n = ReadInt32();
			List<T> list = new List<T>(n);
			for (int i = 0; i < n; i++)
				list.Add((T)ReadObject());
			return list;
		}

		public Dictionary<K, V> ReadDictionary<K, V>()
		{
			int n = ReadInt32();
			Dictionary<K, V> dict = new Dictionary<K, V>(n);
			for (int i = 0; i < n; i++)
			{
				K key = (K)ReadObject();
				// Dictionary.Add throws ArgumentException on a repeated key and
				// ArgumentNullException on a null key.
				dict.Add(key, (V)ReadObject());
			}
			return dict;
		}

		/// <summary>
		/// Objects of other types are read with OrdersList's binder, the same that LoadFromFile
		/// uses for the whole file.
		/// </summary>
		public object ReadObject()
		{
			ObjType type = (ObjType)reader.ReadByte();
			switch (type)
			{
				case ObjType.nullType: return null;
				case ObjType.boolType: return reader.ReadBoolean();
				case ObjType.byteType: return reader.ReadByte();
				case ObjType.uint16Type: return reader.ReadUInt16();
				case ObjType.uint32Type: return reader.ReadUInt32();
				case ObjType.uint64Type: return reader.ReadUInt64();
				case ObjType.sbyteType: return reader.ReadSByte();
				case ObjType.int16Type: return reader.ReadInt16();
				case ObjType.int32Type: return reader.ReadInt32();
				case ObjType.int64Type: return reader.ReadInt64();
				case ObjType.charType: return reader.ReadChar();
				case ObjType.stringType: return reader.ReadString();
				case ObjType.singleType: return reader.ReadSingle();
				case ObjType.doubleType: return reader.ReadDouble();
				case ObjType.decimalType: return reader.ReadDecimal();
				case ObjType.dateTimeType: return DateTime.FromBinary(reader.ReadInt64());
				case ObjType.byteArrayType: return reader.ReadBytes(reader.ReadInt32());
				case ObjType.charArrayType: return reader.ReadChars(reader.ReadInt32());
				case ObjType.otherType:
					// The block is an Int32 length followed by a complete BinaryFormatter stream.
					// If the array is cut short, ReadBytes returns fewer bytes and Deserialize
					// then fails.
					using (MemoryStream ms = new MemoryStream(reader.ReadBytes(reader.ReadInt32())))
					{
						BinaryFormatter bin = new BinaryFormatter();
						bin.Binder = new OrdersList.OrdersListBinder();
						return bin.Deserialize(ms);
					}
				default:
					throw new SerializationException("Unknown type tag " + type);
			}
		}
	}
}
