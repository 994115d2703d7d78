/*
 * Carries the common link interface over TCP. NetWorkClass forwards to a SockWrapper, which starts
 * an asynchronous connect as soon as it is built and records the outcome in _isconnectSuccess from
 * the connect callback. Start only sets a flag, and a command is a SocketSend followed by a fixed
 * five-round SocketReceive. Sends first go through CheckSocketState, which issues the connect
 * again if it has not succeeded, while receives probe the socket and rebuild it through Reconnect
 * when the peer has gone. Caught socket errors are stored as text in _sockErrorStr and turned into
 * false.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Brironix.LibComm
{
    public class NetWorkClass : CommObj
    {
        private readonly SockWrapper _mClient;
        /// <summary>
        /// Gates sending; set by Start and cleared by Close, independent of whether the socket has
        /// actually connected.
        /// </summary>
        private bool _mIsStart;
        public NetWorkClass(string strIp, int iPort)
        {
            CommName = strIp;
            _mClient = new SockWrapper(strIp, iPort);
        }

        /// <summary>
        /// Neither connects nor waits for a connection; that attempt was already started by the
        /// SockWrapper constructor.
        /// </summary>
        public override bool Start()
        {
            if (_mClient == null)
                return false;
            _mIsStart = true;
            return true;
        }

        public override bool Close()
        {
            _mIsStart = false;
            if (_mClient == null)
                return false;
            return _mClient.Close();
        }

        public override bool SendData(string cmd, int waitTimes)
        {
            if (_mClient != null && _mIsStart)
                return _mClient.SocketSend(cmd, waitTimes);
            return false;
        }

        /// <summary>
        /// Here waitTimes only bounds the send retries; the reply is always collected over five
        /// poll rounds of about 10 ms, and the result is the length of the text gathered, 0 when
        /// the send fails or nothing arrived.
        /// </summary>
        public override int SendCommand(string cmd, ref string recv, int waitTimes)
        {
            if (_mClient != null && _mIsStart)
            {
                if(!_mClient.SocketSend(cmd, waitTimes))
                    return 0;

                _mClient.SocketReceive(ref recv,5);
                return recv.Length;
            }
            return 0;
        }

        /// <summary>
        /// The char and byte overloads make the same exchange as the string one; the reply is
        /// copied into recv, and the result is the count copied, 0 when nothing came.
        /// </summary>
        public override int SendCommand(char[] cmd, ref char[] recv, int waitTimes)
        {
            byte[] reply = new byte[recv.Length];
            int count = SendCommand(Encoding.ASCII.GetBytes(cmd), ref reply, waitTimes);
            return Encoding.ASCII.GetChars(reply, 0, count, recv, 0);
        }

        public override  int SendCommand(byte[] cmd, ref byte[] recv, int waitTimes)
        {
            if (_mClient != null && _mIsStart)
            {
                if (!_mClient.SocketSend(cmd, waitTimes))
                    return 0;

                return Math.Max(ReceiveInto(recv), 0);
            }
            return 0;
        }

        /// <summary>
        /// Copies the bytes that have arrived into data, at most its length, and reports false
        /// only when the link is not started or the read fails.
        /// </summary>
        public override bool ReadData(ref byte[] data)
        {
            if (_mClient == null || !_mIsStart)
                return false;
            return ReceiveInto(data) >= 0;
        }

        /// <summary>
        /// Collects what arrives over five poll rounds and copies what fits into buffer; the
        /// result is the count copied, -1 when the read failed.
        /// </summary>
        private int ReceiveInto(byte[] buffer)
        {
            byte[] arrived = null;
            _mClient.SocketReceive(ref arrived, 5);
            if (arrived == null)
                return -1;
            int count = Math.Min(arrived.Length, buffer.Length);
            Array.Copy(arrived, buffer, count);
            return count;
        }
    }

    public class SockWrapper
    {
        #region 变量定义

        /// <summary>
        /// Set by ConnectedCallback when an asynchronous connect ends and cleared by Close and
        /// Reconnect; CheckSocketState starts a new connect while it is false.
        /// </summary>
        private bool _isconnectSuccess;

        private readonly string _remoteHost = "192.168.16.7";
        private readonly int _remotePort = 23;

        /// <summary>
        /// Text of the most recently caught exception; each failure overwrites it.
        /// </summary>
        private string _sockErrorStr;

        public Socket theSocket;

        #endregion

        #region 初始化

        /// <summary>
        /// Replaces the field defaults with the caller's host and port, then starts connecting at
        /// once without waiting for the result.
        /// </summary>
        public SockWrapper(string strIp, int iPort)
        {
            _remoteHost = strIp;
            _remotePort = iPort;
            SocketCreateConnect();
        }
        #endregion
        private void SetKeepAlive()
        {
            //设置客户端
            //1代表启用，后两个值依次为空闲多久开始检测和检测间隔，毫秒为单位。等同于1，5000，2000
            //连接空闲5000毫秒后开始心跳检测，之后每2000毫秒发送1次检测包，一旦检测失败，就关闭连接。
            byte[] keepAlive = new byte[] { 1, 0, 0, 0, 136, 19, 0, 0, 208, 7, 0, 0 };
            theSocket.IOControl(IOControlCode.KeepAliveValues, keepAlive, null);
        }

        #region  创建和连接端口并发送数据

        /// <summary>
        /// 创建和连接端口
        /// </summary>
        /// <returns></returns>
        private bool SocketCreateConnect()
        {
            // Parse runs outside the try, so a host string that is not an IP literal throws out of
            // this method, and so out of the constructor.
            IPAddress remoteIpAddress = IPAddress.Parse(_remoteHost);
            IPEndPoint remoteIpEndPoint = new IPEndPoint(remoteIpAddress, _remotePort);
            theSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Sends give up after 200 ms; no receive timeout is set, because reads only receive
            // after Poll reports data.
            theSocket.SendTimeout = 200;
            try
            {
                // BeginConnect returns at once, so true means the attempt started, not that the
                // socket is connected; ConnectedCallback reports the outcome.
                theSocket.BeginConnect(remoteIpEndPoint, 
                    new AsyncCallback(ConnectedCallback), theSocket);
            }
            catch (Exception socketException)
            {
                _sockErrorStr = socketException.ToString();
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// 接收返回信息
        /// </summary>
        /// <param name="readBuffer"></param>
        /// <param name="waitTimes">等待数据返回,允许多长时间没有响应</param>
        /// <returns></returns>
        public bool SocketReceive(ref string readBuffer,int waitTimes)
        {
            byte[] bytes = null;
            bool ret = SocketReceive(ref bytes, waitTimes);
            if (bytes != null)
                readBuffer = Encoding.ASCII.GetString(bytes);
            return ret;
        }

        public bool SocketReceive(ref byte[] readBuffer,int waitTimes)
        {
            try
            {
                // A missing socket is recreated, but the connect is asynchronous, so the read
                // below may run before it completes.
                if (theSocket == null)
                {
                    SocketCreateConnect();
                }
                else
                {
                    
                    //对方出现连接关闭
                    if (!theSocket.Connected)
                    {
                        // Connected reflects only the last operation, so a zero-byte probe
                        // confirms the drop before the socket is torn down and rebuilt.
                        if (!IsSocketConnected())
                        {
                            Reconnect();
                        }
                    }
                }
                return Read(ref readBuffer,waitTimes);
            }
            catch (SocketException socketException)
            {
                _sockErrorStr = socketException.ToString();
                return false;
            }
        }

        /// <summary>
        /// 读取服务端响应信息
        /// </summary>
        /// <param name="recv"></param>
        /// <returns></returns>
        private bool Read(ref byte[] recv,int waitTimes)
        {
            var readMessage = new byte[1024];
            var readBuffer = new MemoryStream();
            try
            {
                int i = 0;
                // Always spends all waitTimes rounds, each a 10-microsecond poll plus a 10 ms
                // sleep, and appends every chunk received; for example, waitTimes 5 collects for
                // about 50 ms even if the reply arrived in the first round.
                while (i < waitTimes)
                {
                    if (theSocket.Poll(10, SelectMode.SelectRead))
                    {
                        int readcount = theSocket.Receive(readMessage, readMessage.Length, SocketFlags.None);
                        if (readcount > 0)
                        {
                            readBuffer.Write(readMessage, 0, readcount);
                        }
                    }

                    Thread.Sleep(10);
                    i++;
                }
            }
            catch (SocketException socketException)
            {
                _sockErrorStr = socketException.ToString();
                return false;
            }
            //获取正确信息
            recv = readBuffer.ToArray();
            // An empty result counts as failure, though recv is still set to the empty array.
            if (recv.Length == 0)
            {
                return false;
            }//读取到数据不能为空
            return true;
        }


        #region 发送信息
        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="sendMessage"></param>
        public bool SocketSend(string sendMessage, int waitTimes)
        {
            return SocketSend(Encoding.ASCII.GetBytes(sendMessage), waitTimes);
        }

        public bool SocketSend(byte[] sendMessage, int waitTimes)
        {
            // CheckSocketState may only start a connect and return true, leaving SendData's write
            // polling to wait for it.
            if (CheckSocketState())
            {
                return SendData(sendMessage, waitTimes);
            }

            return false;
        }
        #endregion


        #region 关闭当前网络连接
        public bool Close()
        {
            _isconnectSuccess = false;
            try
            {
                // A socket that never connected refuses the shutdown, so it is only closed; the
                // next send builds and connects a new one.
                if (theSocket.Connected)
                {
                    theSocket.Shutdown(SocketShutdown.Both);
                    theSocket.Disconnect(true);
                }
                theSocket.Close();
                theSocket = null;
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion

        #region 重新连接
        /// <summary>
        /// Tears down the current socket and builds a fresh one with a new asynchronous connect;
        /// unlike Close, it passes over only a refused shutdown, and its other exceptions propagate
        /// to the caller, where SocketReceive catches SocketException.
        /// </summary>
        private bool Reconnect()
        {
            try
            {
                theSocket.Shutdown(SocketShutdown.Both);
                theSocket.Disconnect(true);
            }
            catch (SocketException)
            {
                // A socket that never connected refuses both; it is closed and rebuilt all the same.
            }
            _isconnectSuccess = false;
            theSocket.Close();
            return SocketCreateConnect();
        }
        #endregion

        #region 检查Socket连接状态
        /// <summary>
        /// 检查连接状态
        /// </summary>
        /// <returns></returns>
        private bool IsSocketConnected()
        {
            var connectState = true;
            var blockingState = theSocket.Blocking;
            try
            {
                byte[] tmp = new byte[1];
                // Switches to non-blocking for a zero-byte send, and the finally block restores
                // the earlier blocking mode whatever the outcome.
                theSocket.Blocking = false;
                theSocket.Send(tmp, 0, SocketFlags.None);
                connectState = true;
            }
            catch (SocketException e)
            {
                // A failed send counts as connected only for this one native error code; any other
                // code reports the link as down.
                connectState = e.NativeErrorCode.Equals((int)SocketError.WouldBlock);
            }
            finally
            {
                theSocket.Blocking = blockingState;
            }
            return connectState;
        }
        #endregion


        #region 网络连接callback函数
        /// <summary>
        /// 连接 端口的函数
        /// </summary>
        /// <param name="iar"></param>
        private void ConnectedCallback(IAsyncResult iar)
        {
            // Runs when the connect attempt ends; EndConnect throws if the attempt failed, which
            // leaves the flag false and keeps the error text.
            Socket tmpsocket = (Socket) iar.AsyncState;

            try
            {
                tmpsocket.EndConnect(iar);
                _isconnectSuccess = true;
            }
            catch (Exception sockErrorMessage)
            {
                _sockErrorStr = sockErrorMessage.ToString();
                _isconnectSuccess = false;
            }
        }
        #endregion

        #region 检查Sock连接状态
        /// <summary>
        /// 检查Sock端口连接状态
        /// </summary>
        /// <returns></returns>
        public bool CheckSocketState()
        {
            try
            {
                if (theSocket == null)
                {
                    return SocketCreateConnect();
                }

                // While no connect has succeeded, another BeginConnect is issued on the same
                // socket and true is returned without waiting; if that call throws, false is
                // returned.
                if (!_isconnectSuccess)
                {
                    //做联网检查
                    try
                    {
                        IPAddress remoteIpAddress = IPAddress.Parse(_remoteHost);
                        IPEndPoint remoteIpEndPoint = new IPEndPoint(remoteIpAddress, _remotePort);
                        theSocket.BeginConnect(remoteIpEndPoint, new AsyncCallback(ConnectedCallback), theSocket);

                    }
                    catch (Exception socketException)
                    {
                        _sockErrorStr = socketException.ToString();
                        return false;
                    }
                }
            }
            catch (SocketException socketException)
            {
                _sockErrorStr = socketException.ToString();
                return false;
            }

            return true;
        }

        #endregion

        /// <param name="cmd">发送指令</param>
        /// <param name="waitTimes">允许失败的次数</param>
        /// <returns></returns>
        private bool SendData(byte[] cmd,int waitTimes)
        {
            int usend = 0;
            int tryCnt = 0;
            try
            {
                // Runs at least once even when waitTimes is 0 or less.
                do
                {
                    // Each round polls writability for 10 microseconds, sending when possible and
                    // otherwise sleeping 10 ms; the loop stops once a send moves at least one byte
                    // or waitTimes rounds have passed.
                    if (theSocket.Poll(10, SelectMode.SelectWrite))
                        usend = theSocket.Send(cmd);
                    else
                        Thread.Sleep(10);
                    tryCnt++;
                } while (usend < 1 && tryCnt < waitTimes);
            }
            catch (SocketException e)
            {
                _sockErrorStr = e.ToString();
                return false;
            }

            // False when the rounds run out before the socket becomes writable, as nothing was sent.
            return usend > 0;
        }
    }
}
