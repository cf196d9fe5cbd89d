using System;

#if !UNITY_WSA
using System.Linq;
#endif
using System.Text;

namespace RenroFen.NFC
{
    class NfcRecordDecoder
    {
        static readonly byte[] ValidatorTable = { 176, 229, 235, 245, 112, 6, 80, 166, 228, 201, 250, 129, 154, 231, 0,
            204, 65, 170, 157, 111, 246, 28, 138, 31, 105, 123, 15, 247, 39, 56, 167, 248, 85, 152, 237, 32, 254, 113,
            106, 92, 60, 147, 173, 53, 83, 130, 220, 190, 102, 21, 238, 209, 49, 199, 61, 144, 82, 198, 132, 240, 244,
            86, 125, 171, 30, 2, 43, 3, 243, 216, 203, 197, 62, 66, 51, 95, 108, 84, 193, 226, 151, 74, 136, 14, 70,
            207, 188, 135, 91, 90, 194, 45, 230, 120, 100, 222, 18, 1, 22, 79, 87, 218, 191, 140, 64, 34, 150, 236,
            149, 214, 36, 255, 5, 156, 81, 165, 196, 114, 101, 72, 55, 162, 161, 155, 20, 159, 219, 186, 212, 73, 69,
            109, 57, 118, 143, 182, 128, 253, 195, 29, 50, 206, 239, 121, 44, 189, 40, 76, 27, 181, 17, 160, 146, 192,
            16, 175, 54, 38, 116, 164, 63, 211, 19, 71, 141, 180, 184, 134, 8, 148, 35, 210, 168, 67, 12, 104, 178, 37,
            103, 88, 117, 142, 163, 25, 58, 177, 221, 122, 97, 232, 126, 94, 137, 33, 233, 107, 200, 179, 241, 119, 9,
            169, 68, 133, 158, 59, 252, 78, 202, 183, 4, 23, 213, 41, 47, 187, 48, 251, 11, 227, 225, 77, 46, 26, 24,
            215, 96, 131, 110, 174, 185, 7, 89, 234, 93, 217, 98, 13, 145, 242, 172, 127, 208, 205, 224, 99, 124, 75,
            249, 42, 52, 153, 139, 10, 223, 115 };


        internal static DecodedV1 DecodeV1(byte[] data)
        {
            //v1
            bool v1 = (data.Length == 4);
            int len = Math.Min(4, data.Length);
            byte[] v1Data = new byte[len];
            Buffer.BlockCopy(data, 0, v1Data, 0, len);
            UInt32 productValue = v1 ? BitConverter.ToUInt32(v1Data, 0) : 0;
            string productCode = Base32.GetStringFromBase32(v1Data);

            DecodedV1 ret = null;

            if (v1)
            {
                ret = new DecodedV1(productValue, productCode, v1, v1Data);
            }

            return ret;
        }

        internal static DecodedV2 DecodeV2(byte[] data)
        {
            //v2
            bool v2 = (data != null) && (data.Length == 12 || data.Length == 24);
            DecodedV2 ret = null;
            if (v2)
            {
                UInt16 encodingVersion = (UInt16)((data[1] << 8) | (data[0]));
                UInt16 toyType = (UInt16)((data[3] << 8) | (data[2]));
                UInt64 toyCode = ((UInt64)data[10] << 48) | ((UInt64)data[9] << 40) | ((UInt64)data[8] << 32) |
                                 ((UInt64)data[7] << 24) | ((UInt64)data[6] << 16) | ((UInt64)data[5] << 8) | (data[4]);
                //validate the toy code against the toy type
                bool valid = false;

                byte encodingH = (byte)((toyType >> 8) & 0xff);
                byte encodingL = (byte)((toyType) & 0xff);
                byte encoding = (byte)((encodingH ^ encodingL ^ 0x6d) & 0xff);
                byte validator =
                    (byte)((~(byte)((toyCode >> 32) & 0xff) ^ (byte)((toyCode >> 40) & 0xff) ^ (byte)((toyCode >> 48) &
                        0xff) ^
                            (byte)((toyCode >> 20) & 0xff) ^ 0x92 ^ (byte)((toyCode >> 27) & 0xff) ^ (byte)
                                ((toyCode >> 12) &
                                 0xff) ^
                            (byte)((toyCode >> 5) & 0xff) ^ (byte)((toyCode) & 0xff)) & 0xff);

                byte validator2 = ValidatorTable[ValidatorTable[validator] ^ encoding ^ 0x6D];
                valid = (data[11] == validator2);
                ret = new DecodedV2(encodingVersion, toyType, toyCode, valid, data);
            }

            return ret;
        }

        #region classes
        internal class DecodedRecord
        {
            bool valid;
            byte[] data;

            internal DecodedRecord(bool valid, byte[] data)
            {
                this.valid = valid;
                this.data = data;
            }

            public bool Valid
            {
                get { return valid; }
            }

            public byte[] Data
            {
                get { return data; }
            }
        }

        internal class DecodedV1 : DecodedRecord
        {
            uint productValue = 0;
            string productCode = "";

            internal DecodedV1(uint productValue, string productCode, bool valid, byte[] data)
                : base(valid, data)
            {
                this.productValue = productValue;
                this.productCode = productCode;
            }

            public string ProductCode
            {
                get { return productCode; }
            }

            public uint ProductValue
            {
                get { return productValue; }
            }
        }

        internal class DecodedV2 : DecodedRecord
        {
            ushort encodingVersion = 0;
            ushort toyType = 0;
            ulong toyCode = 0;

            internal DecodedV2(ushort encoding, ushort toyType, ulong toyCode, bool valid, byte[] data)
                : base(valid, data)
            {
                this.encodingVersion = encoding;
                this.toyType = toyType;
                this.toyCode = toyCode;
            }

            public ushort Encoding
            {
                get { return encodingVersion; }
            }

            public ushort ToyType
            {
                get { return toyType; }
            }

            public ulong ToyCode
            {
                get { return toyCode; }
            }
        }
        #endregion

        /// <summary>
        ///     Class to encode and decode from base32
        /// </summary>
        /// 
        /// <remarks>
        ///     Base 32 character must be in the charset of: "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP"
        ///     See http://en.wikipedia.org/wiki/Base32 for more information.
        /// </remarks>
        internal static class Base32
        {
            /// <summary>
            ///     Valid characters to use, other then padding
            /// </summary>
            private const string BASE32_VALID_CHARS = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";


            /// <summary>
            ///     Converts a byte array to a string of base32 characters
            /// </summary>
            /// 
            /// <param name="bytes">
            ///     The array of bytes to convert to a string of base32 characters.
            /// </param>
            /// 
            /// <returns>
            ///     String of base32 characters.
            ///     
            ///     See http://en.wikipedia.org/wiki/Base32
            /// </returns>
            public static string GetStringFromBase32(byte[] bytes)
            {
                var base32 = new StringBuilder((int)Math.Ceiling(bytes.Length * 8 / 5.0));
                byte b;
                int i = 5;

                for (int last = 0; last < bytes.Length; i += (i > 8) ? (-3) : ((i == 8) ? (-3) : 5))
                {
                    if (i > 8)
                    {
                        b = (byte)(bytes[last++] >> (i - 5));

                        if (last == bytes.Length)
                        {
                            break;
                        }

                        b = (byte)((byte)(bytes[last] << (16 - i)) >> 3 | b);
                    }
                    else if (i == 8)
                    {
                        b = (byte)(bytes[last++] >> 3);
                    }
                    else
                    {
                        b = (byte)((byte)(bytes[last] << (8 - i)) >> 3);
                    }
                    base32.Append(BASE32_VALID_CHARS[b]);
                }

                return base32.ToString();
            }

            public static bool IsValidBase32(string str)
            {
                foreach (char c in str)
                {
                    if (BASE32_VALID_CHARS.IndexOf(c) == -1)
                    {
                        return false;
                    }
                }
                return true;
            }

            public static byte[] GetBytesFromBase32(string str)
            {
                var result = new byte[str.Length * 5 / 8];

                if (str.Length < 3)
                {
                    result[0] = (byte)(BASE32_VALID_CHARS.IndexOf(str[0])
                                       | (BASE32_VALID_CHARS.IndexOf(str[1]) << 5));
                    return result;
                }

                int buffer = BASE32_VALID_CHARS.IndexOf(str[0])
                             | BASE32_VALID_CHARS.IndexOf(str[1]) << 5;

                int next, n = 10;

                next = 2;

                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = (byte)buffer;
                    buffer >>= 8;
                    n -= 8;

                    while (n < 8 && next < str.Length)
                    {
                        buffer |= BASE32_VALID_CHARS.IndexOf(str[next++]) << n;
                        n += 5;
                    }
                }

                return result;
            }
        }
    }
}
