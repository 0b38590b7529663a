// Replacement for the Krs.Ats.IBNet client (which cannot be had here): a TCP client that talks to
// TWS, or to the TWS stand-in in stubs/TwsStandIn, in a small line protocol of its own. Each call
// is sent as one line of tab-separated fields; a reader thread raises the events from the lines
// that come back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Krs.Ats.IBNet
{
    public class IBClient
    {
        private TcpClient tcp;
        private StreamWriter writer;
        private StreamReader reader;
        private volatile bool connected;
        private volatile bool closing;

        public event EventHandler<NextValidIdEventArgs> NextValidId;
        public event EventHandler<OpenOrderEventArgs> OpenOrder;
        public event EventHandler<OrderStatusEventArgs> OrderStatus;
        public event EventHandler<ExecDetailsEventArgs> ExecDetails;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<ManagedAccountsEventArgs> ManagedAccounts;
        /// <summary>
        /// This stub never raises ManagedAccounts. The real client raises it when TWS sends the
        /// list of managed accounts after a connection.
        /// </summary>
        public event EventHandler<ConnectionClosedEventArgs> ConnectionClosed;

        public bool Connected { get { return connected; } }
        public int ServerVersion { get; private set; }
        public string TwsConnectionTime { get; private set; }

        /// <summary>
        /// Connects and waits for the server's greeting; a refused connection or no greeting
        /// leaves Connected false.
        /// </summary>
        public void Connect(string host, int port, int clientId)
        {
            try
            {
                tcp = new TcpClient();
                tcp.Connect(host, port);
                NetworkStream stream = tcp.GetStream();
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                reader = new StreamReader(stream, Encoding.UTF8);
                writer.WriteLine(Protocol.Join("HELLO", clientId));
                tcp.ReceiveTimeout = 5000;
                string[] greeting = Protocol.Split(reader.ReadLine());
                tcp.ReceiveTimeout = 0;
                if (greeting.Length < 3 || greeting[0] != "VERSION")
                    throw new IOException("no greeting from TWS");
                ServerVersion = int.Parse(greeting[1], CultureInfo.InvariantCulture);
                TwsConnectionTime = greeting[2];
                connected = true;
                new Thread(ReadLoop) { IsBackground = true, Name = "IBClient reader" }.Start();
            }
            catch (Exception)
            {
                connected = false;
                if (tcp != null) tcp.Close();
            }
        }

        public void Disconnect()
        {
            closing = true;
            connected = false;
            if (tcp != null) tcp.Close();
        }

        public void SetServerLogLevel(LogLevel level)
        {
            Send("LOGLEVEL", (int)level);
        }

        public void RequestExecutions(int requestId, ExecutionFilter filter)
        {
            Send("EXECS", requestId, filter.ClientId);
        }

        public void RequestAllOpenOrders()
        {
            Send("OPENORDERS");
        }

        public void CancelOrder(int orderId)
        {
            Send("CANCEL", orderId);
        }

        public void PlaceOrder(int orderId, Contract contract, Order order)
        {
            List<object> fields = new List<object> { "PLACE", orderId };
            fields.AddRange(Protocol.OrderFields(contract, order));
            Send(fields.ToArray());
        }

        private void Send(params object[] fields)
        {
            if (!connected)
            {
                Raise(Error, new ErrorEventArgs { TickerId = -1, ErrorCode = 504, ErrorMsg = "Not connected" });
                return;
            }
            try
            {
                lock (writer) writer.WriteLine(Protocol.Join(fields));
            }
            catch (Exception)
            {
                Closed();
            }
        }

        private void ReadLoop()
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    try
                    {
                        Dispatch(Protocol.Split(line));
                    }
                    catch (FormatException) { }
                    catch (ArgumentException) { }
                    catch (IndexOutOfRangeException) { }
                }
            }
            catch (Exception) { }
            Closed();
        }

        private void Closed()
        {
            bool was = connected;
            connected = false;
            if (tcp != null) tcp.Close();
            if (was && !closing)
                Raise(ConnectionClosed, new ConnectionClosedEventArgs());
        }

        private void Dispatch(string[] f)
        {
            switch (f[0])
            {
                case "NEXTID":
                    Raise(NextValidId, new NextValidIdEventArgs { OrderId = Protocol.Int(f[1]) });
                    break;
                case "STATUS":
                    Raise(OrderStatus, new OrderStatusEventArgs
                    {
                        OrderId = Protocol.Int(f[1]),
                        Status = (OrderStatus)Enum.Parse(typeof(OrderStatus), f[2], true),
                        Filled = Protocol.Int(f[3]),
                        Remaining = Protocol.Int(f[4]),
                        AverageFillPrice = Protocol.Dec(f[5]),
                        PermId = Protocol.Int(f[6]),
                        ParentId = Protocol.Int(f[7]),
                        LastFillPrice = Protocol.Dec(f[8]),
                        ClientId = Protocol.Int(f[9]),
                        WhyHeld = f[10]
                    });
                    break;
                case "OPEN":
                    Contract contract;
                    Order order = Protocol.ParseOrder(f, 3, out contract);
                    order.OrderId = Protocol.Int(f[1]);
                    Raise(OpenOrder, new OpenOrderEventArgs
                    {
                        OrderId = order.OrderId,
                        Order = order,
                        OrderState = new OrderState { Status = (OrderStatus)Enum.Parse(typeof(OrderStatus), f[2], true) }
                    });
                    break;
                case "EXEC":
                    Raise(ExecDetails, new ExecDetailsEventArgs
                    {
                        RequestId = Protocol.Int(f[1]),
                        Execution = new Execution
                        {
                            OrderId = Protocol.Int(f[2]),
                            Shares = Protocol.Int(f[3]),
                            AccountNumber = f[4],
                            ExecutionId = f[5],
                            Price = (double)Protocol.Dec(f[6])
                        }
                    });
                    break;
                case "ERROR":
                    Raise(Error, new ErrorEventArgs { TickerId = Protocol.Int(f[1]), ErrorCode = Protocol.Int(f[2]), ErrorMsg = f[3] });
                    break;
            }
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null) handler(this, args);
        }
    }
}
