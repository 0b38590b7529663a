using System;
using System.Collections.Generic;
using System.Linq;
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

        private void Pass()
        {
            Ui.Call(utils, "doError");
        }

        private int Pending()
        {
            return ((System.Collections.ICollection)Ui.Field<object>(utils, "localBuffer")).Count;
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
        }
    }
}
