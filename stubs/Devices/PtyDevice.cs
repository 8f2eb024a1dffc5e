// Stands in for the serial cable of a device: this end keeps the master side of a pseudo-terminal
// pair (libc openpty), the program opens the other side by its path (PortName, /dev/pts/N).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Devices
{
    /// <summary>
    /// One device on one pseudo-terminal. A reader thread hands every received byte to Parse, the
    /// device answers with Send (one write per line) and keeps what it was sent in Commands.
    /// </summary>
    public abstract class PtyDevice : IDisposable
    {
        #region Fields
        public string PortName { get; private set; }

        private readonly int MasterFd;
        private readonly int SlaveFd;
        private readonly Thread ReaderThread;
        private volatile bool _bRunning = true;
        private readonly List<string> CommandList = new List<string>();
        private readonly object SendLock = new object();

        /// <summary>
        /// Bytes received and not yet taken by Parse.
        /// </summary>
        protected readonly List<byte> Pending = new List<byte>();
        #endregion

        #region libc
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int amaster, out int aslave, byte[] name, IntPtr termp, IntPtr winp);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern int poll([In, Out] PollFd[] fds, ulong nfds, int timeout);
        [DllImport("libc", SetLastError = true)]
        private static extern nint read(int fd, byte[] buf, nuint count);
        [DllImport("libc", SetLastError = true)]
        private static extern nint write(int fd, byte[] buf, nuint count);
        [DllImport("libc")]
        private static extern int close(int fd);
        #endregion

        #region Setup
        protected PtyDevice()
        {
            byte[] name = new byte[4096];
            if (openpty(out MasterFd, out SlaveFd, name, IntPtr.Zero, IntPtr.Zero) != 0)
                throw new InvalidOperationException("openpty failed: " + Marshal.GetLastPInvokeError());
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            // Raw mode before the program opens the port, so nothing is echoed or translated. The
            // slave side stays open here so the master never reads a hang-up between sessions.
            byte[] termios = new byte[256];
            tcgetattr(SlaveFd, termios);
            cfmakeraw(termios);
            tcsetattr(SlaveFd, 0, termios);

            ReaderThread = new Thread(ReadLoop) { IsBackground = true, Name = GetType().Name };
            ReaderThread.Start();
        }

        private void ReadLoop()
        {
            PollFd[] fds = { new PollFd { fd = MasterFd, events = 1 } };
            byte[] buf = new byte[4096];
            while (_bRunning)
            {
                fds[0].revents = 0;
                if (poll(fds, 1, 50) <= 0 || (fds[0].revents & 1) == 0)
                    continue;
                nint n = read(MasterFd, buf, (nuint)buf.Length);
                if (n <= 0)
                    continue;
                lock (Pending)
                {
                    for (int i = 0; i < n; i++)
                        Pending.Add(buf[i]);
                    Parse();
                }
            }
        }

        public void Dispose()
        {
            lock (SendLock)
                _bRunning = false;
            ReaderThread.Join(1000);
            close(SlaveFd);
            close(MasterFd);
        }
        #endregion

        #region Receiving
        /// <summary>
        /// Takes whole commands out of Pending; called with Pending locked after every read.
        /// </summary>
        protected abstract void Parse();

        /// <summary>
        /// Takes the text up to the first of the given terminators out of Pending, or returns null
        /// while no terminator has arrived. Empty pieces (the "\n" after a "\r") are skipped.
        /// </summary>
        protected string TakeLine(params char[] Terminators)
        {
            while (true)
            {
                int end = Pending.FindIndex(b => Array.IndexOf(Terminators, (char)b) >= 0);
                if (end < 0)
                    return null;
                string line = Encoding.ASCII.GetString(Pending.GetRange(0, end).ToArray());
                Pending.RemoveRange(0, end + 1);
                if (line.Length > 0)
                    return line;
            }
        }

        protected void Record(string Command)
        {
            lock (CommandList)
                CommandList.Add(Command);
        }

        /// <summary>
        /// Everything the program sent, one entry per command, oldest first.
        /// </summary>
        public string[] Commands
        {
            get
            {
                lock (CommandList)
                    return CommandList.ToArray();
            }
        }
        #endregion

        #region Sending
        /// <summary>
        /// Writes the bytes in one write, so a line arrives whole. Nothing is written once disposed.
        /// </summary>
        public void Send(byte[] Data)
        {
            lock (SendLock)
            {
                if (_bRunning)
                    write(MasterFd, Data, (nuint)Data.Length);
            }
        }

        public void Send(string Text)
        {
            Send(Encoding.ASCII.GetBytes(Text));
        }

        /// <summary>
        /// Sends after a pause, off the reader thread.
        /// </summary>
        protected void SendLater(int DelayMs, byte[] Data)
        {
            Task.Delay(DelayMs).ContinueWith(t => Send(Data));
        }

        protected void SendLater(int DelayMs, string Text)
        {
            SendLater(DelayMs, Encoding.ASCII.GetBytes(Text));
        }
        #endregion
    }
}
