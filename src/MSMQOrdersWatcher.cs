/*
 * Reads XML order messages from a message queue, turns each order element into a new, amend or
 * cancel event, and saves each accepted message body as a file. Run loops, receiving with a short
 * timeout, until Terminate sets a shared volatile flag. Each body goes to ParseXmlFile, which
 * raises NewOrder, ModifyOrder or CancelOrder for each order element. Then NewMessage is raised
 * and the XML is written under PathToProcessed. Handler exceptions are caught for each handler
 * separately, so one subscriber cannot stop the others from being called. PathToProcessed should
 * be set before Run, since saved file names are built from it.
 */
using System;
using System.IO;
using System.Messaging;
using System.Reflection;

using log4net;

namespace IBosa
{
	/// <summary>
	/// Pairs an order with a status value; the fields are readable only inside this assembly.
	/// </summary>
	public struct OrderMsg
	{
		internal OrderStatus status;
		internal OrderInfo order;

		public OrderMsg(OrderStatus status, OrderInfo order)
		{
			this.status = status;
			this.order = order;
		}
	}

	/// <summary>
	/// Carries an id, a numeric error code and its message text.
	/// </summary>
	public struct ErrorMsg
	{
		internal int id;
		internal int errorCode;
		internal string errorMsg;

		public ErrorMsg(int id, int errorCode, string errorMsg)
		{
			this.id = id;
			this.errorCode = errorCode;
			this.errorMsg = errorMsg;
		}
	}
	
	public class MSMQOrdersWatcher
	{
		protected static readonly ILog	log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Volatile so that the Run loop, checked once per receive, sees a Terminate call made from
		/// another thread.
		/// </summary>
		private volatile bool terminated;
		/// <summary>
		/// Null when the constructor could not open or create the queue; Run then exits at once.
		/// </summary>
		private readonly MessageQueue mq;
		
		#region NewMessage event
		public event NewXMLMessageEventHandler NewMessage;
		/// <summary>
		/// Invokes each subscriber separately through GetInvocationList, so an exception from one
		/// is written to the console and the remaining handlers still run; with no subscribers
		/// nothing happens.
		/// </summary>
		protected void onNewMessage(string messlabel)
		{
			if (NewMessage != null)
				foreach (NewXMLMessageEventHandler ev in NewMessage.GetInvocationList())
				{
					try
					{
						ev(messlabel);
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
		}
		#endregion
		#region NewOrder event
		public event NewOrderEventHandler NewOrder;
		protected void onNewOrder(OrderInfo order)
		{
			if (NewOrder != null)
			{
				foreach (NewOrderEventHandler ev in NewOrder.GetInvocationList())
				{
					try
					{
						ev(order);
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
			}
		}
		#endregion
		#region ModifyOrder event
		public event ModifyOrderEventHandler ModifyOrder;
		/// <summary>
		/// Raised for amend messages with the new quantity, limit price and mapped order type,
		/// using the same per-handler isolation as onNewMessage.
		/// </summary>
		protected void onModifyOrder(long genRefID, int Amount, double Price, OrderType ot)
		{
			if (ModifyOrder != null)
			{
				foreach (ModifyOrderEventHandler ev in ModifyOrder.GetInvocationList())
				{
					try
					{
						ev(genRefID, Amount, Price, ot);
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
			}
		}
		#endregion
		#region CancelOrder event
		public event CancelOrderEventHandler CancelOrder;
		/// <summary>
		/// Raised when a message has the Cancel flag or a total quantity of zero.
		/// </summary>
		protected void onCancelOrder(long genRefID)
		{
			if (CancelOrder != null)
			{
				foreach (CancelOrderEventHandler ev in CancelOrder.GetInvocationList())
				{
					try
					{
						ev(genRefID);
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex.Message);
					}
				}
			}
		}
		#endregion

		#region Properties
		private string _PathToProcessed;

		public string PathToProcessed
		{
			get
			{
				return _PathToProcessed;
			}
			// The value is stored even if the directory cannot be created; the failure is only
			// logged, and later file writes to that path will fail inside Run's catch.
			set
			{
				_PathToProcessed = value;
				DirectoryInfo di = new DirectoryInfo(_PathToProcessed);
                if (!di.Exists)
                {
                    try
                    {
                        Directory.CreateDirectory(_PathToProcessed);
                    }
                    catch
                    {
						log.Error(string.Format("Error creating directory '{0}'", _PathToProcessed));
                    }
                }
			}
		}
		#endregion
		
		/// <summary>
		/// Opens the queue, or creates it if missing. On failure mq stays null and Run returns at
		/// once.
		/// </summary>
		public MSMQOrdersWatcher(string PathToWatch)
		{
			try
			{
				if (MessageQueue.Exists(PathToWatch))
				{
					mq = new MessageQueue(PathToWatch);
				}
				else
				{
					mq = MessageQueue.Create(PathToWatch);
				}
				// The formatter is set again on each received message in Run, because a received
				// message does not take its formatter from this property.
				mq.Formatter = new ActiveXMessageFormatter();
			}
			catch
			{
				log.Error(string.Format("Error connecting to queue '{0}'", PathToWatch));
			}
		}

		/// <summary>
		/// Only sets the flag; Run finishes its current message, closes the queue and returns
		/// within about one receive timeout.
		/// </summary>
		public void Terminate()
		{
			terminated = true;
		}

		/// <summary>
		/// Blocks the calling thread until Terminate is called or the queue is unavailable, and
		/// closes the queue on the way out.
		/// </summary>
		public void Run()
		{
			while (!terminated && mq != null)
			{
				try
				{
					// Waits at most 10 ms; an empty queue ends in a MessageQueueException timeout,
					// which the catch below skips silently so the loop simply polls again.
					Message msg = mq.Receive(new TimeSpan(0,0,0,0,10));
					msg.Formatter = new ActiveXMessageFormatter();
					string xml = msg.Body.ToString();
					// False only when the XML cannot be loaded or holds no gen_ref_id element; in
					// that case the message is dropped without saving and NewMessage is not
					// raised.
					if (ParseXmlFile(xml))
					{
						onNewMessage(msg.Label);
                        DateTime dt = DateTime.Now;
                        // Messages saved within one clock tick get the same time, so the time is
                        // moved on by a millisecond until the file name is free.
                        string fileName;
                        while (File.Exists(fileName = _PathToProcessed + "queue_order " + dt.ToString("dd-MMM-yyyy HH-mm-ss fff") + ".xml")) dt = dt.AddMilliseconds(1);
                        // No separator is inserted between the directory and the name, so
                        // PathToProcessed must end in one, for example a trailing backslash.
                        TextWriter writer = new StreamWriter(fileName);
						writer.Write(xml);
                        writer.Close();
                    }
                }
				catch(Exception ex)
				{
					// Queue errors, including every receive timeout, are not logged; other errors,
					// such as XML file write failures, are.
					if (!(ex is MessageQueueException))
						log.Error(string.Format("Error reading message from queue: {0}", ex.Message));
				}
			}
			if (mq != null)
				mq.Close();
		}
		
		/// <summary>
		/// Returns true as soon as the document has at least one gen_ref_id element, even if every
		/// element is later skipped for bad data; per-element failures are logged only at debug
		/// level.
		/// </summary>
		private bool ParseXmlFile(string xml)
		{
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities named in the message are not fetched
            // while loading.
            doc.XmlResolver = null;
			try
			{
        		doc.LoadXml(xml);
			}
			catch (Exception ex)
			{
				log.Error(string.Format("Error loading message '{0}'. {1}", xml, ex.Message));
				return false;
			}

            System.Xml.XmlNodeList nodelist = doc.GetElementsByTagName("gen_ref_id");
			
			if (nodelist.Count == 0)
			{
				return false;
			}

            foreach (System.Xml.XmlNode node in nodelist)
			{
				long GenRefID;
				try
				{
					// The id is read from a child of the same name inside each matched element; a
					// missing child or a non-numeric value skips that element without logging.
					GenRefID = Int64.Parse(node["gen_ref_id"].InnerText);
				}
				catch
				{
					continue;
				}
				try
				{
					int totalQuanity = Int32.Parse(node["totalQuantity"].InnerText);
					// Enum.Parse is case-insensitive here, so "cancel" and "Cancel" both match; an
					// unknown flag throws and the element is skipped.
					OrdFlag order_flag = (OrdFlag)(Enum.Parse(typeof(OrdFlag), node["order_flag"].InnerText, true));

					// The cancel check runs before action and orderType are read, so a cancel
					// element needs only the id, quantity and flag. For example, flag New with
					// totalQuantity 0 is also treated as a cancel.
					if (order_flag == OrdFlag.Cancel || totalQuanity == 0)
					{
						onCancelOrder(GenRefID);
						continue;
					}

                    string action = node["action"].InnerText;
                    string orderType = node["orderType"].InnerText;
                    OrderType ot;
					// Only "BUY" in any case selects the buy types; every other action value, not
					// just "SELL", selects the sell types.
					if (action.Equals("BUY", StringComparison.OrdinalIgnoreCase))
					{
						// orderType is matched case-sensitively, so "mkt" falls to the default
						// case and throws, and the element is skipped.
						switch (orderType)
						{
							case "MKT" : ot = OrderType.BuyMarket;
								break;
							case "STP" : ot = OrderType.BuyStop;
								break;
                            case "LMT":
                                ot = OrderType.BuyLimit;
                                break;
							case "LMTCLO": ot = OrderType.BuyLimitClose;
								break;
							case "MKTCLO": ot = OrderType.BuyMarketClose;
								break;
							default: throw new Exception("");
						}
					}
					else
					{
						switch (orderType)
						{
							case "MKT" : ot = OrderType.SellMarket;
								break;
							case "STP" : ot = OrderType.SellStop;
								break;
							case "LMT" : ot = OrderType.SellLimit;
								break;
							case "LMTCLO": ot = OrderType.SellLimitClose;
								break;
							case "MKTCLO": ot = OrderType.SellMarketClose;
								break;
							default: throw new Exception("");
						}
					}
					// Double.Parse uses the current culture, so the decimal separator in lmtPrice
					// must match the machine's settings.
					double lmtPrice = Double.Parse(node["lmtPrice"].InnerText);
					// An amend needs only the fields read so far; the symbol and other contract
					// fields are not read for it.
					if (order_flag == OrdFlag.Amend)
					{
						onModifyOrder(GenRefID, totalQuanity, lmtPrice, ot);
						continue;
					}

					string account = "";
                    try
                    {
                        // The account is optional; without an account element it stays an empty
                        // string.
                        account = node["account"].InnerText;
                    }
                    catch { }
                  
					OrderInfo neworder = new OrderInfo(GenRefID, ot);
					neworder.Account = account;
					neworder.Amount = totalQuanity;
					neworder.Price = lmtPrice;
					neworder.Tif = node["tif"].InnerText;
					neworder.Ref = node["orderRef"].InnerText;
					// Unlike account, the remaining fields are required, so a missing element or a
					// parse failure, such as outsideRTH of "1" for bool.Parse, skips the whole
					// order.
					neworder.DisplaySize = int.Parse(node["displaySize"].InnerText);
					neworder.outsideRth = bool.Parse(node["outsideRTH"].InnerText);
					neworder.Symbol = node["symbol"].InnerText;
					neworder.secType  = node["secType"].InnerText;
					neworder.Exchange = node["exchange"].InnerText;
					neworder.Currency = node["currency"].InnerText;
					neworder.PrimaryExchange = node["primaryExch"].InnerText;
					
					System.Xml.XmlNode IBalgoNode = node["IBalgo"];
					if (IBalgoNode != null)
					{
						// A fresh empty collection is assigned whenever an IBalgo element is
						// present, so an unknown algoStrategy leaves the order with no algo
						// parameters and algoStrategy unchanged.
						neworder.order.AlgoParams = new System.Collections.ObjectModel.Collection<Krs.Ats.IBNet.TagValue>();

						switch (IBalgoNode["algoStrategy"].InnerText)
						{
							// The XML names are mapped to the tag names put on the order; each
							// value is added both to the order's AlgoParams and to
							// neworder.algoParams, in the same order.
							case "Arrival Price":
								neworder.algoStrategy = "ArrivalPx";
								string maxPercentage = IBalgoNode["MaxPercentage"].InnerText;
								string Urgency_RiskAversion = IBalgoNode["Urgency_RiskAversion"].InnerText;
								string Attempt_completion_by_EOD = IBalgoNode["Attempt_completion_by_EOD"].InnerText;
								string StartTimeAP = IBalgoNode["StartTime"].InnerText;
								string EndTimeAP = IBalgoNode["EndTime"].InnerText;
								string Allow_trading_past_end_timeAP = IBalgoNode["Allow_trading_past_end_time"].InnerText;

								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("maxPctVol", maxPercentage));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("riskAversion", Urgency_RiskAversion));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("forceCompletion", Attempt_completion_by_EOD));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeAP));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeAP));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeAP));

								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("maxPctVol", maxPercentage));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("riskAversion", Urgency_RiskAversion));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("forceCompletion", Attempt_completion_by_EOD));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeAP));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeAP));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeAP));
								
								break;

							case "PctVol":
								neworder.algoStrategy = "PctVol";
								string TargetPercentage = IBalgoNode["TargetPercentage"].InnerText;
								string StartTimePV      = IBalgoNode["StartTime"].InnerText;
								string EndTimePV        = IBalgoNode["EndTime"].InnerText;
								string noTakeLiqPV      = IBalgoNode["noTakeLiq"].InnerText;

								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("pctVol", TargetPercentage));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimePV));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimePV));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("noTakeLiq", noTakeLiqPV));
								
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("pctVol", TargetPercentage));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimePV));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimePV));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("noTakeLiq", noTakeLiqPV));
								break;
								
							case "Vwap":
								neworder.algoStrategy = "Vwap";
								string maxPercentageVW = IBalgoNode["MaxPercentage"].InnerText;
								string StartTimeVW = IBalgoNode["StartTime"].InnerText;
								string EndTimeVW = IBalgoNode["EndTime"].InnerText;
								string Allow_trading_past_end_timeVW = IBalgoNode["Allow_trading_past_end_time"].InnerText;
								string noTakeLiqPVwl = IBalgoNode["noTakeLiq"].InnerText;

								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("maxPctVol", maxPercentageVW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeVW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeVW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeVW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("noTakeLiq", noTakeLiqPVwl));

								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("maxPctVol", maxPercentageVW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeVW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeVW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeVW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("noTakeLiq", noTakeLiqPVwl));

								break;

							case "Twap":
								neworder.algoStrategy = "Twap";
								string strategyTypeTW = IBalgoNode["TradeWhen"].InnerText;
								string StartTimeTW = IBalgoNode["StartTime"].InnerText;
								string EndTimeTW = IBalgoNode["EndTime"].InnerText;
								string Allow_trading_past_end_timeTW = IBalgoNode["Allow_trading_past_end_time"].InnerText;
								
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("strategyType", strategyTypeTW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeTW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeTW));
								neworder.order.AlgoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeTW));

								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("strategyType", strategyTypeTW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("startTime", StartTimeTW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("endTime", EndTimeTW));
								neworder.algoParams.Add(new Krs.Ats.IBNet.TagValue("allowPastEndTime", Allow_trading_past_end_timeTW));

								break;
						}
					}
					
					// Flags other than New, Amend and Cancel build the order but raise no event.
					if (order_flag == OrdFlag.New)
						onNewOrder(neworder);
				}
				catch (Exception ex)
				{
					// Any missing element or bad value in one order element is logged here, and
					// the loop moves on to the next element.
					log.Debug(ex.Message);
				}
			}
			return true;
		}
	}
}
