using System;
using System.Linq;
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

            System.Data.DataTable table = Ui.Field<System.Data.DataTable>(app.Form, "dtable");
            Assert.Equal(typeof(long), table.Columns["GenRefID"].DataType);
            Assert.Equal(typeof(OrderStatus), table.Columns["Status"].DataType);
            Assert.Equal(typeof(DateTime), table.Columns["LastEventTime"].DataType);

            string[] connectivity = app.Messages("allConnectivityMessages").Select(m => m.EventMessage).ToArray();
            Assert.Contains(connectivity, m => m.StartsWith("Connecting to Tws [127.0.0.1:" + app.Port + "]"));
            Assert.Contains(connectivity, m => m.StartsWith("Connected to Tws server version"));
            Assert.Contains("Broker is ready to trade !", connectivity);
        }
    }
}
