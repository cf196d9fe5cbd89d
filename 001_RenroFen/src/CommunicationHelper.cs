/*
 * Turns raw device payloads into messages on the CalmCentral communication system. The static
 * constructor registers one user and finds or creates the "BLE" and "NFC" channels;
 * BroadcastBLEData then picks a decoder by DeviceDataType and broadcasts the result with a message
 * id fixed per type. NFC payloads go through NfcRecordDecoder and are sent only when the decoded
 * record is valid, while pen payloads are unpacked by the byte helpers below.
 */
using System;

using CalmCentral;

using UnityEngine;

namespace RenroFen
{
    [CommunicationInitializer]
    static class CommunicationHelper
    {
        const string COM_MODULE = "RenroFenModule";

        /// <summary>
        /// Set once in the static constructor and passed as the sender of every broadcast.
        /// </summary>
        static ComUser user;
        const string BLE_CHANNEL_NAME = "BLE";
        const int BLE_BADAPEN_MSG_ID = 1;
        const int BLE_COORDINATE_MSG_ID = 2;
        const int BLE_GOLEMARCANAPEN_MSG_ID = 1000;

        const string NFC_CHANNEL_NAME = "NFC";
        const int NFC_SCAN_V1_MSG_ID = 1;
        const int NFC_SCAN_V2_V3_MSG_ID = 2;

        static ComChannel bleChannel;
        static ComChannel nfcChannel;

        static CommunicationHelper()
        {
            user = Communicator.RegisterUser(COM_MODULE, null);

            if (user == null)
            {
                Debug.LogError("Unable to register RenroFen into the CalmCentral communication system.");
            }

            bleChannel = Communicator.FindOrCreateChannel(BLE_CHANNEL_NAME);
            nfcChannel = Communicator.FindOrCreateChannel(NFC_CHANNEL_NAME);
        }

        /// <summary>
        /// Data types with no branch, such as Unknown, are dropped without a message. Any exception
        /// raised while decoding or broadcasting is logged and not rethrown, so callers never see a
        /// failure.
        /// </summary>
        internal static void BroadcastBLEData(DeviceDataType dataType, byte[] data)
        {
            try
            {
                if (dataType == DeviceDataType.NFCv1)
                {
                    // DecodeV1 returns a record only for exactly 4 bytes; the receiver gets both
                    // the numeric value and its base32 text form.
                    NFC.NfcRecordDecoder.DecodedV1 decoded = NFC.NfcRecordDecoder.DecodeV1(data);
                    if (decoded != null && decoded.Valid)
                    {
                        if (nfcChannel != null)
                        {
                            nfcChannel.Broadcast(user, NFC_SCAN_V1_MSG_ID, decoded.ProductValue, decoded.ProductCode);
                        }
                    }
                }
                else if (dataType == DeviceDataType.NFCv2)
                {
                    // A v2 record decodes only from 12 or 24 bytes, and it is valid only when byte
                    // 11 matches the check byte computed from the type and code.
                    NFC.NfcRecordDecoder.DecodedV2 decoded = NFC.NfcRecordDecoder.DecodeV2(data);
                    if (decoded != null && decoded.Valid)
                    {
                        if (nfcChannel != null)
                        {
                            nfcChannel.Broadcast(user, NFC_SCAN_V2_V3_MSG_ID, decoded.ToyType, decoded.ToyCode);
                        }
                    }
                }
                else if (dataType == DeviceDataType.RalvonexPen)
                {
                    if (bleChannel != null)
                    {
                        uint oid = GetOID(data);
                        bleChannel.Broadcast(user, BLE_BADAPEN_MSG_ID, oid);
                    }
                }
                else if (dataType == DeviceDataType.PenCoordinates)
                {
                    if (bleChannel != null)
                    {
                        float x = GetCoordinateX(data);
                        float y = GetCoordinateY(data);
                        bleChannel.Broadcast(user, BLE_COORDINATE_MSG_ID, x, y);
                    }
                }
                else if (dataType == DeviceDataType.GolemArcana)
                {
                    if (bleChannel != null)
                    {
                        uint oid = GetOIDGA(data);
                        bleChannel.Broadcast(user, BLE_GOLEMARCANAPEN_MSG_ID, oid);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Empty input gives 0, and only the first 4 bytes ever count.
        /// </summary>
        static uint GetOID(byte[] data)
        {
            uint val = 0;

            if (data.Length == 0)
            {
                return val;
            }

            // Three bytes are read big-endian: {0x01, 0x02, 0x03} gives 0x010203.
            if (data.Length == 3)
            {
                val |= (uint)data[0] << 16 | (uint)data[1] << 8 | (uint)data[2];
            }
            else
            {
                // Any other length is read little-endian: {0x01, 0x02, 0x03, 0x04} gives
                // 0x04030201, and a fifth byte is ignored.
                int len = Mathf.Min(data.Length, 4);
                for (int i = len - 1; i >= 0; --i)
                {
                    val |= (uint)data[i] << (i * 8);
                }
            }

            return val;
        }

        /// <summary>
        /// Coordinates are two 24-bit big-endian values, X in bytes 0 to 2 and Y in bytes 3 to 5,
        /// with 7 fractional bits: bytes 00 01 40 give 320 / 128 = 2.5. Any length other than 6
        /// yields 0.
        /// </summary>
        static float GetCoordinateX(byte[] data)
        {
            const float fraction = 128;
            uint val = 0;
            if (data.Length != 6)
            {
                return val;
            }

            val |= (((uint)data[0]) << 16);
            val |= (((uint)data[1]) << 8);
            val |= ((uint)data[2]); 

            return val / fraction;
        }

        /// <summary>
        /// Same layout as GetCoordinateX, reading bytes 3 to 5.
        /// </summary>
        static float GetCoordinateY(byte[] data)
        {
            const float fraction = 128;
            uint val = 0;
            if (data.Length != 6)
            {
                return val;
            }

            val |= (((uint)data[3]) << 16);
            val |= (((uint)data[4]) << 8);
            val |= ((uint)data[5]);

            return val / fraction;
        }


        /// <summary>
        /// Unlike GetOID, every length is read little-endian, so {0x01, 0x02, 0x03} gives 0x030201;
        /// at most 4 bytes are used and empty input gives 0.
        /// </summary>
        static uint GetOIDGA(byte[] data)
        {
            if (data.Length == 0)
            {
                return 0;
            }

            int len = Mathf.Min(data.Length, 4);
            uint val = 0;
            for (int i = 0; i < len; ++i )
            {
                val |= (uint)data[i] << (i * 8);
            }

            return val;
        }
    }
}
