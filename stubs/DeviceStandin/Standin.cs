/*
 * STAND-IN FOR THE DEVICES. No controller, meter or board is rebuilt here: this program sits at the
 * far end of a serial line (a pseudo-terminal it opens itself) or of a TCP connection on this
 * machine, and answers the frames the library sends from a plain memory of values. Values can be
 * preset from the command line; every value written to it is stored and printed. There is no
 * physics and no fixed reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DeviceStandin
{
    /// <summary>
    /// One device's frame rules: Take looks at the bytes received so far and returns how many
    /// form one whole frame (0 while the frame is incomplete), with the reply to send, or null
    /// for none.
    /// </summary>
    public abstract class Protocol
    {
        public Standin Device;

        public abstract int Take(List<byte> input, out byte[] reply);

        /// <summary>
        /// What the device sends on its own, without a request, or null; asked every 20 ms.
        /// </summary>
        public virtual byte[] Unasked()
        {
            return null;
        }
    }

    public class Standin
    {
        /// <summary>
        /// The device's memory, by the name its protocol gives each value.
        /// </summary>
        public readonly ConcurrentDictionary<string, double> Memory = new ConcurrentDictionary<string, double>();

        /// <summary>
        /// Every frame received whole, as text, in order.
        /// </summary>
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

        private readonly Protocol _protocol;

        public Standin(Protocol protocol)
        {
            _protocol = protocol;
            _protocol.Device = this;
        }

        public static Standin Create(string device)
        {
            switch (device.ToLowerInvariant())
            {
                case "up35a":
                case "up55a":
                    return new Standin(new Modbus());
                case "tc600":
                    return new Standin(new Tc600());
                case "e5an":
                case "e5art":
                    return new Standin(new E5());
                case "fp23":
                case "fp93":
                    return new Standin(new Fp());
                case "voltageopa":
                    return new Standin(new VoltageBoard());
                case "cht3542":
                    return new Standin(new Meter("CHT3542"));
                case "mr3544":
                    return new Standin(new Meter("RM354"));
                case "keysightb2910":
                    return new Standin(new Meter("B2910"));
                case "keithley2000s":
                    return new Standin(new Meter("2000"));
                case "keithley2400s":
                    return new Standin(new Meter("2400"));
                default:
                    throw new ArgumentException("unknown device " + device);
            }
        }

        public double Get(string name, double otherwise = 0)
        {
            return Memory.TryGetValue(name, out var value) ? value : otherwise;
        }

        public void Set(string name, double value)
        {
            Memory[name] = value;
            Console.WriteLine("write " + name + " = " + value);
        }

        /// <summary>
        /// Answers frames from one byte stream until it ends.
        /// </summary>
        private void Serve(Func<byte[], int> read, Action<byte[]> write)
        {
            var input = new List<byte>();
            var buffer = new byte[1024];
            int count;
            while ((count = read(buffer)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    input.Add(buffer[i]);
                }
                int used;
                while (input.Count > 0 && (used = _protocol.Take(input, out var reply)) > 0)
                {
                    Received.Enqueue(Encoding.Latin1.GetString(input.GetRange(0, used).ToArray()));
                    input.RemoveRange(0, used);
                    if (reply != null)
                    {
                        write(reply);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a pseudo-terminal, links its far end at linkPath and answers on a background
        /// thread, and sends what the device offers unasked on another. The link is the port name
        /// the library opens.
        /// </summary>
        public void StartSerial(string linkPath)
        {
            int fd = Native.OpenPty(out string slave);
            File.Delete(linkPath);
            File.CreateSymbolicLink(linkPath, slave);
            Run(() => Serve(buf => Native.Read(fd, buf), reply => Native.write(fd, reply, (IntPtr)reply.Length)));
            Run(() => Offer(frame => Native.write(fd, frame, (IntPtr)frame.Length), () => true));
        }

        /// <summary>
        /// Sends what the device offers unasked every 20 ms while the line is open.
        /// </summary>
        private void Offer(Action<byte[]> write, Func<bool> open)
        {
            while (open())
            {
                var frame = _protocol.Unasked();
                try
                {
                    if (frame != null)
                    {
                        write(frame);
                    }
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Listens on 127.0.0.1 and answers each connection in turn, sending what the device
        /// offers unasked on it too; returns the port.
        /// </summary>
        public int StartTcp(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Run(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Run(() =>
                    {
                        using (var stream = client.GetStream())
                        {
                            bool open = true;
                            Run(() => Offer(frame => stream.Write(frame, 0, frame.Length), () => open));
                            try
                            {
                                Serve(buf => stream.Read(buf, 0, buf.Length), reply => stream.Write(reply, 0, reply.Length));
                            }
                            catch (IOException)
                            {
                            }
                            open = false;
                        }
                    });
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Run(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// The pseudo-terminal calls of the C library.
    /// </summary>
    internal static class Native
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] internal static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        private const int ReadWrite = 2, NoControllingTerminal = 0x100, InputOutputError = 5;

        public static int OpenPty(out string slave)
        {
            int fd = posix_openpt(ReadWrite | NoControllingTerminal);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            {
                throw new IOException("no pseudo-terminal");
            }
            var termios = new byte[256];
            tcgetattr(fd, termios);
            cfmakeraw(termios);
            tcsetattr(fd, 0, termios);
            slave = Marshal.PtrToStringAnsi(ptsname(fd));
            return fd;
        }

        /// <summary>
        /// Blocks for input; while no one holds the far end open, waits and tries again.
        /// </summary>
        public static int Read(int fd, byte[] buffer)
        {
            while (true)
            {
                int count = (int)read(fd, buffer, (IntPtr)buffer.Length);
                if (count > 0)
                {
                    return count;
                }
                if (count < 0 && Marshal.GetLastWin32Error() != InputOutputError)
                {
                    return -1;
                }
                Thread.Sleep(20);
            }
        }
    }
}
