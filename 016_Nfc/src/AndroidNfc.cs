using System;
using Nfc.Internal;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Nfc
{
	// Java Plugin is linked to a specific activity, so we need to find one before we can detect and use NFC readers
	[NfcPlatformImpl(RuntimePlatform.Android)]
	[AddComponentMenu("")]
	internal class AndroidNfc : NfcBase
	{
		private ReaderStatus[] status = new [] { new ReaderStatus {
			Implementation = "AndroidNfc",
			Name = "Android",
			Status = "Unknown"
		}};

		private ReaderStatus[] emptyStatus = new ReaderStatus[0];

		private AndroidJavaObject activity;
		private AndroidJavaObject nfcPlugin; // Java class instance (so we can call methods on it and retrieve data)
		private bool nfcSupported;

		public override bool HasNfcSupport
		{
			get { return nfcSupported; }
		}

		public override string ImplementationName
		{
			get { return "AndroidNfc"; }
		}

		public override int ReaderCount
		{
			get { return nfcSupported ? 1 : 0; }
		}

		protected void Awake()
		{
			base.Awake();

			// Get the Android Activity itself
			AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			activity = jclass.GetStatic<AndroidJavaObject>("currentActivity");
			jclass.Dispose();
			jclass = null;

			// Get our custom NFC plugin
			nfcPlugin = new AndroidJavaObject("com.galdevel.garmetix.NfcActivityPlugin");
			// The plugin must be attached to the activity before isNfcSupported is asked or
			// records can be popped.
			nfcPlugin.Call("attachPlugin", activity);

			// Is NFC supported on this device?
			bool nfcSupported = nfcPlugin.Call<bool>("isNfcSupported");
			Debug.Log("Nfc supported: " + nfcSupported);
			this.nfcSupported = nfcSupported;

			status[0].Status = nfcSupported ? "Nfc available" : "Nfc not available";

			if (nfcSupported) {
				// Wait for NFC tags to appear
				InvokeRepeating("CheckNfc", 0.5f, 0.5f);
			}
		}

		protected void OnDestroy()
		{
			base.OnDestroy();

			// Stop repeatedly checking for NFC 'messages'
			CancelInvoke();

			// Release Java objects
			if (nfcPlugin != null) {
				// Detach before Dispose, since detachPlugin still calls through this Java
				// reference.
				nfcPlugin.Call("detachPlugin");
				nfcPlugin.Dispose();
				nfcPlugin = null;
			}

			if (activity != null) {
				activity.Dispose();
				activity = null;
			}
		}

		private void CheckNfc()
		{
			try {
				if (nfcPlugin != null) {
					// Get NFC record from the java plugin
					AndroidJavaObject recordData = nfcPlugin.Call<AndroidJavaObject>("popRecord");
					// popRecord hands back a null Java reference when no tag has been read since
					// the last poll, so this check is the usual exit.
					if (recordData.GetRawObject() != IntPtr.Zero) {
						byte[] record = AndroidJNIHelper.ConvertFromJNIArray<byte[]>(recordData.GetRawObject());
						if (record != null && record.Length > 0) {

							// The first byte is a version tag cast to Version, and the
							// remaining bytes are the payload; a 5-byte record gives a 4-byte
							// payload.
							var recordType = (Version)record[0];
							var payload = new byte[record.Length - 1];
							Buffer.BlockCopy(record, 1, payload, 0, record.Length - 1);

							Debug.Log($"[Nfc] Reading {payload.Length} bytes from Java!");
							AddRecord(new NfcRecord(recordType, payload));
						}
					}
				}
			} catch (System.Exception) {
			}
		}

		public override ReaderStatus[] GetReaders()
		{
			// An unsupported device reports no readers, which matches ReaderCount being 0.
			return this.nfcSupported ? this.status : this.emptyStatus;
		}
	}
}
