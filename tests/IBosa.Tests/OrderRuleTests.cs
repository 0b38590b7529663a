/*
 * Exercises OrderInfo and OrdersList directly, with no form or TWS connection. Working builds an
 * order already set to Submitted, so fills, modify and replace all start from a working order.
 * Each test then calls the OrderInfo methods in the sequence the jobs use: setStatus, doFill,
 * prepareModify, getModifiedOrder, then applyModify or applyReplace. On the list,
 * setUnsynchronized is followed by markUnsynchronized.
 */
using System;
using Krs.Ats.IBNet;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// The rules that the order jobs rest on: fills, modify, cancel-replace, type mapping, resync.
    /// </summary>
    public class OrderRuleTests
    {
        /// <summary>
        /// The defaults give a BuyLimit of 300 at 10 on account DU1, with a lower-case Tif that
        /// applyReplace turns into GTC.
        /// </summary>
        private static OrderInfo Working(long id, IBosa.OrderType type = IBosa.OrderType.BuyLimit, int amount = 300, double price = 10)
        {
            OrderInfo o = new OrderInfo(id, type) { Amount = amount, Price = price, Account = "DU1", Tif = "gtc" };
            o.setStatus(OrderStatus.Submitted, EvntType.Status, "working");
            return o;
        }

        [Fact]
        public void FillsAverageTheirPricesAndARepeatedExecutionIdIsIgnored()
        {
            // A market sell of 150 at price 0, so the first fill sets the price outright.
            OrderInfo o = Working(1, IBosa.OrderType.SellMarket, 150, 0);
            // Even a part fill of 100 of 150 sets Filled here, and doFill returns true for a new
            // execution id.
            Assert.True(o.doFill(100, 10.00, "e1"));
            Assert.Equal(10.00, o.Price, 6);
            Assert.Equal(OrderStatus.Filled, o.Status);
            // Repeating e1 returns false and changes neither the count nor the price.
            Assert.False(o.doFill(100, 99.00, "e1"));
            Assert.Equal(100, o.SharesFilled);
            Assert.True(o.doFill(50, 10.30, "e2"));

            // 100 at 10.00 and 50 at 10.30 average to 1515 / 150 = 10.10.
            Assert.Equal(10.10, o.Price, 6);
            Assert.Equal(150, o.SharesFilled);
            Assert.Equal(0, o.SharesRemaining);
            // Events[0] is the latest event, so the complete fill comes before the partial one.
            Assert.Equal("The order has been completely filled @ 10.10", o.Events[0].EventMessage);
            Assert.Equal("The order has been partially filled with 100 shares @ 10.00", o.Events[1].EventMessage);
        }

        [Fact]
        public void ModifyAppliesOnlyWhenPreparedAndKeepsAFilledOrdersPriceAndAmount()
        {
            OrderInfo o = Working(1);
            // Without prepareModify, applyModify changes nothing.
            o.applyModify();
            Assert.Equal(300, o.Amount);

            o.prepareModify(200, 11, IBosa.OrderType.BuyStop);
            // getModifiedOrder builds the TWS order, where a stop puts 11 in AuxPrice. The
            // OrderInfo itself keeps 300 until applyModify.
            Order sent = o.getModifiedOrder();
            Assert.Equal(Krs.Ats.IBNet.OrderType.Stop, sent.OrderType);
            Assert.Equal(11m, sent.AuxPrice);
            Assert.Equal(200, sent.TotalQuantity);
            Assert.Equal(300, o.Amount);
            // applyModify copies the prepared type, price and amount, resets SharesRemaining to
            // 200 and clears PendingModify.
            o.applyModify();
            Assert.Equal(IBosa.OrderType.BuyStop, o.Type);
            Assert.Equal(11, o.Price);
            Assert.Equal(200, o.Amount);
            Assert.Equal(200, o.SharesRemaining);
            Assert.False(o.PendingModify);

            // After a fill of 50, the type follows the modify but Amount stays at 200 rather than
            // 400.
            o.doFill(50, 11, "e1");
            o.prepareModify(400, 12, IBosa.OrderType.BuyLimit);
            o.applyModify();
            Assert.Equal(IBosa.OrderType.BuyLimit, o.Type);
            Assert.Equal(200, o.Amount);

            // Building the modified order of a filled market order leaves its average fill price.
            OrderInfo market = Working(2, IBosa.OrderType.BuyMarket, 300, 0);
            market.doFill(100, 10, "e1");
            market.prepareModify(300, 0, IBosa.OrderType.BuyMarket);
            // With 100 filled at 10, building a modify at price 0 leaves Price at 10.
            market.getModifiedOrder();
            Assert.Equal(10, market.Price);
        }

        [Fact]
        public void ReplaceStartsANewOrderForWhatIsLeftAndKeepsTheReplacedId()
        {
            OrderInfo o = Working(1);
            o.OrderID = 7;
            // Amount 300 with 100 filled: replacing at 250 leaves 250 - 100 = 150 for the new
            // order.
            o.doFill(100, 10, "e1");
            o.setStatus(OrderStatus.PendingCancelReplace, EvntType.Status, "replace");
            o.algoStrategy = "Twap";
            o.prepareModify(250, 10.5, IBosa.OrderType.BuyLimit);
            o.applyReplace();

            // The replace sets OrderID to -1, the value an order that was never sent has.
            Assert.Equal(-1, o.OrderID);
            Assert.Equal(150, o.Amount);
            Assert.Equal(10.5, o.Price, 6);
            Assert.Equal("DU1", o.Account);
            // Tif comes back upper-cased, while account and algo strategy carry over.
            Assert.Equal("GTC", o.Tif);
            Assert.Equal("Twap", o.algoStrategy);

            // At or below what is filled, the remaining count is kept.
            o.prepareModify(50, 10.6, IBosa.OrderType.BuyLimit);
            o.applyReplace();
            Assert.Equal(150, o.Amount);
        }

        [Fact]
        public void OrderTypesMapBothWays()
        {
            // Every OrderType value must survive going through .order and back through
            // GetOrderType.
            foreach (IBosa.OrderType type in Enum.GetValues(typeof(IBosa.OrderType)))
                Assert.Equal(type, OrderInfo.GetOrderType(new OrderInfo(1, type).order));
        }

        [Fact]
        public void ResyncCancelsOnlyWorkingOrdersThatNoStatusConfirmed()
        {
            OrdersList list = new OrdersList();
            OrderInfo confirmed = Working(1), silent = Working(2), filled = Working(3), canceled = Working(4);
            filled.doFill(300, 10, "e1");
            canceled.setStatus(OrderStatus.Canceled, EvntType.Status, "canceled");
            foreach (OrderInfo o in new[] { confirmed, silent, filled, canceled }) list.Add(o);

            // setUnsynchronized flags every order; clearing the flag on confirmed plays the part
            // of a status received from TWS.
            list.setUnsynchronized();
            confirmed.Unsynchronized = false;
            // Only 2 is returned: 1 was confirmed, 3 is Filled and 4 is Canceled, so neither of
            // the last two is working.
            Assert.Equal("2", list.markUnsynchronized());

            Assert.Equal(OrderStatus.Submitted, confirmed.Status);
            Assert.Equal(OrderStatus.Canceled, silent.Status);
            Assert.Equal(OrderStatus.Filled, filled.Status);
            Assert.False(silent.Unsynchronized || filled.Unsynchronized);
            // The flags are now cleared, so a second call finds nothing and returns an empty
            // string.
            Assert.Equal("", list.markUnsynchronized());
        }
    }
}
