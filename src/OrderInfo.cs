/*
 * Keeps the state of one trading order around an IB Order and Contract: an app-level OrderType
 * that maps to a buy or sell side plus an exchange order kind, the price, quantities, status, an
 * event log, execution IDs already applied, and IDs of orders retired by cancel-replace.
 * Properties lock on the instance and mostly raise PropertyChanged after releasing the lock, so a
 * bound grid or property editor sees each change. Fills come in through doFill, which averages
 * prices and counts shares. A modification is cached by prepareModify, turned into a separate
 * Order by getModifiedOrder, and folded into this object by applyModify or applyReplace.
 * GetObjectData and the serialization constructor write and read the same fields in the same order
 * to save and restore orders.
 */
using System;
using System.Reflection;

using System.Collections.Generic;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using System.ComponentModel;
using System.Drawing.Design;

using System.Windows.Forms;

using Krs.Ats.IBNet;
using log4net;



namespace IBosa
{
	/// <summary>
	/// Because the class is Serializable and implements ISerializable, the runtime serializer calls
	/// GetObjectData to save and the (SerializationInfo, StreamingContext) constructor to restore,
	/// instead of copying fields itself.
	/// </summary>
	[Serializable]
	[DefaultProperty("GenRefID")]
	public class OrderInfo : ISerializable, INotifyPropertyChanged, IDisposable
	{
		protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


		/// <summary>
		/// ToString layout is gen ref id, shares filled, shares remaining, status and price with
		/// five decimals, e.g. "7,150,0,Filled,10.10000".
		/// </summary>
		private static readonly string str_format = "{0},{1},{2},{3},{4:####0.00000}";

		private DateTime _dtLastEventTime;


		/// <summary>
		/// Holds -1 until OrderID is set; applyReplace puts it back to -1 after recording the old
		/// ID.
		/// </summary>
		private int _OrderID = -1;

		/// <summary>
		/// Assigned only in the two constructors; GenRefID exposes it read-only.
		/// </summary>
		private readonly long _gen_ref_id = -1;
		/// <summary>
		/// Decides which Order price slot Price reads and writes, so it must be in place before any
		/// Price assignment.
		/// </summary>
		private OrderType _orderType;
		private OrderStatus _orderStatus;
		private ErrorStatus _errorStatus;

		// used to calculate price when there have been multiple fills
		private double _filled_price;
		/// <summary>
		/// doFill adds each accepted fill here and subtracts it from _sharesRemaining; the Amount
		/// setter resets _sharesRemaining to the new total.
		/// </summary>
		private int _sharesFilled;
		private int _sharesRemaining;

		private Order _order;
		private Contract _contract;


		/// <summary>
		/// Newest event first, because AddNewEvent and setStatus insert at index 0.
		/// </summary>
		private readonly BindingList<EventInfo> _events = null;
		/// <summary>
		/// Execution IDs already counted by doFill, so a repeated report of the same execution is
		/// ignored; values are only ever set to true here.
		/// </summary>
		private readonly Dictionary<string, bool> executionsSet;
		/// <summary>
		/// OrderIDs retired by applyReplace, in the order they were replaced.
		/// </summary>
		private readonly BindingList<int> ordersCancelReplacedSet;

		/// <summary>
		/// Algo parameter collection exposed by algoParams and saved along with the order.
		/// </summary>
		private readonly TagValueCollection tvc = new TagValueCollection();


		/// <summary>
		/// Starts with status New, no error, no pending modify and a price of 0 in the slot
		/// orderType selects; SetOrderType throws ArgumentException for a type it can't map, so
		/// construction fails too.
		/// </summary>
		public OrderInfo(long gen_ref_ID, OrderType orderType)
		{
			_gen_ref_id = gen_ref_ID;

			_dtLastEventTime = DateTime.Now;

			_events = new BindingList<EventInfo>();
			_order = new Order();
			_contract = new Contract();
			this.executionsSet = new Dictionary<string, bool>(10);					
			this.ordersCancelReplacedSet = new BindingList<int>();

			this._orderType = orderType;
			SetOrderType(ref _order, this._orderType);
			SetOrderPrice(ref _order, this._orderType, 0);
			this._orderStatus = OrderStatus.New;
			this._errorStatus = ErrorStatus.No_Error;
			this.PendingModify = false;
		}

		/// <summary>
		/// After this, members that read _order or _contract throw NullReferenceException; the
		/// event list is emptied but stays usable.
		/// </summary>
		public void Dispose()
		{
			lock (this)
			{
				_order = null;
				_contract = null;
				_events.Clear();
			}
		}



		#region serializatio/deserialization

		// used to write the Orders to file, to recover them later
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Each Write has a matching Read at the same position in the restoring constructor;
			// adding, removing or reordering a field in one place and not the other shifts every
			// value after it. Enums are written as int.
			SerializationWriter writer = SerializationWriter.GetWriter();
			lock (this)
			{
				writer.Write(this.OrderID);
				writer.Write(this.GenRefID);

				writer.Write(this.Account);
				writer.Write((int)this.Type);
				// Goes through GetOrderPrice, so market and market-on-close types save
				// _filled_price rather than an Order field.
				writer.Write(this.Price);
				writer.Write(this.Tif);
				writer.Write(this.Ref);
				writer.Write(this.Amount);
				writer.Write(this.SharesFilled);
				writer.Write(this.SharesRemaining);
				writer.Write(this.LastEventTime);
				writer.Write((int)this.Status);
				writer.Write((int)this.errorStatus);

				writer.Write(this.PendingModify);
				writer.Write(this.modify_amount);
				writer.Write(this.modify_price);
				writer.Write((int)this.modify_orderType);

				writer.Write(this.DisplaySize);
				writer.Write(this.outsideRth);

				writer.Write(this.Symbol);
				writer.Write(this.secType);
				writer.Write(this.Exchange);
				writer.Write(this.Currency);
				writer.Write(this.PrimaryExchange);

				writer.Write(this.algoStrategy);
				writer.Write(this.tvc);

				writer.Write<EventInfo>(this._events);
				writer.Write(this.executionsSet);
				writer.Write(this.ordersCancelReplacedSet);

				writer.AddToInfo(info);
			}
		}

		// used to restore orders from file
		public OrderInfo(SerializationInfo info, StreamingContext ctxt)
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			lock (this)
			{

				// deserialization 
				this._order = new Order();
				this._contract = new Contract();

				// Reads mirror GetObjectData one for one.
				this.OrderID = reader.ReadInt32();
				this._gen_ref_id = reader.ReadInt64();


				this.Account = reader.ReadString();
				// Type, side and kind must be set before Price below, because the Price setter
				// picks LimitPrice, AuxPrice or _filled_price from _orderType.
				_orderType = (OrderType)reader.ReadInt32();
				SetOrderType(ref _order, _orderType);


				this.Price = reader.ReadDouble();
				this.Tif = reader.ReadString();
				this.Ref = reader.ReadString();
				// The Amount setter also sets SharesRemaining to the full total; the stored value
				// read two lines below overwrites it, so amount 100 with 40 remaining restores as
				// 40, not 100.
				this.Amount = reader.ReadInt32();
				this.SharesFilled = reader.ReadInt32();
				this.SharesRemaining = reader.ReadInt32();

				this._dtLastEventTime = reader.ReadDateTime();
				this._orderStatus = (OrderStatus)reader.ReadInt32();
				this.errorStatus = (ErrorStatus)reader.ReadInt32();

				this.PendingModify = reader.ReadBoolean();
				this.modify_amount = reader.ReadInt32();
				this.modify_price = reader.ReadDouble();
				this.modify_orderType = (OrderType)reader.ReadInt32();


				this.DisplaySize = reader.ReadInt32();
				this.outsideRth = reader.ReadBoolean();

				this.Symbol = reader.ReadString();
				this.secType = reader.ReadString();
				this.Exchange = reader.ReadString();
				this.Currency = reader.ReadString();
				this.PrimaryExchange = reader.ReadString();

				this.algoStrategy = reader.ReadString();
				this.tvc = reader.ReadTagValueCollection();

				// Fresh collections wrap the restored contents; the readonly fields can be
				// assigned here because this is a constructor.
				this._events = new BindingList<EventInfo>(reader.ReadList<EventInfo>());
				this.executionsSet = new Dictionary<string, bool>(reader.ReadDictionary<string, bool>());
				this.ordersCancelReplacedSet = new BindingList<int>(reader.ReadList<int>());
			}
		}
		#endregion


		#region properties
		////////////////////////////////////////////////////////// BEGIN properties

		#region IDs

		/*
		 OrderID
		*/
		[CategoryAttribute("IDs")]
		public int OrderID
		{
			get
			{
				lock (this)
				{
					return _OrderID; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_OrderID = value; 
				}
				// Raised after the lock is released, so subscribers run without this object
				// locked.
				onPropertyChanged("OrderID"); 
			}
		}

		/*
		 GenRefID
		*/
		[CategoryAttribute("IDs")]
		public long GenRefID
		{
			get
			{
				lock (this)
				{
					return _gen_ref_id;
				}
			}
		}

		#endregion

		#region Order settings

		/*
		 Account
		*/
		[CategoryAttribute("Order settings")]
		public string Account
		{
			get
			{
				lock (this)
				{
					return _order.Account;
				}
			}
			set { 
				lock (this)
				{
					_order.Account = value; 
				}
				onPropertyChanged("Account"); 
			}
		}

		/*
		 Type
		*/
		[CategoryAttribute("Order settings")]
		public OrderType Type
		{
			// No setter: after construction only applyModify and applyReplace change _orderType.
			get
			{
				lock (this)
				{
					return _orderType;
				}
			}
		}

		/*
		 Price
		*/
		[CategoryAttribute("Order settings")]
		public double Price
		{
			get
			{
				lock (this)
				{
					// Stop types report AuxPrice, limit and limit-on-close report LimitPrice, and
					// market and market-on-close report _filled_price, which holds the fill price
					// or running average once doFill has run.
					return GetOrderPrice(_order, _orderType, _filled_price);
				}
			}
			set 
			{ 
				lock (this)
				{
					// SetOrderPrice clears both LimitPrice and AuxPrice before writing the slot
					// for the current type.
					SetOrderPrice(ref _order, _orderType, value); 
				}
				onPropertyChanged("Price"); 
			}
		}

		/*
		 Tif
		*/
		[CategoryAttribute("Order settings")]
		public string Tif
		{
			get
			{
				lock (this)
				{
					return EnumDescConverter.GetEnumDescription(_order.Tif);
				}
			}
			set 
			{ 
				lock (this)
				{
					// The text is upper-cased before EnumDescConverter maps it to a TimeInForce,
					// so "day" and "DAY" reach the converter identically; a null value throws
					// NullReferenceException at ToUpperInvariant.
					_order.Tif = (TimeInForce)EnumDescConverter.GetEnumValue(typeof(TimeInForce), value.ToUpperInvariant()); 
				}
				onPropertyChanged("Tif"); 
			}
		}

		/*
		 Ref
		*/
		[CategoryAttribute("Order settings")]
		public string Ref
		{
			get
			{
				lock (this)
				{
					return _order.OrderRef; 
				}
			}
			set 
			{
				lock (this)
				{
					_order.OrderRef = value; 
				}
				onPropertyChanged("Ref"); 
			}
		}

		/*
		 Amount
		*/
		[CategoryAttribute("Order settings")]
		public int Amount
		{
			get
			{
				lock (this)
				{
					return _order.TotalQuantity;
				}
			}
			set 
			{
				lock (this)
				{
					_order.TotalQuantity = value; 
				}
				onPropertyChanged("Amount"); 
				// Resets SharesRemaining to the whole new total regardless of shares already
				// filled: setting Amount to 100 after 30 were filled leaves SharesRemaining at
				// 100.
				this.SharesRemaining = value;
			}
		}

		/*
		 SharesFilled
		*/
		[CategoryAttribute("Order settings")]
		public int SharesFilled
		{
			get
			{
				lock (this)
				{
					return _sharesFilled;
				}
			}
			set 
			{
				lock (this)
				{
					_sharesFilled = value; 
				}
				onPropertyChanged("SharesFilled"); 
			}
		}

		/*
		 SharesRemaining
		*/
		[CategoryAttribute("Order settings")]
		public int SharesRemaining
		{
			get
			{
				lock (this)
				{
					return _sharesRemaining;
				}
			}
			set 
			{
				lock (this)
				{
					_sharesRemaining = value; 
				}
				onPropertyChanged("SharesRemaining"); 
			}
		}

		/*
		 LastEventTime
		*/
		[CategoryAttribute("Order settings")]
		public DateTime LastEventTime
		{
			get
			{
				lock (this)
				{
					return _dtLastEventTime;
				}
			}
		}

		/*
		 Status
		*/
		[CategoryAttribute("Order settings")]
		public OrderStatus Status
		{
			// No setter: doFill and setStatus are the only code that changes the status after
			// construction.
			get
			{
				lock (this)
				{
					return _orderStatus;
				}
			}
		}

		/*
		 errorStatus
		*/
		[CategoryAttribute("Order settings")]
		public ErrorStatus errorStatus
		{
			get
			{
				lock (this)
				{
					return _errorStatus;
				}
			}
			set 
			{
				lock (this)
				{
					_errorStatus = value; 
				}
				onPropertyChanged("errorStatus"); 
			}
		}

		/*
		 DisplaySize
		*/
		[CategoryAttribute("Order settings")]
		public int DisplaySize
		{
			get
			{
				lock (this)
				{
					return _order.DisplaySize;
				}
			}
			set 
			{ 
				lock (this)
				{
					_order.DisplaySize = value; 
				}
				onPropertyChanged("DisplaySize"); 
			}
		}

		/*
		 outsideRth
		*/
		[CategoryAttribute("Order settings")]
		public bool outsideRth
		{
			get
			{
				lock (this)
				{
					// An unset OutsideRth on the Order is reported as false.
					return _order.OutsideRth ?? false;
				}
			}
			set
			{
				lock (this)
				{
					_order.OutsideRth = value;
				} 
				onPropertyChanged("outsideRth"); 
			}
		}

		#endregion


		#region Contract settings

		/*
		 Symbol
		*/
		[CategoryAttribute("Contract settings")]
		public string Symbol
		{
			get
			{
				lock (this)
				{
					return _contract.Symbol; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_contract.Symbol = value; 
				}
				onPropertyChanged("Symbol"); 
			}
		}

		/*
		 secType
		*/
		[CategoryAttribute("Contract settings")]
		public string secType
		{
			get
			{
				lock (this)
				{
					return EnumDescConverter.GetEnumDescription(_contract.SecurityType);
				}
			}
			set 
			{ 
				lock (this)
				{
					// Upper-cased before lookup like Tif; a null value throws at ToUpperInvariant.
					_contract.SecurityType = (SecurityType)EnumDescConverter.GetEnumValue(typeof(SecurityType), value.ToUpperInvariant()); 
				}
				onPropertyChanged("secType"); 
			}
		}

		/*
		 Exchange
		*/
		[CategoryAttribute("Contract settings")]
		public string Exchange
		{
			get
			{
				lock (this)
				{
					return _contract.Exchange; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_contract.Exchange = value; 
				}
				onPropertyChanged("Exchange"); 
			}
		}

		/*
		 Currency
		*/
		[CategoryAttribute("Contract settings")]
		public string Currency
		{
			get
			{
				lock (this)
				{
					return _contract.Currency; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_contract.Currency = value; 
				}
				onPropertyChanged("Currency"); 
			}
		}

		/*
		 PrimaryExchange
		*/
		[CategoryAttribute("Contract settings")]
		public string PrimaryExchange
		{
			get
			{
				lock (this)
				{
					return _contract.PrimaryExchange; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_contract.PrimaryExchange = value; 
				}
				onPropertyChanged("PrimaryExchange"); 
			}
		}


		#endregion


		#region IBalgo

		/*
		 algoStrategy
		*/
		[CategoryAttribute("IBalgo")]
		public string algoStrategy
		{
			get
			{
				lock (this)
				{
					return _order.AlgoStrategy; 
				}
			}
			set 
			{ 
				lock (this)
				{
					_order.AlgoStrategy = value; 
				}
				onPropertyChanged("algoStrategy"); 
			}
		}

		/*
		 algoParams
		*/
		[CategoryAttribute("IBalgo")]
		[TypeConverter(typeof(TagValueCollectionConverter))]
		public TagValueCollection algoParams
		{
			get
			{
				// Returned without locking and as the live collection, so edits made through it
				// change what GetObjectData saves.
				return this.tvc; 
			}
		}

		#endregion


		#region propwrappers

		/*
		 Events
		*/
		[BrowsableAttribute(false)]
		public BindingList<EventInfo> Events
		{
			get
			{
				lock (this)
				{
					// Returns the live list; the lock covers only reading the reference, not later
					// enumeration or edits by the caller.
					return _events; 
				}
			}
		}

		/*
		 contract, backwards compatibility
		*/
		[BrowsableAttribute(false)]
		public Contract contract
		{
			get
			{
				lock (this)
				{
					return _contract;
				}
			}
		}

		/*
		 order, backwards compatibility
		*/
		[BrowsableAttribute(false)]
		public Order order
		{
			get
			{
				lock (this)
				{
					// Hands out the live Order; applyReplace swaps in a new instance, so a
					// reference held by a caller can go stale.
					return _order;
				}

			}
		}
		#endregion

		////////////////////////////////////////////////////////// END properties
		#endregion








		#region public methods

		public void AddNewEvent(EventInfo newEvent)
		{
			lock (this)
			{
				// Index 0 keeps the newest event first; LastEventTime takes the event's own time,
				// not the clock.
				_events.Insert(0, newEvent);

				_dtLastEventTime = newEvent.EventTime;
			}
			onPropertyChanged("LastEventTime");
		}

		public void AddNewEvent(EvntType eType, string eMessage)
		{
			// Stamped with local time from DateTime.Now.
			EventInfo newEvent = new EventInfo(System.DateTime.Now, eType, eMessage);
			AddNewEvent(newEvent);
		}

		public override string ToString()
		{
			lock (this)
			{
				return string.Format(str_format,
					this._gen_ref_id,
					this._sharesFilled, this._sharesRemaining,
					this._orderStatus, this.Price
					);
			}
		}

		#endregion



		#region private methods

		/// <summary>
		/// Maps each of the ten app types to an IB side and order kind; GetOrderType is its
		/// inverse, so a new OrderType needs a case here, there, and in both price methods.
		/// </summary>
		private static void SetOrderType(ref Order ord, OrderType orderType)
		{
			switch (orderType)
			{
				case OrderType.BuyMarket:
					ord.Action = ActionSide.Buy;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Market;
					break;
				case OrderType.SellMarket:
					ord.Action = ActionSide.Sell;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Market;
					break;
				case OrderType.BuyStop:
					ord.Action = ActionSide.Buy;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Stop;
					break;
				case OrderType.SellStop:
					ord.Action = ActionSide.Sell;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Stop;
					break;
				case OrderType.BuyLimit:
					ord.Action = ActionSide.Buy;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Limit;
					break;
				case OrderType.SellLimit:
					ord.Action = ActionSide.Sell;
					ord.OrderType = Krs.Ats.IBNet.OrderType.Limit;
					break;
				case OrderType.BuyLimitClose:
					ord.Action = ActionSide.Buy;
					ord.OrderType = Krs.Ats.IBNet.OrderType.LimitOnClose;
					break;
				case OrderType.SellLimitClose:
					ord.Action = ActionSide.Sell;
					ord.OrderType = Krs.Ats.IBNet.OrderType.LimitOnClose;
					break;
				case OrderType.BuyMarketClose:
					ord.Action = ActionSide.Buy;
					ord.OrderType = Krs.Ats.IBNet.OrderType.MarketOnClose;
					break;
				case OrderType.SellMarketClose:
					ord.Action = ActionSide.Sell;
					ord.OrderType = Krs.Ats.IBNet.OrderType.MarketOnClose;
					break;
				default:
					// Unmapped values throw, which also stops the constructor, applyModify and
					// applyReplace at this call.
					throw new ArgumentException("invalid orderType: " + orderType);
			}
		}

		public static OrderType GetOrderType(Order ord)
		{
			OrderType result;
			// Any action other than Buy is treated as a sell.
			if (ord.Action == ActionSide.Buy)
			{
				switch (ord.OrderType)
				{
					case Krs.Ats.IBNet.OrderType.Market:
						result = OrderType.BuyMarket;
						break;
					case Krs.Ats.IBNet.OrderType.Stop:
						result = OrderType.BuyStop;
						break;
					case Krs.Ats.IBNet.OrderType.Limit:
						result = OrderType.BuyLimit;
						break;
					case Krs.Ats.IBNet.OrderType.LimitOnClose:
						result = OrderType.BuyLimitClose;
						break;
					case Krs.Ats.IBNet.OrderType.MarketOnClose:
						result = OrderType.BuyMarketClose;
						break;
					default:
						// IB order kinds outside the five mapped ones throw an Exception with an
						// empty message.
						throw new Exception("");
				}
			}
			else
			{
				switch (ord.OrderType)
				{
					case Krs.Ats.IBNet.OrderType.Market:
						result = OrderType.SellMarket;
						break;
					case Krs.Ats.IBNet.OrderType.Stop:
						result = OrderType.SellStop;
						break;
					case Krs.Ats.IBNet.OrderType.Limit:
						result = OrderType.SellLimit;
						break;
					case Krs.Ats.IBNet.OrderType.LimitOnClose:
						result = OrderType.SellLimitClose;
						break;
					case Krs.Ats.IBNet.OrderType.MarketOnClose:
						result = OrderType.SellMarketClose;
						break;
					default:
						throw new Exception("");
				}
			}
			return result;
		}

		/// <summary>
		/// Both exchange prices are cleared first, so after a type change only the slot that fits
		/// the new type holds a value. Market and market-on-close prices are kept in _filled_price,
		/// outside the Order, and only for this order's own Order, so building another Order (the
		/// modified one) leaves the recorded fill price as it is.
		/// </summary>
		private void SetOrderPrice(ref Order ord, OrderType ordType, double price)
		{
			ord.LimitPrice = 0m;
			ord.AuxPrice = 0m;
			switch (ordType)
			{
				case OrderType.BuyStop:
					ord.AuxPrice = (decimal)price;
					return;
				case OrderType.SellStop:
					ord.AuxPrice = (decimal)price;
					return;
				case OrderType.BuyLimit:
					ord.LimitPrice = (decimal)price;
					return;
				case OrderType.SellLimit:
					ord.LimitPrice = (decimal)price;
					return;
				case OrderType.BuyMarket:
					if (ord == this._order) this._filled_price = price;
					return;
				case OrderType.SellMarket:
					if (ord == this._order) this._filled_price = price;
					return;
				case OrderType.BuyMarketClose:
					if (ord == this._order) this._filled_price = price;
					return;
				case OrderType.SellMarketClose:
					if (ord == this._order) this._filled_price = price;
					return;
				case OrderType.BuyLimitClose:
					ord.LimitPrice = (decimal)price;
					return;
				case OrderType.SellLimitClose:
					ord.LimitPrice = (decimal)price;
					return;
				default:
					return;
			}
		}

		// default_price: should be _filled_price for Market orders
		public static double GetOrderPrice(Order ord, OrderType orderType, double default_price)
		{
			// Unknown types yield 0.0 instead of throwing, unlike SetOrderType.
			switch (orderType)
			{
				case OrderType.BuyStop:
					return (double)ord.AuxPrice;
				case OrderType.SellStop:
					return (double)ord.AuxPrice;
				case OrderType.BuyLimit:
					return (double)ord.LimitPrice;
				case OrderType.SellLimit:
					return (double)ord.LimitPrice;
				case OrderType.BuyMarket:
					return default_price;
				case OrderType.SellMarket:
					return default_price;
				case OrderType.BuyLimitClose:
					return (double)ord.LimitPrice;
				case OrderType.SellLimitClose:
					return (double)ord.LimitPrice;
				case OrderType.BuyMarketClose:
					return default_price;
				case OrderType.SellMarketClose:
					return default_price;
				default:
					return 0.0;
			}
		}

		/*
		 * return true if fill succeeded
		 */
		public bool doFill(int shares, double price, string execId)
		{
			// Returns false and changes nothing when execId was seen before; a null execId throws
			// ArgumentNullException from the dictionary lookup.
			bool fillOk = false;
			bool fullyFilled = false;

			lock (this)
			{
				if (!this.executionsSet.ContainsKey(execId))
				{
					this.executionsSet.Add(execId, true);

					// Every accepted fill, partial or complete, sets status Filled, and
					// applyModify and applyReplace skip price and amount changes in that state.
					_orderStatus = OrderStatus.Filled;

					// The first fill writes its price straight into the type's price slot,
					// replacing the limit or stop price, so Price reports the fill price from then
					// on.
					if (this._sharesFilled == 0)
					{
						SetOrderPrice(ref _order, _orderType, price);
					}
					else
					{
						// multiple fills: compute weighted_average_of_fill_prices
						double old = GetOrderPrice(_order, _orderType, _filled_price);
						// Reached only when _sharesFilled is above zero. Example: 100 shares
						// filled at 10.00, then 50 at 10.30, gives (1000 + 515) / 150 = 10.10.
						double new_average = ((this._sharesFilled * old) + (shares * price)) / (this._sharesFilled + shares);
						SetOrderPrice(ref _order, _orderType, new_average);
					}

					this._sharesFilled += shares;
					this._sharesRemaining -= shares;

					// Complete only when nothing remains and the filled count equals the Order's
					// TotalQuantity; any other result is reported as a partial fill.
					fullyFilled = ((this._sharesRemaining == 0) && (this._sharesFilled == this._order.TotalQuantity));
					fillOk = true;
				}
			}

			// The event and notifications happen outside the lock, after the counts are final.
			if (fillOk)
			{
				if (fullyFilled)
				{
					this.AddNewEvent(EvntType.Exec, String.Format("The order has been completely filled @ {0:####0.00###}", this.Price));
				}
				else
				{
					this.AddNewEvent(EvntType.Exec, String.Format("The order has been partially filled with {0} shares @ {1:####0.00###}", shares, price));
				}
				this.onPropertyChanged("Status");
				this.onPropertyChanged("Price");
				this.onPropertyChanged("SharesFilled");
				this.onPropertyChanged("SharesRemaining");
			}

			return fillOk;
		}

		public void prepareModify(int amount, double price, OrderType ot)
		{
			// Only caches the request, without locking; nothing in the Order changes until
			// applyModify or applyReplace runs. PendingModify is volatile, the cached modify
			// fields are not.
			this.PendingModify = true;

			this.modify_amount = amount;
			this.modify_price = price;
			this.modify_orderType = ot;
		}

		public void applyModify()
		{
			// Does nothing unless prepareModify has run since the last apply.
			if (this.PendingModify)
			{
				lock (this)
				{							
					log.Debug("Modify accepted");
					this.AddNewEvent(EvntType.Message, "Modify accepted");

					// Keeps the same Order object and OrderID; SetOrderType rewrites side and kind
					// in place.
					this._orderType = modify_orderType;
					SetOrderType(ref _order, modify_orderType);
					if (this._orderStatus != OrderStatus.Filled)
					{
						// The Price and Amount setters lock on this again, which C# allows on the
						// owning thread, and raise their PropertyChanged events while this lock is
						// still held. Amount also resets SharesRemaining to modify_amount.
						this.Price = modify_price;
						this.Amount = modify_amount;
					}

					this.PendingModify = false;
				}
				onPropertyChanged("Type");
			}
		}

		/// <summary>
		/// replacePrice, replaceSize: exchange fields
		/// used when the order is modified; rest same as original order, except exchange ORDER_ID
		/// </summary>
		public void applyReplace()
		{
			if (this.PendingModify)
			{
				lock (this)
				{
					// The current exchange ID is recorded before OrderID returns to -1.
					ordersCancelReplacedSet.Add(this._OrderID);

					this.OrderID = -1;
					// The new Order copies account, TIF, ref, display size, outside-RTH and the
					// algo fields; side, kind, price and quantity come from the cached modify
					// values below.
					Order previous = this._order;
					this._order = new Order();
					this._order.Account = previous.Account;
					this._order.Tif = previous.Tif;
					this._order.OrderRef = previous.OrderRef;
					this._order.DisplaySize = previous.DisplaySize;
					this._order.OutsideRth = previous.OutsideRth;
					this._order.AlgoStrategy = previous.AlgoStrategy;
					this._order.AlgoParams = previous.AlgoParams;

					log.Debug("Modify accepted");
					this.AddNewEvent(EvntType.Message, "Modify accepted");

					this._orderType = modify_orderType;
					SetOrderType(ref _order, modify_orderType);
					if (this._orderStatus != OrderStatus.Filled)
					{
						this.Price = modify_price;
						// The new quantity is what is still to fill: amount 100 with 30 filled,
						// modified to 150, gives 120; modified to 20, 20 minus 30 is not positive,
						// so it keeps the current _sharesRemaining of 70. The Amount setter then
						// sets SharesRemaining to the same number.
						if ((modify_amount - this._sharesFilled) <= 0)
							this.Amount = this._sharesRemaining;
						else
							this.Amount = modify_amount - this._sharesFilled;
					}

					this.PendingModify = false;
				}
				onPropertyChanged("Type");
			}
		}


		public Order getModifiedOrder()
		{
			// A separate Order, so this object's _order stays as it is until an apply method runs;
			// it carries the current OrderID.
			Order updated = new Order();
			lock (this)
			{
				updated.OrderId = this._OrderID;
				updated.Account = this._order.Account;
				SetOrderType(ref updated, _orderType);
				updated.LimitPrice = this._order.LimitPrice;
				updated.AuxPrice = this._order.AuxPrice;
				updated.Tif = this._order.Tif;
				updated.OrderRef = this._order.OrderRef;
				updated.TotalQuantity = this._order.TotalQuantity;
				updated.DisplaySize = this._order.DisplaySize;
				updated.OutsideRth = this._order.OutsideRth;
				
			}

			// The modify fields are read outside the lock. SetOrderPrice clears the copied
			// LimitPrice and AuxPrice, so only the slot for modify_orderType keeps a value.
			SetOrderType(ref updated, modify_orderType);
			SetOrderPrice(ref updated, modify_orderType, modify_price);
			updated.TotalQuantity = modify_amount;

			return updated;
		}

		public void setStatus(OrderStatus status, EvntType eType, string eMessage)
		{
			EventInfo newEvent;

			lock (this)
			{
				// Status and its event are recorded under one lock, so a reader never sees the new
				// status without its event.
				this._orderStatus = status;
				newEvent = new EventInfo(System.DateTime.Now, eType, eMessage);
				this._events.Insert(0, newEvent);
				this._dtLastEventTime = newEvent.EventTime;
			}
			onPropertyChanged("Status");
			onPropertyChanged("LastEventTime");
		}

		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected void onPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				// Each handler is called on its own, so an exception from one is written to the
				// console and the remaining handlers still run.
				foreach (PropertyChangedEventHandler d in PropertyChanged.GetInvocationList())
				{
					try
					{
						d(this, new PropertyChangedEventArgs(propName));
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}
		#endregion

		#region modify info cache
		public volatile bool Unsynchronized = false;
		/// <summary>
		/// Set by prepareModify and cleared by applyModify or applyReplace; volatile, so reads made
		/// outside the lock see the latest value.
		/// </summary>
		public volatile bool PendingModify = false;

		/*
		 These are used when the user selects "Modify" / "Cancel Replace"
		 TWS holds changes until it gets a response to see if we are synced with TWS.
		*/
		int modify_amount;
		public double modify_price;
		OrderType modify_orderType;
		#endregion


	}
}
