using System.Text;
using System.Threading;
using Brironix.LibComm;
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
            var bytes = new byte[64];
            int count = link.SendCommand(Encoding.ASCII.GetBytes("*TRG\n"), ref bytes, 20);
            Assert.Equal("+1.250000E+01\n", Encoding.ASCII.GetString(bytes, 0, count));
            var chars = new char[64];
            count = link.SendCommand("*IDN?\n".ToCharArray(), ref chars, 20);
            Assert.Equal("CHT3545\n", new string(chars, 0, count));
            string text = "";
            Assert.Equal(8, link.SendCommand("*IDN?\n", ref text, 20));
            Assert.StartsWith("CHT3545\n\0", text);
            Assert.True(link.SendData("*TRG\n", 10));
            bytes = new byte[14];
            Assert.True(link.ReadData(ref bytes));
            Assert.Equal("+1.250000E+01\n", Encoding.ASCII.GetString(bytes));
            Assert.True(link.Close());
            Assert.False(link.SendData("*TRG\n", 10));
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
        }
    }
}
