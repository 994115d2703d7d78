/*
 * Holds one sample of controller readings, stamped with the current time. It is built from a raw
 * array of at least six values, or from two temperatures, optionally with copies of two point
 * lists.
 */
using System;
using System.Collections.Generic;

namespace Brironix.LibDev
{
    public class PidFormat
    {
        /// <summary>
        /// Minimum raw-array length. A shorter array leaves every reading at its default, including
        /// time; only isActiveRes is set.
        /// </summary>
        private const int DataNum = 6;
        public bool isActiveRes;

        public int curSigment;
        public double resistivity;
        public double temperaturePv;
        public double temperatureSample;
        public double temperatureSp;
        public DateTime time;
        private readonly double[] _dataArray = new double[DataNum];

        public List<double> readDtX = new List<double>();
        public List<double> readDtY = new List<double>();

        public PidFormat()
        {
        }

        /// <summary>
        /// Layout: [0] actual, [1] set, [2] resistivity, [3] sample temperature, [4] segment,
        /// truncated to int. Slot [5] is kept only in the private array.
        /// </summary>
        public PidFormat(double[] dt, bool isActiveRes)
        {
            this.isActiveRes = isActiveRes;
            if (dt.Length < DataNum)
            {
                return;
            }
            time = DateTime.Now;
            temperaturePv = dt[0];
            temperatureSp = dt[1];
            resistivity = dt[2];
            temperatureSample = dt[3];
            // A sample of 9999 or more is replaced by the actual temperature.
            if (temperatureSample >= 9999)
            {
                temperatureSample = temperaturePv;
            }
            curSigment = (int)dt[4];

            for (int i = 0; i < DataNum; i++)
            {
                _dataArray[i] = dt[i];
            }
        }

        /// <summary>
        /// Sets only the two temperatures; time and all other fields stay at their defaults.
        /// </summary>
        public PidFormat(double tempPv, double tempSp)
        {
            temperaturePv = tempPv;
            temperatureSp = tempSp;

            _dataArray[0] = tempPv;
            _dataArray[1] = tempSp;
        }

        /// <summary>
        /// Same layout as the array constructor, but it always marks resistance active and appends
        /// both point lists; null lists throw from AddRange.
        /// </summary>
        public PidFormat(double[] dt, List<double> dtX, List<double> dtY)
        {
            isActiveRes = true;
            if (dt.Length < DataNum)
            {
                return;
            }
            time = DateTime.Now;
            temperaturePv = dt[0];
            temperatureSp = dt[1];
            resistivity = dt[2];
            temperatureSample = dt[3];
            if (temperatureSample >= 9999)
            {
                temperatureSample = temperaturePv;
            }
            curSigment = (int)dt[4];

            for (int i = 0; i < DataNum; i++)
            {
                _dataArray[i] = dt[i];
            }

            readDtX.AddRange(dtX);
            readDtY.AddRange(dtY);
        }
    }
}
