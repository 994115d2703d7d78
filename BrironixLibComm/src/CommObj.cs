/*
 * Base type for the serial and TCP links; its virtual members default to success for Start, Close
 * and SendData and to failure (false or -1) for reads and commands, so a subclass overrides only
 * what its link supports.
 */
using System.Linq;

namespace Brironix.LibComm
{
    public enum CommDataModel
    {  
        ESync,
        EAsync
    }

    public class CommObj
    {
        public string CommName;
        public virtual bool Start()
        {
            return true;
        }

        public virtual bool Close()
        {
            return true;
        }

        public virtual bool ReadData(ref byte[] data)
        {
            return false;
        }

        public virtual bool SendData(string cmd, int waitTimes)
        {
            return true;
        }

        /// <summary>
        /// Converts the text to chars and hands it to the char[] overload with a 128-char buffer;
        /// the returned string is always 128 chars long, with unfilled slots left as '\0'.
        /// </summary>
        public virtual int SendCommand(string cmd, ref string recv,int waitTimes)
        {
            char[] revTemp = new char[128];
            int nret = SendCommand(cmd.ToArray(), ref revTemp, waitTimes);
            recv = new string(revTemp);
            return nret;
        }

        public virtual int SendCommand(char[] cmd, ref char[] recv, int waitTimes)
        {
            return -1;
        }

        public virtual int SendCommand(byte[] cmd,ref byte[] recv,int waitTimes = 20)
        {
            return -1;
        }
    }
}
