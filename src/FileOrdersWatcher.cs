/*
 * Watches a directory for XML order files and turns the records in them into new-order, amend and
 * cancel notifications. StartWatch queues the .xml files already present. After that, a
 * FileSystemWatcher adds the paths of created or changed files to a shared list, and a Windows
 * Forms timer drains that list by calling ParseXmlFile on each path. When parsing reports a path
 * done, it leaves the list, NewFileParsed is raised and the file is moved under PathToProcessed; a
 * file that is still locked stays queued for the next tick. Every event raiser calls its handlers
 * one at a time, so an exception in one handler is printed and the rest still run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using System.IO;
using log4net;
using System.Reflection;
using Krs.Ats.IBNet;

namespace IBosa
{
    public class FileOrdersWatcher
    {
        public event NewFileEventHandler NewFileParsed;
        /// <summary>
        /// The null check covers the case of no subscribers. Walking GetInvocationList instead of
        /// invoking the multicast delegate means a throwing handler only has its message written to
        /// the console, and the remaining handlers are still called.
        /// </summary>
        protected void onNewFileParsed(string f)
        {
            if (NewFileParsed == null)
                return;
            foreach (NewFileEventHandler d in NewFileParsed.GetInvocationList())
            {
                try
                {
                    d(f);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
  
        public event NewOrderEventHandler NewOrder;
        /// <summary>
        /// Raised from ParseXmlFile for each record whose order_flag parses to New and whose
        /// totalQuantity is non-zero, after every required field has been read.
        /// </summary>
        protected void onNewOrder(OrderInfo order)
        {
            if (NewOrder == null)
                return;
            foreach (NewOrderEventHandler d in NewOrder.GetInvocationList())
            {
                try
                {
                    d(order);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public event ModifyOrderEventHandler ModifyOrder;
        /// <summary>
        /// Raised for Amend records with the parsed quantity, lmtPrice and mapped order type; no
        /// other record fields are read for an amend.
        /// </summary>
        protected void onModifyOrder(long genRefID, int Amount, double Price, OrderType ot)
        {
            if (ModifyOrder == null)
                return;
            foreach (ModifyOrderEventHandler d in ModifyOrder.GetInvocationList())
            {
                try
                {
                    d(genRefID, Amount, Price, ot);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        public event CancelOrderEventHandler CancelOrder;
        /// <summary>
        /// Raised when order_flag is Cancel or totalQuantity is zero, before action, orderType or
        /// price are read.
        /// </summary>
        protected void onCancelOrder(long genRefID)
        {
            if (CancelOrder == null)
                return;
            foreach (CancelOrderEventHandler d in CancelOrder.GetInvocationList())
            {
                try
                {
                    d(genRefID);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }


        /// <summary>
        /// Created in StartWatch with the interval that CheckForFilesInterval holds at that moment,
        /// so later changes to that property do not affect a running timer. Its ticks run on the
        /// thread that owns the message loop, which means StartWatch needs a thread that pumps
        /// messages.
        /// </summary>
        private System.Windows.Forms.Timer Clock;
        /// <summary>
        /// Stays null before StartWatch and after StopWatch; StopWatch checks this to decide
        /// whether there is anything to tear down.
        /// </summary>
        protected FileSystemWatcher fileSystemWatcher;

        /// <summary>
        /// A single logger shared by all instances, named after the declaring type.
        /// </summary>
        protected static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A queue of full paths waiting to be parsed. It is locked on every access because the
        /// watcher adds paths from its own thread while the timer removes them. The Contains checks
        /// keep each path in the list only once, even when Created and Changed both fire for the
        /// same file.
        /// </summary>
        private readonly List<String> files = new List<String>(10);

        //obbligatorio:
        string _PathToWatch = "";
        /// <summary>
        /// This must point at an existing directory before StartWatch runs, because the
        /// FileSystemWatcher constructor throws for an empty or missing path. A failure of the
        /// startup scan, by contrast, is ignored.
        /// </summary>
        public string PathToWatch
        {
            set { _PathToWatch = value; }
            get { return _PathToWatch; }
        }

        //destinazione file processati
        string _PathToProcessed;
        public string PathToProcessed
        {
            // The directory is created on assignment if it is missing; a creation failure is only
            // logged. Passing null throws from the DirectoryInfo constructor.
            set
            {
                _PathToProcessed = value;
                DirectoryInfo dir = new DirectoryInfo(_PathToProcessed);
                if (dir.Exists == false)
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
            get { return _PathToProcessed; }
        }
        int _CheckForFilesInterval = 500;
        /// <summary>
        /// Poll period of the timer in milliseconds, 500 by default, read once by StartWatch.
        /// </summary>
        public int CheckForFilesInterval
        {
            set { _CheckForFilesInterval = value; }
            get { return _CheckForFilesInterval; }
        }

        //Constructors
        public FileOrdersWatcher()
        {
        }

        ///////////////////////////////
        //             Methods       //
        ///////////////////////////////
        public void StartWatch()
        {
            // The files present at start are queued first, so orders dropped while nothing was
            // watching are still processed. If listing fails, for example because the directory is
            // missing, filesOnStartup stays null and nothing is queued.
            string[] filesOnStartup = null;
            try
            {
                filesOnStartup = Directory.GetFiles(_PathToWatch, "*.xml");
            }
            catch { }
            if (filesOnStartup != null)
            {
                lock (files)
                {
                    foreach (string f in filesOnStartup)
                        if (!files.Contains(f))
                            files.Add(f);
                }
            }

            // Creates a new timer on every call; it is stopped only through StopWatch.
            Clock = new System.Windows.Forms.Timer();
            Clock.Interval = CheckForFilesInterval;
            Clock.Start();
            Clock.Tick += new EventHandler(Timer_Tick);

            // Only *.xml names are reported. Created and Changed share one handler, because a file
            // being written usually raises both, and the queue's Contains check removes the
            // duplicate.
            fileSystemWatcher = new FileSystemWatcher(PathToWatch, "*.xml");
            fileSystemWatcher.EnableRaisingEvents = true;
            fileSystemWatcher.Created += new FileSystemEventHandler(fileSystemWatcher_Changed);
            fileSystemWatcher.Changed += new FileSystemEventHandler(fileSystemWatcher_Changed);
        }

        /// <summary>
        /// Tries every queued path once per tick. A path is removed when ParseXmlFile returns true;
        /// otherwise the index moves past it. For example, with [a, b, c] where b is locked: a is
        /// removed giving [b, c] with i still 0, b fails so i becomes 1, c is removed giving [b],
        /// and the loop ends with b left for the next tick.
        /// </summary>
        public void Timer_Tick(Object sender, EventArgs eArgs)
        {
            lock (files)
            {
                if (files.Count == 0)
                    return;

                int i = 0;
                while (files.Count > 0 && i < files.Count)
                {
                    if (ParseXmlFile(files[i]))
                    {
                        // Handlers are called while the file is still at its original path, before
                        // the move.
                        onNewFileParsed(files[i]);
                        FileInfo fi = new FileInfo(files[i]);
                        try
                        {
                            // Plain concatenation is used here, so PathToProcessed must end with a
                            // directory separator; "out\" + "a.xml" gives "out\a.xml", while "out"
                            // gives "outa.xml".
                            fi.MoveTo(_PathToProcessed + fi.Name);
                            log.Info(string.Format("File '{0}' processed and moved to directory '{1}'", fi.Name, _PathToProcessed));
                        }
                        catch (Exception e)
                        {
                            log.Error(string.Format("Error moving file '{0}' to directory '{1}' - {2}", fi.Name, _PathToProcessed, e.Message));
                        }
                        // The path leaves the queue even if the move failed. It comes back only if
                        // the watcher reports the file again or StartWatch scans the directory
                        // again.
                        files.RemoveAt(i);
                    }
                    else
                        i++;
                }


            }
        }

        /// <summary>
        /// Event raising is switched off before the handlers are detached and the watcher disposed,
        /// so no new paths arrive during teardown. Paths already in the queue stay there. Calling
        /// this before StartWatch does nothing.
        /// </summary>
        public void StopWatch()
        {
            if (fileSystemWatcher != null)
            {
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Changed -= new FileSystemEventHandler(fileSystemWatcher_Changed);
                fileSystemWatcher.Created -= new FileSystemEventHandler(fileSystemWatcher_Changed);
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
                Clock.Stop();
            }
        }

        /// <summary>
        /// A return of true means this file is finished and should leave the queue; false means
        /// keep it and retry on the next tick. True is returned even when single records inside the
        /// file were skipped.
        /// </summary>
        private bool ParseXmlFile(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // Without a resolver, Load does not fetch external resources such as DTDs referenced
            // by the document.
            doc.XmlResolver = null;
            try
            {
                doc.Load(fileName);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error loading file '{0}'. {1}", new FileInfo(fileName).Name, ex.Message));
                // An IOException on a file that still exists usually means it is still being
                // written, so the method returns false and the file is retried. If the file has
                // gone, it returns true to drop it.
                if (ex is IOException)
                {
                    if (File.Exists(fileName) == false)
                        return true; //il file non esiste più, va rimosso dal microwatch
                    else
                        return false; //file esistente ma non ancora disponibile, si rieprova al prossimo poll
                }
                // Any other load failure, such as malformed XML, also returns true. The timer then
                // raises NewFileParsed and moves the file as if it had been processed.
                return true;
            }

            XmlNodeList nodes = doc.GetElementsByTagName("gen_ref_id");
            // A document with no gen_ref_id element returns false, so it stays queued and is
            // loaded again on every tick.
            if (nodes.Count == 0)
                return false;

            // Iterating over each node
            foreach (XmlNode node in nodes)
            {
                long genRefID;
                try
                {
                    // Each matched gen_ref_id element is treated as one record: its own child
                    // gen_ref_id, totalQuantity and other children are read through the indexer.
                    // That indexer returns null for a missing child, so a missing child shows up
                    // here as a NullReferenceException.
                    genRefID = long.Parse(node["gen_ref_id"].InnerText);
                }
                catch
                {
                    // a node without a valid gen_ref_id is skipped
                    continue;
                }

                // Any missing required child or failed parse abandons only this record; the
                // message is logged at Debug level and the loop moves on to the next record.
                try
                {
                    // Get each child nodes
                    int amount = int.Parse(node["totalQuantity"].InnerText);
                    // Parsing is case-insensitive, so "cancel" matches Cancel. Enum.Parse also
                    // accepts numeric strings, so "7" gives an undefined flag value.
                    OrdFlag orderFlag = (OrdFlag)Enum.Parse(typeof(OrdFlag), node["order_flag"].InnerText, true);
                    //cancel
                    if (orderFlag == OrdFlag.Cancel || amount == 0)
                    {
                        onCancelOrder(genRefID);
                        continue;
                    }

                    //ActionType
                    string action = node["action"].InnerText;
                    OrderType ot;
                    string orderType = node["orderType"].InnerText;
                    // Any action other than BUY, in any casing, is taken as a sell. The orderType
                    // comparison is case-sensitive, so "buy" with "LMT" gives BuyLimit, while
                    // "lmt" reaches the default case and throws, which drops the record.
                    if (action.Equals("BUY", StringComparison.OrdinalIgnoreCase))
                    {

                        switch (orderType)
                        {
                            case "MKT":
                                ot = OrderType.BuyMarket;
                                break;
                            case "STP":
                                ot = OrderType.BuyStop;
                                break;
                            case "LMT":
                                ot = OrderType.BuyLimit;
                                break;
                            case "LMTCLO":
                                ot = OrderType.BuyLimitClose;
                                break;
                            case "MKTCLO":
                                ot = OrderType.BuyMarketClose;
                                break;
                            default:
                                throw new Exception("");
                        }
                    }
                    else
                    {
                        switch (orderType)
                        {
                            case "MKT":
                                ot = OrderType.SellMarket;
                                break;
                            case "STP":
                                ot = OrderType.SellStop;
                                break;
                            case "LMT":
                                ot = OrderType.SellLimit;
                                break;
                            case "LMTCLO":
                                ot = OrderType.SellLimitClose;
                                break;
                            case "MKTCLO":
                                ot = OrderType.SellMarketClose;
                                break;
                            default:
                                throw new Exception("");
                        }
                    }
                    // Every non-cancel record needs lmtPrice, even a MKT order, and the value is
                    // parsed with the current culture's number format.
                    double price = double.Parse(node["lmtPrice"].InnerText);
                    // For an amend, the handler receives only the identifier, quantity, price and
                    // type; symbol, tif and the other fields are never read.
                    if (orderFlag == OrdFlag.Amend)
                    {
                        onModifyOrder(genRefID, amount, price, ot);
                        continue;
                    }
                    //otherwise is a new order

                    string acct = "";
                    // Account is the only optional field: when the child is missing it stays an
                    // empty string.
                    try
                    {
                        acct = node["account"].InnerText;
                    }
                    catch { }
                    OrderInfo order = new OrderInfo(genRefID, ot);
                    order.Account = acct;
                    order.Amount = amount;
                    order.Price = price;
                    order.Tif = node["tif"].InnerText;
                    order.Ref = node["orderRef"].InnerText;
                    // DisplaySize must be an integer, and outsideRTH must be "true" or "false" in
                    // any casing; values such as "1" make the record fail.
                    order.DisplaySize = int.Parse(node["displaySize"].InnerText);
                    order.outsideRth = bool.Parse(node["outsideRTH"].InnerText);
                    order.Symbol = node["symbol"].InnerText;
                    order.secType = node["secType"].InnerText;
                    order.Exchange = node["exchange"].InnerText;
                    order.Currency = node["currency"].InnerText;
                    order.PrimaryExchange = node["primaryExch"].InnerText;

                    // The IBalgo block is optional. Without it, the order is sent with no algo
                    // settings.
                    XmlNode algoNode = node["IBalgo"];
                    if (algoNode != null)
                    {
                        // Each parameter is written twice, once to the AlgoParams collection of
                        // the inner order object and once to algoParams, so both lists end up with
                        // the same tag-value pairs.
                        order.order.AlgoParams = new System.Collections.ObjectModel.Collection<TagValue>();
                        string strategy = algoNode["algoStrategy"].InnerText;
                        // Strategy names are matched case-sensitively. An unknown name leaves
                        // algoStrategy unset and AlgoParams empty, and the order is still raised.
                        // Inside any matched strategy, every listed child is required.
                        switch (strategy)
                        {
                            case "Arrival Price":
                                // The input name "Arrival Price" is stored as "ArrivalPx", while
                                // the other three strategies keep their input names.
                                order.algoStrategy = "ArrivalPx";
                                string maxPctVol = algoNode["MaxPercentage"].InnerText;
                                string riskAversion = algoNode["Urgency_RiskAversion"].InnerText;
                                string forceCompletion = algoNode["Attempt_completion_by_EOD"].InnerText;
                                string startTime = algoNode["StartTime"].InnerText;
                                string endTime = algoNode["EndTime"].InnerText;
                                string allowPastEndTime = algoNode["Allow_trading_past_end_time"].InnerText;

                                order.order.AlgoParams.Add(new TagValue("maxPctVol", maxPctVol));
                                order.order.AlgoParams.Add(new TagValue("riskAversion", riskAversion));
                                order.order.AlgoParams.Add(new TagValue("forceCompletion", forceCompletion));
                                order.order.AlgoParams.Add(new TagValue("startTime", startTime));
                                order.order.AlgoParams.Add(new TagValue("endTime", endTime));
                                order.order.AlgoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));

                                order.algoParams.Add(new TagValue("maxPctVol", maxPctVol));
                                order.algoParams.Add(new TagValue("riskAversion", riskAversion));
                                order.algoParams.Add(new TagValue("forceCompletion", forceCompletion));
                                order.algoParams.Add(new TagValue("startTime", startTime));
                                order.algoParams.Add(new TagValue("endTime", endTime));
                                order.algoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));
                                break;

                            case "PctVol":
                                order.algoStrategy = "PctVol";
                                string pctVol = algoNode["TargetPercentage"].InnerText;
                                startTime = algoNode["StartTime"].InnerText;
                                endTime = algoNode["EndTime"].InnerText;
                                string noTakeLiq = algoNode["noTakeLiq"].InnerText;

                                order.order.AlgoParams.Add(new TagValue("pctVol", pctVol));
                                order.order.AlgoParams.Add(new TagValue("startTime", startTime));
                                order.order.AlgoParams.Add(new TagValue("endTime", endTime));
                                order.order.AlgoParams.Add(new TagValue("noTakeLiq", noTakeLiq));

                                order.algoParams.Add(new TagValue("pctVol", pctVol));
                                order.algoParams.Add(new TagValue("startTime", startTime));
                                order.algoParams.Add(new TagValue("endTime", endTime));
                                order.algoParams.Add(new TagValue("noTakeLiq", noTakeLiq));
                                break;

                            case "Vwap":
                                order.algoStrategy = "Vwap";
                                maxPctVol = algoNode["MaxPercentage"].InnerText;
                                startTime = algoNode["StartTime"].InnerText;
                                endTime = algoNode["EndTime"].InnerText;
                                allowPastEndTime = algoNode["Allow_trading_past_end_time"].InnerText;
                                noTakeLiq = algoNode["noTakeLiq"].InnerText;

                                order.order.AlgoParams.Add(new TagValue("maxPctVol", maxPctVol));
                                order.order.AlgoParams.Add(new TagValue("startTime", startTime));
                                order.order.AlgoParams.Add(new TagValue("endTime", endTime));
                                order.order.AlgoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));
                                order.order.AlgoParams.Add(new TagValue("noTakeLiq", noTakeLiq));

                                order.algoParams.Add(new TagValue("maxPctVol", maxPctVol));
                                order.algoParams.Add(new TagValue("startTime", startTime));
                                order.algoParams.Add(new TagValue("endTime", endTime));
                                order.algoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));
                                order.algoParams.Add(new TagValue("noTakeLiq", noTakeLiq));
                                break;

                            case "Twap":
                                order.algoStrategy = "Twap";
                                string tradeWhen = algoNode["TradeWhen"].InnerText;
                                startTime = algoNode["StartTime"].InnerText;
                                endTime = algoNode["EndTime"].InnerText;
                                allowPastEndTime = algoNode["Allow_trading_past_end_time"].InnerText;

                                // For Twap, the TradeWhen value is sent under the tag name
                                // strategyType.
                                order.order.AlgoParams.Add(new TagValue("strategyType", tradeWhen));
                                order.order.AlgoParams.Add(new TagValue("startTime", startTime));
                                order.order.AlgoParams.Add(new TagValue("endTime", endTime));
                                order.order.AlgoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));

                                order.algoParams.Add(new TagValue("strategyType", tradeWhen));
                                order.algoParams.Add(new TagValue("startTime", startTime));
                                order.algoParams.Add(new TagValue("endTime", endTime));
                                order.algoParams.Add(new TagValue("allowPastEndTime", allowPastEndTime));
                                break;
                        }
                    }
                    //execute algo order
                    if (orderFlag == OrdFlag.New)
                        onNewOrder(order);

                }
                catch (Exception ex)
                {
                    //exception occured
                    log.Debug(ex.Message);
                }

            }
            // Reached once the document has loaded and contains at least one gen_ref_id, however
            // many of its records were skipped.
            return true;
        }
        /// <summary>
        /// Runs on the watcher's thread and only queues the full path; parsing happens later on a
        /// timer tick. Only Changed and Created are subscribed, and the switch ignores every other
        /// change type.
        /// </summary>
        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            switch (e.ChangeType)
            {
                case WatcherChangeTypes.Changed:
                case WatcherChangeTypes.Created:
                    lock (files)
                        if (!files.Contains(e.FullPath))
                            files.Add(e.FullPath);
                    break;
            }
        }
    }

}
