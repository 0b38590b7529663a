/*
 * Holds the state and signalling for a broker connection worker. Producers queue order messages in
 * inputBuffer and errors in errorList, set one of the cmd_ flags and pulse the monitor on this
 * object; a worker waiting on that monitor wakes and acts on the flags. Order messages are
 * double-buffered: swapBuffers hands the filled input list to the worker as localBuffer and gives
 * back an empty list for new input. Each event is raised one subscriber at a time, and an
 * exception from one is written to the console without stopping the rest. Connection settings come
 * from application settings, with defaults when a numeric key is absent.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Threading;
using log4net;

namespace IBosa
{
    public class BaseTWSConnection
    {
        #region global variables

        /// <summary>
        /// Errors collected from client callbacks until the worker drains them; every access locks
        /// the list itself.
        /// </summary>
        protected readonly LinkedList<ErrorMsg> errorList = new LinkedList<ErrorMsg>();

        /// <summary>
        /// The two lists trade roles in swapBuffers: inputBuffer receives new messages, localBuffer
        /// is the batch the worker is sending.
        /// </summary>
        protected LinkedList<OrderMsg> inputBuffer = new LinkedList<OrderMsg>();
        protected LinkedList<OrderMsg> localBuffer = new LinkedList<OrderMsg>();

        /// <summary>
        /// -1 means no valid order id has arrived from the server yet; the worker sends orders only
        /// once this is 0 or more.
        /// </summary>
        protected int currOrdId = -1;
        /// <summary>
        /// Seconds between reconnect attempts; processConfiguration overwrites it.
        /// </summary>
        protected int reconnectTimeout = 30;


        /// <summary>
        /// Volatile so a flag set on one thread is seen by the worker's wait loop without a lock.
        /// </summary>
        protected volatile bool terminated;

        /// <summary>
        /// Command flags are set by producers and cleared by the worker; set the flag before
        /// pulsing, because the wait loop re-checks the flags and goes back to sleep if none is
        /// set.
        /// </summary>
        protected volatile bool cmd_reconnect;
        protected volatile bool cmd_request_orders;
        protected volatile bool cmd_error;
        protected volatile bool cmd_order;

        #endregion

        #region events

        #region NewConnectivityMessage

        public event NewEventHandler NewConnectivityMessage;

        protected void onNewConnectivityMessage(EventInfo eventInfo)
        {
            if (null != NewConnectivityMessage)
            {
                // Calls each subscriber separately so a handler that throws does not stop later
                // ones; only the exception message is kept, on the console.
                foreach (NewEventHandler subscriber in NewConnectivityMessage.GetInvocationList())
                {
                    try
                    {
                        subscriber(eventInfo);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region NewErrorMessage

        public event NewErrorHandler NewErrorMessage;

        protected void onNewErrorMessage(int ibId, int ErrorCode, EventInfo eventInfo)
        {
            if (null != NewErrorMessage)
            {
                // Same per-subscriber isolation as the connectivity event.
                foreach (NewErrorHandler subscriber in NewErrorMessage.GetInvocationList())
                {
                    try
                    {
                        subscriber(ibId, ErrorCode, eventInfo);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region NewOrderStatus

        public event NewOrderStatusHandler NewOrderStatus;

        protected void onNewOrderStatus(int ibId, String status, int permId, OrderType curr_type, int curr_Amount, double curr_Price)
        {
            if (null != NewOrderStatus)
            {
                // Same per-subscriber isolation as the connectivity event.
                foreach (NewOrderStatusHandler subscriber in NewOrderStatus.GetInvocationList())
                {
                    try
                    {
                        subscriber(ibId, status, permId, curr_type, curr_Amount, curr_Price);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                }
            }
        }
        #endregion

        #region NewExecDetails

        public event NewExecDetailsHandler NewExecDetails;

        protected void onNewExecDetails(int ibId, int shares, double price, string execId)
        {
            if (null != NewExecDetails)
            {
                // Same per-subscriber isolation as the connectivity event.
                foreach (NewExecDetailsHandler subscriber in NewExecDetails.GetInvocationList())
                {
                    try
                    {
                        subscriber(ibId, shares, price, execId);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }
                }
            }
        }
        #endregion

        #endregion

        public void Terminate()
        {
            // Set before pulsing so a woken waiter sees terminated and leaves its loop.
            terminated = true;
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }
        /// <summary>
        /// The flag is set after the append, so an error added while the worker is draining leaves
        /// cmd_error set for another pass.
        /// </summary>
        protected void AddError(ErrorMsg err)
        {
            lock (errorList)
            {
                errorList.AddLast(err);
            }

            cmd_error = true;
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Swaps only when the worker's batch is empty, so unsent messages are never replaced: with
        /// localBuffer empty and inputBuffer holding 3 messages, afterwards localBuffer holds the 3
        /// and inputBuffer is the empty list. Interlocked.Exchange stores the old localBuffer into
        /// inputBuffer and returns the previous inputBuffer.
        /// </summary>
        protected void swapBuffers()
        {
            lock (localBuffer)
            {
                if (localBuffer.Count == 0)
                {
                    localBuffer = Interlocked.Exchange<LinkedList<OrderMsg>>(ref inputBuffer, localBuffer);
                }
            }
        }

        /// <summary>
        /// Messages arriving after Terminate are dropped. Adding does not wake the worker;
        /// ProcessBuffer has to be called for that.
        /// </summary>
        protected void AddOrder(OrderMsg orderMsg)
        {
            if (terminated)
                return;
            lock (inputBuffer)
            {
                inputBuffer.AddLast(orderMsg);
            }
        }

        /// <summary>
        /// Only raises cmd_order and wakes waiters; queued messages stay in inputBuffer until the
        /// worker swaps them over.
        /// </summary>
        protected void ProcessBuffer()
        {
            cmd_order = true;
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }

        #region configuration
        protected string host;
        protected int port;
        protected int clientID;
        protected string accNumber;

        /// <summary>
        /// A missing numeric key makes int.Parse throw ArgumentNullException, which selects the
        /// default: port 7496, clientID 11, reconnectTimeout 30. String keys are taken as returned.
        /// </summary>
        protected void processConfiguration()
        {
            try { host = ConfigurationManager.AppSettings["TWS.host"]; }
            catch (ConfigurationErrorsException) { host = ""; }

            try { port = int.Parse(ConfigurationManager.AppSettings["TWS.port"]); }
            catch (ConfigurationErrorsException) { port = 7496; }
            catch (ArgumentNullException) { port = 7496; }

            try { clientID = int.Parse(ConfigurationManager.AppSettings["TWS.clientID"]); }
            catch (ConfigurationErrorsException) { clientID = 11; }
            catch (ArgumentNullException) { clientID = 11; }

            try { reconnectTimeout = int.Parse(ConfigurationManager.AppSettings["TWS.reconnectTimeout.Seconds"]); }
            catch (ConfigurationErrorsException) { reconnectTimeout = 30; }
            catch (ArgumentNullException) { reconnectTimeout = 30; }

            try { accNumber = ConfigurationManager.AppSettings["TWS.accNumber"]; }
            catch (ConfigurationErrorsException) { accNumber = ""; }
        }
        #endregion

        /// <summary>
        /// One logger named after the declaring type, shared by this class and its subclasses.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
