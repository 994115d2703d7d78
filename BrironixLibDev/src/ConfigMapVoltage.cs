/*
 * The pump voltage map: bands of set temperature and segment rate, each with the heating or
 * cooling voltage that PidUp35A feeds to the pump. The map is kept in ConfigMapVoltage.xml beside
 * the library; Open loads it with the rate limits of the caller and the number of band matches
 * that may pass before one is taken anyway, Save writes it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Brironix.LibDev
{
    public class MapVoltage
    {
        public double minTemperature;
        public double maxTemperature;
        public double minRadio;
        public double maxRadio;
        public double heatingVol;
        public double coolingVol;
        public bool isHeatActive;
    }

    public class ConfigMapVoltage
    {
        private static readonly string FileName = Path.Combine(AppContext.BaseDirectory, "ConfigMapVoltage.xml");
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ConfigMapVoltage));

        public double MinRadio;
        public double MaxRadio;
        public int ColCnt;
        public List<MapVoltage> mapVoltages = new List<MapVoltage>();

        public void Open(double minRadio, double maxRadio, int colCnt)
        {
            using (var reader = File.OpenText(FileName))
            {
                mapVoltages = ((ConfigMapVoltage)Serializer.Deserialize(reader)).mapVoltages;
            }
            MinRadio = minRadio;
            MaxRadio = maxRadio;
            ColCnt = colCnt;
        }

        public void Save()
        {
            using (var writer = File.CreateText(FileName))
            {
                Serializer.Serialize(writer, this);
            }
        }
    }
}
