/*
 * Implements an RC4-style stream cipher. A 256-byte permutation is scheduled from the key bytes,
 * and each Encrypt run replays one keystream from a copy of it, XORing it with InClearBytes into
 * CryptedBytes and CryptedText. Decrypt runs the same XOR over the crypted data, because XOR with
 * an identical keystream restores the input. A key must be set through a constructor,
 * EncryptionBytesKey or EncryptionKey before either call, and each key change reschedules the
 * permutation. Text and byte forms are linked only by the string setters, which convert through
 * Encoding.Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MSSQLDrvDotNet
{
    class CryptoEngine
    {
        private byte[] m_sEncryptionBytes;
        private byte[] m_sInClearBytes; 
        private byte[] m_sCryptedBytes;

        private string m_sEncryptionKey = ""; 
        private string m_sEncryptionKeyAscii = "";

        /// <summary>
        /// The static m_nBoxLen is initialized before any instance field, so this permutation is
        /// always 256 bytes long.
        /// </summary>
        protected byte[] m_nBox = new byte[m_nBoxLen]; 
        public static long  m_nBoxLen = 256;

        private string m_sInClearText = "";
        private string m_sCryptedText = "";


        /// <summary>
        /// Eight seed bytes used only by the parameterless constructor, which offsets each one
        /// before use.
        /// </summary>
        private byte[] CryptoKey = new byte[]{ // placeholder
                0x01,
                0x02,
                0x03,
                0x04,
                0x05,
                0x06,
                0x07,
                0x08}; 

        public CryptoEngine()
        {
            byte[] tBytes = new byte[CryptoKey.Length];

            // Byte i, counting from 1, is shifted by 2i - i² - 5, giving -4, -5 and -8 for i = 1,
            // 2 and 3. In an unchecked context the byte cast wraps a negative sum modulo 256.
            for(int i = 1; i <= CryptoKey.Length; i++) 
                tBytes[i-1] = (byte)((int)CryptoKey[i-1] + (2 * i - i * i - 5)); 

            // The key is kept as characters as well as bytes because Init takes its length from
            // the character form.
            m_sEncryptionKeyAscii = new String(Encoding.Default.GetChars(tBytes)); 
            m_sEncryptionBytes = tBytes;

            Init();
        }

        public CryptoEngine(byte[] Key)
        {
            // Going through the property setter makes this constructor run Init as well.
            EncryptionBytesKey = Key;
        }

        private void Init()
        {
            char[] tkey = m_sEncryptionKeyAscii.ToCharArray(); 
            long ti = 0; 
            // Keys longer than 255 characters use only their first 255 bytes. An empty key makes
            // tlen zero, so the modulo below throws DivideByZeroException.
            long tlen = Math.Min(m_sEncryptionKeyAscii.Length, 255); 
            byte[] tk = new byte[256];

            for (long i = 0; i < m_nBoxLen; i++)
            {
                m_nBox[i] = (byte)i;
                // tk repeats the key across all 256 slots; a 3-byte key fills k0 k1 k2 k0 k1 k2
                // and so on.
                tk[i] = (byte)m_sEncryptionBytes[i % tlen];
            }
            for (long i = 0; i < m_nBoxLen; i++)
            {
                // Each slot is swapped with an index driven by the running sum of permutation and
                // key bytes, wrapped to 0..255.
                ti = (ti + m_nBox[i] + tk[i]) % m_nBoxLen;
                byte tu = m_nBox[i]; m_nBox[i] = m_nBox[ti]; m_nBox[ti] = tu;
            }
        }

        public bool Encrypt()
        {
            bool tBool = true;
            try
            {
                long t1 = 0, t2 = 0;
                Encoding tenc = System.Text.Encoding.Default;
                byte[] tin = m_sInClearBytes;
                byte[] tout = new byte[tin.Length];
                byte[] tbox = new byte[m_nBoxLen];

                // Working on a copy leaves m_nBox untouched, so every call with the same key
                // starts from the same state and yields the same keystream.
                m_nBox.CopyTo(tbox, 0);

                long vlen1 = tin.Length + 1; 
                long i = 0;

                while (i < tin.Length)
                {
                    // The & 255 masks equal modulo 256 for these nonnegative indexes. Each step
                    // swaps two slots and takes the keystream byte at the sum of their values.
                    t1 = (t1 + 1) & 255; 
                    t2 = (t2 + tbox[t1]) & 255;

                    byte a = tbox[t1]; 
                    tbox[t1] = tbox[t2];
                    tbox[t2] = a;
                    byte b = tin[i];
                    byte c = tbox[(tbox[t1] + tbox[t2]) & 255];
                    tout[i] = (byte)(b ^ c); i += 1;
                }
                m_sCryptedBytes = tout;
                // The text form is decoded through Encoding.Default, while CryptedBytes keeps the
                // exact XOR result.
                char[]  OutHexArray = new char[tenc.GetCharCount(tout, 0, tout.Length)]; 
                Encoding.Default.GetChars(tout, 0, tout.Length, OutHexArray, 0);
                m_sCryptedText = new string(OutHexArray);
            }
            catch
            {
                // A null InClearBytes, for example when no input was ever set, ends up here and
                // makes the call return false.
                tBool = false;
            }
            return tBool;
        }

        public bool Decrypt()
        {
            bool TBool = true;
            try
            {
                // The ciphertext is moved into the input fields because Encrypt reads only
                // InClearBytes.
                m_sInClearText = m_sCryptedText;
                m_sInClearBytes = m_sCryptedBytes;
                m_sCryptedText = "";
                // If CryptedBytes is null, this Length access throws and Decrypt returns false.
                m_sCryptedBytes = new byte[m_sCryptedBytes.Length];
                // Encrypt also leaves its result in the crypted fields, and on success that result
                // is copied to the in-clear fields. On failure the in-clear fields still hold the
                // ciphertext.
                if (TBool = Encrypt())
                {
                    m_sInClearText = m_sCryptedText; 
                    m_sInClearBytes = m_sCryptedBytes;
                }
            }
            catch
            {
                TBool = false;
            }
            return TBool;
        }

        public byte[] EncryptionBytesKey
        {
            get {
                return m_sEncryptionBytes;
            }
            set {
                // Setting a byte key does not change EncryptionKey, whose getter returns only the
                // last string assigned to it.
                m_sEncryptionKeyAscii = new string(Encoding.Default.GetChars(value));
                m_sEncryptionBytes = value;
                Init();
            }
        }

        public string EncryptionKey
        {
            get
            {
                return m_sEncryptionKey;
            }
            set {
                // Assigning the current value, including the initial empty string, skips both the
                // conversion and Init.
                if (m_sEncryptionKey != value)
                {
                    m_sEncryptionKey = value;
                    Encoding ascii = Encoding.ASCII;
                    Encoding unico = Encoding.Unicode;
                    byte[] tBytes = Encoding.Default.GetBytes(value);
                    char[] tchars = new char[ascii.GetCharCount(tBytes, 0, tBytes.Length)];
                    Encoding.Default.GetChars(tBytes, 0, tBytes.Length, tchars, 0);
                    m_sEncryptionKeyAscii = new String(tchars);
                    m_sEncryptionBytes = tBytes;
                    Init();
                }
            }
        }

        public string InClearText
        {
            get {
                return m_sInClearText;
            }
            set {
                // On a new instance, assigning an empty string leaves InClearBytes null, and
                // Encrypt then returns false.
                if (m_sInClearText != value)
                {
                    m_sInClearText = value;
                    m_sInClearBytes = Encoding.Default.GetBytes(m_sInClearText.ToCharArray());
                }
            }
        }

        public string CryptedText
        {
            get
            {
                return m_sCryptedText;
            }
            set
            {
                // An unchanged value keeps the current bytes, even if CryptedBytes was replaced
                // directly in the meantime.
                if (m_sCryptedText != value) {
                    m_sCryptedText = value;
                    m_sCryptedBytes = Encoding.Default.GetBytes(m_sCryptedText.ToCharArray());
                }
            }
        }

        public byte[] CryptedBytes
        {
            get
            {
                return m_sCryptedBytes;
            }
            set
            {
                // The byte setters do not update the matching text fields.
                m_sCryptedBytes = value;
            }
        }

        public byte[] InClearBytes
        {
            get
            {
                return m_sInClearBytes;
            }
            set
            {
                m_sInClearBytes = value;
            }
        }
    }
}
