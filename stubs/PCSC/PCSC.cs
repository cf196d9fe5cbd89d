// Stand-in for the PC/SC library (pcsc-sharp): the context, the reader connection, transactions and
// APDU transmission that the NFC reader drivers call, and the ISO 7816 APDU types. There is no PC/SC
// service behind it: the readers and the tags on them are simulated (SimulatedReaders.cs) from the
// file named by the PCSC_READERS environment variable.
using System;
using System.Collections.Generic;

namespace PCSC
{
    public enum SCardScope { System = 2 }
    public enum SCardShareMode { Shared = 2 }
    [Flags] public enum SCardProtocol { Unset = 0, T0 = 1, T1 = 2, Any = T0 | T1 }
    public enum SCardReaderDisposition { Leave = 0 }
    [Flags] public enum SCRState { Unknown = 4, Empty = 0x10, Present = 0x20 }

    public enum SCardError
    {
        Success = 0, InvalidHandle = unchecked((int)0x80100003), UnknownReader = unchecked((int)0x80100009),
        InsufficientBuffer = unchecked((int)0x80100008), NoSmartcard = unchecked((int)0x8010000C),
        UnknownError = unchecked((int)0x80100014), RemovedCard = unchecked((int)0x80100069)
    }

    public static class SCardHelper
    {
        /// <summary>
        /// StringifyError gives the enum member's name, or the number for a code without one,
        /// rather than the library's descriptive message text.
        /// </summary>
        public static string StringifyError(SCardError error) { return error.ToString(); }
    }

    /// <summary>A reader's state as GetReaderStatus reports it.</summary>
    public class SCardReaderState
    {
        public string ReaderName { get; set; }
        public SCRState EventState { get; set; }
    }

    /// <summary>The protocol control information handed to Transmit.</summary>
    public class SCardPCI
    {
        /// <summary>
        /// GetPci returns the protocol's number cast to IntPtr rather than a pointer to the
        /// library's protocol control structure, and Transmit here ignores it.
        /// </summary>
        public static IntPtr GetPci(SCardProtocol protocol) { return (IntPtr)(int)protocol; }
    }

    public class SCardContext : IDisposable
    {
        bool established;

        /// <summary>
        /// The scope is ignored and Success is always returned, where the library's Establish can
        /// fail.
        /// </summary>
        public SCardError Establish(SCardScope scope) { established = true; return SCardError.Success; }
        public void Dispose() { established = false; }
        public SCardError CheckValidity() { return established ? SCardError.Success : SCardError.InvalidHandle; }

        /// <summary>The names of the readers attached now (none: an empty array).</summary>
        public string[] GetReaders()
        {
            if (!established) return new string[0];
            return new List<string>(SimulatedReaders.Load().Keys).ToArray();
        }

        /// <summary>Whether a card (tag) is on each named reader.</summary>
        public SCardReaderState[] GetReaderStatus(string[] readerNames)
        {
            Dictionary<string, byte[]> readers = SimulatedReaders.Load();
            SCardReaderState[] states = new SCardReaderState[readerNames.Length];
            for (int i = 0; i < readerNames.Length; i++)
            {
                byte[] tag;
                SCRState state = !readers.TryGetValue(readerNames[i], out tag) ? SCRState.Unknown : tag == null ? SCRState.Empty : SCRState.Present;
                states[i] = new SCardReaderState { ReaderName = readerNames[i], EventState = state };
            }
            return states;
        }
    }

    /// <summary>A connection to one reader's card.</summary>
    public class SCardReader : IDisposable
    {
        readonly SCardContext context;
        string readerName;
        readonly SimulatedReaders.Session session = new SimulatedReaders.Session();

        public SCardReader(SCardContext context) { this.context = context; }

        public bool IsConnected { get; private set; }
        public SCardProtocol ActiveProtocol { get; private set; }

        /// <summary>
        /// The share mode and preferred protocol are ignored and T1 is always reported active,
        /// where the library negotiates the protocol with the card.
        /// </summary>
        public SCardError Connect(string name, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            if (context.CheckValidity() != SCardError.Success) return SCardError.InvalidHandle;
            byte[] tag;
            if (!SimulatedReaders.Load().TryGetValue(name, out tag)) return SCardError.UnknownReader;
            if (tag == null) return SCardError.NoSmartcard;
            readerName = name;
            IsConnected = true;
            ActiveProtocol = SCardProtocol.T1;
            session.Reset();
            return SCardError.Success;
        }

        public SCardError Disconnect(SCardReaderDisposition disposition)
        {
            if (!IsConnected) return SCardError.InvalidHandle;
            IsConnected = false;
            ActiveProtocol = SCardProtocol.Unset;
            return SCardError.Success;
        }

        /// <summary>
        /// BeginTransaction only checks the connection, where the library's transaction also gives
        /// this connection exclusive access to the card.
        /// </summary>
        public SCardError BeginTransaction() { return IsConnected ? SCardError.Success : SCardError.InvalidHandle; }
        public SCardError EndTransaction(SCardReaderDisposition disposition) { return IsConnected ? SCardError.Success : SCardError.InvalidHandle; }

        /// <summary>
        /// sendPci and receivePci are both ignored.
        /// </summary>
        public SCardError Transmit(IntPtr sendPci, byte[] sendBuffer, SCardPCI receivePci, ref byte[] receiveBuffer)
        {
            int length = receiveBuffer.Length;
            SCardError error = Transmit(sendBuffer, sendBuffer.Length, receiveBuffer, ref length);
            if (error == SCardError.Success) Array.Resize(ref receiveBuffer, length);
            return error;
        }

        public SCardError Transmit(byte[] sendBuffer, int sendBufferLength, byte[] receiveBuffer, ref int receiveBufferLength)
        {
            if (!IsConnected) return SCardError.InvalidHandle;
            byte[] tag;
            if (!SimulatedReaders.Load().TryGetValue(readerName, out tag) || tag == null) return SCardError.RemovedCard;
            byte[] command = new byte[sendBufferLength];
            Array.Copy(sendBuffer, command, sendBufferLength);
            byte[] response = session.Answer(tag, command);
            if (response.Length > receiveBufferLength) return SCardError.InsufficientBuffer;
            Array.Copy(response, receiveBuffer, response.Length);
            receiveBufferLength = response.Length;
            return SCardError.Success;
        }

        public void Dispose() { if (IsConnected) Disconnect(SCardReaderDisposition.Leave); }
    }
}

namespace PCSC.Iso7816
{
    public enum IsoCase { Case1, Case2Short, Case3Short, Case4Short }
    public enum InstructionCode : byte { ReadBinary = 0xB0 }

    /// <summary>A command APDU built from its fields (short cases).</summary>
    public class CommandApdu
    {
        readonly IsoCase isoCase;

        /// <summary>
        /// The protocol argument is ignored.
        /// </summary>
        public CommandApdu(IsoCase isoCase, SCardProtocol protocol) { this.isoCase = isoCase; }

        public byte CLA { get; set; }
        public byte INS { get; set; }
        public InstructionCode Instruction { get { return (InstructionCode)INS; } set { INS = (byte)value; } }
        public byte P1 { get; set; }
        public byte P2 { get; set; }
        public int Le { get; set; }
        public byte[] Data { get; set; }

        public byte[] ToArray()
        {
            List<byte> apdu = new List<byte> { CLA, INS, P1, P2 };
            if (isoCase == IsoCase.Case3Short || isoCase == IsoCase.Case4Short)
            {
                apdu.Add((byte)Data.Length);
                apdu.AddRange(Data);
            }
            if (isoCase == IsoCase.Case2Short || isoCase == IsoCase.Case4Short) apdu.Add((byte)Le);
            return apdu.ToArray();
        }
    }

    /// <summary>A response APDU: the data, then the status words SW1 SW2.</summary>
    public class ResponseApdu
    {
        readonly byte[] response;

        public ResponseApdu(byte[] response, IsoCase isoCase, SCardProtocol protocol) { this.response = response; }

        public bool HasData { get { return response != null && response.Length > 2; } }

        public byte[] GetData()
        {
            if (!HasData) return new byte[0];
            byte[] data = new byte[response.Length - 2];
            Array.Copy(response, data, data.Length);
            return data;
        }
    }
}
