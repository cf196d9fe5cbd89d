/*
 * Receives toy, OID and coordinate messages from the NFC and BLE communication channels, queues
 * them, and delivers them from Unity's Update to the public event managers. OnComMessageReceived
 * only validates arguments, classifies the scan and enqueues it under a lock on the target queue;
 * Update drains each queue under the same lock and broadcasts outside it, so receivers run from
 * Update rather than from the message handler. A single hidden instance is created on demand by
 * the managers' subscribe calls. NFC v1 scans defer their toy-type lookup to Update, where scans
 * that resolve to ToyType.UNDEFINED are dropped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CalmCentral;
using Toys.Internal;

namespace Toys
{
	public class ToyEventData
	{
		public readonly ToyType type;
		/// <summary>
		/// Held as ulong so 64-bit NFC v2/v3 values and 32-bit pen and v1 values fit in one field.
		/// </summary>
		public readonly ulong code;

		// This is not a 1:1 mapping to a toy class,
		// however it does let us know from what device
		// the scan event originated. Scanner pads can
		// also send out bluetooth events in the event
		// the user is in bluetooth mode, however the
		// handler can look for these requests and only
		// look at toys scans from a building block.
		public readonly ToyScanSources source;

		// This constructor is not intended for users of this library
		internal ToyEventData(ToyType type, ulong code, ToyScanSources source)
		{
			this.type = type;
			this.code = code;
			this.source = source;
		}
	}

	[AddComponentMenu("")]
	internal sealed class ScanEventManager : ComBehaviour
	{
		// Communication
		private const string COM_MODULE_NAME = "ToysModule";

		private const string NFC_CHANNEL_NAME = "NFC";
		/// <summary>
		/// Message IDs are only unique within a channel: ID 1 is an NFC v1 scan on the NFC channel
		/// but a pen scan on BLE, so dispatch checks the channel before the ID.
		/// </summary>
		private const int NFC_SCAN_V1_MSG_ID = 1;
		private const int NFC_SCAN_V2_V3_MSG_ID = 2;

		private const string BLE_CHANNEL_NAME = "BLE";
		private const int BLE_BADAPEN_MSG_ID = 1;
		private const int BLE_COORDINATE_MSG_ID = 2;
		private const int BLE_GOLEMARCANAPEN_MSG_ID = 1000;


		protected override string ComName
		{
			get
			{
				return COM_MODULE_NAME;
			}
		}


		/// <summary>
		/// Filled by OnComMessageReceived and drained by Update; every access is made under a lock
		/// on the queue object itself.
		/// </summary>
		private Queue<ToyEventData> toyScans = new Queue<ToyEventData>();
		private Queue<ToyRawScan> toyRawScans = new Queue<ToyRawScan>();
		private Queue<OIDEventData> oidScans = new Queue<OIDEventData>();
		private Queue<CoordinateEventData> coordinateScans = new Queue<CoordinateEventData>();



		//---------------------------------------------------------------------
		// Initialization
		//---------------------------------------------------------------------

		private abstract class ToyRawScan
		{
			/// <summary>
			/// Lets NFC scans of different formats share one queue; Update reads these three
			/// properties to build the ToyEventData it broadcasts.
			/// </summary>
			public abstract ToyType ToyType { get; }
			public abstract ulong ToyCode { get; }
			public abstract ToyScanSources ScanSource { get; }
		}

		private class NFCScanV1 : ToyRawScan
		{
			public readonly uint productValue;
			public readonly string productCode;

			public override ToyType ToyType
			{
				get
				{
					// Evaluated on each access and queries the toy database, so Update reads it
					// once into a local.
					return GetToyType(productValue, productCode);
				}
			}

			public override ulong ToyCode
			{
				get
				{
					return productValue;
				}
			}

			public override ToyScanSources ScanSource
			{
				get
				{
					return ToyScanSources.RalvonexNFCv1;
				}
			}

			public NFCScanV1(uint productValue, string productCode)
			{
				this.productValue = productValue;
				this.productCode = productCode;
			}
		}

		/// <summary>
		/// Carries the type already decoded from the message, so no database lookup is needed.
		/// </summary>
		private class NFCScanV2 : ToyRawScan
		{
			private readonly ToyType toyType;
			private readonly ulong toyCode;

			public override ToyType ToyType
			{
				get
				{
					return toyType;
				}
			}

			public override ulong ToyCode
			{
				get
				{
					return toyCode;
				}
			}

			public override ToyScanSources ScanSource
			{
				get
				{
					return ToyScanSources.RalvonexNFCv2;
				}
			}

			public NFCScanV2(ToyType toyType, ulong toyCode)
			{
				this.toyType = toyType;
				this.toyCode = toyCode;
			}
		}



		private CalmCentral.ComChannel nfcChannel;
		private CalmCentral.ComChannel bleChannel;


		private static ScanEventManager instance;

		/// <summary>
		/// Creates the GameObject and component only when no instance exists yet; HideAndDontSave
		/// keeps it out of the hierarchy and out of saved scenes.
		/// </summary>
		internal static void CreateInstance()
		{
			if(instance == null)
			{
				GameObject go = new GameObject("_ScanEventManager");
				go.hideFlags = HideFlags.HideAndDontSave;
				instance = go.AddComponent<ScanEventManager>();
			}
		}

		protected override string[] ListenChannels
		{
			get
			{
				// Channel names this component listens on; OnComMessageReceived then tells them
				// apart by the channel objects fetched in Awake.
				return new string[] {NFC_CHANNEL_NAME, BLE_CHANNEL_NAME};
			}
		}

		void Awake()
		{
			// FindOrCreateChannel returns a channel whether or not it already exists; these
			// references are compared by identity in OnComMessageReceived.
			nfcChannel = CalmCentral.Communicator.FindOrCreateChannel(NFC_CHANNEL_NAME);
			bleChannel = CalmCentral.Communicator.FindOrCreateChannel(BLE_CHANNEL_NAME);
		}

		void OnDestroy()
		{
			nfcChannel = null;
			bleChannel = null;

			// Prunes the listener lists once more while this object is torn down.
			ToyEventManager.UpdateListeners();
			OIDScanEventManager.UpdateListeners();
			LetterTracingManager.UpdateListeners();
		}



		//---------------------------------------------------------------------
		// COM Event Handling
		//---------------------------------------------------------------------

		void Update()
		{
			// Pruning runs first, so no destroyed receiver is called by the broadcasts below.
			ToyEventManager.UpdateListeners();
			OIDScanEventManager.UpdateListeners();
			LetterTracingManager.UpdateListeners();
			CoordinateEventManager.UpdateListeners();


			// Each loop holds the lock only to dequeue one item and broadcasts after releasing it,
			// so OnComMessageReceived can keep enqueueing while a receiver runs.
			while(true)
			{
				ToyEventData scan = null;

				lock(toyScans)
				{
					if(toyScans.Count == 0)
						break;

					scan = toyScans.Dequeue();
				}

				if(scan == null)
					break;

				ToyEventManager.BroadcastEvent(scan);
			}


			// Raw NFC scans are resolved here; for a v1 scan, reading ToyType is where the toy
			// database lookup happens.
			while(true)
			{
				ToyRawScan rawScan = null;

				lock(toyRawScans)
				{
					if(toyRawScans.Count == 0)
						break;

					rawScan = toyRawScans.Dequeue();
				}

				if(rawScan == null)
					break;

				var toyType = rawScan.ToyType;

				// Scans whose type cannot be resolved are dropped without an event, and the loop
				// moves on to the next one.
				if(toyType == ToyType.UNDEFINED)
					continue;

				ToyEventData toyEventData = new ToyEventData(toyType, rawScan.ToyCode, rawScan.ScanSource);
				ToyEventManager.BroadcastEvent(toyEventData);
			}


			while(true)
			{
				OIDEventData scan = null;

				lock(oidScans)
				{
					if(oidScans.Count == 0)
						break;

					scan = oidScans.Dequeue();
				}

				if(scan == null)
					break;

				// Letter-tracing OIDs go only to LetterTracingManager and never reach the general
				// OID receivers or the mapped-ID lookup.
				if(LetterTracingManager.IsOIDForLetterTracing(scan.type, scan.oid))
				{
					LetterTracingManager.HandleTracing(scan.type, scan.oid);
				}
				else
				{
					bool consumed = OIDScanEventManager.BroadcastEvent(scan);

					// If the event was not consumed by a non-mapped event handler,
					// then send a mapped event, if we can
					if(!consumed)
					{
						uint mappedID;
						// A miss in both the regions and the single mappings for the scan's OID
						// type ends handling with no event.
						if(OIDScanEventManager.GetMappedID(scan.type, scan.oid, out mappedID))
						{
							OIDScanEventManager.BroadcastMappedEvent(mappedID);
						}
					}
				}
			}


			while(true)
			{
				CoordinateEventData coordinates;

				lock(coordinateScans)
				{
					if(coordinateScans.Count == 0)
						break;

					coordinates = coordinateScans.Dequeue();
				}

				CoordinateEventManager.BroadcastEvent(coordinates);
			}
		}

		/// <summary>
		/// Validates and classifies each incoming message; malformed arguments are logged and
		/// discarded, and other channels or message IDs are ignored.
		/// </summary>
		public override void OnComMessageReceived(ComChannel channel, ComUser sender, int messageID, object[] args)
		{
			if(channel == nfcChannel)
			{
				if(messageID == NFC_SCAN_V1_MSG_ID)
				{
					// uint, string
					if(args.Length == 2 && args[0] is uint && args[1] is string)
					{
						// The type checks above come before these casts because unboxing needs the
						// exact boxed type; a boxed int would fail the uint unbox.
						uint productValue = (uint)args[0];
						string productCode = (string)args[1];

						lock(toyRawScans)
						{
							toyRawScans.Enqueue(new NFCScanV1(productValue, productCode));
						}
					}
					else
					{
						Debug.LogError("Received unknown arguments for NFC Scan V1.", this);
					}
				}
				else if(messageID == NFC_SCAN_V2_V3_MSG_ID)
				{
					// short, ulong
					if(args.Length == 2 && args[0] is ushort && args[1] is ulong)
					{
						// The first argument must be boxed exactly as ushort; its value is then
						// reinterpreted as a ToyType.
						ToyType productType = (ToyType)(ushort)args[0];
						ulong productValue = (ulong)args[1];

						lock(toyRawScans)
						{
							toyRawScans.Enqueue(new NFCScanV2(productType, productValue));
						}
					}
					else
					{
						Debug.LogError("Received unknown arguments for NFC Scan V2/V3.", this);
					}
				}
			}
			else if(channel == bleChannel)
			{
				if(messageID == BLE_BADAPEN_MSG_ID)
				{
					// uint
					if(args.Length == 1 && args[0] is uint)
					{
						uint productValue = (uint)args[0];
						// Pen OIDs found in the table become toy scans; every other OID becomes a
						// raw OID event, which may go to tracing, OID receivers or mapped IDs.
						ToyType productType = OidDatabase.GetToyType(productValue);

						if(productType != ToyType.UNDEFINED)
						{
							lock(toyScans)
							{
								toyScans.Enqueue(new ToyEventData(productType, productValue, ToyScanSources.RalvonexPen));
							}
						}
						else
						{
							lock(oidScans)
							{
								oidScans.Enqueue(new OIDEventData(OIDTypes.RalvonexPen, productValue));
							}
						}
					}
					else
					{
						Debug.LogError("Received unknown arguments for Ralvonex BLE Pen scan.", this);
					}
				}
				else if(messageID == BLE_COORDINATE_MSG_ID)
				{
					// float, float
					if(args.Length == 2 && args[0] is float && args[1] is float)
					{
						lock(coordinateScans)
						{
							coordinateScans.Enqueue(new CoordinateEventData((float)args[0], (float)args[1]));
						}
					}
					else
					{
						Debug.LogError("Received unknown arguments for Ralvonex BLE Pen coordinates.", this);
					}
				}
				else if (messageID == BLE_GOLEMARCANAPEN_MSG_ID)
				{
					if (args.Length == 1 && args[0] is uint)
					{
						uint productValue = (uint)args[0];
						// Same split as the pen path above, using the GA table and
						// OIDTypes.GolemArcana.
						ToyType productType = OidDatabase.GetGAToyType(productValue);

						if (productType != ToyType.UNDEFINED)
						{
							lock (toyScans)
							{
								toyScans.Enqueue(new ToyEventData(productType, productValue, ToyScanSources.GolemArcana));
							}
						}
						else
						{
							lock (oidScans)
							{
								oidScans.Enqueue(new OIDEventData(OIDTypes.GolemArcana, productValue));
							}
						}

					}
					else
					{
						Debug.LogError("Received unknown arguments for Golem Arcana scan.", this);
					}
				}
			}
		}

		/// <summary>
		/// Name-based messages are accepted and ignored.
		/// </summary>
		public override void OnComMessageReceived(ComChannel channel, ComUser sender, string messageName, object[] args)
		{
		}

		/// <summary>
		/// Tries the toy database on the full product value first; only an UNDEFINED result falls
		/// back to the first-character rules applied to the product code.
		/// </summary>
		private static ToyType GetToyType(uint productValue, string productCode)
		{
			ToyType productType = ToyDatabase.GetToy(productValue);

			// Mini-legacy check for our early product value
			if(productType == ToyType.UNDEFINED)
			{
				productType = LegacyCodeToType(productCode);
			}

			return productType;
		}


		private static ToyType LegacyCodeToType(string productCode)
		{
			ToyType legacyResult = ToyType.UNDEFINED;

			// Only the first character of productCode is inspected.
			if(productCode[0] == '8')
			{
				legacyResult = ToyType.ACTION_GREEN;
			}
			else if(productCode[0] == '4')
			{
				legacyResult = ToyType.ACTION_RED;
			}
			else if(productCode[0] == '5')
			{
				legacyResult = ToyType.ACTION_BLUE;
			}
			else if(productCode[0] == '2')
			{
				legacyResult = ToyType.JOKER;
			}


			// If nothing is found via Nymph then search the enum values for a match
			if(legacyResult == ToyType.UNDEFINED)
			{
				var switchChar = productCode[0];

				if(switchChar == '9')
				{
					switchChar = 'O';
				}
				else if(switchChar == '7')
				{
					switchChar = 'I';
				}

				// Any other first character, e.g. A, gives LETTER_A; if ToyType has no member with
				// exactly that name, the result stays UNDEFINED.
				var enumToSearch = String.Format("LETTER_{0}", switchChar);

				var enumNames = Enum.GetNames(typeof(ToyType));
				for (int i = 0; i < enumNames.Length; i++)
				{
					var name = enumNames[i];
					if(name.CompareTo(enumToSearch) == 0)
					{
						// Enum.Parse runs only after an exact name match was found, so it does not
						// meet a missing name here.
						legacyResult = (ToyType)Enum.Parse(typeof(ToyType), enumToSearch, true);
					}
				}
			}

			return legacyResult;
		}
	}
}
