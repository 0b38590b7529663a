/*
 * Runs MainForm against a StandIn and a local SMTP listener, and gives the tests the helpers to
 * reach it. Ui owns one background STA thread with a message loop. Ui.Run executes code on that
 * thread, and Ui.Until polls a condition there. AppFixture first resets the working folder and
 * saves an order history. It then starts the StandIn, writes the appSettings MainForm reads, and
 * only then builds and shows the form. Its constructor returns once the broker is reported ready
 * and the adapter has finished its resync. The Order, Orders and Drop helpers build XML orders and
 * place them in the program's folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// One UI thread with a message loop for the whole run, as Program gives MainForm.
    /// </summary>
    public static class Ui
    {
        private static Control control;
        /// <summary>
        /// Run compares against this so that code already on the UI thread runs directly instead of
        /// waiting on its own queue.
        /// </summary>
        private static Thread thread;

        private static Control Control
        {
            get
            {
                // The lock lets exactly one caller create the thread; every later call just
                // returns the field.
                lock (typeof(Ui))
                {
                    if (control == null)
                    {
                        Control made = null;
                        ManualResetEvent ready = new ManualResetEvent(false);
                        Thread t = new Thread(() =>
                        {
                            made = new Control();
                            // Reading Handle creates the window handle on this thread, which
                            // BeginInvoke needs in order to reach this loop; ready is set only
                            // afterwards.
                            IntPtr h = made.Handle;
                            ready.Set();
                            // Application.Run with no form keeps the loop going until the process
                            // ends; IsBackground lets the test run exit past it.
                            Application.Run();
                        });
                        t.SetApartmentState(ApartmentState.STA);
                        t.IsBackground = true;
                        t.Start();
                        ready.WaitOne();
                        control = made;
                        thread = t;
                    }
                    return control;
                }
            }
        }

        /// <summary>Runs f on the UI thread; fails, rather than hangs, when that thread does not answer.</summary>
        public static T Run<T>(Func<T> f)
        {
            // Nested calls run inline; for example, Until's condition calls Order, which calls Run
            // again on the UI thread.
            if (Thread.CurrentThread == thread) return f();
            // The 30-second wait turns a blocked UI thread into a failed assertion; EndInvoke then
            // returns f's result or rethrows what f threw.
            IAsyncResult r = Control.BeginInvoke(f);
            Assert.True(r.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)), "the UI thread did not answer");
            return (T)Control.EndInvoke(r);
        }

        /// <summary>
        /// CallerLineNumber fills in the caller's line, so a failed wait names itself; with the
        /// default 20 seconds that is at most about 400 checks, 50 ms apart.
        /// </summary>
        public static void Until(Func<bool> condition, int seconds = 20, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                // The deadline is checked only after a failed check, so a condition that already
                // holds passes even with seconds at 0.
                Assert.True(DateTime.Now < until, "condition at line " + line + " not met in time");
                Thread.Sleep(50);
            }
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            // Only non-public instance methods are searched, which reaches handlers such as
            // doError; an overloaded name makes GetMethod throw.
            return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
        }

        /// <summary>
        /// Sets appSettings for this run, in the configuration that ConfigurationManager has loaded
        /// (Mono's), before the classes that read them are made; a null value leaves the key out.
        /// </summary>
        public static void Settings(params object[] keysAndValues)
        {
            // configSystem and its Configuration property are the objects ConfigurationManager
            // reads AppSettings from, so these edits act in memory and nothing is saved.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Configuration config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // Values come in key and value pairs; Settings("a", 1, "b", null) sets a to "1" and
            // removes b.
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                // Removing first makes a repeated key take the new value.
                config.AppSettings.Settings.Remove((string)keysAndValues[i]);
                if (keysAndValues[i + 1] != null) config.AppSettings.Settings.Add((string)keysAndValues[i], Convert.ToString(keysAndValues[i + 1]));
            }
        }

        /// <summary>A file the program may be writing just now; empty until it can be read.</summary>
        public static string Text(string path)
        {
            try { return File.ReadAllText(path); }
            catch (IOException) { return ""; }
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port; the listener stops at once so the program
            // can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Writes an order file elsewhere, then moves it into the folder, as the README says.</summary>
        public static void Drop(string folder, string name, string xml)
        {
            // File.Move throws if the name already exists in the folder, so each test drops under
            // its own names.
            string tmp = Path.GetTempFileName();
            File.WriteAllText(tmp, xml);
            File.Move(tmp, Path.Combine(folder, name));
        }

        /// <summary>
        /// The outer gen_ref_id wraps an inner one holding the id. orderRef is "t" plus the id, so
        /// 2301 gives t2301. extra goes in unescaped, which is how algo XML is added. account is a
        /// whole element so that "" leaves it out.
        /// </summary>
        public static string Order(long id, string flag = "New", string action = "BUY", string type = "LMT",
            int qty = 150, string price = "10.25", string primaryExch = "NASDAQ", string extra = "", string account = "<account>DU1</account>")
        {
            return "<gen_ref_id><gen_ref_id>" + id + "</gen_ref_id><order_flag>" + flag + "</order_flag><action>" + action +
                "</action><orderType>" + type + "</orderType><totalQuantity>" + qty + "</totalQuantity><lmtPrice>" + price +
                "</lmtPrice>" + account + "<tif>DAY</tif><orderRef>t" + id + "</orderRef><displaySize>0</displaySize>" +
                "<outsideRTH>false</outsideRTH><symbol>AAPL</symbol><secType>STK</secType><exchange>SMART</exchange>" +
                "<currency>USD</currency><primaryExch>" + primaryExch + "</primaryExch>" + extra + "</gen_ref_id>";
        }

        public static string Orders(params string[] orders)
        {
            return "<?xml version=\"1.0\"?><orders>" + string.Concat(orders) + "</orders>";
        }
    }

    /// <summary>
    /// A local SMTP listener that keeps what it is sent, bodies decoded; while Down it answers every mail with 421.
    /// </summary>
    public class SmtpListener
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Mails = new List<string>();
        /// <summary>
        /// Tests set this on their own thread while Serve reads it on connection threads.
        /// </summary>
        public volatile bool Down;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public SmtpListener()
        {
            listener.Start();
            // One background thread per connection, so a slow client never holds up the next.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        public string[] MailsWith(string text)
        {
            // Locks the list Serve adds to and copies the matches out as a snapshot.
            lock (Mails) return Mails.Where(m => m.Contains(text)).ToArray();
        }

        private void Serve(TcpClient c)
        {
            using (c)
            {
                StreamReader r = new StreamReader(c.GetStream());
                StreamWriter w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                // Down is checked once per connection; a connection opened before it was set is
                // served normally.
                if (Down) { w.WriteLine("421 down"); return; }
                w.WriteLine("220 localhost");
                string line;
                while ((line = r.ReadLine()) != null)
                {
                    // Only the command prefix counts: everything but DATA and QUIT, HELO and RCPT
                    // included, gets 250.
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("DATA"))
                    {
                        w.WriteLine("354 go on");
                        StringBuilder mail = new StringBuilder();
                        while ((line = r.ReadLine()) != null && line != ".") mail.AppendLine(line);
                        string text = mail.ToString();
                        // The first blank line ends the headers. FromBase64String skips the line
                        // breaks in the body, and the UTF-8 text lets tests search the message.
                        int body = text.IndexOf(Environment.NewLine + Environment.NewLine);
                        if (text.Contains("Content-Transfer-Encoding: base64") && body > 0)
                            text = text.Substring(0, body) + Environment.NewLine + Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(body)));
                        lock (Mails) Mails.Add(text);
                        w.WriteLine("250 ok");
                    }
                    else if (cmd.StartsWith("QUIT")) { w.WriteLine("221 bye"); return; }
                    else w.WriteLine("250 ok");
                }
            }
        }
    }

    /// <summary>
    /// The program as its README starts it, in the test's output folder: the TWS stand-in on a free
    /// loopback port, a local SMTP listener, then MainForm created and shown on the UI thread.
    /// </summary>
    public class AppFixture : IDisposable
    {
        /// <summary>
        /// The program and its config files sit here; the constructor makes it the current
        /// directory so relative names resolve in it.
        /// </summary>
        public readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Picked first so the same number goes to StandIn.Start and to TWS.port.
        /// </summary>
        public readonly int Port = Ui.FreePort();
        public readonly SmtpListener Smtp = new SmtpListener();
        public readonly StringWriter StandInLog = new StringWriter();
        public TwsStandIn.StandIn StandIn;
        public readonly MainForm Form;

        public AppFixture()
        {
            Environment.CurrentDirectory = Folder;
            // Clears the files and folders an earlier run left, so each run starts alike.
            foreach (string f in new[] { "allOrders.szd", "rt_positions.csv" }) File.Delete(f);
            foreach (string d in new[] { "processed", "Private$" }) if (Directory.Exists(d)) Directory.Delete(d, true);
            // An allOrders.szd from two days before: a Filled order and 39 Canceled ones, older than KeepHistory.Hours.
            OrdersList old = new OrdersList();
            // The GenRefIDs run from 9000 to 9039, apart from the 2000s the tests use.
            for (int i = 0; i < 40; i++)
            {
                OrderInfo o = new OrderInfo(9000 + i, OrderType.BuyLimit);
                o.setStatus(i == 0 ? OrderStatus.Filled : OrderStatus.Canceled, EvntType.Status, "done");
                o.AddNewEvent(new EventInfo(DateTime.Now.AddDays(-2), EvntType.Status, "two days before"));
                old.Add(o);
            }
            old.SaveToFile("allOrders.szd");
            // Started before MainForm so the form's first connect finds a listener; its order ids
            // begin at 1.
            StartStandIn(1);

            // Written before MainForm is made, since its classes read them when created; the
            // zero-minute waits let alerts go out at the first check.
            Ui.Settings("TWS.port", Port, "TWS.reconnectTimeout.Seconds", 1, "SaveOrders.SecondsInterval", 1,
                "Mail.Smtp.Host", "127.0.0.1", "Mail.Smtp.Port", Smtp.Port, "Mail.Msg.To", "desk@example.com",
                "Mail.Login.User", "ibosa@example.com", "LogContainsSpecificContent.OnMailErrorTryAfter.Minutes", 0,
                "LostConnection.SendMailAfter.Minutes", 0, "LostConnection.OnMailErrorTryAfter.Minutes", 0);

            // Built and shown on the UI thread so that the form's handle and events belong to that
            // loop.
            Form = Ui.Run(() => { MainForm f = new MainForm(); f.Show(); return f; });
            Ui.Until(() => Messages("allConnectivityMessages").Any(m => m.EventMessage == "Broker is ready to trade !"));
            WaitResynced();
        }

        /// <summary>Waits until the adapter has processed its resync and may send orders again.</summary>
        public void WaitResynced()
        {
            Ui.Until(() => Ui.Field<bool>(Ui.Field<IBAdapter>(Form, "ibAdapter"), "ReceivedRequestsProcessed"));
        }

        /// <summary>Waits until the order is known and Submitted at TWS.</summary>
        public OrderInfo Submitted(long genRefId)
        {
            // Order is null until the file has been read, hence the null check before Status.
            Ui.Until(() => Order(genRefId) != null && Order(genRefId).Status == OrderStatus.Submitted);
            return Order(genRefId);
        }

        public void StartStandIn(int firstId)
        {
            // Synchronized lets the StandIn's threads share the one log writer.
            StandIn = new TwsStandIn.StandIn(firstId) { Log = TextWriter.Synchronized(StandInLog) };
            StandIn.Start(Port);
        }

        /// <summary>
        /// This does not switch to the UI thread; callers read it inside Ui.Run, as Order does.
        /// </summary>
        public OrdersList Orders { get { return Ui.Field<OrdersList>(Form, "allOrders"); } }

        public List<EventInfo> Messages(string list)
        {
            // ToList copies the bound list on the UI thread, so the caller may enumerate it while
            // the form adds to it.
            return Ui.Run(() => Ui.Field<System.ComponentModel.BindingList<EventInfo>>(Form, list).ToList());
        }

        public OrderInfo Order(long genRefId)
        {
            return Ui.Run(() => Orders.getInfoByGenRefID(genRefId));
        }

        public void Dispose()
        {
            // Closes the form on its own thread before stopping the StandIn; the UI thread keeps
            // running as a background thread.
            Ui.Run(() => { Form.Close(); return 0; });
            StandIn.Stop();
        }
    }

    /// <summary>
    /// All App classes share one AppFixture, so one form and StandIn serve them all and xUnit runs
    /// their tests one after another.
    /// </summary>
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
