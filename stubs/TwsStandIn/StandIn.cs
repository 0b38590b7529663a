// Plain TWS stand-in (Trader Workstation cannot be had here). It listens on 127.0.0.1, speaks the
// line protocol of the Krs.Ats.IBNet replacement and keeps the orders that clients send it. It
// makes up no fills, prices or errors: those come from the commands typed on its console
// (fill, status, error, drop).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Krs.Ats.IBNet;

namespace TwsStandIn
{
    public class StandIn
    {
        private class HeldOrder
        {
            public int Id, ClientId, Filled, PermId;
            public Contract Contract;
            public Order Order;
            public string Status;
            public decimal AvgPrice, LastPrice;
            public bool Open { get { return Status != "Filled" && Status != "Canceled"; } }
        }

        private class Client
        {
            public int ClientId;
            public TcpClient Tcp;
            public StreamWriter Writer;
        }

        private class Fill
        {
            public int ClientId, OrderId, Shares;
            public string Account, ExecId;
            public decimal Price;
        }

        private readonly object sync = new object();
        private readonly Dictionary<int, HeldOrder> orders = new Dictionary<int, HeldOrder>();
        private readonly List<Fill> fills = new List<Fill>();
        private readonly List<Client> clients = new List<Client>();
        private TcpListener listener;
        private int highestId;
        private int execCount;
        private readonly int started = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond);

        public TextWriter Log = Console.Out;

        /// <summary>
        /// TWS keeps its order ids across restarts; a restarted stand-in is given the first id to
        /// hand out.
        /// </summary>
        public StandIn(int firstId = 1)
        {
            highestId = firstId - 1;
        }

        /// <summary>Starts listening; port 0 takes a free one. Returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "TWS stand-in listener" }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            listener.Stop();
            Drop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient tcp = listener.AcceptTcpClient();
                    new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient tcp)
        {
            Client c = new Client { Tcp = tcp };
            try
            {
                NetworkStream stream = tcp.GetStream();
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                c.Writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                string[] hello = Protocol.Split(reader.ReadLine());
                if (hello.Length < 2 || hello[0] != "HELLO") return;
                c.ClientId = Protocol.Int(hello[1]);
                lock (sync)
                {
                    clients.Add(c);
                    Send(c, "VERSION", 76, DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture));
                    Send(c, "NEXTID", highestId + 1);
                }
                Say("client {0} connected", c.ClientId);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lock (sync) Handle(c, Protocol.Split(line));
                }
            }
            catch (Exception) { }
            lock (sync) clients.Remove(c);
            tcp.Close();
            Say("client {0} disconnected", c.ClientId);
        }

        private void Handle(Client c, string[] f)
        {
            switch (f[0])
            {
                case "PLACE":
                    {
                        int id = Protocol.Int(f[1]);
                        Seen(id);
                        Contract contract;
                        Order order = Protocol.ParseOrder(f, 2, out contract);
                        HeldOrder held;
                        if (orders.TryGetValue(id, out held))
                        {
                            // From a resent order, only quantity, prices, side and type are taken
                            // here, and the rest is ignored. TWS applies other changed fields too,
                            // such as the time in force.
                            held.Order.TotalQuantity = order.TotalQuantity;
                            held.Order.LimitPrice = order.LimitPrice;
                            held.Order.AuxPrice = order.AuxPrice;
                            held.Order.Action = order.Action;
                            held.Order.OrderType = order.OrderType;
                            Say("modify {0}: {1} {2} {3} @ {4}/{5}", id, order.Action, order.OrderType, order.TotalQuantity, order.LimitPrice, order.AuxPrice);
                        }
                        else
                        {
                            // The permanent id is made up as 1000 plus the order id. TWS assigns
                            // its own permanent ids, which do not follow from the order id.
                            held = new HeldOrder { Id = id, ClientId = c.ClientId, Contract = contract, Order = order, PermId = 1000 + id };
                            orders[id] = held;
                            Say("place {0}: {1} {2} {3} {4} @ {5}/{6}{7}", id, order.Action, order.OrderType, order.TotalQuantity,
                                contract.Symbol, order.LimitPrice, order.AuxPrice,
                                order.AlgoStrategy == null ? "" : " algo " + order.AlgoStrategy + " " +
                                string.Join(",", order.AlgoParams.Select(tv => tv.Tag + "=" + tv.Value)));
                        }
                        held.Status = "Submitted";
                        SendStatus(held);
                        break;
                    }
                case "CANCEL":
                    {
                        int id = Protocol.Int(f[1]);
                        HeldOrder held;
                        if (orders.TryGetValue(id, out held) && held.Open)
                        {
                            held.Status = "Canceled";
                            Say("cancel {0}", id);
                            SendStatus(held);
                        }
                        else
                            Send(c, "ERROR", id, 135, "Can't find order with id =" + id);
                        break;
                    }
                case "EXECS":
                    {
                        int clientId = Protocol.Int(f[2]);
                        foreach (Fill x in fills.Where(x => x.ClientId == clientId))
                            Send(c, "EXEC", f[1], x.OrderId, x.Shares, x.Account, x.ExecId, x.Price);
                        break;
                    }
                case "OPENORDERS":
                    foreach (HeldOrder held in orders.Values.Where(o => o.Open))
                    {
                        List<object> fields = new List<object> { "OPEN", held.Id, held.Status };
                        fields.AddRange(Protocol.OrderFields(held.Contract, held.Order));
                        Send(c, fields.ToArray());
                        Send(c, StatusFields(held));
                    }
                    break;
            }
        }

        /// <summary>A line typed on the console.</summary>
        public void Command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            try
            {
                lock (sync)
                {
                    HeldOrder held;
                    switch (w[0])
                    {
                        case "fill":
                            held = orders[Protocol.Int(w[1])];
                            // Nothing here keeps the filled shares within the order's quantity, so
                            // a fill past it can leave Remaining negative, which TWS never
                            // reports. A first fill of 0 shares divides by zero, and the catch
                            // below prints the error.
                            int shares = Protocol.Int(w[2]);
                            decimal price = Protocol.Dec(w[3]);
                            Fill x = new Fill
                            {
                                ClientId = held.ClientId, OrderId = held.Id, Shares = shares, Price = price,
                                Account = held.Order.Account, ExecId = string.Format("{0:x8}.{1:x8}.01.01", started, ++execCount)
                            };
                            fills.Add(x);
                            held.AvgPrice = (held.AvgPrice * held.Filled + price * shares) / (held.Filled + shares);
                            held.Filled += shares;
                            held.LastPrice = price;
                            held.Status = held.Filled >= held.Order.TotalQuantity ? "Filled" : "Submitted";
                            Say("fill {0}: {1} @ {2}, execId {3}", held.Id, shares, price, x.ExecId);
                            SendTo(held.ClientId, "EXEC", -1, x.OrderId, x.Shares, x.Account, x.ExecId, x.Price);
                            SendStatus(held);
                            break;
                        case "status":
                            held = orders[Protocol.Int(w[1])];
                            // Any word is accepted as a status name. IBClient drops a STATUS line
                            // whose name is not one of its OrderStatus values.
                            held.Status = w[2];
                            SendStatus(held);
                            break;
                        case "error":
                            int id = Protocol.Int(w[1]);
                            object[] error = { "ERROR", id, Protocol.Int(w[2]), string.Join(" ", w.Skip(3)) };
                            if (orders.TryGetValue(id, out held))
                                SendTo(held.ClientId, error);
                            else
                                foreach (Client c in clients.ToList()) Send(c, error);
                            break;
                        case "drop":
                            Drop();
                            break;
                        default:
                            Say("commands: fill ID SHARES PRICE | status ID NAME | error ID CODE TEXT | drop");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Say("{0}: {1}", line, e.Message);
            }
        }

        private void Drop()
        {
            lock (sync)
            {
                foreach (Client c in clients) c.Tcp.Close();
                clients.Clear();
            }
        }

        private void Seen(int id)
        {
            if (id > highestId) highestId = id;
        }

        private object[] StatusFields(HeldOrder o)
        {
            // ParentId is always 0 and WhyHeld always empty here. TWS sends the parent's id for
            // child orders and a reason when an order is held.
            return new object[] { "STATUS", o.Id, o.Status, o.Filled, o.Order.TotalQuantity - o.Filled, o.AvgPrice,
                o.PermId, 0, o.LastPrice, o.ClientId, "" };
        }

        private void SendStatus(HeldOrder o)
        {
            SendTo(o.ClientId, StatusFields(o));
        }

        private void SendTo(int clientId, params object[] fields)
        {
            List<Client> to = clients.Where(c => c.ClientId == clientId).ToList();
            if (to.Count == 0) Say("client {0} is not connected", clientId);
            foreach (Client c in to) Send(c, fields);
        }

        private void Send(Client c, params object[] fields)
        {
            try { c.Writer.WriteLine(Protocol.Join(fields)); }
            catch (Exception) { }
        }

        private void Say(string format, params object[] args)
        {
            Log.WriteLine(format, args);
        }
    }
}
