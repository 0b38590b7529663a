// Replacement for the Krs.Ats.IBNet client library (which cannot be had here): the order,
// contract and event types that IBosa uses, with only the members that IBosa calls.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Krs.Ats.IBNet
{
    public enum ActionSide { Buy, Sell }

    public enum OrderType { Market, Stop, Limit, LimitOnClose, MarketOnClose }

    /// <summary>Status names as TWS sends them.</summary>
    public enum OrderStatus { PendingSubmit, PreSubmitted, Submitted, PendingCancel, Canceled, Filled, Inactive }

    public enum TimeInForce
    {
        [Description("DAY")] Day,
        [Description("GTC")] GoodTillCancel,
        [Description("IOC")] ImmediateOrCancel,
        [Description("GTD")] GoodTillDate,
        [Description("OPG")] MarketOnOpen,
        [Description("FOK")] FillOrKill,
        [Description("DTC")] DayTillCanceled
    }

    public enum SecurityType
    {
        [Description("STK")] Stock,
        [Description("OPT")] Option,
        [Description("FUT")] Future,
        [Description("IND")] Index,
        [Description("FOP")] FutureOption,
        [Description("CASH")] Cash,
        [Description("BAG")] Bag,
        [Description("WAR")] Warrant,
        [Description("BOND")] Bond
    }

    /// <summary>
    /// Only Information (4) exists here. The TWS API defines server log levels 1 to 5, from System
    /// to Detail.
    /// </summary>
    public enum LogLevel { Information = 4 }

    public class TagValue
    {
        public TagValue(string tag, string value) { Tag = tag; Value = value; }
        public string Tag { get; set; }
        public string Value { get; set; }
    }

    public class Order
    {
        public int OrderId { get; set; }
        public int PermId { get; set; }
        public string Account { get; set; }
        public ActionSide Action { get; set; }
        public OrderType OrderType { get; set; }
        public int TotalQuantity { get; set; }
        public decimal LimitPrice { get; set; }
        public decimal AuxPrice { get; set; }
        public TimeInForce Tif { get; set; }
        public string OrderRef { get; set; }
        public int DisplaySize { get; set; }
        public bool? OutsideRth { get; set; }
        public string AlgoStrategy { get; set; }
        public Collection<TagValue> AlgoParams { get; set; }
    }

    public class Contract
    {
        public string Symbol { get; set; }
        public SecurityType SecurityType { get; set; }
        public string Exchange { get; set; }
        public string Currency { get; set; }
        public string PrimaryExchange { get; set; }
    }

    public class Execution
    {
        public int OrderId { get; set; }
        public int Shares { get; set; }
        public string AccountNumber { get; set; }
        public string ExecutionId { get; set; }
        public double Price { get; set; }
    }

    public class ExecutionFilter
    {
        public int ClientId { get; set; }
    }

    public class OrderState
    {
        public OrderStatus Status { get; set; }
    }

    public class NextValidIdEventArgs : EventArgs
    {
        public int OrderId { get; set; }
    }

    public class OpenOrderEventArgs : EventArgs
    {
        public int OrderId { get; set; }
        public Order Order { get; set; }
        public OrderState OrderState { get; set; }
    }

    public class OrderStatusEventArgs : EventArgs
    {
        public int OrderId { get; set; }
        public OrderStatus Status { get; set; }
        public int Filled { get; set; }
        public int Remaining { get; set; }
        public decimal AverageFillPrice { get; set; }
        public int PermId { get; set; }
        public int ParentId { get; set; }
        public decimal LastFillPrice { get; set; }
        public int ClientId { get; set; }
        public string WhyHeld { get; set; }
    }

    public class ExecDetailsEventArgs : EventArgs
    {
        public int RequestId { get; set; }
        public Execution Execution { get; set; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public int TickerId { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class ManagedAccountsEventArgs : EventArgs
    {
        public string AccountsList { get; set; }
    }

    public class ConnectionClosedEventArgs : EventArgs
    {
    }

    /// <summary>Maps enum values to and from the codes in their Description attributes.</summary>
    public static class EnumDescConverter
    {
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attrs = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attrs != null && attrs.Length > 0 ? attrs[0].Description : value.ToString();
        }

        public static object GetEnumValue(Type enumType, string description)
        {
            foreach (Enum value in Enum.GetValues(enumType))
                if (string.Equals(GetEnumDescription(value), description, StringComparison.OrdinalIgnoreCase))
                    return value;
            return Enum.Parse(enumType, description, true);
        }
    }
}
