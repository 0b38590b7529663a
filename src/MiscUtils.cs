/*
 * Runs a polling loop that asks the main form to clear its lists and save orders on timers. It
 * mails an alert when the connection stays down too long, and it mails queued error messages whose
 * text contains a configured filter string. Callers push errors into inputBuffer under its lock.
 * Each doError pass moves them into localBuffer, dropping duplicates, and then works through
 * localBuffer alone. Connectivity events only set the flags and timestamp that doConn reads.
 * Intervals and mail settings are read from appSettings in the constructor, with fixed fallbacks
 * when a key is missing or does not parse.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.IO;

namespace IBosa
{
    public class MiscUtils
    {
        protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by Terminate and checked by Run between steps, so a stop takes effect after the step
        /// in progress.
        /// </summary>
        private bool _terminated = false;
        private MainForm parent;

        private int clear_seconds;
        private DateTime clear_dt;

        private int save_seconds;
        private DateTime save_dt;

        private Filter filterList;
        /// <summary>
        /// Equality ignores dt and last_try, so List.IndexOf in swapBuffers treats two reports with
        /// the same ibId, ErrorCode and Message as one entry, even when their times differ.
        /// </summary>
        protected struct ErrorMessage : IEquatable<ErrorMessage>
        {
            /// <summary>
            /// Starts at DateTime's default, far in the past, so a new entry is tried on its first
            /// pass. After a failed send it is set to now, which holds the entry back for
            /// msg_try_after minutes.
            /// </summary>
            public DateTime last_try;

            public int ibId;
            public int ErrorCode;
            public DateTime dt;
            public string Message;

            public ErrorMessage(int ibId, int ErrorCode, DateTime dt, string Message)
            {
                this.last_try = new DateTime();

                this.ibId = ibId;
                this.ErrorCode = ErrorCode;
                this.dt = dt;
                this.Message = Message;
            }

            public bool Equals(ErrorMessage other)
            {
                return (this.ibId == other.ibId)
                    && (this.ErrorCode == other.ErrorCode)
                    && (this.Message.Equals(other.Message));
            }
        }

        /// <summary>
        /// Filled by AddErrorMessage under its own lock and drained by swapBuffers into
        /// localBuffer, which only doError touches.
        /// </summary>
        protected List<ErrorMessage> inputBuffer = new List<ErrorMessage>();
        protected List<ErrorMessage> localBuffer = new List<ErrorMessage>();
        private bool email_notification_enabled = true;
        private int msg_try_after = 5;
        private int msg_delete_old_after = 15;


        private int conn_minutes;
        private bool conn_email_sent = false;

        /// <summary>
        /// Stays false until a Connected event arrives, so if no connection is made within
        /// conn_minutes of startup, the alert is raised as well.
        /// </summary>
        private bool conn_now;
        private DateTime conn_dt;
        /// <summary>
        /// Defaults to far in the past so the first connection alert is not delayed.
        /// </summary>
        private DateTime conn_retry_dt = new DateTime();
        private int conn_retry_after = 5;

        private string email_to = "";
        private string email_subject_prefix = "";
        private string email_user = "";
        private string email_pass = "";
        private string email_smtp_host = "";
        private int email_smtp_port = 25;
        private bool email_smtp_ssl = false;

        private string exch_cancel_replace = "";

        public MiscUtils(MainForm parent)
        {
            this.parent = parent;
            processConfiguration();
        }

        /// <summary>
        /// clear_dt starts at DateTime's default, so the first call fires at once. After that it
        /// fires once clear_seconds have passed since the last run, for example 30 s with the fixed
        /// setting.
        /// </summary>
        private void doClear()
        {
            if (clear_dt.AddSeconds(clear_seconds) < DateTime.Now)
            {
                parent.UpdateMiscUtils(ReportCmd.ClearLists);
                clear_dt = DateTime.Now;
            }
        }

        private void doSave()
        {
            if (save_dt.AddSeconds(save_seconds) < DateTime.Now)
            {
                parent.UpdateMiscUtils(ReportCmd.SaveAllOrders);
                save_dt = DateTime.Now;
            }
        }

        /// <summary>
        /// Only queues the message; matching and mailing happen later in doError.
        /// </summary>
        public void AddErrorMessage(int ibId, int ErrorCode, EventInfo eventInfo)
        {
            lock (inputBuffer)
            {
                inputBuffer.Add(new ErrorMessage(ibId, ErrorCode, eventInfo.EventTime, eventInfo.EventMessage));
            }
        }

        /// <summary>
        /// An entry equal to one already in localBuffer is skipped, which keeps the older entry
        /// together with its own dt and last_try.
        /// </summary>
        protected void swapBuffers()
        {
            lock (inputBuffer)
            {
                foreach (ErrorMessage p in inputBuffer)
                {
                    if (localBuffer.IndexOf(p) < 0)
                        localBuffer.Add(p);
                }
                inputBuffer.Clear();
            }
        }

        /// <summary>
        /// i advances only when an entry stays in the list. After a removal i stays put, so the
        /// next entry, which has shifted into that slot, is looked at next.
        /// </summary>
        protected void doError()
        {
            swapBuffers();

            int i = 0;
            while (localBuffer.Count > 0 && i < localBuffer.Count)
            {
                ErrorMessage p = localBuffer[i];

                // With msg_try_after at 5, an entry whose send failed at 10:00 is skipped until
                // after 10:05.
                if (p.last_try.AddMinutes(msg_try_after) > DateTime.Now)
                {
                    i++;
                    continue;
                }

                // A message older than msg_delete_old_after minutes, counted from its own time,
                // is dropped unmailed.
                if (p.dt.AddMinutes(msg_delete_old_after) < DateTime.Now)
                {
                    // The age test comes after the retry wait, so an entry that is waiting is
                    // dropped only once its wait is over.
                    localBuffer.RemoveAt(i);
                    continue;
                }

                try
                {
                    // The first matching entry decides; without filter.config nothing matches.
                    bool handled = false;
                    foreach (string m in filterList == null ? new List<string>() : filterList.Items)
                    {
                        if (p.Message.ToLower().Contains(m.ToLower()))
                        {
                            log.Info(String.Format("Detected '{0}' in error message", m));

                            if (email_notification_enabled)
                            {
                                string body = String.Format("{0}, ibId={1}, ErrorCode={2}, {3}",
                                    p.dt, p.ibId, p.ErrorCode, p.Message);

                                // On success the entry is removed and i stays. On failure, p is a
                                // copy of a struct, so the new last_try must be written back into
                                // the list before moving on.
                                if (sendMail("New error/event", body))
                                    localBuffer.RemoveAt(i);
                                else
                                {
                                    log.Error("Sending email faild. Retry after " + msg_try_after + " minutes.");
                                    p.last_try = DateTime.Now;
                                    localBuffer[i] = p;
                                    i++;
                                }

                                handled = true;
                            }
                            break;
                        }
                    }

                    // A message that matches no entry, or matches with mail turned off, is
                    // dropped.
                    if (!handled)
                        localBuffer.RemoveAt(i);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Other event types are ignored. A Disconnected event re-arms the alert by clearing
        /// conn_email_sent and restarting the down-time clock.
        /// </summary>
        public void NewConnectivityMessage(EventInfo eventInfo)
        {
            switch (eventInfo.EventType)
            {
                case EvntType.Connected:
                    conn_now = true;
                    break;
                case EvntType.Disconnected:
                    conn_now = false;
                    conn_email_sent = false;
                    conn_dt = DateTime.Now;
                    break;
            }
        }

        /// <summary>
        /// Sends at most one alert per outage. Once conn_email_sent is true, whether after a
        /// successful send or with mail turned off, nothing more happens until the next
        /// Disconnected. For example, with conn_minutes at 1 and a disconnect at 10:00, the alert
        /// goes out on the first pass after 10:01. If it fails, the next try waits conn_retry_after
        /// minutes.
        /// </summary>
        private void doConn()
        {
            if (conn_email_sent)
                return;

            if (!conn_now && conn_dt.AddMinutes(conn_minutes) < DateTime.Now)
            {
                if (conn_retry_dt.AddMinutes(conn_retry_after) > DateTime.Now)
                    return;

                log.Info(String.Format("Connection is lost for more than {0} minute(s)", conn_minutes));

                if (email_notification_enabled)
                {
                    conn_email_sent = sendMail("Connection lost",
                        String.Format("{1} Connection is lost for more than {0} minute(s)", conn_minutes, DateTime.Now));

                    if (!conn_email_sent)
                    {
                        log.Error("Sending email faild. Retry after " + conn_retry_after + " minute(s).");
                        conn_retry_dt = DateTime.Now;
                    }
                }
                else
                {
                    // With mail off, marking the alert as sent still stops the log line from
                    // repeating on every pass.
                    conn_email_sent = true;
                }
            }
        }

        /// <summary>
        /// Returns false without trying when the host or recipient is empty. Both callers treat
        /// false as a failed send and retry later.
        /// </summary>
        public bool sendMail(string subject, string body)
        {
            if (email_smtp_host.Equals("") || email_to.Equals(""))
                return false;

            // An address that is not one (in Mail.Msg.To or Mail.Login.User) fails the send as
            // well, so neither caller's loop is stopped by it.
            try
            {
                MailMessage crntMailMessage = new MailMessage();
                crntMailMessage.To.Add(email_to);
                crntMailMessage.From = new MailAddress(email_user, "", Encoding.UTF8);
                crntMailMessage.Subject = email_subject_prefix + subject;
                crntMailMessage.Body = body;
                crntMailMessage.BodyEncoding = Encoding.UTF8;
                crntMailMessage.IsBodyHtml = false;
                crntMailMessage.Priority = MailPriority.High;

                SmtpClient smtpClient = new SmtpClient();
                smtpClient.Credentials = new NetworkCredential(email_user, email_pass);
                smtpClient.Port = email_smtp_port;
                smtpClient.Host = email_smtp_host;
                smtpClient.EnableSsl = email_smtp_ssl;

                smtpClient.Send(crntMailMessage);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This is a substring test on the whole setting, not a list lookup: with the default
        /// "SGX", both "SGX" and "SG" return true.
        /// </summary>
        public bool IsCancelReplace(string exch)
        {
            return (exch_cancel_replace.Contains(exch));
        }

        /// <summary>
        /// Each key is read in its own try, so one bad value resets only that setting to its
        /// fallback; for example, a non-numeric SaveOrders.SecondsInterval gives 30.
        /// </summary>
        protected void processConfiguration()
        {
            clear_seconds = 30;
            clear_dt = new DateTime();

            try
            {
                save_seconds = Int32.Parse(ConfigurationManager.AppSettings["SaveOrders.SecondsInterval"]);
            }
            catch (Exception) { save_seconds = 30; }
            save_dt = new DateTime();

            // Without the file, filterList stays null, which doError treats as an empty list.
            if (System.IO.File.Exists("filter.config"))
            {
                filterList = Filter.LoadFromFile("filter.config");

                try
                {
                    int i = 0;
                    // Empty entries are removed in place; i advances only past entries that are
                    // kept.
                    while (filterList.Count > 0 && i < filterList.Count)
                    {
                        if (filterList.Items[i].Equals(""))
                            filterList.Items.RemoveAt(i);
                        else
                            i++;
                    }
                }
                catch { }
            }


            try
            {
                msg_try_after = Int32.Parse(ConfigurationManager.AppSettings["LogContainsSpecificContent.OnMailErrorTryAfter.Minutes"]);
            }
            catch (Exception) { msg_try_after = 5; }

            try
            {
                msg_delete_old_after = Int32.Parse(ConfigurationManager.AppSettings["LogContainsSpecificContent.RefuseAfter.Minutes"]);
            }
            catch (Exception) { msg_delete_old_after = 15; }

            try
            {
                email_notification_enabled = Boolean.Parse(ConfigurationManager.AppSettings["EmailNofication.Enable"]);
            }
            catch (Exception) { email_notification_enabled = true; }

            try
            {
                conn_minutes = Int32.Parse(ConfigurationManager.AppSettings["LostConnection.SendMailAfter.Minutes"]);
            }
            catch (Exception) { conn_minutes = 1; }

            try
            {
                conn_retry_after = Int32.Parse(ConfigurationManager.AppSettings["LostConnection.OnMailErrorTryAfter.Minutes"]);
            }
            catch (Exception) { conn_retry_after = 5; }

            // Starts the down-time clock at startup, because conn_now is false until the first
            // Connected event.
            conn_dt = DateTime.Now;


            try { email_to = ConfigurationManager.AppSettings["Mail.Msg.To"] ?? ""; }
            catch (ConfigurationErrorsException) { email_to = ""; }

            try { email_subject_prefix = ConfigurationManager.AppSettings["Mail.Msg.SubjectPrefix"]; }
            catch (ConfigurationErrorsException) { email_subject_prefix = ""; }

            try { email_user = ConfigurationManager.AppSettings["Mail.Login.User"]; }
            catch (ConfigurationErrorsException) { email_user = ""; }

            try { email_pass = ConfigurationManager.AppSettings["Mail.Login.Pass"]; }
            catch (ConfigurationErrorsException) { email_pass = ""; }

            try { email_smtp_host = ConfigurationManager.AppSettings["Mail.Smtp.Host"] ?? ""; }
            catch (ConfigurationErrorsException) { email_smtp_host = ""; }

            try { email_smtp_port = Int32.Parse(ConfigurationManager.AppSettings["Mail.Smtp.Port"]); }
            catch (Exception) { email_smtp_port = 25; }

            try { email_smtp_ssl = Boolean.Parse(ConfigurationManager.AppSettings["Mail.Smtp.UseSSL"]); }
            catch (Exception) { email_smtp_ssl = false; }

            try
            {
                exch_cancel_replace = ConfigurationManager.AppSettings["Exch.CancelReplace"];
            }
            catch (ConfigurationErrorsException) { }
            // Only a missing key gets "SGX"; a value that is present but empty is kept.
            if (exch_cancel_replace == null) exch_cancel_replace = "SGX";
        }

        public void Terminate()
        {
            _terminated = true;
        }

        /// <summary>
        /// Loops with a 10 ms pause. Each step checks its own timer or buffer, so a pass often does
        /// no work.
        /// </summary>
        public void Run()
        {
            while (!_terminated)
            {
                doClear();
                if (_terminated) return;

                doSave();
                if (_terminated) return;

                doConn();
                if (_terminated) return;

                doError();
                if (_terminated) return;

                Thread.Sleep(10);
            }
        }
    }
}
