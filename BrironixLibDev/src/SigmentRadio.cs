/*
 * Defines SigmentRadio, a pair of a segment number and a ratio value, both held in public fields.
 */
using System;

namespace Brironix.LibDev
{
    public class SigmentRadio //电压电流映射表
    {
        public Double radio;

        /// <summary>
        /// Sigment
        /// </summary>
        public int sigment;

        public SigmentRadio()
        {
        }

        public SigmentRadio(int sigment, double radio)
        {
            this.radio = radio;
            this.sigment = sigment;
        }

        /// <summary>
        /// Returns a new, separate instance with the same segment and ratio. It is built through
        /// the parameterless constructor and an object initializer.
        /// </summary>
        public SigmentRadio CloneMapVoltage()
        {
            return new SigmentRadio {sigment = this.sigment, radio = this.radio};
        }
    }
}
