/*
 * Drives a serial port through the common link interface. A constructor configures the SerialPort
 * with 500 ms read and write timeouts and a CRLF line ending, Start opens it, and the send and
 * read methods work only while the port is open and _mIsStart is set. Replies are gathered by
 * polling BytesToRead in 10 ms steps until the caller's buffer could be filled or the wait count
 * runs out, then reading whatever is there. _mReceiveEventFlag is raised around each transfer and
 * checked by the data-received handler, and the byte command also serializes callers through
 * dataMutex.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace Brironix.LibComm
{
    public class SerialClass : CommObj
    {
        #region 变量定义
        /// <summary>
        /// 对串口数据响应时如果都处理结果不能完全保证,使用锁定工具进行同步访问
        /// </summary>
        private readonly Mutex dataMutex = new Mutex();

        /// <summary>
        /// Set only by a successful Start and cleared by Close or a failed Start; every transfer
        /// method checks it alongside IsOpen.
        /// </summary>
        private bool _mIsStart;
        /// <summary>
        /// True while a send or read is in progress; each transfer clears it again on both the
        /// normal and the exception path.
        /// </summary>
        private bool _mReceiveEventFlag;

        public delegate void SerialPortDataReceiveEventArgs(object sender, SerialDataReceivedEventArgs e, byte[] bits);

        private SerialPort _mSerialPort;
        #endregion

        #region 属性

        public string PortName
        {
            get => _mSerialPort.PortName;
            set => _mSerialPort.PortName = value;
        }

        public int BaudRate
        {
            get => _mSerialPort.BaudRate;
            set => _mSerialPort.BaudRate = value;
        }
        #endregion

        /// <summary>
        /// Fixes parity to None, one stop bit and no handshake; only the name, baud rate, data bits
        /// and the RTS and DTR lines come from the caller.
        /// </summary>
        public SerialClass(string name, int baudRate, int databits, bool rts, bool dtr)
        {
            CommName = name;
            _mSerialPort = new SerialPort(name)
            {
                BaudRate = baudRate,
                Parity = Parity.None,
                DataBits = databits,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                RtsEnable = rts,
                DtrEnable = dtr,
                ReadTimeout = 500,
                WriteTimeout = 500,
                NewLine = "\r\n"
            };
            SetSerialPort(); 
        }

        public SerialClass(string comPortName, int mBaudRate, Parity parity,
            int dataBits, StopBits stopBits)
        {
            CommName = comPortName;
            _mSerialPort = new SerialPort(comPortName, mBaudRate, parity, dataBits, stopBits)
            {
                RtsEnable = false,
                DtrEnable = false,
                ReadTimeout = 500,
                WriteTimeout = 500,
                NewLine = "\r\n"
            };
            SetSerialPort();
        }

        /// <summary>
        /// Closes an open port before changing its settings, so IsOpen is false afterwards and the
        /// transfer methods return false or -1 until Start opens it again; stopBits is cast
        /// straight to StopBits, so 1 gives One and 2 gives Two.
        /// </summary>
        public void SetSerialPort(string comPortName, int mBaudRate, int dataBits, int stopBits)
        {
            if (_mSerialPort.IsOpen)
            {
                _mSerialPort.Close();
            }
            _mSerialPort.PortName = comPortName;
            _mSerialPort.BaudRate = mBaudRate;
            _mSerialPort.Parity = Parity.None;
            _mSerialPort.DataBits = dataBits;
            _mSerialPort.StopBits = (StopBits)stopBits;
            _mSerialPort.Handshake = Handshake.None;
            _mSerialPort.RtsEnable = false;
            _mSerialPort.DtrEnable = false;
            _mSerialPort.ReadTimeout = 500;
            _mSerialPort.WriteTimeout = 500;
            _mSerialPort.NewLine = "\r\n";
            SetSerialPort();
        }

        private void SetSerialPort()
        {
        }

        public override bool Start()
        {
            var flag = false;
            if (_mSerialPort.IsOpen)
            {
                _mSerialPort.Close();
                _mSerialPort.Dispose();
            }
            // Any exception from Open returns false and leaves _mIsStart false.
            try
            {
                _mSerialPort?.Open();
                flag = true;
                _mIsStart = true;
            }
            catch
            {
                flag = false;
                _mIsStart = false;
            }

            return flag;
        }

        /// <summary>
        /// Closes the port, so later reads and sends fail until Start opens it again; with no port
        /// it still returns true.
        /// </summary>
        public override bool Close()
        {
            if (_mSerialPort != null)
            {
                _mSerialPort.Close();
                _mSerialPort.Dispose();

                _mIsStart = false;
            }
            return true;
        }

        #region 事件

        private void MSerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Bails out only when the link is not started and a transfer is running at the same
            // time.
            if (!_mIsStart && _mReceiveEventFlag)
            {
                return;
            }
            try
            {
                byte[] bits = new byte[42];

                // Takes a 42-byte block only when more than 42 bytes are waiting: with exactly 42
                // pending nothing is read, and with 43 the first 42 are read and one stays
                // buffered.
                if (_mSerialPort.BytesToRead > 42)
                {
                    _mSerialPort.Read(bits, 0, 42);
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        #endregion

        #region 对外接口

        public override bool ReadData(ref byte[] data)
        {
            if (_mSerialPort == null)
                return false;
            if (_mSerialPort.IsOpen && _mIsStart)
            {
                
                try
                {
                    //备注:如果采用注册事件读取,则加上锁防止切换冲突
                    _mReceiveEventFlag = true;
                    // Runs five rounds, sleeping 10 ms whenever the buffer is still short, so the
                    // wait is at most about 50 ms.
                    for (int i = 0; i++ < 5;)
                    {
                        if (_mSerialPort.BytesToRead >= data.Length)
                            break;
                        Thread.Sleep(10);                        
                    }

                    // Reads the smaller of the pending count and the buffer length; for example, 6
                    // bytes pending into a 16-byte array reads 6 and leaves the rest of the array
                    // untouched.
                    _mSerialPort.Read(data, 0,  
                        _mSerialPort.BytesToRead >= data.Length ? data.Length :  
                        _mSerialPort.BytesToRead);

                    _mReceiveEventFlag = false;

                    // True means no exception occurred, not that any bytes arrived; the number
                    // read is not reported.
                    return true;
                }
                catch
                {
                    _mReceiveEventFlag = false;
                    return false;
                }
            }
            return false;
        }

        public override bool SendData(string data, int waitTimes)
        {
            if (_mSerialPort == null)
                return false;

            if (_mSerialPort.IsOpen && _mIsStart)
            {
               
                try
                {
                    //备注:如果采用注册事件读取,则加上锁防止切换冲突
                    _mReceiveEventFlag = true;

                    // Both buffers are emptied so that stale input and unsent output cannot mix
                    // with this write.
                    _mSerialPort.DiscardInBuffer();
                    _mSerialPort.DiscardOutBuffer();
                    _mSerialPort.Write(data);

                    _mReceiveEventFlag = false;

                    return true;
                }
                catch (Exception ex)
                {
                    // Unlike the command methods, this method clears the flag and then rethrows
                    // the failure to the caller.
                    _mReceiveEventFlag = false;
                    throw ex;
                }
            }
            return false;
        }

        public void SendData(byte[] data, int offset, int count)
        {
            // Does nothing when the link is not started or the port is closed.
            if (!_mIsStart)
                return;
            try
            {
                if (_mSerialPort.IsOpen)
                {
                    _mSerialPort.Write(data,offset,count);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the number of bytes read into receiveData, 0 when nothing arrived in time, or -1
        /// when the port is missing, closed or not started, or the exchange throws.
        /// </summary>
        public override int SendCommand(byte[] sendData, ref byte[] receiveData , int waitTimes)
        {
            if (_mSerialPort == null)
                return -1;

            if (_mSerialPort.IsOpen && _mIsStart)
            {
                try
                {
                    // Held from before the write until after the read, so concurrent callers
                    // cannot take each other's replies.
                    dataMutex.WaitOne();      //获取访问串口的互斥锁

                    _mReceiveEventFlag = true;

                    // Only the output buffer is cleared here, so bytes already waiting in the
                    // input buffer count toward the reply.
                    _mSerialPort.DiscardOutBuffer();//清除输出缓冲区
                    _mSerialPort.Write(sendData, 0, sendData.Length); //发送命令
                    
                    // Waits up to waitTimes rounds of 10 ms and leaves early once receiveData can
                    // be filled; for example, waitTimes 20 allows about 200 ms, and 0 or less
                    // skips the wait.
                    for (int i = 0; i++ < waitTimes;)
                    {
                        if (_mSerialPort.BytesToRead >= receiveData.Length)
                            break;
                        Thread.Sleep(10);
                    }

                    var ret = _mSerialPort.Read(receiveData, 0,
                        _mSerialPort.BytesToRead >= receiveData.Length ? receiveData.Length :
                            _mSerialPort.BytesToRead);

                    _mReceiveEventFlag = false;

                    dataMutex.ReleaseMutex();
                    return ret;
                }
                catch
                {
                    _mReceiveEventFlag = false;
                    // The mutex is released on the error path too, so a failed command does not
                    // block later ones.
                    dataMutex.ReleaseMutex();
                    return -1;
                }
            }

            return -1;
        }

        /// <summary>
        /// Performs the same exchange as the byte overload, but without dataMutex and with both
        /// buffers cleared first; CommObj's string overload calls it with a 128-char buffer, so it
        /// waits all waitTimes rounds unless 128 chars arrive.
        /// </summary>
        public override int SendCommand(char[] sendData, ref char[] receiveData, int waitTimes)
        {
            if (_mSerialPort == null)
                return -1;

            if (_mSerialPort.IsOpen && _mIsStart)
            {
                try
                {
                    _mReceiveEventFlag = true;

                    _mSerialPort.DiscardInBuffer();
                    _mSerialPort.DiscardOutBuffer();
                    _mSerialPort.Write(sendData, 0, sendData.Length);
                    while (waitTimes-- > 0)
                    {
                        if (_mSerialPort.BytesToRead >= receiveData.Length)
                            break;
                        Thread.Sleep(10);
                    }
                    var ret = _mSerialPort.Read(receiveData, 0, 
                        _mSerialPort.BytesToRead >= receiveData.Length ? receiveData.Length :
                            _mSerialPort.BytesToRead);

                    _mReceiveEventFlag = false;
                    return ret;
                }
                catch
                {
                    _mReceiveEventFlag = false;
                    return -1;
                }
            }

            return -1;
        }
        #endregion
    }
}
