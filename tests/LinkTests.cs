using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brironix.LibComm;
using DeviceStandin;
using Xunit;

namespace Brironix.Tests
{
    public class LinkTests
    {
        [Fact]
        public void SerialLinkSendsAndReads()
        {
            Standins.Serial("cht3542", out var port, ("Value0", 12.5));
            var link = new SerialClass(port, 9600, 8, false, false);
            Assert.True(link.Start());
            // Starting an open link opens it again.
            Assert.True(link.Start());
            var bytes = new byte[64];
            int count = link.SendCommand(Encoding.ASCII.GetBytes("*TRG\n"), ref bytes, 20);
            Assert.Equal("+1.250000E+01\n", Encoding.ASCII.GetString(bytes, 0, count));
            var chars = new char[64];
            count = link.SendCommand("*IDN?\n".ToCharArray(), ref chars, 20);
            Assert.Equal("CHT3542\n", new string(chars, 0, count));
            string text = "";
            Assert.Equal(8, link.SendCommand("*IDN?\n", ref text, 20));
            Assert.StartsWith("CHT3542\n\0", text);
            Assert.True(link.SendData("*TRG\n", 10));
            bytes = new byte[14];
            Assert.True(link.ReadData(ref bytes));
            Assert.Equal("+1.250000E+01\n", Encoding.ASCII.GetString(bytes));
            Assert.True(link.Close());
            Assert.False(link.SendData("*TRG\n", 10));
            Assert.True(link.Start());
            Assert.Equal(8, link.SendCommand("*IDN?\n", ref text, 20));
        }

        [Fact]
        public void TcpLinkSendsAndReads()
        {
            var meter = Standins.Tcp("mr3544", out var port, ("Value0", -0.5));
            var link = new NetWorkClass("127.0.0.1", port);
            Assert.True(link.Start());
            // The link connects asynchronously; an exchange sent before that ends can fail.
            Thread.Sleep(1000);
            Assert.True(link.SendData("SAMPle:RATE 2\r\n", 10));
            string text = "";
            Assert.Equal(15, link.SendCommand("FETC?\r\n", ref text, 10));
            Assert.Equal("-5.000000E-01\r\n", text);
            Assert.Equal(2, meter.Get("SAMPle:RATE"));
            Assert.True(link.Close());
            Assert.False(link.SendData("SAMPle:RATE 3\r\n", 10));
            // Started again, the link connects a new socket at its first use; a read starts that
            // connect without sending, and the exchange waits for it as the first one did.
            Assert.True(link.Start());
            var bytes = new byte[16];
            link.ReadData(ref bytes);
            Thread.Sleep(1000);
            Assert.Equal(15, link.SendCommand("FETC?\r\n", ref text, 10));
        }

        [Fact]
        public void TcpLinkReachesADeviceThatComesUpLate()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var link = new NetWorkClass("127.0.0.1", port);
            Assert.True(link.Start());
            // The connect is refused; then a board that streams on its own comes up. A read finds
            // the link down and connects again, and a read after that connect gets what it sent.
            Thread.Sleep(200);
            var bytes = new byte[3];
            var board = Standin.Create("voltageopa");
            board.Memory["Stream"] = 1;
            board.StartTcp(port);
            var clock = Stopwatch.StartNew();
            while (bytes[0] == 0 && clock.ElapsedMilliseconds < 3000)
            {
                link.ReadData(ref bytes);
                Thread.Sleep(250);
            }
            Assert.Equal("1\r\n", Encoding.ASCII.GetString(bytes));
        }

        [Fact]
        public void TcpSendToAPeerThatNeverReadsFailsOnceTheLineIsFull()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var link = new NetWorkClass("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            Assert.True(link.Start());
            using var peer = listener.AcceptSocket();
            // 400 chunks are more than the socket and the peer can hold; each fits whole while the
            // socket is writable.
            var chunk = new string('x', 16384);
            int sent = 0;
            while (sent < 400 && link.SendData(chunk, 1))
            {
                sent++;
            }
            Assert.True(sent < 400);
        }
    }
}
