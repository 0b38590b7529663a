/*
 * Round-trips OrdersList through SaveToFile and LoadFromFile on a temp file that Dispose removes,
 * then checks that the running program writes allOrders.szd and rt_positions.csv. The first test
 * builds an order with algo params, a fill and a cancel-replace behind it. That way the saved
 * state includes execution ids, events and the replaced-id set, not only plain properties. Each
 * kind of bad input tried must load as an empty list rather than throw: a missing file, garbage
 * bytes, a truncated save and a foreign type.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Krs.Ats.IBNet;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// allOrders.szd as MainForm keeps it: OrdersList.SaveToFile on every change, LoadFromFile at start.
    /// </summary>
    public class PersistenceTests : IDisposable
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file for each test instance, which the tests then
        /// overwrite.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void OrdersSurviveARestart()
        {
            OrdersList list = new OrdersList();
            OrderInfo algo = new OrderInfo(11, IBosa.OrderType.SellLimit)
            {
                Amount = 300, Price = 12.5, Account = "DU1", Tif = "GTC", Ref = null, DisplaySize = 10, outsideRth = true,
                Symbol = "D05", secType = "STK", Exchange = "SGX", Currency = "SGD", PrimaryExchange = null, algoStrategy = "Vwap"
            };
            algo.algoParams.Add(new TagValue("maxPctVol", "0.2"));
            algo.algoParams.Add(new TagValue("noTakeLiq", "1"));
            // Sent as 5, filled 100, then replaced at 250: Amount becomes 150, OrderID -1, and 6
            // is then set as the new id.
            algo.OrderID = 5;
            algo.setStatus(OrderStatus.Submitted, EvntType.Status, "working");
            algo.doFill(100, 12.4, "e1");
            algo.setStatus(OrderStatus.PendingCancelReplace, EvntType.Status, "replace");
            algo.prepareModify(250, 12.6, IBosa.OrderType.SellLimit);
            algo.applyReplace();
            algo.OrderID = 6;
            OrderInfo plain = new OrderInfo(12, IBosa.OrderType.BuyMarket) { Amount = 100, Account = null, Symbol = "AAPL" };
            list.Add(algo);
            list.Add(plain);

            list.SaveToFile(file);
            OrdersList loaded = OrdersList.LoadFromFile(file);

            Assert.Equal(2, loaded.Count);
            // Looked up by its new IB id, the loaded order must still carry gen_ref_id 11.
            OrderInfo a = loaded.getInfoByIBid(6);
            Assert.Equal(11, a.GenRefID);
            // Compared by reflection, so each name here must stay a public property of OrderInfo.
            foreach (string p in new[] { "Type", "Price", "Amount", "SharesFilled", "SharesRemaining", "Status", "Account", "Tif", "Ref",
                "DisplaySize", "outsideRth", "Symbol", "secType", "Exchange", "Currency", "PrimaryExchange", "algoStrategy", "LastEventTime" })
                Assert.Equal(typeof(OrderInfo).GetProperty(p).GetValue(algo), typeof(OrderInfo).GetProperty(p).GetValue(a));
            Assert.Equal(new[] { "maxPctVol=0.2", "noTakeLiq=1" }, Enumerable.Range(0, a.algoParams.Count).Select(i => a.algoParams[i].Tag + "=" + a.algoParams[i].Value));
            Assert.Equal(algo.Events.Select(e => e.EventTime + " " + e.EventType + " " + e.EventMessage),
                a.Events.Select(e => e.EventTime + " " + e.EventType + " " + e.EventMessage));
            // The replaced id 5 is kept in the private set across the restart.
            Assert.Equal(new[] { 5 }, Ui.Field<System.ComponentModel.BindingList<int>>(a, "ordersCancelReplacedSet"));
            // Execution id e1 is remembered, so the same fill is refused after loading.
            Assert.False(a.doFill(100, 12.4, "e1"));
            Assert.Null(loaded.getInfoByGenRefID(12).Account);
            // Order 12 was never sent, so it keeps OrderID -1.
            Assert.Equal(-1, loaded.getInfoByGenRefID(12).OrderID);

            // A reset item, and a cleared list filled again, keep the lookups in step.
            loaded.ResetItem(0);
            loaded.Clear();
            loaded.Add(a);
            Assert.Same(a, loaded.getInfoByIBid(6));
            Assert.Same(a, loaded.getInfoByGenRefID(11));
        }

        [Fact]
        public void AMissingDamagedOrForeignFileGivesAnEmptyList()
        {
            Assert.Empty(OrdersList.LoadFromFile(file + ".missing"));

            // Bytes that form no valid save.
            File.WriteAllBytes(file, new byte[] { 0, 1, 0, 0, 0, 255, 255, 7 });
            Assert.Empty(OrdersList.LoadFromFile(file));

            OrdersList list = new OrdersList();
            list.Add(new OrderInfo(1, IBosa.OrderType.BuyLimit));
            list.SaveToFile(file);
            byte[] cut = File.ReadAllBytes(file);
            // Keeps half of a good save, for example the first 500 bytes of 1000.
            File.WriteAllBytes(file, cut.Take(cut.Length / 2).ToArray());
            Assert.Empty(OrdersList.LoadFromFile(file));

            // Types from outside the program are refused by the binder.
            using (Stream s = File.Create(file)) new BinaryFormatter().Serialize(s, new System.Collections.Generic.List<string> { "x" });
            Assert.Empty(OrdersList.LoadFromFile(file));
        }
    }

    /// <summary>
    /// Uses the shared running program, unlike the tests above.
    /// </summary>
    [Collection("App")]
    public class SaveTests
    {
        private readonly AppFixture app;

        public SaveTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void TheProgramSavesItsOrdersOnEveryChangeAndItsPositionsOnItsInterval()
        {
            Ui.Drop(app.Folder, "2101.xml", Ui.Orders(Ui.Order(2101)));
            app.Submitted(2101);

            // LoadFromFile is retried until the file the program wrote holds 2101 as Submitted.
            Ui.Until(() => OrdersList.LoadFromFile("allOrders.szd").Any(o => o.GenRefID == 2101 && o.Status == OrderStatus.Submitted));
            // Each line holds gen_ref_id, shares filled, shares remaining, status and price to
            // five decimals; here that is 0 filled and 150 remaining at 10.25.
            Ui.Until(() => Ui.Text("rt_positions.csv").Contains("2101,0,150,Submitted,10.25000"));
            Assert.StartsWith("GenRefId,SharesFilled,SharesRemaining,OrderStatus,Price" + Environment.NewLine, Ui.Text("rt_positions.csv"));
        }
    }
}
