/*
 * Text helpers for the controllers whose frames carry ASCII characters.
 */
using System.Text;

namespace Brironix.LibOther
{
    public static class StringFormat
    {
        /// <summary>
        /// The ASCII bytes of the text, so "01" gives 0x30 0x31.
        /// </summary>
        public static byte[] StringToByte(string str)
        {
            return Encoding.ASCII.GetBytes(str);
        }

        /// <summary>
        /// Decimal text to upper-case hex text without padding, so "478" gives "1DE".
        /// </summary>
        public static string ConvertHex(string str)
        {
            return int.Parse(str).ToString("X");
        }
    }
}
