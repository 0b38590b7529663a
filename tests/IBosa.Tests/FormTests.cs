using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>Makes the order's row current in the Orders grid, as a click on it does.</summary>
        private void Select(long genRefId)
        {
            Ui.Run(() =>
            {
                DataGridView grid = Field<DataGridView>("dgAllOrders");
                grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => (long)r.Cells[0].Value == genRefId).Cells[0];
                return 0;
            });
        }

        private static IEnumerable<GridItem> Items(GridItem item)
        {
            return new[] { item }.Concat(item.GridItems.Cast<GridItem>().SelectMany(Items));
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(d => new[] { d }.Concat(Descendants(d)));
        }

        [Fact]
        public void SelectingAnOrderShowsItInThePropertyGridWithItsEventsAndTheGridTakesNoInput()
        {
            Ui.Drop(app.Folder, "2301.xml", Ui.Orders(Ui.Order(2301, extra: "<IBalgo><algoStrategy>Vwap</algoStrategy><MaxPercentage>0.1</MaxPercentage>" +
                "<StartTime>09:30:00 EST</StartTime><EndTime>16:00:00 EST</EndTime><Allow_trading_past_end_time>0</Allow_trading_past_end_time><noTakeLiq>1</noTakeLiq></IBalgo>")));
            OrderInfo o = app.Submitted(2301);
            Select(2301);

            PropertyGrid pg = Field<PropertyGrid>("pgAllOrders");
            Assert.Same(o, Ui.Run(() => pg.SelectedObject));
            Dictionary<string, object> shown = Ui.Run(() =>
            {
                GridItem root = pg.SelectedGridItem;
                while (root.Parent != null) root = root.Parent;
                return Items(root).Where(i => i.GridItemType == GridItemType.Property).GroupBy(i => i.Label).ToDictionary(g => g.Key, g => g.Last().Value);
            });
            Assert.Equal(2301L, shown["GenRefID"]);
            Assert.Equal("0.1", ((TagValue)shown["maxPctVol"]).Value);
            Assert.Equal("1", ((TagValue)shown["noTakeLiq"]).Value);
            Assert.Equal(Ui.Run(() => o.Events.Select(e => e.EventMessage).ToArray()),
                Ui.Run(() => Field<DataGridView>("dgEvents").Rows.Cast<DataGridViewRow>().Select(r => ((EventInfo)r.DataBoundItem).EventMessage).ToArray()));

            // Left-button and key messages to the property grid's view are swallowed by the form's filter.
            IntPtr view = Ui.Run(() => Descendants(pg).First(c => c.GetType().Name == "PropertyGridView").Handle);
            IMessageFilter[] filters = ((ArrayList)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Cast<IMessageFilter>().ToArray();
            foreach (int msg in new[] { 0x201, 0x203, 0x100 })
            {
                Message m = Message.Create(view, msg, IntPtr.Zero, IntPtr.Zero);
                Assert.Contains(filters, f => f.PreFilterMessage(ref m));
            }
        }

        [Fact]
        public void OpenAppFolderHandsTheProgramsFolderToTheDesktopsOpener()
        {
            string bin = Path.Combine(Path.GetTempPath(), "ibosa-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opener = Path.Combine(bin, "xdg-open"), given = Path.Combine(bin, "given");
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$@\" > \"" + given + ".tmp\" && mv \"" + given + ".tmp\" \"" + given + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                Ui.Run(() => { Field<Button>("btnOpenAppFolder").PerformClick(); return 0; });
                Ui.Until(() => File.Exists(given));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal(AppDomain.CurrentDomain.BaseDirectory, File.ReadAllText(given));
            Assert.True(Ui.Run(() => app.Form.Visible && !app.Form.IsDisposed));
            Directory.Delete(bin, true);
        }
    }
}
