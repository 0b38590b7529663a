// Replacement for System.Messaging (MSMQ cannot be had here, and Mono's copy leaves
// ActiveXMessageFormatter unimplemented): a local private queue kept in a folder. The queue path
// names the folder (backslashes as separators, relative to the working folder); each message is
// one file in it, its name the label and its text the body.
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Messaging
{
    public class MessageQueue
    {
        private readonly string folder;

        public MessageQueue(string path)
        {
            folder = FolderOf(path);
        }

        public ActiveXMessageFormatter Formatter { get; set; }

        public static bool Exists(string path)
        {
            return Directory.Exists(FolderOf(path));
        }

        public static MessageQueue Create(string path)
        {
            Directory.CreateDirectory(FolderOf(path));
            return new MessageQueue(path);
        }

        private static string FolderOf(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Hands over the oldest message and removes it from the queue, or throws
        /// MessageQueueException when none comes within the timeout.
        /// </summary>
        public Message Receive(TimeSpan timeout)
        {
            DateTime until = DateTime.UtcNow + timeout;
            while (true)
            {
                FileInfo oldest = new DirectoryInfo(folder).GetFiles()
                    .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name).FirstOrDefault();
                if (oldest != null)
                {
                    string body = File.ReadAllText(oldest.FullName);
                    oldest.Delete();
                    return new Message { Label = oldest.Name, Body = body };
                }
                if (DateTime.UtcNow >= until)
                    throw new MessageQueueException("Timeout for the requested operation has expired.");
                Thread.Sleep(5);
            }
        }

        public void Close()
        {
        }
    }

    public class Message
    {
        public ActiveXMessageFormatter Formatter { get; set; }
        public object Body { get; set; }
        public string Label { get; set; }
    }

    /// <summary>Messages are plain text here, so the formatter has nothing to convert.</summary>
    public class ActiveXMessageFormatter
    {
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message) : base(message) { }
    }
}
