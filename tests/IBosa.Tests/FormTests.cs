/*
 * Checks what MainForm's grids, property grid, label and button show and accept. Tests drop orders
 * into the program's folder and send StandIn commands that change those orders. Controls are
 * reached by field name through Ui.Field. Every read or change of a control happens inside Ui.Run,
 * and waits go through Ui.Until. Selected places an order and makes its row current. Properties
 * and Descendants walk the property grid's rows and the control tree. Each test uses its own
 * GenRefIDs, since the form and its order list last for the whole run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Krs.Ats.IBNet;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// What the main window shows and takes, through MainForm as Program joins it.
    /// </summary>
    [Collection("App")]
    public class FormTests
    {
        private readonly AppFixture app;

        public FormTests(AppFixture app)
        {
            this.app = app;
        }

        private T Field<T>(string name)
        {
            return Ui.Field<T>(app.Form, name);
        }

        /// <summary>
        /// The Vwap test checks maxPctVol and noTakeLiq against MaxPercentage 0.1 and noTakeLiq 1
        /// here.
        /// </summary>
        private const string Vwap = "<IBalgo><algoStrategy>Vwap</algoStrategy><MaxPercentage>0.1</MaxPercentage><StartTime>09:30:00 EST</StartTime>" +
            "<EndTime>16:00:00 EST</EndTime><Allow_trading_past_end_time>0</Allow_trading_past_end_time><noTakeLiq>1</noTakeLiq></IBalgo>";

        /// <summary>Places an order from a file and makes its row current in the Orders grid, as a click on it does.</summary>
        private OrderInfo Selected(long genRefId, string extra = "")
        {
            // The file is named after the id, so each id is dropped once per run.
            Ui.Drop(app.Folder, genRefId + ".xml", Ui.Orders(Ui.Order(genRefId, extra: extra)));
            OrderInfo o = app.Submitted(genRefId);
            Select(genRefId);
            return o;
        }

        private void Select(long genRefId)
        {
            Ui.Run(() =>
            {
                DataGridView grid = Field<DataGridView>("dgAllOrders");
                // Setting CurrentCell fires the grid's selection handling as a click would; First
                // throws if no row's first cell holds the id.
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => (long)r.Cells[0].Value == genRefId).Cells[0];
                return 0;
            });
        }

        private static IEnumerable<GridItem> Items(GridItem item)
        {
            // Depth-first: the item, then each child's subtree, so nested rows are reached too.
            return new[] { item }.Concat(item.GridItems.Cast<GridItem>().SelectMany(Items));
        }

        /// <summary>The property rows of the property grid, as it holds them now.</summary>
        private static GridItem[] Properties(PropertyGrid pg)
        {
            // Any selected row leads up to the root, and from there the whole tree is walked.
            GridItem root = pg.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            // Categories and the root are dropped, but nested property rows such as those under
            // algoParams stay.
            return Items(root).Where(i => i.GridItemType == GridItemType.Property).ToArray();
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            // Pre-order walk of all child controls, without c itself.
            return c.Controls.Cast<Control>().SelectMany(d => new[] { d }.Concat(Descendants(d)));
        }

        [Fact]
        public void SelectingAnOrderShowsItInThePropertyGridWithItsEventsAndTheGridTakesNoInput()
        {
            OrderInfo o = Selected(2301, Vwap);

            PropertyGrid pg = Field<PropertyGrid>("pgAllOrders");
            Assert.Same(o, Ui.Run(() => pg.SelectedObject));
            // Labels may repeat across levels; grouping keeps the last one in walk order.
            Dictionary<string, object> shown = Ui.Run(() => Properties(pg).GroupBy(i => i.Label).ToDictionary(g => g.Key, g => g.Last().Value));
            Assert.Equal(2301L, shown["GenRefID"]);
            Assert.Equal("0.1", ((TagValue)shown["maxPctVol"]).Value);
            Assert.Equal("1", ((TagValue)shown["noTakeLiq"]).Value);
            // The events grid lists the selected order's events in the same order.
            Assert.Equal(Ui.Run(() => o.Events.Select(e => e.EventMessage).ToArray()),
                Ui.Run(() => Field<DataGridView>("dgEvents").Rows.Cast<DataGridViewRow>().Select(r => ((EventInfo)r.DataBoundItem).EventMessage).ToArray()));

            // Left-button and key messages to the property grid's view are swallowed by the form's filter.
            IntPtr view = Ui.Run(() => Descendants(pg).First(c => c.GetType().Name == "PropertyGridView").Handle);
            // message_filters holds the filters Application.AddMessageFilter adds; each is asked
            // directly, so no message is actually sent.
            IMessageFilter[] filters = ((ArrayList)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Cast<IMessageFilter>().ToArray();
            // 0x201 is left-button-down and 0x100 key-down; each must be taken by at least one
            // filter.
            foreach (int msg in new[] { 0x201, 0x100 })
            {
                Message m = Message.Create(view, msg, IntPtr.Zero, IntPtr.Zero);
                Assert.Contains(filters, f => f.PreFilterMessage(ref m));
            }
        }

        [Fact]
        public void AFillOfTheSelectedOrderIsPaintedInThePropertyGridWithAlgoParamsLeftExpanded()
        {
            // 2304 is placed only to give another row to select later.
            Selected(2304);
            OrderInfo o = Selected(2303, Vwap);
            PropertyGrid pg = Field<PropertyGrid>("pgAllOrders");
            Control view = Ui.Run(() => Descendants(pg).First(c => c.GetType().Name == "PropertyGridView"));
            // The view as the screen shows it once the pending paints are done.
            Func<byte[]> painted = () => Ui.Run(() =>
            {
                // DoEvents runs pending paints first, so the capture shows the latest state.
                Application.DoEvents();
                Rectangle r = view.RectangleToScreen(view.ClientRectangle);
                using (Bitmap b = new Bitmap(r.Width, r.Height))
                using (MemoryStream png = new MemoryStream())
                {
                    // The screen area under the view is copied, and PNG bytes make captures
                    // comparable with Assert.Equal.
                    using (Graphics g = Graphics.FromImage(b)) g.CopyFromScreen(r.Location, Point.Empty, r.Size);
                    b.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    return png.ToArray();
                }
            });
            byte[] before = painted();

            // StandIn fills 4 shares at 1.5, addressed by the TWS order id rather than the
            // GenRefID.
            app.StandIn.Command("fill " + o.OrderID + " 4 1.5");
            Ui.Until(() => o.SharesFilled == 4);
            byte[] after = painted();
            Assert.True(Ui.Run(() => Properties(pg).First(i => i.Label == "algoParams").Expanded));

            // What the view shows when the order is selected anew, as a click on another row and back does.
            Select(2304);
            Select(2303);
            byte[] reselected = painted();
            // Guards against the fill changing nothing, which would make the next check pass
            // trivially.
            Assert.NotEqual(before, reselected);
            Assert.Equal(reselected, after);
        }

        [Fact]
        public void OpenAppFolderHandsTheProgramsFolderToTheDesktopsOpener()
        {
            string bin = Path.Combine(Path.GetTempPath(), "ibosa-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opener = Path.Combine(bin, "xdg-open"), given = Path.Combine(bin, "given");
            // The script writes its arguments to a .tmp file and renames it, so given appears only
            // when complete.
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$@\" > \"" + given + ".tmp\" && mv \"" + given + ".tmp\" \"" + given + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The folder is put first so the click finds this xdg-open before any other.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                Ui.Run(() => { Field<Button>("btnOpenAppFolder").PerformClick(); return 0; });
                Ui.Until(() => File.Exists(given));
            }
            finally
            {
                // Restored even when the wait fails, since PATH belongs to the whole test process.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, File.ReadAllText(given));
            Assert.True(Ui.Run(() => app.Form.Visible && !app.Form.IsDisposed));
            Directory.Delete(bin, true);
        }

        [Fact]
        public void MessageRowsAreColouredByTheirEventType()
        {
            // Background colour of the first row whose message starts with text.
            Func<string, string, Color> back = (grid, text) => Ui.Run(() => Field<DataGridView>(grid).Rows.Cast<DataGridViewRow>()
                .First(r => ((EventInfo)r.DataBoundItem).EventMessage.StartsWith(text)).DefaultCellStyle.BackColor);
            Assert.Equal(Color.LightGreen, back("dgConnectivity", "Broker is ready to trade !"));
            Assert.Equal(Color.LightBlue, back("dgConnectivity", "Connected to Tws server version"));

            OrderInfo o = Selected(2302);
            app.StandIn.Command("error " + o.OrderID + " 201 Order rejected - reason: colour");
            Ui.Until(() => o.Events.Any(e => e.EventMessage.Contains("colour")));

            // The code comes first in the event text, as ErrorCode=201 followed by the message.
            Assert.Equal(Color.Tomato, back("dgEvents", "ErrorCode=201, Order rejected - reason: colour"));
            Assert.Equal(Color.LightBlue, back("dgEvents", "Received command for new order"));
        }

        [Fact]
        public void StatusAndSymbolFiltersCombineAndUncheckingThemShowsEveryOrder()
        {
            // 2402 and 2403 share one file with AAPL turned into IBM; 2401 stays AAPL.
            string ibm = Ui.Orders(Ui.Order(2402), Ui.Order(2403)).Replace("AAPL", "IBM");
            Ui.Drop(app.Folder, "2401.xml", Ui.Orders(Ui.Order(2401)));
            Ui.Drop(app.Folder, "2402.xml", ibm);
            app.Submitted(2401);
            app.Submitted(2402);
            app.Submitted(2403);
            // Cancels 2401 and 2402, leaving 2403 Submitted.
            Ui.Drop(app.Folder, "2401-cancel.xml", Ui.Orders(Ui.Order(2401, "Cancel"), Ui.Order(2402, "Cancel")));
            Ui.Until(() => app.Order(2401).Status == OrderStatus.Canceled && app.Order(2402).Status == OrderStatus.Canceled);

            // Applies the changes, then reads, in one UI call, the grid's ids, the Canceled ids
            // and all ids, each sorted.
            Func<Action, long[][]> shown = act => Ui.Run(() =>
            {
                act();
                return new[]
                {
                    Field<DataGridView>("dgAllOrders").Rows.Cast<DataGridViewRow>().Select(r => (long)r.Cells[0].Value).OrderBy(i => i).ToArray(),
                    app.Orders.Where(o => o.Status == OrderStatus.Canceled).Select(o => o.GenRefID).OrderBy(i => i).ToArray(),
                    app.Orders.Select(o => o.GenRefID).OrderBy(i => i).ToArray()
                };
            });
            // With the status filter alone, the grid equals every Canceled order, this test's and
            // earlier ones'.
            long[][] canceled = shown(() =>
            {
                Field<CheckBox>("chbAllOrdersSymbolFilter").Checked = false;
                Field<ComboBox>("cbAllOrdersStatuses").SelectedItem = OrderStatus.Canceled;
                Field<CheckBox>("chbAllOrdersStatusesFilter").Checked = true;
            });
            Assert.Contains(2401, canceled[0]);
            Assert.Equal(canceled[1], canceled[0]);

            // Adding symbol IBM leaves 2402: 2403 is IBM but Submitted, 2401 is Canceled but AAPL.
            long[][] both = shown(() =>
            {
                Field<TextBox>("eAllOrdersSymbol").Text = "IBM";
                Field<CheckBox>("chbAllOrdersSymbolFilter").Checked = true;
            });
            Assert.Equal(new long[] { 2402 }, both[0]);

            long[][] none = shown(() =>
            {
                Field<CheckBox>("chbAllOrdersStatusesFilter").Checked = false;
                Field<CheckBox>("chbAllOrdersSymbolFilter").Checked = false;
            });
            Assert.Equal(none[2], none[0]);
        }

        [Fact]
        public void MsgPerSecLabelShowsTheRateOfMessagesSentAndItsMaximum()
        {
            // Waiting on the last of three orders in one file means all of their messages were
            // sent.
            Ui.Drop(app.Folder, "2501.xml", Ui.Orders(Ui.Order(2501), Ui.Order(2502), Ui.Order(2503)));
            app.Submitted(2503);

            // For example "0.00 Msg/Sec Max: 3.50 Msg/Sec" would match; the wait ends once the
            // maximum is above zero.
            Ui.Until(() => Regex.Match(Field<Label>("lblMsgPerSec").Text, @"^\d+\.\d\d Msg/Sec Max: (\d+\.\d\d) Msg/Sec$") is Match m && m.Success && double.Parse(m.Groups[1].Value) > 0);
        }
    }
}
