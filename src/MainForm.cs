/*
 * Runs an order-routing window. Orders come from a folder watcher and a message-queue watcher, are
 * recorded in the persisted allOrders list, and are handed to ibAdapter to send. The adapter's
 * status, execution, error and connectivity callbacks then update those orders and the message
 * lists. Handlers that can be called from worker threads first re-enter themselves on the UI
 * thread through Invoke, so the lists and grids are changed from that thread. Changes to allOrders
 * are copied into a DataTable that feeds the filterable orders grid and set a dirty flag; a save
 * thread polls that flag and writes the list to disk. Load starts five worker threads, and
 * FormClosed tells the workers to stop and waits for four of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;

using log4net;
using System.Configuration;


namespace IBosa
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Logger named after the declaring type, found through reflection so the line reads the
        /// same in any class.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Sits between dtable and dgAllOrders. SetFilter writes its Filter string, and its Current
        /// item is the selected DataRowView.
        /// </summary>
        private readonly BindingSource bs = new BindingSource();
        /// <summary>
        /// Copy of allOrders for the orders grid. InitAllOrders builds its columns and keys it on
        /// GenRefID. Row positions are expected to match list positions, because selection and
        /// deletion map one to the other by index.
        /// </summary>
        private readonly DataTable dtable = new DataTable();
        /// <summary>
        /// Watches the application folder for order files. Load configures and starts it, and
        /// FormClosed stops it before anything else.
        /// </summary>
        private readonly FileOrdersWatcher fow = new FileOrdersWatcher();
        /// <summary>
        /// Written by AllOrdersChanged on the UI thread and read and cleared by saveOrdersLoop on
        /// its own thread. It is volatile so that the loop sees each write.
        /// </summary>
        private volatile bool orderDataDirty = false; 
        /// <summary>
        /// Bound to dgConnectivity. New items are inserted at index 0, so the oldest item is last,
        /// which ClearHistoryConnectivityMessages relies on.
        /// </summary>
        readonly BindingList<EventInfo> allConnectivityMessages = new BindingList<EventInfo>();
        /// <summary>
        /// Bound to dgAllMessages, with the newest item at index 0. Writers lock on the list itself
        /// before inserting or removing.
        /// </summary>
        readonly BindingList<EventInfo> allMessages = new BindingList<EventInfo>();
        /// <summary>
        /// Message-count samples. Only UpdateStats reads or writes this list, on the stats thread.
        /// </summary>
        LinkedList<StatsTuple> statList = new LinkedList<StatsTuple>();

        /// <summary>
        /// Age in hours after which the ClearLists command drops messages and finished orders. It
        /// is read from configuration, with 24 as the default.
        /// </summary>
        int HoursKeepHistory;
        /// <summary>
        /// Polling period in milliseconds handed to fow. The default is 200.
        /// </summary>
        int CheckFilesInterval;
        /// <summary>
        /// Queue path for msmqow. It falls back to a fixed private queue when the setting is
        /// absent.
        /// </summary>
        string MSMQPath;
        /// <summary>
        /// Set by FormClosed; saveOrdersLoop exits on its next pass after seeing it.
        /// </summary>
        bool terminated = false;

        /// <summary>
        /// Created in Load from MSMQPath. Its events share handlers with fow.
        /// </summary>
        MSMQOrdersWatcher msmqow;
        /// <summary>
        /// Left as a foreground thread. FormClosed asks msmqow to terminate and then joins this
        /// thread.
        /// </summary>
        Thread msmqowThread;

        /// <summary>
        /// Built in the constructor with a reference to this form. Its Run method executes on
        /// bw_ibAdapter.
        /// </summary>
        private readonly IBAdapter ibAdapter;
        protected Thread bw_ibAdapter;

        /// <summary>
        /// Also holds a reference to this form. Status and error events are copied to it through
        /// AddErrorMessage when it is not null.
        /// </summary>
        private readonly MiscUtils miscUtils;
        protected Thread bw_miscUtils;

        /// <summary>
        /// Runs saveOrdersLoop.
        /// </summary>
        protected Thread saveOrdersThread;
        /// <summary>
        /// Runs UpdateStats, which loops forever; the thread is marked background so that it does
        /// not keep the process alive.
        /// </summary>
        protected Thread statsThread;

        /// <summary>
        /// The order book. It is loaded from disk in the constructor and saved by the save loop.
        /// Code that iterates or adds takes a lock on the list object.
        /// </summary>
        readonly OrdersList allOrders;

        /// <summary>
        /// The helper objects are created before InitializeComponent. Then the saved orders are
        /// loaded from allOrders.szd, relative to the current directory, and setUnsynchronized is
        /// called on them, as it is again when the adapter reports RequestOrdersBegin.
        /// </summary>
        public MainForm()
        {
            miscUtils = new MiscUtils(this);
            ibAdapter = new IBAdapter(this);

            InitializeComponent();

            allOrders = OrdersList.LoadFromFile(@".\allOrders.szd");
            allOrders.setUnsynchronized();
        }

        /// <summary>
        /// Every 100 ms this samples ibAdapter.MessageCount and derives a rate over the most recent
        /// second. It shows that rate and the highest rate seen in roughly the last minute on
        /// lblMsgPerSec.
        /// </summary>
        private void UpdateStats()
        {
            while (true)
            {
                DateTime current = DateTime.UtcNow;

                StatsTuple nStat = new StatsTuple();
                nStat.MessageCount = ibAdapter.MessageCount;
                nStat.TimeStamp = current;
                // The next loop drops the oldest samples while more than two remain and the oldest
                // is over 60 seconds older than the newest. At 10 samples a second the list
                // therefore holds about 600 entries.
                statList.AddLast(nStat);

                while (statList.Count > 2 && statList.Last.Value.TimeStamp.Subtract(statList.First.Value.TimeStamp).TotalSeconds > 60) statList.RemoveFirst();

                double maxMsgPerSec = 0;

                StatsTuple pStat = null;
                // Walks back from the sample before the new one. The new sample's MsgPerSec is
                // still unset at this point, so it is kept out of the loop.
                for (LinkedListNode<StatsTuple> node = statList.Last.Previous; node != null; node = node.Previous)
                {
                    // Nodes are visited newest to oldest, so pStat ends up as the oldest sample
                    // taken less than a second ago. That gives the widest window under one second.
                    if (current.Subtract(node.Value.TimeStamp).TotalSeconds < 1) pStat = node.Value;
                    if (node.Value.MsgPerSec > maxMsgPerSec) maxMsgPerSec = node.Value.MsgPerSec;
                }

                // On the first pass no earlier sample exists. The new sample then gets no computed
                // rate and keeps the value it was created with.
                if (pStat != null && current.Subtract(pStat.TimeStamp).TotalSeconds > 0)
                {
                    double tDelta = current.Subtract(pStat.TimeStamp).TotalSeconds;
                    long mDelta = nStat.MessageCount - pStat.MessageCount;
                    // A long divided by a double gives a double. For example, 1500 messages now
                    // and 1000 messages 0.9 s earlier give 500 / 0.9 = 555.56 Msg/Sec.
                    nStat.MsgPerSec = mDelta / tDelta;
                }

                // Includes the sample just computed, which the loop above skipped.
                maxMsgPerSec = Math.Max(nStat.MsgPerSec, maxMsgPerSec);

                try
                {
                    // Invoke blocks until the UI thread has updated the label. Once the form's
                    // handle is gone, for example during shutdown, Invoke throws; the empty catch
                    // lets the loop carry on.
                    this.Invoke(new MethodInvoker(() =>
                                                  {
                                                      this.lblMsgPerSec.Text = string.Format(@"{0:f2} Msg/Sec Max: {1:f2} Msg/Sec", nStat.MsgPerSec, maxMsgPerSec);
                                                  }));
                }
                catch (Exception)
                {
                }

                // Sets the sampling period, which the one-second window and the 60-second trim
                // above are measured against.
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Wires the form together in a fixed order: configuration is read first, then the grids
        /// are bound, then events are subscribed, and worker threads are queued to start last.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The property grid's inner view is taken as whatever child lies at point (40,40).
            // MyFilter is then registered as an application message filter with that view's window
            // handle.
            Control pgView = pgAllOrders.GetChildAtPoint(new Point(40, 40));
            // Under Mono that child is a border control that holds the view.
            if (pgView.GetType().Name == "BorderHelperControl") pgView = pgView.Controls[0];
            Application.AddMessageFilter(new MyFilter() { hwnd = pgView.Handle });

            // Must run before the watchers are set up, because fow and msmqow read
            // CheckFilesInterval and MSMQPath.
            processConfiguration();

            // Under Mono, DataGridView raises no RowsAdded for the rows of a bound list.
            if (Type.GetType("Mono.Runtime") != null) foreach (DataGridView grid in new DataGridView[] { dgEvents, dgConnectivity, dgAllMessages }) grid.DataBindingComplete += grid_DataBindingComplete;

            // The grids are bound before any adapter or watcher event can insert into their lists.
            InitAllOrders();
            InitConnectivity();
            InitAllMessages();

            // Each of these handlers checks InvokeRequired and re-enters on the UI thread when
            // raised from the adapter thread.
            ibAdapter.NewConnectivityMessage += ibAdapter_NewConnectivityMessage;
            ibAdapter.NewErrorMessage += ibAdapter_NewErrorMessage;
            ibAdapter.NewOrderStatus += ibAdapter_NewOrderStatus;
            ibAdapter.NewExecDetails += ibAdapter_NewExecDetails;

            // Subscribed after InitAllOrders has copied the loaded orders into dtable, so only
            // later changes reach AllOrdersChanged.
            allOrders.ListChanged += AllOrdersChanged;


            //Setup FileOrdersWatcher
            fow.PathToWatch = AppDomain.CurrentDomain.BaseDirectory;
            // Processed files are moved to a folder relative to the current directory, while the
            // folder being watched is the application base directory.
            fow.PathToProcessed = @".\processed\";
            // Passed in milliseconds; processConfiguration supplies 200 when the setting is
            // missing or bad.
            fow.CheckForFilesInterval = CheckFilesInterval;
            fow.NewOrder += OnNewOrder;
            fow.CancelOrder += OnCancelingOrder;
            fow.ModifyOrder += OnModifyOrder;
            // After each parsed file OnFileParsed calls ibAdapter.processBuffer, so orders read
            // from one file are flushed together.
            fow.NewFileParsed += OnFileParsed;
            // Unlike the threads below, the folder watch starts at once, inside Load.
            fow.StartWatch();

            // msmqow is created with the path resolved from configuration. Its events feed the
            // same handlers as fow, so orders from both sources go through one path.
            msmqow = new MSMQOrdersWatcher(MSMQPath);
            msmqow.PathToProcessed = @".\processed\";
            msmqow.NewOrder += OnNewOrder;
            msmqow.CancelOrder += OnCancelingOrder;
            msmqow.ModifyOrder += OnModifyOrder;
            // A queue message is treated like a parsed file and also triggers processBuffer.
            msmqow.NewMessage += OnFileParsed;
            msmqowThread = new Thread(msmqow.Run);
            // The threads that call into the form start once Load has returned: under Mono,
            // InvokeRequired is false on other threads until then.
            BeginInvoke(new MethodInvoker(msmqowThread.Start));

            //Setup IBAdapter
            bw_ibAdapter = new Thread(ibAdapter.Run);
            // Background, so this thread alone does not hold the process open.
            bw_ibAdapter.IsBackground = true;
            bw_ibAdapter.Name = @"Ib Adapter Thread";
            // BeginInvoke queues the Start call to run on the UI thread after Load has returned.
            BeginInvoke(new MethodInvoker(bw_ibAdapter.Start));

            // A second, direct subscriber. miscUtils gets connectivity messages on whatever thread
            // raises the event, without the form's marshalling, and it also gets them through
            // ibAdapter_NewConnectivityMessage.
            ibAdapter.NewConnectivityMessage += miscUtils.NewConnectivityMessage;

            //Setup MiscUtils
            bw_miscUtils = new Thread(miscUtils.Run);
            bw_miscUtils.IsBackground = true;
            bw_miscUtils.Name = @"Misc Utils Thread";
            BeginInvoke(new MethodInvoker(bw_miscUtils.Start));

            // The save loop calls Invoke, so it is started through the same deferred path as the
            // others.
            saveOrdersThread = new Thread(saveOrdersLoop);
            saveOrdersThread.IsBackground = true;
            saveOrdersThread.Name = @"Save Orders Thread";
            BeginInvoke(new MethodInvoker(saveOrdersThread.Start));

            statsThread = new Thread(UpdateStats);
            statsThread.IsBackground = true;
            statsThread.Name = @"Update Stats Thread";
            BeginInvoke(new MethodInvoker(statsThread.Start));

            // Replaces the designer's "G" format on the time columns with day-first, millisecond
            // timestamps. Column 1 of dgAllOrders is LastEventTime.
            dgAllMessages.Columns[0].DefaultCellStyle.Format = @"dd'/'MM'/'yyyy HH:mm:ss.fff";
            dgEvents.Columns[0].DefaultCellStyle.Format = @"dd'/'MM'/'yyyy HH:mm:ss.fff";
            dgAllOrders.Columns[1].DefaultCellStyle.Format = @"dd'/'MM'/'yyyy HH:mm:ss.fff";
        }

        /// <summary>
        /// Runs a report command on the UI thread. When called from another thread it blocks in
        /// Invoke until the UI thread has handled the command.
        /// </summary>
        public void UpdateMiscUtils(ReportCmd cmd)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateMiscUtilsDelegate(UpdateMiscUtils), cmd);
                return;
            }
            switch (cmd)
            {
                case ReportCmd.ClearLists:
                    // Trims orders, then all messages, then connectivity messages. Each one uses
                    // the configured HoursKeepHistory.
                    ClearHistoryAllOrders(HoursKeepHistory);
                    ClearHistoryAllMessages(HoursKeepHistory);
                    ClearHistoryConnectivityMessages(HoursKeepHistory);
                    break;
                case ReportCmd.SaveAllOrders:
                    // Uses saveToFile, a separate method from the SaveToFile that the save loop
                    // calls, and writes rt_positions.csv in the current directory.
                    allOrders.saveToFile(@"rt_positions.csv");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Applies adapter-side order commands on the UI thread. When called from another thread it
        /// blocks in Invoke until the UI thread has applied the command.
        /// </summary>
        public void UpdateOrder(ReportCmd cmd, OrderInfo order)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new UpdateOrderDelegate(UpdateOrder), cmd, order);
                return;
            }
            switch (cmd)
            {
                case ReportCmd.PlaceOrder:
                    if (order != null)
                    {
                        // TWS may answer before this runs; a status it already gave is not set back.
                        order.setStatus(order.Status > OrderStatus.PendingSubmit ? order.Status : OrderStatus.PendingSubmit, EvntType.Status, "Order is transmitted, waiting for confirmation");
                        // The transmit notice goes to the top of the all-messages list and is
                        // copied to miscUtils.
                        EventInfo error = new EventInfo(EvntType.Status, "Order genRefID=" + order.GenRefID + " is transmitted, waiting for confirmation"); lock (allMessages) allMessages.Insert(0, error); if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, error);
                    }
                    break;
                case ReportCmd.ModifyOrder:
                    if (order != null)
                    {
                        // Only an event is recorded. The status moves when the broker answers.
                        order.AddNewEvent(EvntType.Message, "Modify command is transmitted, waiting for confirmation");
                    }
                    break;
                case ReportCmd.RequestOrdersBegin:
                    // RequestOrdersBegin and RequestOrdersEnd bracket a resync with the broker.
                    // Status and execution handlers clear Unsynchronized on each order they hear
                    // about in between.
                    allOrders.setUnsynchronized();
                    break;
                case ReportCmd.RequestOrdersEnd:
                    // Returns the genRefIDs of orders left unsynchronized after the resync; an
                    // empty string means there were none, and then no message is written.
                    string unsync = allOrders.markUnsynchronized();
                    if (!unsync.Equals(""))
                    {
                        String error_message = @"Orders with genRefIDs=" + unsync + " is with unknown status, we don't receive any status message. Set Canceled.";
                        EventInfo error = new EventInfo(EvntType.Status, error_message); lock (allMessages) allMessages.Insert(0, error); if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, error);
                    }
                    // The lock is held while iterating, because placeOrder runs inside the loop.
                    lock (allOrders)
                    {
                        foreach (OrderInfo iOrder in allOrders)
                        {
                            // Orders still in New status after the resync are sent to the broker.
                            // isGenRefIDExist is checked against the same list that is being
                            // iterated, so none is queued here again: each is already in the
                            // adapter's queue and goes out from there.
                            if (iOrder.Status == OrderStatus.New && allOrders.isGenRefIDExist(iOrder.GenRefID)==false)
                            {
                                //we are have new order that not yet transmited
                                ibAdapter.placeOrder(iOrder);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        #region Grids

        #region View All Orders

        /// <summary>
        /// Builds dtable from the grid's own column definitions, loads every existing order into
        /// it, and rebinds dgAllOrders to bs over dtable in place of the designer's binding source.
        /// </summary>
        private void InitAllOrders()
        {
            // With the grid mode set to None and each column set to NotSet below, the columns keep
            // their widths instead of resizing to all cells whenever rows change.
            dgAllOrders.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            foreach (DataGridViewColumn dgvCol in dgAllOrders.Columns)
            {
                // Each column takes the type of the OrderInfo property named by DataPropertyName.
                // A column whose name matches no property makes GetProperty return null and this
                // line throw.
                dtable.Columns.Add(dgvCol.DataPropertyName, typeof(OrderInfo).GetProperty(dgvCol.DataPropertyName).PropertyType);
                dgvCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
            }

            // Keyed on GenRefID so that UpdateOrderInfoToGrid can Find rows. A second row with the
            // same GenRefID violates the key and throws.
            dtable.PrimaryKey = new DataColumn[] { dtable.Columns["GenRefID"] };

            // The items come in the enum's declaration order, and index 0 is preselected. That
            // raises SelectedIndexChanged, which does nothing while the status filter box is
            // unchecked.
            foreach (var o in Enum.GetValues(typeof(OrderStatus)))
            {
                cbAllOrdersStatuses.Items.Add(o);
            }
            cbAllOrdersStatuses.SelectedIndex = 0;

            // From here on the grid's rows are DataRowView objects over dtable, not OrderInfo
            // objects, which is why the selection handler maps back by index.
            bs.DataSource = dtable;
            dgAllOrders.DataSource = bs;

            // Notifications and constraints are suspended during the bulk load and checked again
            // at EndLoadData, which throws if the key was violated.
            dtable.BeginLoadData();
            lock (allOrders)
            {
                for (int i = 0; i < allOrders.Count; i++)
                {
                    AddOrderInfoToGrid(allOrders, i);
                }
            }
            dtable.EndLoadData();
        }
        
        /// <summary>
        /// Removes orders that are both finished and stale. For example, with Hours at 24, a Filled
        /// order whose last event was 30 hours ago is removed, while a Submitted order of any age
        /// stays.
        /// </summary>
        private void ClearHistoryAllOrders(int Hours)
        {
            lock (allOrders)
            {
                int i = 0;
                // i moves forward only when the order at i is kept, because RemoveAt shifts the
                // next order into position i.
                while (allOrders.Count > 0 && i < allOrders.Count)
                {
                    OrderInfo order = allOrders[i];
                    if (order.LastEventTime.AddHours(Hours) < DateTime.Now
                        && (order.Status == OrderStatus.Canceled || order.Status == OrderStatus.Filled))
                    {
                        allOrders.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            // The row count here is what the grid shows after the current filter. When nothing is
            // visible, the details pane and the events grid are cleared.
            if (dgAllOrders.Rows.Count == 0)
            {
                pgAllOrders.SelectedObject = null;
                dgEvents.DataSource = null;
            }
        }

        #region allOrders to grid operation

        /// <summary>
        /// Appends a row built from the order at order_index. The row is always added at the end of
        /// dtable, whatever the index.
        /// </summary>
        private void AddOrderInfoToGrid(IList<OrderInfo> orders, int order_index)
        {
            OrderInfo order = orders[order_index];
            DataRow drow = dtable.NewRow();
            if (drow != null)
            {
                // The column names here must match the DataPropertyNames that InitAllOrders turned
                // into columns.
                drow.BeginEdit();
                drow["GenRefID"] = order.GenRefID;
                drow["LastEventTime"] = order.LastEventTime;
                drow["Status"] = order.Status;
                drow["Symbol"] = order.Symbol;
                drow["Price"] = order.Price;
                drow["Amount"] = order.Amount;
                drow["SharesFilled"] = order.SharesFilled;
                drow["SharesRemaining"] = order.SharesRemaining;
                drow["algoStrategy"] = order.algoStrategy;
                drow["OrderID"] = order.OrderID;
                drow.EndEdit();
                dtable.Rows.Add(drow);
            }
        }

        /// <summary>
        /// Removes the dtable row at the same position as the order removed from allOrders, then
        /// refreshes the details pane for whatever row is now current.
        /// </summary>
        private void DeleteOrderInfoFromGrid(int order_index)
        {
            dtable.Rows.RemoveAt(order_index);
            dgAllOrders_SelectionChanged(dgAllOrders, null);
        }

        /// <summary>
        /// Finds the row by GenRefID and rewrites its changeable fields. GenRefID and Symbol are
        /// set only when the row is added. If no row has that key, nothing happens.
        /// </summary>
        private void UpdateOrderInfoToGrid(IList<OrderInfo> orders, int order_index)
        {
            OrderInfo order = orders[order_index];
            DataRow drow = dtable.Rows.Find(order.GenRefID);
            if (drow != null)
            {
                drow.BeginEdit();
                drow["LastEventTime"] = order.LastEventTime;
                drow["Status"] = order.Status;
                drow["Price"] = order.Price;
                drow["Amount"] = order.Amount;
                drow["SharesFilled"] = order.SharesFilled;
                drow["SharesRemaining"] = order.SharesRemaining;
                drow["algoStrategy"] = order.algoStrategy;
                drow["OrderID"] = order.OrderID;
                drow.EndEdit();

                // When the changed order is the one on display, the property grid and events grid
                // are pointed at it again so that they show the new values.
                if (pgAllOrders.SelectedObject != null)
                {
                    if (((OrderInfo)pgAllOrders.SelectedObject).GenRefID == order.GenRefID)
                    {
                        // Under Mono the same object set again is not shown anew, so the order is selected again.
                        if (Type.GetType("Mono.Runtime") != null) { pgAllOrders.SelectedObject = null; dgAllOrders_SelectionChanged(dgAllOrders, null); }
                        pgAllOrders.SelectedObject = order;
                        dgEvents.DataSource = order.Events;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies allOrders list changes into dtable on the UI thread. Change types other than add,
        /// delete and change are not copied but still mark the data dirty.
        /// </summary>
        void AllOrdersChanged(object sender, ListChangedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                ListChangedEventHandler editHandler = new ListChangedEventHandler(AllOrdersChanged);
                this.Invoke(editHandler, new object[] { sender, e });
                return;
            }

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:     AddOrderInfoToGrid((OrdersList)sender, e.NewIndex); break;
                case ListChangedType.ItemDeleted:   DeleteOrderInfoFromGrid(e.NewIndex); break;
                case ListChangedType.ItemChanged:   UpdateOrderInfoToGrid((OrdersList)sender, e.NewIndex); break;
            }
            orderDataDirty = true;
        }

        /// <summary>
        /// Polls every 500 ms and writes allOrders whenever it has changed, so a burst of changes
        /// costs at most one save per pass. The save itself runs on the UI thread.
        /// </summary>
        private void saveOrdersLoop()
        {
            while (terminated == false)
            {
                if (orderDataDirty)
                {
                    // The flag is cleared before the save. A change made during or after the save
                    // sets it again, so that change is written on the next pass.
                    orderDataDirty = false;
                    // Invoke blocks this thread until the UI thread has saved. FormClosed pumps
                    // messages while it joins this thread, so the call can still complete during
                    // shutdown.
                    this.Invoke(new MethodInvoker(allOrders_SaveToFile));
                }
                
                Thread.Sleep(500);
            }
        }

        private void allOrders_SaveToFile()
        {
            // Writes to the same file that the constructor loads from.
            allOrders.SaveToFile(@".\allOrders.szd");
        }

        /// <summary>
        /// Shows the current row's order in the property grid with its nested properties expanded,
        /// and binds its events to dgEvents.
        /// </summary>
        private void dgAllOrders_SelectionChanged(object sender, EventArgs e)
        {
            if (bs.Current != null)
            {
                try
                {
                    // A count mismatch means dtable and allOrders are out of step mid-change. The
                    // handler skips that pass rather than index the wrong order.
                    if (dtable.Rows.Count != allOrders.Count) return;

                    DataRowView rowView = (DataRowView)bs.Current;
                    // The index is taken in dtable.Rows, which is unfiltered, not in the grid. So
                    // the mapping to allOrders still holds while a filter hides rows.
                    int index = dtable.Rows.IndexOf(rowView.Row);
                    pgAllOrders.SelectedObject = allOrders[index];

                    // Climbs two levels from the selected item to reach the root. The loop then
                    // expands each item one level below each of the root's children.
                    GridItem root = pgAllOrders.SelectedGridItem.Parent.Parent;
                    for (int i = 0; i < root.GridItems.Count; i++)
                    {
                        for (int j = 0; j < root.GridItems[i].GridItems.Count; j++)
                        {
                            root.GridItems[i].GridItems[j].Expanded = true;
                        }
                    }

                    dgEvents.DataSource = allOrders[index].Events;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds a DataView row filter from the checked boxes and joins the parts with AND. For
        /// example, status and symbol "AB" give "(Status = n) AND (Symbol = 'AB')", where n is the
        /// numeric value of the selected status.
        /// </summary>
        private void SetFilter()
        {
            StringBuilder filter = new StringBuilder(200);
            if (chbAllOrdersStatusesFilter.Checked)
            {
                // The status is written as its numeric value, parsed from the combo box text
                // without regard to case.
                int status = (int)Enum.Parse(typeof(OrderStatus), cbAllOrdersStatuses.Text, true);
                filter.Append(string.Format(@"(Status = {0})", status));
            }
            if (chbAllOrdrersDateFilter.Checked)
            {
                if (filter.Length > 0) filter.Append(@" AND ");
                // Row-filter date literals are written between # signs in month/day/year order,
                // whatever format the grid uses to show dates.
                filter.Append(string.Format(@"(LastEventTime >= #{0:MM'/'dd'/'yyyy HH:mm:ss}#)", dtpAllOrdersDate.Value));
            }
            if (chbAllOrdersSymbolFilter.Checked)
            {
                if (filter.Length > 0) filter.Append(@" AND ");
                // Single quotes are doubled so that the symbol stays one string literal. A symbol
                // typed as A'B becomes 'A''B'.
                filter.Append(string.Format(@"(Symbol = '{0}')", eAllOrdersSymbol.Text.Replace("'", "''")));
            }
            // Callers run this only when at least one box is checked, so a non-empty filter is
            // expected here.
            if (filter.Length > 0)
            {
                bs.Filter = filter.ToString();
            }

            if (dgAllOrders.Rows.Count == 0)
            {
                pgAllOrders.SelectedObject = null;
                dgEvents.DataSource = null;
            }
        }

        /// <summary>
        /// Shared by all three filter check boxes. It rebuilds the filter while any box is checked
        /// and removes it once none is.
        /// </summary>
        private void cbAllOrdrersFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (chbAllOrdersStatusesFilter.Checked || chbAllOrdrersDateFilter.Checked || chbAllOrdersSymbolFilter.Checked)
            {
                SetFilter();
            }
            else
            {
                bs.RemoveFilter();
            }
        }

        /// <summary>
        /// Each input below re-filters only while its own box is checked. Otherwise the change
        /// waits until its box is checked again.
        /// </summary>
        private void dateTimePicker1_ValueChanged(object sender, EventArgs e)
        {
            if (chbAllOrdrersDateFilter.Checked) SetFilter();
        }

        private void cbAllOrders_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (chbAllOrdersStatusesFilter.Checked) SetFilter();
        }

        private void eAllOrdersSymbol_TextChanged(object sender, EventArgs e)
        {
            if (chbAllOrdersSymbolFilter.Checked) SetFilter();
        }

        #endregion

        #region Connectivity

        /// <summary>
        /// Replaces the designer's binding source on this grid with the connectivity list.
        /// </summary>
        private void InitConnectivity()
        {
            dgConnectivity.DataSource = this.allConnectivityMessages;
        }

        /// <summary>
        /// The list is newest first, so this trims from the end and stops at the first message
        /// young enough to keep. For example, with Hours 24 and ages of 2, 26 and 30 hours at
        /// indexes 0 to 2, the 30- and 26-hour messages go and the loop stops.
        /// </summary>
        private void ClearHistoryConnectivityMessages(Int32 Hours)
        {
            lock (allConnectivityMessages)
                for (int i = this.allConnectivityMessages.Count - 1; i >= 0; i = this.allConnectivityMessages.Count - 1)
                {
                    if (allConnectivityMessages[i].EventTime.AddHours(Hours) < DateTime.Now)
                    {
                        allConnectivityMessages.RemoveAt(i);
                    }
                    else
                    {
                        break;
                    }
                }
        }

        #endregion

        #region New, Modify, Cancel orders

        /// <summary>
        /// Adds the order unless its genRefID is already known. It returns true for a duplicate, so
        /// the caller sends the order only when the result is false.
        /// </summary>
        private bool AllOrders_NewOrder(OrderInfo order)
        {
            log.Info(@"Received new order command for genRefID=" + order.GenRefID);

            bool duplicateGenRefID = false;
            if (allOrders.isGenRefIDExist(order.GenRefID) == false)
            {
                order.AddNewEvent(EvntType.Message, "Received command for new order");
                lock (allOrders) { allOrders.Add(order); }
            }
            else
            {
                log.Error(String.Format(@"Order with genRefID={0} already exist.", order.GenRefID));
                duplicateGenRefID = true;
            }
            return duplicateGenRefID;
        }

        /// <summary>
        /// An unknown genRefID is ignored. A New order, not yet sent, is cancelled locally without
        /// contacting the broker. Other orders go to the broker.
        /// </summary>
        private void AllOrders_CancelOrder(long genRefID)
        {
            OrderInfo oi = allOrders.getInfoByGenRefID(genRefID);
            if (oi != null)
            {
                if (oi.Status == OrderStatus.New)   //Order not transmitted yet
                {
                    String msg = String.Format(@"genRefID={0} is not transmitted, force set Canceled status.", genRefID);
                    log.Info(msg);

                    oi.setStatus(OrderStatus.Canceled, EvntType.Status, @"Received cancel command, order is cancelled");
                    EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                    lock (allMessages) allMessages.Insert(0, eventInfo);
                    if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
                }
                else
                {
                    String msg = String.Format(@"Received cancel command for ibID={0}, genRefID={1}", oi.OrderID, oi.GenRefID);
                    log.Info(msg);

                    // Relies on the numeric order of OrderStatus: any status declared before
                    // Canceled is treated as still cancellable.
                    if (  oi.Status < OrderStatus.Canceled 
                       )
                    {
                        oi.setStatus(OrderStatus.PendingCancel, EvntType.Status, @"Received cancel command, sending a request to IB system");
                        ibAdapter.cancelOrder(oi);

                        EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                        lock (allMessages) allMessages.Insert(0, eventInfo);
                        if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
                    }
                    else if (oi.Status == OrderStatus.Canceled)
                    {
                        log.Info(@"Order with genRefID=" + oi.GenRefID + " is already cancelled.");
                    }
                    else if (oi.Status == OrderStatus.Filled)
                    {
                        log.Info(@"Order with genRefID=" + oi.GenRefID + " is Filled. Can't cancel this order.");
                    }
                }
            }
        }

        /// <summary>
        /// Handles a modify command according to the order's status. An order not yet sent is
        /// changed in place. A live order is either modified at the broker or cancelled and then
        /// replaced. Pending-cancel, cancelled and fully filled orders only log the request.
        /// Statuses with no case here, such as NA, leave the command without any event.
        /// </summary>
        private void AllOrders_ModifyOrder(long genRefID, int Amount, double Price, OrderType ot)
        {
            OrderInfo oi = allOrders.getInfoByGenRefID(genRefID);
            if (oi!=null)
            { 
                switch(oi.Status)
                {
                case OrderStatus.New:
                {
                    log.Info(@"Received modify command for genRefID=" + oi.GenRefID);
                    // The price format keeps two to five decimals: 12.5 prints as 12.50 and
                    // 12.34567 prints as 12.34567.
                    oi.AddNewEvent(EvntType.Message, string.Format(@"Received modify command - {0} {1} @ {2:####0.00###}", ot, Amount, Price));

                    oi.AddNewEvent(EvntType.Message, "Modify accepted");

                    oi.prepareModify(Amount, Price, ot);
                    // Not sent yet, so the staged values are applied at once instead of waiting
                    // for a broker status.
                    oi.applyModify();
                }
                break;

                case OrderStatus.PendingSubmit:
                case OrderStatus.PreSubmitted:
                case OrderStatus.Submitted:
                {
                    log.Info(@"Received modify command for ibID=" + oi.OrderID + @", genRefID=" + oi.GenRefID);
                    oi.AddNewEvent(EvntType.Message, string.Format(@"Received modify command - {0} {1} @ {2:####0.00###}", ot, Amount, Price));

                    // The staged values are applied later, by applyModify in the status handlers
                    // or by applyReplace once the cancel of a cancel/replace is confirmed.
                    oi.prepareModify(Amount, Price, ot);

                    // Whether the exchange uses cancel/replace decides the path. With it, the
                    // order is cancelled first and doOrderIsCanceled re-places it with the new
                    // values.
                    if (miscUtils.IsCancelReplace(oi.PrimaryExchange))
                    {
                        oi.setStatus(OrderStatus.PendingCancelReplace, EvntType.Status, @"Received cancel/replace command, sending a cancel request to IB system");
                        ibAdapter.cancelOrder(oi);
                    }
                    else
                    {
                        ibAdapter.modifyOrder(oi);
                    }
                }
                break;

                case OrderStatus.PendingCancelReplace:
                {
                    log.Info(@"Received modify command for ibID=" + oi.OrderID + @", genRefID=" + oi.GenRefID);
                    oi.AddNewEvent(EvntType.Message, string.Format(@"Received modify command - {0} {1} @ {2:####0.00###}", ot, Amount, Price));

                    oi.AddNewEvent(EvntType.Message, "Order is pending cancel/replace, modify skipped");
                }
                break;

                case OrderStatus.PendingCancel:
                case OrderStatus.Canceled:
                {
                    log.Info(@"Received modify command for ibID=" + oi.OrderID + @", genRefID=" + oi.GenRefID);
                    oi.AddNewEvent(EvntType.Message, string.Format(@"Received modify command - {0} {1} @ {2:####0.00###}", ot, Amount, Price));

                    oi.AddNewEvent(EvntType.Message, "Order is cancelled, modify skipped");
                }
                break;

                case OrderStatus.Filled:
                {
                    log.Info(@"Received modify command for ibID=" + oi.OrderID + @", genRefID=" + oi.GenRefID);
                    oi.AddNewEvent(EvntType.Message, string.Format(@"Received modify command - {0} {1} @ {2:####0.00###}", ot, Amount, Price));

                    // An order in Filled status with shares still open can still be modified at
                    // the broker.
                    if (oi.SharesRemaining > 0)
                    {
                        oi.prepareModify(Amount, Price, ot);
                        ibAdapter.modifyOrder(oi);
                    }
                    else
                    {
                        oi.AddNewEvent(EvntType.Message, "Order is filled, modify skipped");
                    }
                }
                break;
                }
            }
        }

        #endregion

        #region Notification handlers

        /// <summary>
        /// The broker reports the order as working. applyModify runs first, and the status is
        /// raised to Submitted only when it is lower, so repeated reports add one event.
        /// </summary>
        private void doOrderIsActive(OrderInfo order, int permId)
        {
            order.applyModify();

            if (order.Status < OrderStatus.Submitted)
            {
                order.setStatus(OrderStatus.Submitted, EvntType.Status, "Accepted at the order destination and is working");
                String msg = string.Format(@"received ibID={0}, status: Submitted, genRefID={1}", order.OrderID, order.GenRefID);
                log.Info(msg);
                EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                lock (allMessages) allMessages.Insert(0, eventInfo);
                if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
            }
        }

        /// <summary>
        /// Clears PendingModify, then raises the status to PendingCancel only when it is lower.
        /// </summary>
        private void doOrderIsPandingCancel(OrderInfo order)
        {
            order.PendingModify = false;

            if (order.Status < OrderStatus.PendingCancel)
            {
                order.setStatus(OrderStatus.PendingCancel, EvntType.Status, "Received PendingCancel status by the IB system");
                String msg = string.Format(@"received ibID={0}, status: PendingCancel, genRefID={1}", order.OrderID, order.GenRefID);
                log.Info(msg);
                EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                lock (allMessages) allMessages.Insert(0, eventInfo);
                if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
            }
        }

        /// <summary>
        /// Handles the broker's cancel confirmation, which either completes a cancel or is the
        /// first half of a cancel/replace.
        /// </summary>
        private void doOrderIsCanceled(OrderInfo order)
        {
            if (order.Status == OrderStatus.PendingCancelReplace)
            {
                // The second half of cancel/replace: the staged values are applied, the status
                // goes back to New, and the order is placed and flushed at once.
                order.applyReplace();
                order.setStatus(OrderStatus.New, EvntType.Status, "Confirmed cancelled by the IB system, sending replace order.");
                ibAdapter.placeOrder(order);
                ibAdapter.processBuffer();
            }
            else 
            {
                order.PendingModify = false;
                // An order already at Canceled or beyond keeps its status, and no duplicate
                // message is written.
                if (order.Status < OrderStatus.Canceled)
                {
                    order.setStatus(OrderStatus.Canceled, EvntType.Status, "Confirmed cancelled by the IB system");
                    String msg = string.Format(@"received ibID={0}, status: Canceled, genRefID={1}", order.OrderID, order.GenRefID);
                    log.Info(msg);
                    EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                    lock (allMessages) allMessages.Insert(0, eventInfo);
                    if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
                }
            }
        }

        /// <summary>
        /// Same pattern as doOrderIsActive, with PreSubmitted as the target status.
        /// </summary>
        private void doOrderIsPreSubmitted(OrderInfo order, int permId)
        {
            order.applyModify();

            if (order.Status < OrderStatus.PreSubmitted)
            {
                order.setStatus(OrderStatus.PreSubmitted, EvntType.Status, "Held in the IB system until the election criteria are met");
                String msg = string.Format(@"received ibID={0}, status: PreSubmitted, genRefID={1}", order.OrderID, order.GenRefID);
                log.Info(msg);
                EventInfo eventInfo = new EventInfo(EvntType.Status, msg);
                lock (allMessages) allMessages.Insert(0, eventInfo);
                if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
            }
        }

        /// <summary>
        /// Records only an error event on the order, with no status change.
        /// </summary>
        private static void doOrderUnknownStatus(OrderInfo order, String status)
        {
            order.AddNewEvent(EvntType.Error, string.Format(@"Received unknown status: '{0}'", status));
        }

        /// <summary>
        /// Applies one execution report to the order with this broker id. Fills are handled here
        /// rather than through the Filled status string.
        /// </summary>
        private void doOrderIsFilled(int ibId, int shares, double price, string execId)
        {
            OrderInfo order = allOrders.getInfoByIBid(ibId);
            if (order != null)
            {
                if (order.OrderID >= 0)
                {
                    // Hearing from the broker about this order marks it as synchronized during a
                    // resync.
                    order.Unsynchronized = false;
                    order.applyModify();
                    
                    // doFill returns false for an execId already applied, so a repeated report
                    // changes nothing.
                    if (order.doFill(shares, price, execId))
                    {
                        String msg;
                        // A full fill reports the order's amount and price; a partial fill reports
                        // this execution's. For example, 60 and then 40 of 100 shares give a
                        // partial fill of 60, then a complete fill of 100.
                        if (order.SharesRemaining == 0)
                        {
                            msg = String.Format(@"The order ibId={0} has been completely filled with {1} shares @ {2:####0.00###}", ibId, order.Amount, order.Price);
                        }
                        else
                        {
                            msg = String.Format(@"The order ibId={0} has been partially filled with {1} shares @ {2:####0.00###}", ibId, shares, price);
                        }
                        log.Info(msg);
                        EventInfo eventInfo = new EventInfo(EvntType.Exec, msg);
                        lock (allMessages) allMessages.Insert(0, eventInfo);
                        if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
                    }
                    else
                    {
                        log.Info(@"Execution execId=" + execId + " is already processed. Skipped.");
                    }
                }
                else
                {
                    log.Debug(@"order ibID < 0");
                }
            }
            else
            {
                log.Error(@"Cannot find order with ibID=" + ibId);
            }
        }

        /// <summary>
        /// Connectivity messages go to the top of both the connectivity list and the all-messages
        /// list, and are also copied to miscUtils.
        /// </summary>
        private void ibAdapter_NewConnectivityMessage(EventInfo eventInfo)
        {

            if (this.InvokeRequired)
            {
                NewEventHandler editHandler = new NewEventHandler(ibAdapter_NewConnectivityMessage);
                this.Invoke(editHandler, eventInfo);
                return;
            }

            lock (allConnectivityMessages) allConnectivityMessages.Insert(0, eventInfo);
            lock (allMessages) allMessages.Insert(0, eventInfo);
            if (miscUtils != null) miscUtils.AddErrorMessage(0, 0, eventInfo);
        }

        /// <summary>
        /// Execution reports are re-entered on the UI thread before being applied.
        /// </summary>
        private void ibAdapter_NewExecDetails(int ibId, int shares, double price, string execId)
        {
            if (this.InvokeRequired)
            {
                NewExecDetailsHandler editHandler = new NewExecDetailsHandler(ibAdapter_NewExecDetails);
                this.Invoke(editHandler, ibId, shares, price, execId);
                return;
            }

            doOrderIsFilled(ibId, shares, price, execId);
        }

        /// <summary>
        /// Maps the broker's status string onto the order. PendingSubmit and Filled are ignored
        /// here; fills arrive through execution details.
        /// </summary>
        private void ibAdapter_NewOrderStatus(int ibId, string status, int permId, OrderType curr_type, int curr_Amount, double curr_Price)
        {
            if (this.InvokeRequired)
            {
                NewOrderStatusHandler editHandler = new NewOrderStatusHandler(ibAdapter_NewOrderStatus);
                this.Invoke(editHandler, ibId, status, permId, curr_type, curr_Amount, curr_Price);
                return;
            }

            OrderInfo order = allOrders.getInfoByIBid(ibId);
            if (order != null)
            {
                // Orders whose OrderID is negative are passed over without any log entry.
                if (order.OrderID >= 0)
                {
                    order.Unsynchronized = false;
                    // A status string that is not an OrderStatus name is taken as NA, so the
                    // default branch below reports it.
                    OrderStatus os;
                    if (!Enum.TryParse(status, true, out os)) os = OrderStatus.NA;
                    switch (os)
                    {
                        case OrderStatus.PendingSubmit:
                            break;

                        case OrderStatus.Filled:
                            break;

                        case OrderStatus.Submitted:
                            doOrderIsActive(order, permId);
                            break;
                        case OrderStatus.Canceled:
                            doOrderIsCanceled(order);
                            break;

                        case OrderStatus.PreSubmitted:
                            doOrderIsPreSubmitted(order, permId);
                            break;

                        case OrderStatus.PendingCancel:
                            doOrderIsPandingCancel(order);
                            break;

                        default:
                            doOrderUnknownStatus(order, status);
                            break;
                    }
                }
            }
            else
            {
                log.Error(@"cannot find order with ibID=" + ibId);
            }
        }

        /// <summary>
        /// Every error goes to miscUtils first. A positive ibId ties the error to an order, whose
        /// events get a typed copy. Other errors go only to the all-messages list.
        /// </summary>
        private void ibAdapter_NewErrorMessage(int ibId, int ErrorCode, EventInfo eventInfo)
        {
            if (this.InvokeRequired)
            {
                NewErrorHandler editHandler = new NewErrorHandler(ibAdapter_NewErrorMessage);
                this.Invoke(editHandler, ibId, ErrorCode, eventInfo);
                return;
            }
            if (miscUtils != null) miscUtils.AddErrorMessage(ibId, ErrorCode, eventInfo);

            if (ibId > 0)
            {
                EventInfo ei;
                OrderInfo order = allOrders.getInfoByIBid(ibId);
                // An error for an ibId with no matching order is not recorded anywhere beyond
                // miscUtils.
                if (order != null)
                {
                    switch (ErrorCode)
                    {
                        case 202:   //order cancelled
                            // The cancel notice is marked as an error when the order is already
                            // Filled, and as a plain message otherwise. The order's status is not
                            // changed here.
                            if (order.Status == OrderStatus.Filled)
                            {
                                ei = new EventInfo(eventInfo.EventTime, EvntType.Error, eventInfo.EventMessage); 
                            }
                            else
                            {
                                ei = new EventInfo(eventInfo.EventTime, EvntType.Message, eventInfo.EventMessage); 
                            }
                            order.AddNewEvent(ei);
                            lock (allMessages) allMessages.Insert(0, ei);
                            break;

                        case 104:
                        case 134:
                        case 318:
                        case 329:
                            {
                                // These codes clear PendingModify and are stored unchanged.
                                order.PendingModify = false;
                                order.AddNewEvent(eventInfo);
                                lock (allMessages) allMessages.Insert(0, eventInfo);
                            }
                            break;
                        case 399:   //order message error
                            ei = new EventInfo(eventInfo.EventTime, EvntType.Warning, eventInfo.EventMessage);
                            order.AddNewEvent(ei);
                            lock (allMessages) allMessages.Insert(0, ei);
                            break;
                        case 404:
                            ei = new EventInfo(eventInfo.EventTime, EvntType.Warning, eventInfo.EventMessage);
                            order.AddNewEvent(ei);
                            lock (allMessages) allMessages.Insert(0, ei);
                            break;

                        case 2109:  //Order Event Warning: Attribute "Outside Regular Trading Hours" is ignored based on the order type and destination.
                            ei = new EventInfo(eventInfo.EventTime, EvntType.Warning, eventInfo.EventMessage);
                            order.AddNewEvent(ei);
                            lock (allMessages) allMessages.Insert(0, ei);
                            break;

                        default:
                            {
                                // Unlisted codes keep their original type, with the code and the
                                // order's symbol added to the text.
                                ei = new EventInfo(eventInfo.EventTime, eventInfo.EventType, "ErrorCode=" + ErrorCode + ", " + eventInfo.EventMessage + ", Symbol=" + order.Symbol);
                                order.AddNewEvent(ei);
                                lock (allMessages) allMessages.Insert(0, ei);
                            }
                            break;
                    }
                }
            }
            else
            {
                switch (ErrorCode)
                {
                    case 2103:
                    case 2104:
                    case 2105:
                    case 2106:
                    case 2107:
                    case 2108:
                        {
                            // These codes are recorded as Status entries; all other codes keep the
                            // type they came with.
                            EventInfo ei = new EventInfo(eventInfo.EventTime, EvntType.Status, eventInfo.EventMessage); 
                            lock (allMessages)
                                   allMessages.Insert(0, ei);
                        }
                        break;
                    default:
                        lock(allMessages)
                        allMessages.Insert(0, eventInfo);
                        break;
                }
            }
        }

        /// <summary>
        /// Delegate types that Invoke uses to re-enter the two public update methods.
        /// </summary>
        private delegate void UpdateMiscUtilsDelegate(ReportCmd cmd);
        private delegate void UpdateOrderDelegate(ReportCmd cmd, OrderInfo order);
        #endregion
        #endregion

        #region Form Events
        /// <summary>
        /// Shuts down in order: the folder watch first, then the stop requests, then a join on each
        /// worker thread.
        /// </summary>
        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            fow.StopWatch();

            // The save loop watches this flag. The adapter, utilities and queue watcher are told
            // to stop before the threads are joined. Each join lets the form answer the calls
            // that a thread is waiting on, as it would hang on them otherwise.
            terminated = true;

            ibAdapter.Terminate();
            miscUtils.Terminate();
            msmqow.Terminate();
            // The wait cursor is shown while the joins pump messages.
            Cursor = Cursors.WaitCursor;
            // Join throws ThreadStateException on a thread that was never started, which can
            // happen when the form closes before the queued Start calls have run. Each empty catch
            // lets the next join go ahead.
            try
            {
                while (!msmqowThread.Join(100)) Application.DoEvents();
            }
            catch { }
            try
            {
                while (!saveOrdersThread.Join(100)) Application.DoEvents();
            }
            catch { }
            try
            {
                while (!bw_ibAdapter.Join(100)) Application.DoEvents();
            }
            catch { }
            try
            {
                while (!bw_miscUtils.Join(100)) Application.DoEvents();
            }
            catch { }
        }
        #endregion

        #region Process configuration

        /// <summary>
        /// Reads the three settings. A missing or non-numeric number, such as "abc", makes
        /// int.Parse throw, and the default is used instead.
        /// </summary>
        protected void processConfiguration()
        {
            try
            {
                HoursKeepHistory = int.Parse(ConfigurationManager.AppSettings[@"KeepHistory.Hours"]);
            }
            catch (Exception)
            {
                HoursKeepHistory = 24;//Set default to 24 h
            }

            try
            {
                CheckFilesInterval = int.Parse(ConfigurationManager.AppSettings[@"CheckForFilesInterval.Milliseconds"]);
            }
            catch (Exception)
            {
                CheckFilesInterval = 200;//Set default to 200 ms
            }

            try
            {
                // AppSettings returns null for a missing key rather than throwing, so the null
                // check after the catch is what applies the default in that case.
                MSMQPath = ConfigurationManager.AppSettings[@"MSMQOrderWatcher.Path"];
            }
            catch (ConfigurationErrorsException)
            {
                MSMQPath = @".\Private$\MyQueue";//Set default
            }
            if (MSMQPath == null)
                MSMQPath = @".\Private$\MyQueue";
        }

        #endregion

        /// <summary>
        /// Colours each new row by the EventType of its bound item and scrolls to the top, where
        /// new messages are inserted. Types with no case here keep the grid's default background.
        /// </summary>
        private void grid_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            Color ErrorColor = Color.Tomato;
            Color WarningColor = Color.LightSalmon;
            Color ExecColor = Color.LightGreen;
            Color MessageColor = Color.LightBlue;
            Color DisconnectedColor = Color.LightSalmon;
            Color ConnectedColor = Color.LightGreen;

            DataGridView grid = (DataGridView)sender;
            for (int i = e.RowIndex; i < (e.RowIndex + e.RowCount); i++)
            {
                Color color = grid.DefaultCellStyle.BackColor;
                // The grids that use this handler are bound to lists of EventInfo, so each row's
                // bound item is cast to that type.
                EventInfo ei = (EventInfo)grid.Rows[i].DataBoundItem;
                switch (ei.EventType)
                {
                    case EvntType.Error: color = ErrorColor; break;
                    case EvntType.Warning: color = WarningColor; break;
                    case EvntType.Exec: color = ExecColor; break;
                    case EvntType.Message: color = MessageColor; break;
                    case EvntType.Disconnected: color = DisconnectedColor; break;
                    case EvntType.Connected: color = ConnectedColor; break;
                }
                grid.Rows[i].DefaultCellStyle.BackColor = color;
                // The selection colour is set to the row colour, so a selected row keeps its event
                // colour.
                grid.Rows[i].DefaultCellStyle.SelectionBackColor = color;
            }
            grid.FirstDisplayedScrollingRowIndex = 0;
        }

        /// <summary>
        /// Under Mono, gives the rows of a newly bound list, and those that the list adds later,
        /// to grid_RowsAdded.
        /// </summary>
        private void grid_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            // A data source that is not an IBindingList, or a source that has been cleared, leaves
            // the grid as it is.
            IBindingList list = grid.DataSource as IBindingList;
            if (list == null) return;
            // Handlers run in the order they were added, so this one runs after the grid's own.
            list.ListChanged -= boundList_ListChanged;
            // Removing before adding keeps a single subscription when the same list is bound
            // again.
            list.ListChanged += boundList_ListChanged;
            // Colours the rows that the new binding brought in.
            if (grid.Rows.Count > 0) grid_RowsAdded(grid, new DataGridViewRowsAddedEventArgs(0, grid.Rows.Count));
        }

        /// <summary>
        /// Mono adds the new row at the end and shows each item in the row at its list position, so
        /// every row from the new item's position on shows another item and is coloured again.
        /// </summary>
        private void boundList_ListChanged(object sender, ListChangedEventArgs e)
        {
            // For example, inserting at index 0 into a bound list of four items leaves five rows,
            // and rows 0 to 4 are coloured again.
            foreach (DataGridView grid in new DataGridView[] { dgEvents, dgConnectivity, dgAllMessages })
                if (grid.DataSource == sender && e.ListChangedType == ListChangedType.ItemAdded) grid_RowsAdded(grid, new DataGridViewRowsAddedEventArgs(e.NewIndex, grid.Rows.Count - e.NewIndex));
        }

        /// <summary>
        /// Opens the application's base folder in the desktop's file browser.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Mono's shell execute hands no folder to the desktop's opener, so it is called by name.
            if (Environment.OSVersion.Platform == PlatformID.Unix) { System.Diagnostics.Process.Start("xdg-open", "\"" + AppDomain.CurrentDomain.BaseDirectory + "\""); return; }
            System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory);
        }

        #region Init/Process All Messages grid

        /// <summary>
        /// Columns keep fixed widths instead of resizing as messages arrive, and the grid is bound
        /// to allMessages in place of the designer's source.
        /// </summary>
        private void InitAllMessages()
        {
            dgAllMessages.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;

            foreach (DataGridViewColumn dgvCol in dgAllMessages.Columns)
            {
                dgvCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
            }

            dgAllMessages.DataSource = this.allMessages;
        }

        /// <summary>
        /// Same newest-first trimming as ClearHistoryConnectivityMessages, applied to allMessages.
        /// </summary>
        private void ClearHistoryAllMessages(Int32 Hours)
        {
                lock (allMessages)
                    for (int i = this.allMessages.Count - 1; i >= 0; i = this.allMessages.Count - 1)
                    {
                        if (allMessages[i].EventTime.AddHours(Hours) < DateTime.Now)
                        {
                            allMessages.RemoveAt(i);
                        }
                        else
                        {
                            break;
                        }

                    }
        }

        #endregion

        #region Handle new order from different sources

        /// <summary>
        /// Shared by the folder and queue watchers. On the UI thread the order is recorded, and
        /// then sent only if its genRefID was not already known.
        /// </summary>
        private void OnNewOrder(OrderInfo order)
        {
            if (this.InvokeRequired)
            {
                NewOrderEventHandler editHandler = new NewOrderEventHandler(OnNewOrder);
                this.Invoke(editHandler, order);
                return;
            }

            //Check data in the list
            if (!AllOrders_NewOrder(order)) ibAdapter.placeOrder(order);
        }

        /// <summary>
        /// Re-entered on the UI thread before the cancel is applied to allOrders.
        /// </summary>
        private void OnCancelingOrder(long genRefID)
        {
            if (this.InvokeRequired)
            {
                CancelOrderEventHandler editHandler = new CancelOrderEventHandler(OnCancelingOrder);
                this.Invoke(editHandler, genRefID);
                return;
            }

            AllOrders_CancelOrder(genRefID);
        }

        /// <summary>
        /// Re-entered on the UI thread before the modify is applied.
        /// </summary>
        private void OnModifyOrder(long genRefID, int Amount, double Price, OrderType ot)
        {
            if (this.InvokeRequired)
            {
                ModifyOrderEventHandler editHandler = new ModifyOrderEventHandler(OnModifyOrder);
                this.Invoke(editHandler, genRefID, Amount, Price, ot);
                return;
            }

            AllOrders_ModifyOrder(genRefID, Amount, Price, ot);
        }

        /// <summary>
        /// Runs after each parsed file or queue message and asks the adapter to process its buffer.
        /// </summary>
        private void OnFileParsed(string fileName)
        {
            if (this.InvokeRequired)
            {
                NewFileEventHandler editHandler = new NewFileEventHandler(OnFileParsed);
                this.Invoke(editHandler, fileName);
                return;
            }
            ibAdapter.processBuffer();
        }

        #endregion
    }
}
