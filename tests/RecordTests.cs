/*
 * Tests the plain data types: point lists, sample records, segment ratios, XML round trips of the
 * device config, and saving and reopening the voltage map file. The map test overwrites the map
 * file next to the test binary and restores its bytes afterwards.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Brironix.LibDev;
using Xunit;

namespace Brironix.Tests
{
    public class RecordTests
    {
        [Fact]
        public void PointsSampleAndSegmentRatio()
        {
            var points = new PidPoint();
            points.Add(10, 100);
            points.Add(new double[] { 20, 200 });
            points.Add(30, 300);
            // After index 0 is removed the points shift down, so Modify(1) replaces the point
            // first added as (30, 300).
            points.Remove(0);
            points.Modify(1, new double[] { 35, 350 });
            Assert.Equal(2, points.Count);
            Assert.Equal(new double[] { 20, 200 }, points.GetOnePoint(0));
            Assert.Equal(new double[] { 35, 350 }, points.GetOnePoint(1));

            var sample = new PidFormat(new double[] { 25.5, 30, 1.5, 9999, 3.7, 0 }, true);
            Assert.Equal(25.5, sample.temperatureSample);
            Assert.Equal(30, sample.temperatureSp);
            Assert.Equal(1.5, sample.resistivity);
            // The fifth field, 3.7, gives segment 3, with the fraction dropped.
            Assert.Equal(3, sample.curSigment);

            var ratio = new SigmentRadio(4, 0.5);
            var copy = ratio.CloneMapVoltage();
            copy.radio = 1;
            // Changing the copy's ratio leaves the original at 0.5, while the copy keeps segment
            // 4.
            Assert.Equal((4, 0.5), (copy.sigment, ratio.radio));
        }

        [Fact]
        public void DevConfigParamSurvivesXml()
        {
            var param = new DevConfigParam { comPort = "COM3", DeviceType = DevType.EB2910, ProtocolType = DevProtocolType.ENetWorkType, baudRate = 19200, parity = 2, dataBits = 7, stopBits = 2, IpAddr = "10.0.0.5", Port = 5025 };
            var serializer = new XmlSerializer(typeof(DevConfigParam));
            var text = new StringWriter();
            serializer.Serialize(text, param);
            var back = (DevConfigParam)serializer.Deserialize(new StringReader(text.ToString()));
            // All nine fields are compared after the XML round trip, including the enum types and
            // the network address.
            Assert.Equal((param.comPort, param.DeviceType, param.ProtocolType, param.baudRate, param.parity, param.dataBits, param.stopBits, param.IpAddr, param.Port),
                (back.comPort, back.DeviceType, back.ProtocolType, back.baudRate, back.parity, back.dataBits, back.stopBits, back.IpAddr, back.Port));
        }

        [Fact]
        public void ConfigMapVoltageSavedAndOpenedAgain()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "ConfigMapVoltage.xml");
            // Save writes over this file, so its bytes are kept and written back in finally, even
            // when an assertion fails.
            byte[] shipped = File.ReadAllBytes(file);
            try
            {
                var map = new ConfigMapVoltage();
                map.Open(-50, 50, 2);
                // Open(-50, 50, 2) yields six entries for that range.
                Assert.Equal(6, map.mapVoltages.Count);
                map.mapVoltages[4].heatingVol = 7.5;
                map.Save();
                var again = new ConfigMapVoltage();
                again.Open(0, 0, 1);
                // A fresh map opened with other arguments finds the saved 7.5, so the value came
                // back from the file.
                Assert.Equal(7.5, again.mapVoltages[4].heatingVol);
                Assert.Equal(5, again.mapVoltages[3].coolingVol);
            }
            finally
            {
                File.WriteAllBytes(file, shipped);
            }
        }
    }
}
