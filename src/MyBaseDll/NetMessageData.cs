using System.Collections;

namespace MyBaseDll
{
    /// <summary>
    /// Messages received by NetBase's thread, handed to the main thread in arrival order.
    /// </summary>
    public class NetMessageData
    {
        private static NetMessageData _mInstance;
        private static readonly object sLock = new object();
        private readonly ArrayList mMessages = new ArrayList();

        /// <summary>
        /// Locked, since the receiving thread and the main thread both reach it.
        /// </summary>
        public static NetMessageData Instance
        {
            get
            {
                lock (sLock)
                {
                    if (_mInstance == null)
                    {
                        _mInstance = new NetMessageData();
                    }
                    return _mInstance;
                }
            }
        }

        public void addMessage(byte[] msg)
        {
            lock (mMessages)
            {
                mMessages.Add(msg);
            }
        }

        /// <summary>
        /// Hands over the messages received since the last call, oldest first.
        /// </summary>
        public void getMessage(out ArrayList list)
        {
            lock (mMessages)
            {
                list = new ArrayList(mMessages);
                mMessages.Clear();
            }
        }
    }
}
