/*
 * Drives a broker API client on a worker thread. Run connects, then loops waiting on the monitor
 * for the base class's command flags: errors first, then one of reconnect, open-order request or
 * sending queued orders. Client callbacks only log, forward events, record the next order id,
 * queue errors or change the connection state, so their effects reach the worker through flags.
 * Orders go out only once the client is connected, a valid order id is known and the open-order
 * request has finished, which error 135 on id -13 marks. Form updates go to the UI thread through
 * parent.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Krs.Ats.IBNet;
using log4net;
using System.Windows.Forms;
using System.Diagnostics;           //Stopwatch
        
namespace IBosa
{
    public class IBAdapter : BaseTWSConnection
    {
        #region global variables
        /// <summary>
        /// Replaced by a fresh instance after a disconnect, and set to null by Disconnect.
        /// </summary>
        protected IBClient m_client = null;

        private   MainForm   parent;
        /// <summary>
        /// Set when the open-order request completes and cleared on a true-to-false connection
        /// change; order sending waits for it.
        /// </summary>
        private   volatile bool ReceivedRequestsProcessed = false;
        /// <summary>
        /// Last connection state stored by callers; the getter also folds in the client's socket
        /// state.
        /// </summary>
        private   volatile bool _connectedToBroker = false;

        /// <summary>
        /// Counts place and cancel requests sent; incremented atomically.
        /// </summary>
        public long MessageCount = 0;

        public IBAdapter(MainForm parent)
        {
            this.parent = parent;
        }

        public bool ConnectedToBroker
        {
            get
            {
                // True only when a client exists, its socket is connected and the stored flag is
                // true; a dropped socket also resets the stored flag, so a later set to true
                // counts as a new connection.
                _connectedToBroker = (null != m_client) && m_client.Connected && _connectedToBroker;
                return _connectedToBroker;
            }
            set
            {
                // Side effects follow the change: true to false raises Disconnected and clears
                // ReceivedRequestsProcessed, false to true raises Connected and requests open
                // orders. Any set to false also raises cmd_reconnect.
                bool old = _connectedToBroker;
                _connectedToBroker = value;
                // After Terminate the value is stored, but no signal or event follows.
                if (terminated) return;

                if (value==false)
                {
                    // The order id is reset only when the socket itself is down, so a new
                    // NextValidId must arrive before orders resume; an outage with the socket
                    // still up keeps the id.
                    if (!m_client.Connected)
                    {
                        currOrdId = -1;
                    }
                    cmd_reconnect = true;
                    lock (this)  Monitor.PulseAll(this);
                }

                if (old == true && value==false)
                {
                    log.Info("broker is NOT ready to trade !");
                    onNewConnectivityMessage(new EventInfo(EvntType.Disconnected, "Broker is NOT ready to trade !"));
                    ReceivedRequestsProcessed = false;
                }
                else if (old == false)
                {
                    if (value)
                    {
                        log.Info("broker is ready to trade !");
                        onNewConnectivityMessage(new EventInfo(EvntType.Connected, "Broker is ready to trade !"));
                        // The worker runs requestExecutions when it sees this flag.
                        cmd_request_orders = true;              // request all igstrument updates (orders()...)
                        lock (this) Monitor.PulseAll(this);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new client and wires its callbacks; called at start and again before reconnect
        /// attempts.
        /// </summary>
        private void InitializeClient()
        {
            m_client = new IBClient();

            m_client.NextValidId += new EventHandler<NextValidIdEventArgs>(m_client_NextValidId);
            m_client.OpenOrder += new EventHandler<OpenOrderEventArgs>(m_client_OpenOrder);
            m_client.OrderStatus += new EventHandler<OrderStatusEventArgs>(m_client_OrderStatus);
            m_client.ExecDetails += new EventHandler<ExecDetailsEventArgs>(m_client_ExecDetails);
            m_client.Error += new EventHandler<ErrorEventArgs>(m_client_Error);
            m_client.ManagedAccounts += new EventHandler<ManagedAccountsEventArgs>(m_client_ManagedAccounts);
            m_client.ConnectionClosed += new EventHandler<ConnectionClosedEventArgs>(m_client_ConnectionClosed);
        }
        #endregion

        /// <summary>
        /// Blocks the calling thread until Terminate, sleeping and waiting on the monitor; the
        /// finally disconnects however the loop ends.
        /// </summary>
        public void Run()
        {
            InitializeClient();
            processConfiguration();
            string msg;

            msg = string.Format("Connecting to Tws [{0}:{1}], clientID={2}, accNumber='{3}' ...", host, port, clientID, accNumber);
            log.Info(msg) ;
            onNewConnectivityMessage(new EventInfo(EvntType.Message, msg));


            try
            {
                while (!terminated)
                {
                    // Tries to connect on each pass while the socket is down; a failure sets
                    // cmd_reconnect, so the wait below returns at once.
                    if (!m_client.Connected) Connect();

                    WaitForCommand();    // wait until commannds are received

                    if (terminated) break;

                    // Errors are handled before the chain below, so a connectivity error can set
                    // cmd_reconnect and be acted on in the same pass.
                    if (cmd_error) ProcessErrors();

                    // Only one of reconnect, order request or order sending runs per pass; the
                    // others stay flagged, and WaitForCommand returns at once while any flag is
                    // set.
                    if (cmd_reconnect)
                    {
                        // If the socket is still up, for example after error 1100, the flag is
                        // just cleared, and a later 1101 or 1102 sets ConnectedToBroker back to
                        // true.
                        if (!m_client.Connected)
                        {
                            msg = string.Format("start reconnect after {0} sec.", reconnectTimeout);
                            log.Info(msg);
                            onNewConnectivityMessage(new EventInfo(EvntType.Message, msg));

                            InitializeClient();     // it's necessary to reinitialize m_client after disconnect

                            //loop while the time elapses or the connectivity is restored (connect or on("Service is OK")
                            while (!ConnectedToBroker)
                            {
                                if (terminated) break;
                                // With the default of 30 the first attempt comes 30 seconds after
                                // the loss; the loop ends when Connect succeeds and sets
                                // ConnectedToBroker true.
                                Thread.Sleep(reconnectTimeout * 1000);          //reconnect

                                if (!m_client.Connected) Connect();
                            }
                        }
                        // Cleared after the attempt loop ends, either reconnected or terminated.
                        cmd_reconnect = false;
                    }
                    else if (cmd_request_orders)
                    {
                        // Cleared before the request, so a new connection during it can raise the
                        // flag again.
                        cmd_request_orders = false;
                        requestExecutions();
                    }
                    else if (cmd_order && ConnectedToBroker && currOrdId >= 0 && ReceivedRequestsProcessed)
                    {
                        // Reached only when connected, an order id is known and the open-order
                        // request finished; otherwise cmd_order stays set and orders stay queued.
                        swapBuffers();
                        // swapBuffers does nothing while the previous batch is non-empty, so
                        // ProcessOrders then sends that batch.
                        ProcessOrders();
                    }
                }
            }
            finally
            {
                // Errors from disconnecting are swallowed so shutdown completes.
                try { Disconnect(); }
                catch { };
            }
        }

        /// <summary>
        /// Waits on this object's monitor until any flag is set or Terminate is called; each wakeup
        /// re-checks the flags. An interrupt ends the wait early without error.
        /// </summary>
        private void WaitForCommand()
        {
            try
            {
                lock (this)
                {
                    while (!terminated && !cmd_reconnect && !cmd_error && !cmd_order && !cmd_request_orders)
                    {
                        Monitor.Wait(this);
                    }
                }
            }
            catch (ThreadInterruptedException) { }
            return;
        }

        /// <summary>
        /// On success sets ConnectedToBroker, which raises Connected and requests open orders; on
        /// failure or an exception only sets cmd_reconnect, so Run's reconnect path retries.
        /// </summary>
        private void Connect()
        {
            try
            {
                m_client.Connect(host, port, clientID);
                if (m_client.Connected)
                {
                    String msg = String.Format("Connected to Tws server version {0} at {1}", m_client.ServerVersion, m_client.TwsConnectionTime);
                    log.Info(msg);
                    onNewConnectivityMessage(new EventInfo(EvntType.Message, msg));

                    ConnectedToBroker = true;

                    m_client.SetServerLogLevel(LogLevel.Information);
                }
                else
                {
                    log.Debug("Error connecting to Tws");
                    cmd_reconnect = true;
                }
            }
            catch
            {
                log.Debug("Error connecting to Tws !");
                cmd_reconnect = true;
            }
        }


        /// <summary>
        /// Requests the disconnect, then polls every 10 ms until the client reports it is closed
        /// before dropping the reference.
        /// </summary>
        private void Disconnect()
        {
            if (m_client != null && m_client.Connected)
            {
                log.Info("Disonnecting from TWS server....");
                m_client.Disconnect();          //call asynchronous disconnect.
            }
            while (m_client != null && m_client.Connected)
            {
                try   { Thread.Sleep(10); }
                catch { }
            }
            m_client = null;
            log.Info("Disonnected from TWS server.");
        }

        //request all open orders
        private void requestExecutions()
        {
            // remove all orders in the queue before requesting execution
            log.Info("Request executions and all open orders.");
            // RequestOrdersEnd is sent later by ProcessErrors, when error 135 for id -13 arrives.
            parent.UpdateOrder(ReportCmd.RequestOrdersBegin, null);

            DateTime time = DateTime.Now;

            // Waits about one second in 5 ms steps, ending early on Terminate.
            while (time.AddSeconds(1) > DateTime.Now)     //wait 1 second to process all waiting events generated by Keeper_Form_Clear
            {
                if (terminated) break;
                Thread.Sleep(5);
            }

            ExecutionFilter filter = new ExecutionFilter();
            // Limits executions to this client's id.
            filter.ClientId = clientID;

            m_client.RequestExecutions(clientID, filter);       // request pending executions
            m_client.RequestAllOpenOrders();                    // requet pending orders
            // ProcessErrors treats error 135 on id -13 as the end of this request and only then
            // allows orders to be sent.
            m_client.CancelOrder(-13);              // SPECIAL ID TO OBTAIN ALL ORDERS, ERROR ID IS -13 to identity QUERY DONE !!!!
        }

        #region public definitions 
        /// <summary>
        /// These methods only queue a message; call processBuffer to have the worker send it.
        /// </summary>
        public void placeOrder(OrderInfo order)
        {
            AddOrder(new OrderMsg(OrderStatus.New, order));
        }

        public void cancelOrder(OrderInfo order)
        {
            AddOrder(new OrderMsg(OrderStatus.Canceled, order));
        }

        public void modifyOrder(OrderInfo order)
        {
            // Modification uses the Submitted status as its marker; ProcessOrders sends the
            // modified order under the existing id.
            AddOrder(new OrderMsg(OrderStatus.Submitted, order));
        }

        public void processBuffer()
        {
            ProcessBuffer();
        }
        #endregion

        #region TWS server event handlers
        // called on connect OR loss of connection.
        private void m_client_NextValidId(object sender, NextValidIdEventArgs e)
        {
            log.Info("set next valid ibID=" + e.OrderId);

            // Keeps the larger id so ids already handed out are not reused: with currOrdId 10 and
            // e.OrderId 7, nothing changes.
            if (e.OrderId > currOrdId)
            {
                Interlocked.Exchange(ref currOrdId, e.OrderId);
            }
        }
        private void m_client_OpenOrder(object sender, OpenOrderEventArgs e)
        {
            log.Debug(String.Format("ibID={0} State={1} permId={2} auxPrice={3} lmtPrice={4} Amount={5} Type={6}_{7}",
                    e.OrderId, e.OrderState.Status, e.Order.PermId, e.Order.AuxPrice, e.Order.LimitPrice,
                    e.Order.TotalQuantity, e.Order.Action, e.Order.OrderType));
        }

        private void m_client_OrderStatus(object sender, OrderStatusEventArgs e)
        {
            log.Debug("ibID=" + e.OrderId + ", status: " + e.Status
                          + ", filled: " + e.Filled + ", remaining: " + e.Remaining + ", avgFillPrice: " + e.AverageFillPrice
                          + ", permId: " + e.PermId + ", parentId: " + e.ParentId
                          + ", lastFillPrice: " + e.LastFillPrice + ", clientId: " + e.ClientId + ", whyHeld: " + e.WhyHeld);

            // Passes the filled quantity as the amount and the last fill price as the price; the
            // type argument is the fixed value BuyMarket.
            this.onNewOrderStatus(e.OrderId, e.Status.ToString(), e.PermId, OrderType.BuyMarket, e.Filled, (double)e.LastFillPrice);
        }

        private void m_client_ExecDetails(object sender, ExecDetailsEventArgs e)
        {
            log.Debug(string.Format(
                "ibId={0} (orderId={1}), Shares={2}, acctNumber={3}, execId={4}, Price={5}",
                        e.RequestId,
                        e.Execution.OrderId,
                        e.Execution.Shares,
                        e.Execution.AccountNumber,
                        e.Execution.ExecutionId,
                        e.Execution.Price));


            // Executions with zero shares are logged but not forwarded.
            if (e.Execution.Shares > 0)
            {
                this.onNewExecDetails(e.Execution.OrderId, e.Execution.Shares, e.Execution.Price, e.Execution.ExecutionId);
            }
        }

        private void m_client_Error(object sender, ErrorEventArgs e)
        {
            // Negative ids other than -13 are logged without the id.
            if (e.TickerId < 0 && e.TickerId != -13)
                log.Error("errorCode: " + e.ErrorCode + " , errorMsg: " + e.ErrorMsg);
            else
                log.Error("id: " + e.TickerId + ", errorCode: " + e.ErrorCode + ", errorMsg: " + e.ErrorMsg);

            // Queued here and handled on the worker thread by ProcessErrors.
            AddError(new ErrorMsg(e.TickerId, (int)e.ErrorCode, e.ErrorMsg));
        }

        private void m_client_ManagedAccounts(object sender, ManagedAccountsEventArgs e)
        {
            log.Info(e.AccountsList);
        }

        private void m_client_ConnectionClosed(object sender, ConnectionClosedEventArgs e)
        {
            // Setting false raises cmd_reconnect and, if it was connected, the Disconnected event.
            ConnectedToBroker = false;
        }

        private void ProcessErrors()
        {
            //important errors 
            //  1101 Connectivity between IB and TWS has been restored - data lost.
            //  1102 Connectivity between IB and TWS has been restored - data maintained.
            //  2103 Market data farm connection connection is broken: ?
            //errors 
            // 1102 Connectivity between IB and TWS has been restored
            // 2104 Market data farm connection connection is OK: da led
            // 1100 Connectivity between IB and TWS has been lost
            lock (errorList)
            {
                // Cleared under the lock before draining; an error added during the drain waits
                // for the lock and sets the flag again afterwards.
                cmd_error = false;
                foreach (ErrorMsg err in errorList)
                {
                    switch (err.errorCode)
                    {
                        case 135:
                            // Id -13 matches the cancel sent by requestExecutions, so 135 here
                            // ends the open-order request instead of being reported as an error.
                            if (err.id == -13)
                            {
                                //3.10 Fall 2012 update:  When there is an inquery on open orders
                                // the execDetails message is no longer triggered from the messages
                                // section on ProcessMsgs() Instead a msg_id of -13 is present
                                // with textual message of error code 135.

                                log.Info("Request executions and all open orders finished.");
                                parent.UpdateOrder(ReportCmd.RequestOrdersEnd, null);

                                //order pending collected wait 1 second to complete cycle and ProcessOrders()
                                DateTime time = DateTime.Now;
                                while (time.AddSeconds(1) > DateTime.Now)        //wait 1 second the course of ProcessOrders()
                                {
                                    if (terminated) break;
                                    Thread.Sleep(5);
                                }

                                // Only now may ProcessOrders run, after the form got
                                // RequestOrdersEnd and the one-second pause.
                                ReceivedRequestsProcessed = true;
                            }
                            else
                            {
                                onNewErrorMessage(err.id, err.errorCode, new EventInfo(EvntType.Error, err.errorMsg));
                            }
                            break;

                        case 502:   //Couldn't connect to TWS.  Confirm that "Enable ActiveX and Socket EClients" is enabled on the TWS "Configure->API" menu.
                        case 504:   //NotConnected
                            onNewConnectivityMessage(new EventInfo(EvntType.Error, err.errorMsg));
                            // Dropping the connection state sets cmd_reconnect, which Run handles
                            // after ProcessErrors returns.
                            ConnectedToBroker = false;
                            break;

                        case 1100:  //Connectivity between IB and TWS has been lost
                            onNewConnectivityMessage(new EventInfo(EvntType.Message, err.errorMsg));
                            ConnectedToBroker = false;
                            break;

                        case 1101:  //Connectivity between IB and TWS has been restored - data lost.
                        case 1102:  //Connectivity between IB and TWS has been restored - data maintained.
                            onNewConnectivityMessage(new EventInfo(EvntType.Message, err.errorMsg));
                            // If the state was false, this raises Connected and starts a new
                            // open-order request.
                            ConnectedToBroker = true;
                            break;


                        default:
                            onNewErrorMessage(err.id, err.errorCode, new EventInfo(EvntType.Error, err.errorMsg));
                            break;
                    }
                }
                // Each queued error is handled once, then the list is emptied while still locked.
                errorList.Clear();
            }
        }

        #endregion

        #region thread IBAdapter methods
        /// <summary>
        /// Sends each message in localBuffer through the client, collects the form updates and
        /// applies them in a single Invoke afterwards. Holds the localBuffer lock throughout, so
        /// swapBuffers waits until the batch is sent and cleared.
        /// </summary>
        private void ProcessOrders()
        {
            lock (localBuffer)
            {
                cmd_order = false;
                //handle buffer

                List<double> tl = new List<double>();
                Stopwatch sw = new Stopwatch();
                sw.Start();

                double stTime = 0;

                List<KeyValuePair<ReportCmd, OrderInfo>> updateList = new List<KeyValuePair<ReportCmd, OrderInfo>>();

                foreach (OrderMsg ordr in localBuffer)
                {
                    switch (ordr.status)
                    {
                        case OrderStatus.New:
                            // Skips the message if the order has already moved past New, so an
                            // order is not placed twice.
                            if (ordr.order.Status != OrderStatus.New) continue;

                            tl.Clear();
                            stTime = sw.ElapsedMilliseconds; tl.Add(sw.ElapsedMilliseconds - stTime);

                            // > 1. Set the orderID
                            // Taken atomically, as NextValidId may set the id on the client's thread.
                            ordr.order.OrderID = Interlocked.Increment(ref currOrdId) - 1;
                            tl.Add(sw.ElapsedMilliseconds - stTime);

                            // set AccNumber
                            if (ordr.order.Account == null || ordr.order.Account.Equals(""))
                            {
                                // A null or empty account falls back to the configured
                                // TWS.accNumber.
                                ordr.order.Account = accNumber;
                            }

                            // UpdateOrder make here to prevent delays beacuse of tasks in the UI main thread
                            updateList.Add(new KeyValuePair<ReportCmd, OrderInfo>(ReportCmd.PlaceOrder, ordr.order));
                            tl.Add(sw.ElapsedMilliseconds - stTime);

                            // Sent with the id just assigned; the form hears of it after the batch
                            // through updateList.
                            m_client.PlaceOrder(ordr.order.OrderID, ordr.order.contract, ordr.order.order);
                            Interlocked.Increment(ref MessageCount);
                            tl.Add(sw.ElapsedMilliseconds - stTime);

                            log.Info(String.Format(
                                "Order placed (IBid={6}, GenRefID={0}, Symbol={1}, OrderType={2}, Amount={3}, Price={4}, Tif={5})",
                                ordr.order.GenRefID, ordr.order.Symbol, ordr.order.Type, ordr.order.Amount, ordr.order.Price, ordr.order.Tif, ordr.order.OrderID));
                            break;

                        case OrderStatus.Canceled:
                            // Uses the id assigned when the order was placed; no form update is
                            // queued for a cancel.
                            m_client.CancelOrder(ordr.order.OrderID);   // ibID are obtained in order by Tws current ibID
                            Interlocked.Increment(ref MessageCount);
                            break;

                        case OrderStatus.Submitted:
                            // Reuses the order's existing id instead of drawing a new one from
                            // currOrdId.
                            Krs.Ats.IBNet.Order modifiedOrder = ordr.order.getModifiedOrder();
                            OrderType curr_type = OrderInfo.GetOrderType(modifiedOrder);

                            updateList.Add(new KeyValuePair<ReportCmd, OrderInfo>(ReportCmd.ModifyOrder, ordr.order));

                            m_client.PlaceOrder(ordr.order.OrderID, ordr.order.contract, modifiedOrder);
                            Interlocked.Increment(ref MessageCount);

                            int curr_Amount = modifiedOrder.TotalQuantity;

                            log.Info(String.Format(
                                "Modify order placed (GenRefID={0}, Symbol={1}, OrderType={2}, Amount={3}, Price={4:####0.00###})",
                                ordr.order.GenRefID, ordr.order.Symbol, curr_type, curr_Amount, ordr.order.modify_price));
                            break;
                        default: ;
                            break;
                    }
                } //end foreach

                // Cleared so the next swapBuffers can hand over newly queued messages.
                localBuffer.Clear();   

                //update order book after IBapi m_client issued (to prevent delays.)
                parent.Invoke((MethodInvoker)delegate()
                {
                    // Runs on the UI thread; Invoke blocks the worker, which still holds the lock,
                    // until every update is applied.
                    foreach (KeyValuePair<ReportCmd, OrderInfo> ordKVP in updateList)
                    {
                        parent.UpdateOrder(ordKVP.Key, ordKVP.Value);
                    }
                });
            }   //end lock
        }       // end ProcessOrders
        #endregion
    }
}
