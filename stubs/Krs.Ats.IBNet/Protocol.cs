// Part of the Krs.Ats.IBNet replacement: the line format shared by IBClient and the TWS stand-in.
// A line is tab-separated fields; an order travels as its contract and order fields, then the
// count of algo params and each param's tag and value.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Krs.Ats.IBNet
{
    public static class Protocol
    {
        public static string Join(params object[] fields)
        {
            // Tabs and line breaks inside a field become spaces, so a field never splits a line,
            // but those characters are lost. A null field becomes an empty string, which is why
            // ParseOrder reads an empty OutsideRth or AlgoStrategy as null.
            return string.Join("\t", fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture)
                .Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ')));
        }

        public static string[] Split(string line)
        {
            return line == null ? new string[0] : line.Split('\t');
        }

        public static int Int(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        public static decimal Dec(string s)
        {
            return decimal.Parse(s, CultureInfo.InvariantCulture);
        }

        public static IEnumerable<object> OrderFields(Contract c, Order o)
        {
            List<object> f = new List<object> {
                c.Symbol, c.SecurityType, c.Exchange, c.Currency, c.PrimaryExchange,
                o.Account, o.Action, o.OrderType, o.TotalQuantity, o.LimitPrice, o.AuxPrice, o.Tif,
                o.OrderRef, o.DisplaySize, o.OutsideRth, o.AlgoStrategy };
            ICollection<TagValue> algo = o.AlgoParams ?? new Collection<TagValue>();
            f.Add(algo.Count);
            foreach (TagValue tv in algo)
            {
                f.Add(tv.Tag);
                f.Add(tv.Value);
            }
            return f;
        }

        /// <summary>Reads what OrderFields wrote, starting at field index <paramref name="at"/>.</summary>
        public static Order ParseOrder(string[] f, int at, out Contract c)
        {
            c = new Contract
            {
                Symbol = f[at], SecurityType = (SecurityType)Enum.Parse(typeof(SecurityType), f[at + 1]),
                Exchange = f[at + 2], Currency = f[at + 3], PrimaryExchange = f[at + 4]
            };
            Order o = new Order
            {
                Account = f[at + 5],
                Action = (ActionSide)Enum.Parse(typeof(ActionSide), f[at + 6]),
                OrderType = (OrderType)Enum.Parse(typeof(OrderType), f[at + 7]),
                TotalQuantity = Int(f[at + 8]),
                LimitPrice = Dec(f[at + 9]),
                AuxPrice = Dec(f[at + 10]),
                Tif = (TimeInForce)Enum.Parse(typeof(TimeInForce), f[at + 11]),
                OrderRef = f[at + 12],
                DisplaySize = Int(f[at + 13]),
                OutsideRth = f[at + 14] == "" ? (bool?)null : bool.Parse(f[at + 14]),
                AlgoStrategy = f[at + 15] == "" ? null : f[at + 15],
                AlgoParams = new Collection<TagValue>()
            };
            int n = Int(f[at + 16]);
            for (int i = 0; i < n; i++)
                o.AlgoParams.Add(new TagValue(f[at + 17 + 2 * i], f[at + 18 + 2 * i]));
            return o;
        }
    }
}
