using System;
using System.Collections.Generic;
using UnityEngine;
using CalmCentral;

using Nfc.Internal;

namespace Nfc {

	/// <summary>
	/// Record (tag data) format versions; the value is the version byte stored on the tag in front
	/// of the record data.
	/// </summary>
	public enum Version {
		VERSION_V1 = 1,
		VERSION_V2 = 2,
		VERSION_V3 = 3
	}

	/// <summary>
	/// Called with each record read from a tag.
	/// </summary>
	public delegate void NewTagScanned (NfcRecord record);

	/// <summary>
	/// Called when the available readers change.
	/// </summary>
	public delegate void NfcCallback ();

	/// <summary>
	/// A raw NFC record: the tag's data and the version of its format.
	/// </summary>
	public class NfcRecord {
		Version	version;
		byte[]	data;

		public NfcRecord (Version version, byte[] data) {
			this.version = version;
			this.data    = data;
		}

		public Version Version {
			get { return version; }
		}
		public byte[] Data {
			get { return data; }
		}
	}

	/// <summary>
	/// State of one reader as an implementation reports it.
	/// </summary>
	public class ReaderStatus {
		public string Implementation { get; set; }
		public string Name { get; set; }
		public string Status { get; set; }
	}

	/// <summary>
	/// Presents the NFC system to CalmCentral, which runs the static constructor: it registers the
	/// NFC user, opens the "NFC" channel and creates the reader implementation for the platform.
	/// </summary>
	[CommunicationInitializer]
	public static class Nfc {
		const string COM_MODULE       = "NfcModule";
		const string NFC_CHANNEL_NAME = "NFC";

		internal static ComUser    nfcUser;
		internal static ComChannel nfcChannel;

		private static GameObject implGO = null;
		private static NfcBase    impl   = null;

		public static event NfcCallback ReadersUpdated {
			add { impl.ReadersUpdated += value; }
			remove { impl.ReadersUpdated -= value; }
		}

		public static void SubscribeReadEvents (NewTagScanned callback) {
			impl.RegisterCallback (callback);
		}

		public static void UnsubscribeReadEvents (NewTagScanned callback) {
			impl.UnregisterCallback (callback);
		}

		static Nfc () {
			nfcUser = Communicator.RegisterUser (COM_MODULE, null);
			if (nfcUser == null)
				Debug.LogError ("Unable to register Nfc into the CalmCentral communication system.");

			nfcChannel = Communicator.FindOrCreateChannel (NFC_CHANNEL_NAME);

			CreateImplementation ();
		}

		/// <summary>
		/// Creates the implementation whose NfcPlatformImplAttribute supports the current platform,
		/// or EmptyNfcImpl if none does, on a hidden object.
		/// </summary>
		private static void CreateImplementation () {
			Type implType = FindImplementationType ();
			if (implType == null) {
				Debug.LogWarning ("Unable to find Nfc implementation for current platform: " + Application.platform);
				implType = typeof (EmptyNfcImpl);
			}

			implGO = new GameObject ("_NfcInterface");
			implGO.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable;

			impl = implGO.AddComponent (implType) as NfcBase;
		}

		private static Type FindImplementationType () {
			RuntimePlatform platform = Application.platform;
			foreach (Type type in typeof (NfcBase).Assembly.GetTypes ()) {
				if (type.IsAbstract || !type.IsSubclassOf (typeof (NfcBase)))
					continue;

				object[] attrs = type.GetCustomAttributes (typeof (NfcPlatformImplAttribute), false);
				if (attrs.Length == 1 && ((NfcPlatformImplAttribute)attrs[0]).SupportsPlatform (platform))
					return type;
			}
			return null;
		}
	}
}
