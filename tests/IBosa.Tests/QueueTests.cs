/*
 * Feeds orders through the queue instead of the drop folder. Ui.Drop writes each message as a file
 * under Private$\MyQueue. The test waits until the order appears in the running program, then
 * looks under processed for a saved copy of the message text.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// Orders from the message queue at MSMQOrderWatcher.Path, as MainForm_Load wires the watcher.
    /// </summary>
    [Collection("App")]
    public class QueueTests
    {
        private readonly AppFixture app;

        public QueueTests(AppFixture app)
        {
            this.app = app;
        }

        private static string[] Saved()
        {
            // Reads the texts of all saved queue messages, matched by the queue_order prefix.
            return Directory.GetFiles("processed", "queue_order *.xml").Select(Ui.Text).ToArray();
        }

        [Fact]
        public void AQueuedOrderIsPlacedAndTheMessageSaved()
        {
            string xml = Ui.Orders(Ui.Order(3001));
            Ui.Drop(Path.Combine("Private$", "MyQueue"), "order 3001", xml);
            OrderInfo o = app.Submitted(3001);

            Assert.Contains("place " + o.OrderID + ": Buy Limit 150 AAPL", app.StandInLog.ToString());
            Ui.Until(() => Saved().Contains(xml));
        }

        [Fact]
        public void EachOrderOfAMessageStandsOnItsOwnAndAMessageWithoutOrdersIsDropped()
        {
            Ui.Drop(Path.Combine("Private$", "MyQueue"), "order 3011", Ui.Orders(Ui.Order(3011)));
            app.Submitted(3011);

            // This message has qty 0 on a known order, an unknown type and an empty account. 3011
            // ends Canceled, 3012 is never created, and 3013 is kept with an empty Account.
            string xml = Ui.Orders(Ui.Order(3011, "New", qty: 0), Ui.Order(3012, type: "XYZ"), Ui.Order(3013, account: ""));
            Ui.Drop(Path.Combine("Private$", "MyQueue"), "orders 3011-3013", xml);
            Ui.Until(() => app.Order(3011).Status == OrderStatus.Canceled && app.Order(3013) != null);

            Assert.Null(app.Order(3012));
            Assert.Equal("", app.Order(3013).Account);
            Ui.Until(() => Saved().Contains(xml));

            int saved = Saved().Length;
            // An order element with no content: the message leaves the queue but nothing is saved.
            Ui.Drop(Path.Combine("Private$", "MyQueue"), "no orders", "<orders><order/></orders>");
            Ui.Until(() => !File.Exists(Path.Combine("Private$", "MyQueue", "no orders")));
            string next = Ui.Orders(Ui.Order(3014));
            Ui.Drop(Path.Combine("Private$", "MyQueue"), "order 3014", next);
            Ui.Until(() => Saved().Contains(next));
            // The wait is for the next message's copy first, so exactly one more file proves the
            // empty message added none.
            Assert.Equal(saved + 1, Saved().Length);
        }
    }
}
