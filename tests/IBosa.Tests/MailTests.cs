using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IBosa.Tests
{
    /// <summary>
    /// Mail alerts through MiscUtils as MainForm creates it, with filter.config beside the program
    /// and the fixture's local SMTP listener.
    /// </summary>
    [Collection("App")]
    public class MailTests
    {
        private readonly AppFixture app;
        private readonly MiscUtils utils;

        public MailTests(AppFixture app)
        {
            this.app = app;
            utils = new MiscUtils(app.Form);
        }

        /// <summary>One doError pass, as the MiscUtils thread runs it; fails, rather than hangs, when it does not end.</summary>
        private void Pass(MiscUtils of = null)
        {
            Thread pass = new Thread(() => Ui.Call(of ?? utils, "doError")) { IsBackground = true };
            pass.Start();
            Assert.True(pass.Join(TimeSpan.FromSeconds(10)), "the pass did not end");
        }

        private int Pending(MiscUtils of = null)
        {
            return ((System.Collections.ICollection)Ui.Field<object>(of ?? utils, "localBuffer")).Count;
        }

        /// <summary>MiscUtils made, as MainForm makes it, while these settings stand.</summary>
        private MiscUtils With(params object[] keysAndValues)
        {
            object[] before = (object[])keysAndValues.Clone();
            for (int i = 0; i < before.Length; i += 2)
                before[i + 1] = ConfigurationManager.AppSettings[(string)before[i]];
            Ui.Settings(keysAndValues);
            try { return new MiscUtils(app.Form); }
            finally { Ui.Settings(before); }
        }

        [Fact]
        public void EveryMatchingMessageIsMailedOnceAndOthersAreDropped()
        {
            string tag = Guid.NewGuid().ToString("N");
            for (int i = 1; i <= 3; i++)
                utils.AddErrorMessage(0, 1100, new EventInfo(EvntType.Message, "Connectivity between IB and TWS has been lost " + tag + " #" + i));
            utils.AddErrorMessage(0, 2104, new EventInfo(EvntType.Message, "Market data farm connection is OK " + tag));
            Pass();

            string[] mails = app.Smtp.MailsWith(tag);
            Assert.Equal(3, mails.Length);
            for (int i = 1; i <= 3; i++)
                Assert.Single(mails, m => m.Contains("#" + i));
            Assert.Equal(0, Pending());
            Pass();
            Assert.Equal(3, app.Smtp.MailsWith(tag).Length);

            // Without filter.config nothing matches, and the pass drops the message and ends.
            File.Move("filter.config", "filter.config.aside");
            MiscUtils unfiltered;
            try { unfiltered = new MiscUtils(app.Form); }
            finally { File.Move("filter.config.aside", "filter.config"); }
            unfiltered.AddErrorMessage(0, 1100, new EventInfo(EvntType.Message, "Connectivity between IB and TWS has been lost " + tag));
            Pass(unfiltered);
            Assert.Equal(0, Pending(unfiltered));
            Assert.Equal(3, app.Smtp.MailsWith(tag).Length);
        }

        [Fact]
        public void AFailedSendIsKeptAndMailedWhenTheServerIsBack()
        {
            string tag = Guid.NewGuid().ToString("N");
            app.Smtp.Down = true;
            try
            {
                utils.AddErrorMessage(0, 2103, new EventInfo(EvntType.Error, "Market data farm connection is broken " + tag));
                Pass();
                Assert.Empty(app.Smtp.MailsWith(tag));
                Assert.Equal(1, Pending());
            }
            finally
            {
                app.Smtp.Down = false;
            }
            Pass();
            Assert.Single(app.Smtp.MailsWith(tag));
            Assert.Equal(0, Pending());

            // A recipient that is no address fails the send as well: the message is kept and the pass ends.
            MiscUtils bad = With("Mail.Msg.To", "desk");
            bad.AddErrorMessage(0, 2103, new EventInfo(EvntType.Error, "Market data farm connection is broken " + tag + " again"));
            Pass(bad);
            Assert.Equal(1, Pending(bad));
        }

        [Fact]
        public void ALostConnectionIsMailedOncePerDisconnect()
        {
            string tag = Guid.NewGuid().ToString("N");
            typeof(MiscUtils).GetField("email_subject_prefix", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(utils, tag + " ");
            utils.NewConnectivityMessage(new EventInfo(EvntType.Connected, "Broker is ready to trade !"));
            Ui.Call(utils, "doConn");
            Assert.Empty(app.Smtp.MailsWith(tag));

            utils.NewConnectivityMessage(new EventInfo(EvntType.Disconnected, "Broker is NOT ready to trade !"));
            Ui.Call(utils, "doConn");
            Ui.Call(utils, "doConn");
            Assert.Single(app.Smtp.MailsWith(tag + " Connection lost"));

            // Without a host or with a recipient that is no address nothing is sent, and a wait that is no number
            // falls back to a minute; none of them stops the check.
            foreach (MiscUtils other in new[] { With("Mail.Smtp.Host", null, "Mail.Msg.SubjectPrefix", tag + " "),
                With("Mail.Msg.To", "desk", "Mail.Msg.SubjectPrefix", tag + " "),
                With("LostConnection.SendMailAfter.Minutes", "one", "Mail.Msg.SubjectPrefix", tag + " ") })
            {
                other.NewConnectivityMessage(new EventInfo(EvntType.Disconnected, "Broker is NOT ready to trade !"));
                Ui.Call(other, "doConn");
            }
            Assert.Single(app.Smtp.MailsWith(tag + " Connection lost"));
        }
    }
}
