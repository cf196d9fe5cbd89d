using System;
using System.Collections.Generic;
using UnityEngine;
using PCSC;

namespace Nfc.Internal {

	/// <summary>
	/// Desktop NFC through PC/SC: finds the card readers, drives each with the reader that
	/// ReaderFactory picks for its name, and reads the record of each tag placed on a reader.
	/// 
	/// Tag layout: the record starts on the first user page (4) with its version byte, followed
	/// by its data, 4 bytes for V1 and 12 bytes for V2/V3.
	/// </summary>
	[NfcPlatformImpl(RuntimePlatform.WindowsPlayer, RuntimePlatform.WindowsEditor, RuntimePlatform.OSXPlayer, RuntimePlatform.OSXEditor, RuntimePlatform.LinuxPlayer, RuntimePlatform.LinuxEditor)]
	[AddComponentMenu("")]
	internal class PcscNfc : NfcBase {
		const byte RECORD_PAGE   = 4;
		const byte RECORD_LENGTH = 16;

		SCardContext context;
		string[] readerNames = new string[0];
		List<Reader> readers = new List<Reader>();
		HashSet<string> tagPresent = new HashSet<string>();
		ReaderStatus[] status = new ReaderStatus[0];

		public override bool HasNfcSupport {
			get { return context != null && context.CheckValidity () == SCardError.Success; }
		}

		public override string ImplementationName {
			get { return "PcscNfc"; }
		}

		public override int ReaderCount {
			get { return readers.Count; }
		}

		protected void Awake () {
			base.Awake ();

			context = new SCardContext ();
			SCardError error = context.Establish (SCardScope.System);
			if (error != SCardError.Success) {
				Debug.LogError ("[NFC] Could not establish the PC/SC context : " + SCardHelper.StringifyError (error));
				return;
			}

			// Watch for readers and tags coming and going
			InvokeRepeating ("CheckReaders", 0.5f, 0.5f);
		}

		protected void OnDestroy () {
			base.OnDestroy ();

			CancelInvoke ();
			foreach (Reader reader in readers)
				reader.Uninitialize ();
			readers.Clear ();

			if (context != null) {
				context.Dispose ();
				context = null;
			}
		}

		private void CheckReaders () {
			string[] names = context.GetReaders ();
			if (string.Join ("\n", names) != string.Join ("\n", readerNames))
				UpdateReaders (names);

			string[] used = new string[readers.Count];
			for (int i = 0; i < used.Length; i++)
				used[i] = readers[i].Name;

			foreach (SCardReaderState state in context.GetReaderStatus (used)) {
				bool present = (state.EventState & SCRState.Present) != 0;
				// A tag is read once when it is placed on the reader
				if (present && !tagPresent.Contains (state.ReaderName))
					ReadTag (readers[Array.IndexOf (used, state.ReaderName)]);

				if (present)
					tagPresent.Add (state.ReaderName);
				else
					tagPresent.Remove (state.ReaderName);
			}
		}

		private void UpdateReaders (string[] names) {
			foreach (Reader reader in readers)
				reader.Uninitialize ();
			readers.Clear ();
			tagPresent.IntersectWith (names);

			List<ReaderStatus> found = new List<ReaderStatus> ();
			foreach (string name in names) {
				Reader reader = ReaderFactory.CreateReaderForName (name);
				if (reader == null) {
					Debug.LogWarning ("[NFC] Unsupported reader : " + name);
					continue;
				}
				reader.Initialize (context);
				readers.Add (reader);
				found.Add (new ReaderStatus { Implementation = ImplementationName, Name = name, Status = "Ready" });
			}
			readerNames = names;
			status = found.ToArray ();

			OnReadersUpdated ();
		}

		private void ReadTag (Reader reader) {
			if (!reader.Connect ())
				return;

			byte[] data = null;
			if (reader.StartReading ()) {
				data = reader.ReadData (RECORD_PAGE, RECORD_LENGTH);
				reader.StopReading ();
			}
			reader.Disconnect ();

			if (data == null || data.Length == 0)
				return;

			Version version = (Version)data[0];
			byte[] recordData = new byte[version == Version.VERSION_V1 ? 4 : 12];
			Buffer.BlockCopy (data, 1, recordData, 0, Math.Min (recordData.Length, data.Length - 1));
			AddRecord (new NfcRecord (version, recordData));
		}

		public override ReaderStatus[] GetReaders () {
			return status;
		}
	}
}
