/*
 * Holds byte-wise stream-cipher routines and key storage. Setup fills a 256-entry permutation in
 * an RC4_STATE from a key. Crypt XORs a buffer in place with a keystream drawn from a private copy
 * of that permutation. Crypt never changes the state it is given, so one Setup can serve any
 * number of Crypt calls, and running Crypt again on its output restores the input.
 */
using System;

namespace MyBaseDll
{
    public class CryptRC4
    {
        public class MaxLengthDefine
        {
            public const int MAX_LENGTH_OF_IDENTICARDID = 256;		// 身份证号最大长度
            public const int MAX_LENGTH_OF_TEST_BYTE = 33;			// 读取信息返回缓冲区长度
        }

        public class RC4_STATE
        {
            public byte x;
            public byte y;
            public byte[] m = new byte[256];
        }

        public byte[] m_PrivateKey = new byte[0];
        public readonly byte[] m_PublicKey = new byte[] {
            0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
        };


        public readonly int MAX_RCKEY_LENGTH = 16;


        public enum ENUM_KEY_TYPE
        {
            PUBLIC_KEY = 0, PRIVATE_KEY
        }


        /// <summary>
        /// RC4密钥安排开始
        /// </summary>
        /// <param name="s">RC4状态指针指向RC4初始化状态</param>
        /// <param name="key">key 密钥缓冲区的地址</param>
        /// <param name="length">length 缓冲区的大小</param>
        public void Setup(RC4_STATE s, byte[] key, int length)
        {
            // Setup must run before Crypt. length must be above zero, or the modulo on the key
            // index throws, and it must be no larger than key.Length.
            s.x = 0;
            s.y = 0;
            byte[] m = s.m;

            byte temp;
            int tempI = 0, j = 0, i = 0;
            for (i = 0; i < 256; i++)
            {
                m[i] = (byte)i;
            }

            for (i = 0; i < 256; i++)
            {
                // Each swap partner is the current key byte plus m[i], wrapped to 0–255; for
                // example, i=0 and key[0]=5 give tempI=5, so m[0] and m[5] trade places.
                tempI = (key[j] + m[i]) % 256;
                temp = m[i];
                m[i] = m[tempI];
                m[tempI] = temp;
                j = (j + 1) % length;
            }
        }


        /// <summary>
        /// RC4加密
        /// </summary>
        /// <param name="t">RC4状态指针指向开头的地址</param>
        /// <param name="data">data 需加密的数据的地址，也用于返回加密后的数据</param>
        /// <param name="length">length 需加密的数据长度</param>
        public void Crypt(RC4_STATE t, byte[] data, int length)
        {
            RC4_STATE s = new RC4_STATE();
            s.x = 0;
            s.y = 0;
            // Working on a copy leaves t.m untouched, so every call starts the keystream from its
            // first byte.
            Array.Copy(t.m, 0, s.m, 0, 256);

            int x = s.x;
            int y = s.y;
            byte[] m = s.m;

            byte tempI;
            for (int i = 0; i < length; i++)
            {
                byte temp = data[i];
                x = (x + 1) % 256;
                y = (y + m[x]) % 256;

                tempI = m[y];
                m[y] = m[x];
                m[x] = tempI;

                int idx = (m[x] + m[y]) % 256;
                data[i] = (byte)(temp ^ m[idx]);
            }
            s.x = (byte)x;
            s.y = (byte)y;
        }

        /// <summary>
        /// 保存私钥value
        /// </summary>
        public void SavePrivateKey(byte[] key)
        {
            // An empty key is ignored and the previous key is kept; the array reference itself is
            // stored, not a copy.
            if (key.Length == 0)
            {
                return;
            }
            m_PrivateKey = key;
        }


    }
}
