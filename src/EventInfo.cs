/*
 * Holds one timestamped, typed event message whose text is flattened to a single line, plus a list
 * of filter strings read from an XML file. EventInfo writes its three fields through
 * SerializationWriter and reads them back in the same order in its serialization constructor.
 * Filter is built by XmlSerializer and falls back to an empty list when loading fails.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace IBosa
{
    [Serializable()]
    public class EventInfo : ISerializable
    {
        private readonly DateTime _dt;
        public DateTime EventTime
        {
            get
            {
                lock (this)
                {
                    return _dt;
                }
            }
        }
        private readonly EvntType _type;
        public EvntType EventType
        {
            get
            {
                lock (this)
                {
                    return _type;
                }
            }
        }
        private readonly string _message;
        public string EventMessage
        {
            get
            {
                lock (this)
                {
                    return _message;
                }
            }
        }
        /// <summary>
        /// Line breaks are removed, not replaced, so "a\nb" is stored as "ab". A null message
        /// throws here.
        /// </summary>
        public EventInfo(DateTime dt, EvntType eType, string message)
        {
            _dt = dt;
            _type = eType;
            _message = message.Replace("\n", "").Replace("\r", "");
        }
        public EventInfo(EvntType eType, string message)
        {
            // Stamps the event with the local time at construction.
            _dt = DateTime.Now;
            _type = eType;
            _message = message.Replace("\n", "").Replace("\r", "");
        }

        /// <summary>
        /// The write order (time, type as Int32, message) must match the read order in the
        /// serialization constructor below, or the fields come back mismatched.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var w = SerializationWriter.GetWriter();
            lock (this) {
                w.Write(_dt);
                w.Write((Int32) _type);
                w.Write(_message);
                w.AddToInfo(info);
            }
        }
        /// <summary>
        /// Reads the fields in the same order GetObjectData wrote them.
        /// </summary>
        public EventInfo(SerializationInfo info, StreamingContext ctxt)
        {
            SerializationReader reader = SerializationReader.GetReader(info);
            lock (this) {
                this._dt = reader.ReadDateTime();
                this._type = (EvntType) reader.ReadInt32();
                this._message = reader.ReadString();
            }
        }
    }

    [Serializable]
    public class Filter
    {
        private readonly System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>(10);
        public System.Collections.Generic.List<string> Items { get { return items; } }
        public int Count { get { return items.Count; } }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build the object in
        /// LoadFromFile.
        /// </summary>
        public Filter() { }

        public static Filter LoadFromFile(string fileName)
        {
            try
            {
                using (Stream stream = File.Open(fileName, FileMode.Open))
                {
                    var serializer = new XmlSerializer(typeof (Filter));
                    return (Filter) serializer.Deserialize(stream);
                }
            }
            catch
            {
                // A missing file, an unreadable file or malformed XML all end here, so callers get
                // an empty filter rather than null.
                return new Filter();
            }
        }

    }
}
