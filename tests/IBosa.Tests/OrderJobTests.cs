/*
 * Drives whole order jobs end to end against the running program. Each test drops order XML into
 * app.Folder through Ui.Drop, or sends console commands through app.StandIn, then polls with
 * Ui.Until until MainForm shows the result. Reads of OrderInfo events, the dtable grid and the
 * message lists go through Ui.Run. What reached TWS is checked by searching app.StandInLog for the
 * place, modify and cancel lines it recorded. All tests share one AppFixture through the App
 * collection, so each uses its own gen_ref_ids and takes counts relative to what earlier tests
 * left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// The TWS jobs, through MainForm and IBAdapter as Program joins them, with order files dropped
    /// into the program's folder and the TWS stand-in's console commands.
    /// </summary>
    [Collection("App")]
    public class OrderJobTests
    {
        /// <summary>
        /// Gives the tests the running form, the drop folder, app.StandIn with its log, and the
        /// order and message lookups; being shared by the collection, its state carries over from
        /// test to test.
        /// </summary>
        private readonly AppFixture app;

        public OrderJobTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Writes a one-order file named after the gen_ref_id and returns what app.Submitted yields
        /// for it. primaryExch picks the exchange, which decides between a modify and a
        /// cancel-replace on amend; extra is handed to Ui.Order as added XML, such as the IBalgo
        /// block.
        /// </summary>
        private OrderInfo Place(long id, string primaryExch = "NASDAQ", string extra = "")
        {
            Ui.Drop(app.Folder, id + ".xml", Ui.Orders(Ui.Order(id, primaryExch: primaryExch, extra: extra)));
            return app.Submitted(id);
        }

        private string[] Events(OrderInfo o)
        {
            // Copies the event texts inside Ui.Run, the same call the other reads of form state go
            // through.
            return Ui.Run(() => o.Events.Select(e => e.EventMessage).ToArray());
        }

        [Fact]
        public void NewOrderFileIsSentWithNextIdAndMovedToProcessed()
        {
            // Taken before the order, so the check below sees exactly one more message to TWS,
            // whatever earlier tests sent.
            long sentBefore = Ui.Field<IBAdapter>(app.Form, "ibAdapter").MessageCount;
            OrderInfo o = Place(2001);

            Assert.True(o.OrderID > 0);
            // Ui.Order's defaults give a limit buy of 150 AAPL at 10.25, and the line must carry
            // the id taken for this order.
            Assert.Contains("place " + o.OrderID + ": Buy Limit 150 AAPL @ 10.25/0", app.StandInLog.ToString());
            string[] events = Events(o);
            Assert.Contains("Order is transmitted, waiting for confirmation", events);
            Assert.Contains("Accepted at the order destination and is working", events);
            // The file reaches processed only once it has been read; the grid must then hold
            // exactly one row for 2001.
            Ui.Until(() => File.Exists(Path.Combine("processed", "2001.xml")));
            Assert.Equal(1, Ui.Run(() => Ui.Field<System.Data.DataTable>(app.Form, "dtable").Select("GenRefID = 2001").Length));
            Assert.Equal(sentBefore + 1, Ui.Field<IBAdapter>(app.Form, "ibAdapter").MessageCount);

            // A gen_ref_id already known is refused.
            Ui.Drop(app.Folder, "2001-again.xml", Ui.Orders(Ui.Order(2001, qty: 999)));
            // Waiting for this file in processed ensures the duplicate was handled before checking
            // that 999 was not applied and that no second OrderInfo exists.
            Ui.Until(() => File.Exists(Path.Combine("processed", "2001-again.xml")));
            Assert.Equal(150, o.Amount);
            Assert.Single(Ui.Run(() => app.Orders.Where(x => x.GenRefID == 2001).ToList()));
        }

        [Fact]
        public void FillsMakeTheOrderFilledAtTheWeightedAverage()
        {
            OrderInfo o = Place(2002);
            // Two fills: 100 at 10.00 and 50 at 10.30 give (1000 + 515) / 150 = 10.10 as the
            // average price.
            app.StandIn.Command("fill " + o.OrderID + " 100 10.00");
            Ui.Until(() => o.SharesFilled == 100);
            app.StandIn.Command("fill " + o.OrderID + " 50 10.30");
            Ui.Until(() => o.SharesFilled == 150);

            Assert.Equal(OrderStatus.Filled, o.Status);
            Assert.Equal(0, o.SharesRemaining);
            Assert.Equal(10.10, o.Price, 6);
            string[] events = Events(o);
            Assert.Contains("The order has been partially filled with 100 shares @ 10.00", events);
            Assert.Contains("The order has been completely filled @ 10.10", events);
        }

        [Fact]
        public void AmendOfAWorkingOrderIsSentUnderTheSameId()
        {
            OrderInfo o = Place(2003);
            int id = o.OrderID;
            // On NASDAQ the amend goes out as a modify; the wait on Amount shows it was applied to
            // the same OrderInfo.
            Ui.Drop(app.Folder, "2003-amend.xml", Ui.Orders(Ui.Order(2003, "Amend", qty: 200, price: "10.5")));
            Ui.Until(() => o.Amount == 200);

            Assert.Equal(id, o.OrderID);
            Assert.Equal(10.5, o.Price, 6);
            // Unlike the place line, the modify line names no symbol.
            Assert.Contains("modify " + id + ": Buy Limit 200 @ 10.5/0", app.StandInLog.ToString());
        }

        [Fact]
        public void AmendOnACancelReplaceExchangeCancelsThenPlacesUnderANewId()
        {
            // SGX takes the cancel-replace path: the amend cancels the old id and places 300 under
            // a new, higher id.
            OrderInfo o = Place(2004, "SGX");
            int id = o.OrderID;
            Ui.Drop(app.Folder, "2004-amend.xml", Ui.Orders(Ui.Order(2004, "Amend", qty: 300, price: "10.5", primaryExch: "SGX")));
            // Waiting on both the new id and Submitted means the place for the new id has already
            // been logged.
            Ui.Until(() => o.OrderID > id && o.Status == OrderStatus.Submitted);

            string log = app.StandInLog.ToString();
            // The cancel of the old id must come before the place of the new one in the log.
            Assert.True(log.IndexOf("cancel " + id) < log.IndexOf("place " + o.OrderID + ": Buy Limit 300 AAPL @ 10.5/0"));
            // Needed because a missing cancel gives IndexOf -1, which would pass the ordering
            // check above.
            Assert.True(log.IndexOf("cancel " + id) >= 0);
            Assert.Equal(300, o.Amount);
        }

        [Fact]
        public void CancelMakesAWorkingOrderCanceledAndIsRefusedOnAFilledOne()
        {
            OrderInfo working = Place(2005);
            OrderInfo filled = Place(2015);
            // All 150 of 2015 are filled, so that order is fully filled when its cancel arrives.
            app.StandIn.Command("fill " + filled.OrderID + " 150 10.00");
            Ui.Until(() => filled.SharesRemaining == 0);

            // One file cancels both orders. The wait covers only 2005; the filled order must stay
            // Filled, with no cancel line sent to TWS for it.
            Ui.Drop(app.Folder, "2005-cancel.xml", Ui.Orders(Ui.Order(2005, "Cancel"), Ui.Order(2015, "Cancel")));
            Ui.Until(() => working.Status == OrderStatus.Canceled);

            Assert.Contains("Received cancel command, sending a request to IB system", Events(working));
            Assert.Equal(OrderStatus.Filled, filled.Status);
            Assert.DoesNotContain("cancel " + filled.OrderID, app.StandInLog.ToString());
        }

        [Fact]
        public void ErrorsLandOnTheirOrderOrInAllMessages()
        {
            OrderInfo o = Place(2006);
            // Code 202 becomes a Message and 399 a Warning. 201 is kept with its code and the
            // symbol, and id 0 with code 2104 goes to allMessages as a Status.
            app.StandIn.Command("error " + o.OrderID + " 202 Order Canceled - reason:");
            app.StandIn.Command("error " + o.OrderID + " 399 Order message: warning");
            app.StandIn.Command("error " + o.OrderID + " 201 Order rejected - reason: test");
            app.StandIn.Command("error 0 2104 Market data farm connection is OK:usfarm");
            // A status that is no OrderStatus lands on its order as an error too.
            app.StandIn.Command("status " + o.OrderID + " Inactive");
            // Waits for the 201 rejection, the unknown-status error and the 2104 message before
            // the event-type checks below.
            Ui.Until(() => Ui.Run(() => o.Events.Count(e => e.EventMessage.Contains("Order rejected")) == 1));
            Ui.Until(() => Ui.Run(() => o.Events.Any(e => e.EventType == EvntType.Error && e.EventMessage == "Received unknown status: 'Inactive'")));
            Ui.Until(() => app.Messages("allMessages").Any(m => m.EventMessage.Contains("usfarm")));

            Assert.Equal(EvntType.Message, Ui.Run(() => o.Events.First(e => e.EventMessage == "Order Canceled - reason:").EventType));
            Assert.Equal(EvntType.Warning, Ui.Run(() => o.Events.First(e => e.EventMessage == "Order message: warning").EventType));
            Assert.Contains("ErrorCode=201, Order rejected - reason: test, Symbol=AAPL", Events(o));
            Assert.Equal(EvntType.Status, app.Messages("allMessages").First(m => m.EventMessage.Contains("usfarm")).EventType);
        }

        [Fact]
        public void ConnectionLostAndRestoredErrorsToggleTheBroker()
        {
            // This is a baseline count, because the shared fixture has already logged earlier
            // ready messages.
            int ready = app.Messages("allConnectivityMessages").Count(m => m.EventMessage == "Broker is ready to trade !");
            // Code 1100 logs a Disconnected entry, and 1102 then brings one more ready message.
            app.StandIn.Command("error 0 1100 Connectivity between IB and TWS has been lost");
            Ui.Until(() => app.Messages("allConnectivityMessages").Any(m => m.EventType == EvntType.Disconnected));
            app.StandIn.Command("error 0 1102 Connectivity between IB and TWS has been restored - data maintained.");
            Ui.Until(() => app.Messages("allConnectivityMessages").Count(m => m.EventMessage == "Broker is ready to trade !") == ready + 1);

            Assert.Contains("Connectivity between IB and TWS has been lost", app.Messages("allConnectivityMessages").Select(m => m.EventMessage));
            // Waits for the resync before ending, since the next test on the shared fixture uses
            // the same connection.
            app.WaitResynced();
        }

        [Fact]
        public void AClosedSocketReconnectsAndResyncCancelsOrdersTwsNoLongerHolds()
        {
            OrderInfo o = Place(2007);
            int ready = app.Messages("allConnectivityMessages").Count(m => m.EventMessage == "Broker is ready to trade !");
            int lost = app.Messages("allConnectivityMessages").Count(m => m.EventType == EvntType.Disconnected);
            // Stopping app.StandIn closes the socket, which raises the Disconnected count by one.
            app.StandIn.Stop();
            // An order that comes while TWS is away is sent once the resync is done.
            Ui.Until(() => app.Messages("allConnectivityMessages").Count(m => m.EventType == EvntType.Disconnected) == lost + 1);
            // While disconnected, the order is only taken into the list, so app.Order(2017) being
            // non-null is all the wait needs.
            Ui.Drop(app.Folder, "2017.xml", Ui.Orders(Ui.Order(2017)));
            Ui.Until(() => app.Order(2017) != null);
            // With 100 passed here, the order sent after the resync must get an id of at least
            // 100. 2007 is not held by the restarted TWS side, so the resync cancels it.
            app.StartStandIn(100);
            Ui.Until(() => app.Messages("allConnectivityMessages").Count(m => m.EventMessage == "Broker is ready to trade !") == ready + 1);
            Ui.Until(() => o.Status == OrderStatus.Canceled);
            Assert.True(app.Submitted(2017).OrderID >= 100);

            Assert.Contains(app.Messages("allConnectivityMessages"), m => m.EventType == EvntType.Disconnected);
            Assert.Contains("Order is with unknown status, most probably is to be Canceled", Events(o));
            // The resync reports the gen_ref_ids it canceled in allMessages, 2007 among them.
            Assert.Contains(app.Messages("allMessages"), m => m.EventMessage.StartsWith("Orders with genRefIDs=") && m.EventMessage.Contains("2007"));
            app.WaitResynced();
        }

        [Fact]
        public void AlgoOrdersReachTwsWithTheirStrategyAndParams()
        {
            // extra adds an IBalgo block whose element names differ from the TWS tag names checked
            // below.
            OrderInfo o = Place(2008, extra: "<IBalgo><algoStrategy>Arrival Price</algoStrategy><MaxPercentage>0.1</MaxPercentage>" +
                "<Urgency_RiskAversion>Neutral</Urgency_RiskAversion><Attempt_completion_by_EOD>1</Attempt_completion_by_EOD>" +
                "<StartTime>09:00:00 EST</StartTime><EndTime>16:00:00 EST</EndTime><Allow_trading_past_end_time>0</Allow_trading_past_end_time></IBalgo>");

            // "Arrival Price" in the XML is mapped to the ArrivalPx strategy name.
            Assert.Equal("ArrivalPx", o.algoStrategy);
            // Params reach TWS in the XML's order, each under its TWS tag: MaxPercentage as
            // maxPctVol, Urgency_RiskAversion as riskAversion, Attempt_completion_by_EOD as
            // forceCompletion, and so on.
            Assert.Contains("algo ArrivalPx maxPctVol=0.1,riskAversion=Neutral,forceCompletion=1,startTime=09:00:00 EST," +
                "endTime=16:00:00 EST,allowPastEndTime=0", app.StandInLog.ToString());
        }
    }
}
