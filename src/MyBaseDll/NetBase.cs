using System;
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Threading;

namespace MyBaseDll
{
    /// <summary>
    /// The connection to the game server. A background thread reads messages, each a 4-byte
    /// little-endian length and that many bytes, into NetMessageData.
    /// </summary>
    public class NetBase
    {
        private static NetBase _mInstance;
        private TcpClient mClient;
        private volatile bool mConnected;

        // Set by whoever expects the key message next; LuanchScene clears it.
        public bool mIsKeyMsg = false;

        public static NetBase Instance
        {
            get
            {
                if (_mInstance == null)
                {
                    _mInstance = new NetBase();
                }
                return _mInstance;
            }
        }

        public bool IsConnected
        {
            get { return mConnected; }
        }

        public void Connect(string ip, int port)
        {
            mClient = new TcpClient();
            mClient.Connect(ip, port);
            mConnected = true;
            EventDispatcher.Instance.OnConnectedServer();
            Thread thread = new Thread(Receive);
            thread.IsBackground = true;
            thread.Start(mClient);
        }

        private void Receive(object state)
        {
            TcpClient client = (TcpClient)state;
            byte[] head = new byte[4];
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    stream.ReadExactly(head);
                    byte[] body = new byte[BinaryPrimitives.ReadInt32LittleEndian(head)];
                    stream.ReadExactly(body);
                    NetMessageData.Instance.addMessage(body);
                }
            }
            catch (Exception)
            {
                // The server ended the connection, a read failed or Close closed it.
            }
            if (client == mClient)
                mConnected = false;
        }

        public void Close(bool notify)
        {
            bool wasConnected = mConnected;
            mConnected = false;
            if (mClient != null)
            {
                mClient.Close();
                mClient = null;
            }
            if (notify && wasConnected)
                EventDispatcher.Instance.OnLostConnectServer();
        }
    }
}
