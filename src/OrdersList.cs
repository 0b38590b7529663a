/*
 * Keeps a bindable list of orders with two lookup maps, one from broker order id to gen ref id and
 * one from gen ref id to list position. The overridden insert, remove, clear and change hooks keep
 * the maps in step with the list. Lookups and updates lock on the list object itself. The list can
 * be written as CSV text, or binary-serialized through its ISerializable members and read back by
 * LoadFromFile with a binder that limits which types are created; a failed load yields an empty
 * list.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Text;

using log4net;

namespace IBosa
{
	[Serializable]
	public class OrdersList : BindingList<OrderInfo>, ISerializable, IDisposable 
	{
		protected static readonly ILog	log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		private readonly Dictionary<int, long> IBidToGenRefID = new Dictionary<int, long>(100);
		private readonly Dictionary<long, int> genRefIDToIndex = new Dictionary<long, int>(100);
		
		private static readonly string str_header = "GenRefId,SharesFilled,SharesRemaining,OrderStatus,Price";

		#region Ctor
		
		public OrdersList()
		{
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// When an item's OrderID changes, its new broker id is recorded. This notification is not
		/// passed to the base, so bound views get no ListChanged for it, and Add throws if that
		/// broker id is already mapped.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			ListChangedType type = e.ListChangedType;
			
			if (type == ListChangedType.ItemChanged && e.PropertyDescriptor != null &&
			    e.PropertyDescriptor.Name.Equals("OrderID", StringComparison.OrdinalIgnoreCase))
			{
				lock (this)
				{
					IBidToGenRefID.Add(Items[e.NewIndex].OrderID, Items[e.NewIndex].GenRefID);
				}
			}
			else
				base.OnListChanged(e);
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate gen ref id, or on a duplicate positive order id,
		/// before the base insert, so such an order is not placed in the list. An OrderID of zero
		/// or less is mapped later through OnListChanged.
		/// </summary>
		protected override void InsertItem(int index, OrderInfo order)
		{
			lock (this)
			{
				if (order.OrderID > 0)
					IBidToGenRefID.Add(order.OrderID, order.GenRefID);
				genRefIDToIndex.Add(order.GenRefID, index);
			}
			base.InsertItem(index, order);
		}

		protected override void RemoveItem(int index)
		{
			lock (this)
			{
				OrderInfo o = Items[index];
				IBidToGenRefID.Remove(o.OrderID);
				// The position map is rebuilt from scratch: items before the removed one keep
				// their index and later ones shift down by one. For example, removing index 1 from
				// A, B, C maps A to 0 and C to 1.
				genRefIDToIndex.Clear();
				int i;
				for (i = 0; i < Items.Count; i++)
					if (i < index)
						genRefIDToIndex.Add(Items[i].GenRefID, i);
					else if (i > index)
						genRefIDToIndex.Add(Items[i].GenRefID, i-1);
			}
			base.RemoveItem(index);
		}

		/// <summary>
		/// Clear empties both lookup maps with the items, so the same orders may be added again.
		/// </summary>
		protected override void ClearItems()
		{
			lock (this)
			{
				IBidToGenRefID.Clear();
				genRefIDToIndex.Clear();
			}
			base.ClearItems();
		}

		/// <summary>
		/// Writes a header line and then one line per order using its ToString; any I/O error is
		/// swallowed, so a failed write leaves no sign to the caller.
		/// </summary>
		public void saveToFile(string fileName)
		{
			lock (this)
			{
				try
				{
                    using (StreamWriter sw = new StreamWriter(fileName))
                    {
						sw.WriteLine(str_header);
						foreach (OrderInfo oi in Items)
							sw.WriteLine(oi.ToString());
						sw.Flush();
						sw.Close();
					}
				}
				catch { }
			}
		}

		/// <summary>
		/// Returns null when the id is unknown or its stored position is out of range.
		/// </summary>
		public OrderInfo getInfoByGenRefID(long genRefID)
		{
			OrderInfo o;

			lock (this)
			{
				try
				{
					o = Items[genRefIDToIndex[genRefID]];
				}
				catch
				{
					o = null;
				}
			}
			return o;
		}

		/// <summary>
		/// Goes through both maps: a broker id with no gen ref id mapping, or a gen ref id with no
		/// valid position, gives null.
		/// </summary>
		public OrderInfo getInfoByIBid(int ibID)
		{
			long id;
			OrderInfo o;

			lock (this)
			{
				try
				{
					id = IBidToGenRefID[ibID];
					try
					{
						o = Items[genRefIDToIndex[id]];
					}
					catch
					{
						o = null;
					}
				}
				catch (KeyNotFoundException)
				{
					o = null;
				}
			}
			return o;
		}

		public bool isGenRefIDExist(long genRefID)
		{
			bool res;

			lock (this)
			{
				res = genRefIDToIndex.ContainsKey(genRefID);
			}
			return res;
		}

		/// <summary>
		/// Marks every order; markUnsynchronized later treats those still marked as lost.
		/// </summary>
		public void setUnsynchronized()
		{
			lock (this)
			{
				foreach (OrderInfo o in Items)
					o.Unsynchronized = true;
			}
		}

		/// <summary>
		/// Mark all Unsynchronized orders as Canceled.
		/// </summary>
		/// <returns>List of genRefID of markedorders</returns>
		public string markUnsynchronized()
		{
			StringBuilder sb = new StringBuilder(50);
			string str;
			lock (this)
			{
				foreach (OrderInfo o in Items)
				{
					// Only orders still flagged and not already in NA, Canceled or Filled are
					// forced to Canceled. A New order was never sent, so no status is awaited for
					// it; it stays New and goes out from the adapter's queue.
					if (o.Unsynchronized &&
					    o.Status != OrderStatus.New &&
					    o.Status != OrderStatus.NA &&
					    o.Status != OrderStatus.Canceled &&           
					    o.Status != OrderStatus.Filled)
					{
						o.setStatus(OrderStatus.Canceled, EvntType.Status, "Order is with unknown status, most probably is to be Canceled");
						str = string.Format("Order genRefID={0} is with unknown status, we don't receive any status message. Set Canceled.", o.GenRefID);
						log.Warn(str);
						if (sb.Length > 0)
							sb.Append(",");
						sb.Append(o.GenRefID);
					}
					o.Unsynchronized = false;
				}
			}
			// Comma-separated gen ref ids of the orders forced to Canceled, for example "12,57",
			// or empty when none were.
			return sb.ToString();
		}

		#endregion
		#region IDisposable Members

		public void Dispose()
		{
			lock (this)
			{
				IBidToGenRefID.Clear();
				genRefIDToIndex.Clear();
			}
		}

		#endregion
		#region ISerializable Members

		/// <summary>
		/// Writes the item count followed by each order, which the deserialization constructor
		/// reads back in the same order.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			SerializationWriter writer;
			lock (this)
			{
				writer	= SerializationWriter.GetWriter();
				writer.Write(Items.Count);
				for (int i = 0; i < Items.Count; i++)
				{
					writer.WriteObject(Items[i]);
				}
				writer.AddToInfo(info);
			}
		}
		
		public OrdersList(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			int n = reader.ReadInt32();
			lock (this)
			{
				for(int i = 0; i < n; i++)
				{
					// Adding through Add runs InsertItem, so both lookup maps are rebuilt from the
					// loaded orders.
					Add((OrderInfo)reader.ReadObject());
				}
			}
		}
		
		#endregion


		#region Save/Load
		public void SaveToFile(string fileName)
		{
			lock (this)
			{
				using (Stream stream = File.Open(fileName, FileMode.Create))
				{
					BinaryFormatter bin = new BinaryFormatter();
					bin.Serialize(stream, this);
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Any failure, including an open error or a type refused by the binder, returns a new
		/// empty list instead of throwing.
		/// </summary>
		public static OrdersList LoadFromFile(string fileName)
		{
			try
			{
				using (Stream stream = File.Open(fileName, FileMode.Open))
				{
					BinaryFormatter bin = new BinaryFormatter();
					bin.Binder = new OrdersListBinder();
					OrdersList c = (OrdersList)bin.Deserialize(stream);
					stream.Close();
					return c;
				}
			}
			catch
			{
				return new OrdersList();
			}
		}

		internal sealed class OrdersListBinder : SerializationBinder
		{
			/// <summary>
			/// Allows types from this assembly, plus primitives, string, DateTime, decimal and
			/// arrays of these; anything else, or a name that does not resolve, throws
			/// SerializationException.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type t = Type.GetType(typeName + ", " + assemblyName, false);
				if (t != null)
				{
					if (t.Assembly == typeof(OrdersList).Assembly)
						return t;
					Type element = t.IsArray ? t.GetElementType() : t;
					if (element.IsPrimitive || element == typeof(string) ||
					    element == typeof(DateTime) || element == typeof(decimal))
						return t;
				}
				throw new SerializationException(string.Format("Type '{0}' is not allowed", typeName));
			}
		}
		#endregion

	}
}
