/*
 * Checks the main window's start-up and shutdown. It covers the tabs, the typed grid columns and
 * the connection messages, then the history clear run through UpdateMiscUtils with
 * ReportCmd.ClearLists. Last, it closes a second MainForm while its save thread waits on the
 * window. Form fields are reached by name through Ui.Field and touched through Ui.Run. The second
 * form is pointed at a port with nothing listening by changing the TWS.port setting, which is put
 * back in a finally block.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IBosa.Tests
{
    [Collection("App")]
    public class StartTests
    {
        private readonly AppFixture app;

        public StartTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void MainWindowShowsItsTabsTypedOrdersGridAndConnects()
        {
            string[] tabs = Ui.Run(() => Ui.Field<TabControl>(app.Form, "tcMain").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());
            Assert.Equal(new[] { "Orders", "Connectivity", "All messages" }, tabs);
            Assert.Contains("Msg/Sec", Ui.Run(() => Ui.Field<Label>(app.Form, "lblMsgPerSec").Text));
            Assert.True(Ui.Run(() => Ui.Field<Button>(app.Form, "btnOpenAppFolder").Visible));

            // The grid columns are typed, so filters such as GenRefID = 2001 compare numbers.
            System.Data.DataTable table = Ui.Field<System.Data.DataTable>(app.Form, "dtable");
            Assert.Equal(typeof(long), table.Columns["GenRefID"].DataType);
            Assert.Equal(typeof(OrderStatus), table.Columns["Status"].DataType);
            Assert.Equal(typeof(DateTime), table.Columns["LastEventTime"].DataType);

            string[] connectivity = app.Messages("allConnectivityMessages").Select(m => m.EventMessage).ToArray();
            // The connect message carries the address with app.Port.
            Assert.Contains(connectivity, m => m.StartsWith("Connecting to Tws [127.0.0.1:" + app.Port + "]"));
            Assert.Contains(connectivity, m => m.StartsWith("Connected to Tws server version"));
            Assert.Contains("Broker is ready to trade !", connectivity);
        }

        [Fact]
        public void OrdersAndMessagesOlderThanKeepHistoryAreClearedWhileWorkingOrdersStay()
        {
            // The fixture's allOrders.szd held 40 Canceled and Filled orders two days old: the clear at start removes them,
            // and order files are still taken after it.
            Ui.Until(() => !app.Orders.Any(o => o.GenRefID >= 9000 && o.GenRefID < 9040));
            // 2201 stays working, while 2202 is canceled before the clear.
            Ui.Drop(app.Folder, "2201.xml", Ui.Orders(Ui.Order(2201), Ui.Order(2202)));
            OrderInfo working = app.Submitted(2201);
            OrderInfo canceled = app.Submitted(2202);
            Ui.Drop(app.Folder, "2202-cancel.xml", Ui.Orders(Ui.Order(2202, "Cancel")));
            Ui.Until(() => canceled.Status == OrderStatus.Canceled);

            // The same two-day-old event goes to both orders and both lists, so only their status
            // decides which order is removed.
            EventInfo old = new EventInfo(DateTime.Now.AddDays(-2), EvntType.Message, "two days before");
            Ui.Run(() =>
            {
                working.AddNewEvent(old);
                canceled.AddNewEvent(old);
                Ui.Field<BindingList<EventInfo>>(app.Form, "allMessages").Add(old);
                Ui.Field<BindingList<EventInfo>>(app.Form, "allConnectivityMessages").Add(old);
                return 0;
            });
            // From this thread, as the MiscUtils thread asks for it.
            app.Form.UpdateMiscUtils(ReportCmd.ClearLists);

            // The working order stays as the same object, while the canceled one leaves both the
            // list and the grid.
            Assert.Same(working, app.Order(2201));
            Assert.Null(app.Order(2202));
            Assert.Equal(new long[] { 2201 }, Ui.Run(() => Ui.Field<DataTable>(app.Form, "dtable").Select("GenRefID IN (2201, 2202)").Select(r => (long)r["GenRefID"]).ToArray()));
            Assert.DoesNotContain(old, app.Messages("allMessages"));
            Assert.DoesNotContain(old, app.Messages("allConnectivityMessages"));
            // Only the old entries go; the connectivity list keeps its newer messages.
            Assert.NotEmpty(app.Messages("allConnectivityMessages"));
        }

        [Fact]
        public void ClosingWhileItsThreadsWaitOnTheWindowSavesAndEnds()
        {
            // The program started once more, with no TWS where it looks.
            int nowhere = Ui.FreePort();
            // Points the setting at a port with nothing listening; it is put back in finally so
            // later forms connect to app.Port.
            Ui.Settings("TWS.port", nowhere);
            MainForm second;
            try
            {
                second = Ui.Run(() => { MainForm f = new MainForm(); f.Show(); return f; });
                // Waits until the second form has tried that port.
                Ui.Until(() => Ui.Field<BindingList<EventInfo>>(second, "allConnectivityMessages").Any(m => m.EventMessage.Contains(":" + nowhere + "]")));
            }
            finally
            {
                Ui.Settings("TWS.port", app.Port);
            }

            // With the file deleted first, the check below can only pass on a save made while
            // closing.
            File.Delete("allOrders.szd");
            Ui.Run(() =>
            {
                // An order change, then the window busy for longer than the save loop sleeps, so that loop waits on it.
                Ui.Field<OrdersList>(second, "allOrders").Add(new OrderInfo(2203, OrderType.BuyLimit));
                Thread.Sleep(1500);
                second.Close();
                return 0;
            });

            // Checked right after Close returns: the save thread must already have ended and
            // written 2203.
            Assert.False(Ui.Field<Thread>(second, "saveOrdersThread").IsAlive);
            Assert.Contains(OrdersList.LoadFromFile("allOrders.szd"), o => o.GenRefID == 2203);
        }
    }
}
