/*
 * Delivers raw pen OID scans to subscribed receivers and keeps per-OID-type tables that translate
 * OIDs into application-chosen IDs. There is one store per OIDTypes value, indexed by the enum's
 * integer value, each holding ranged regions and single mappings. ScanEventManager first offers a
 * scan through BroadcastEvent; only if no receiver consumes it does it ask GetMappedID and, on a
 * hit, call BroadcastMappedEvent. Listener cleanup runs through UpdateListeners before queued
 * scans are delivered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CalmCentral;

namespace Toys
{
	public class OIDEventData
	{
		public readonly OIDTypes type;
		public readonly uint oid;

		// This constructor is not intended for users of this library
		internal OIDEventData(OIDTypes type, uint oid)
		{
			this.type = type;
			this.oid = oid;
		}
	}

	/// <summary>
	/// Manager class for OID scan events and mapped OIDs
	/// </summary>
	public static class OIDScanEventManager
	{
		private class OIDRegion
		{
			public readonly uint start;
			public readonly uint end;
			/// <summary>
			/// Mapped ID given to start; each later OID in the region gets the next consecutive ID.
			/// </summary>
			public readonly uint startID;

			public OIDRegion(uint start, uint end, uint startID)
			{
				this.start = start;
				this.end = end;
				this.startID = startID;
			}
		}

		private class OIDStore
		{
			private readonly OIDTypes oidType;

			private List<OIDRegion> regions;
			private Dictionary<uint, uint> mappedOIDs;

			public OIDStore(OIDTypes oidType)
			{
				this.oidType = oidType;

				regions = new List<OIDRegion>();
				mappedOIDs = new Dictionary<uint, uint>();
			}

			public void Clear()
			{
				regions.Clear();
				mappedOIDs.Clear();
			}

			/// <summary>
			/// Regions are checked first, in registration order, so a region covering an OID wins
			/// over a single mapping for it, and an earlier region wins over a later overlapping
			/// one. Example: region 100..120 with startID 5000 maps OID 105 to 5000 + (105 - 100) =
			/// 5005.
			/// </summary>
			public bool GetMappedID(uint oid, out uint resultID)
			{
				for (int i = 0; i < regions.Count; i++)
				{
					OIDRegion region = regions[i];

					if(oid >= region.start && oid <= region.end)
					{
						uint towardsRegionStart = oid - region.start;
						resultID = region.startID + towardsRegionStart;
						return true;
					}
				}

				// Falls back to single mappings; on a miss TryGetValue sets resultID to 0 and
				// returns false.
				return mappedOIDs.TryGetValue(oid, out resultID);
			}

			public void Register(uint oid, uint mappedID)
			{
				// This will automatically override oids
				// if they are already registered
				mappedOIDs[oid] = mappedID;
			}

			public void RegisterRegion(uint start, uint end, uint startID)
			{
				// A reversed region is logged as an error and not stored; start equal to end gives
				// a one-OID region.
				if(start <= end)
				{
					regions.Add(new OIDRegion(start, end, startID));
				}
				else
				{
					Debug.LogError("Unable to register OID region between " + start + " and " + end + ".");
				}
			}
		}


		private static readonly OIDStore[] oidStores;
		static OIDScanEventManager()
		{
			oidEventListeners = new List<IOIDEventReceiver>();

			// The store count follows the number of enum members and each store sits at index i
			// cast back to OIDTypes, which relies on the members being numbered 0, 1, 2 and so on
			// without gaps.
			int oidTypesLength = Enum.GetValues(typeof(OIDTypes)).Length;
			oidStores = new OIDStore[oidTypesLength];

			for (int i = 0; i < oidStores.Length; i++)
			{
				oidStores[i] = new OIDStore((OIDTypes)i);
			}
		}

		private static List<IOIDEventReceiver> oidEventListeners;

		/// <summary>
		/// Same cleanup as the other managers: null receivers and destroyed Unity-object receivers
		/// are removed, with i stepped back after each removal.
		/// </summary>
		internal static void UpdateListeners()
		{
			for(int i = 0; i < oidEventListeners.Count; i++)
			{
				if(oidEventListeners[i] == null)
				{
					oidEventListeners.RemoveAt(i);
					i--;
				}
				else if(oidEventListeners[i] is UnityEngine.Object)
				{
					UnityEngine.Object temp = oidEventListeners[i] as UnityEngine.Object;

					if(temp == null)
					{
						oidEventListeners.RemoveAt(i);
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Stops at the first receiver that consumes the event; the result tells ScanEventManager
		/// whether to try a mapped event next.
		/// </summary>
		internal static bool BroadcastEvent(OIDEventData oidEvent)
		{
			bool eventConsumed = false;

			for(int i = 0; i < oidEventListeners.Count; i++)
			{
				IOIDEventReceiver lt = oidEventListeners[i];

				if(lt != null)
				{
					bool consumed = false;
					lt.OnOIDScanned(oidEvent, out consumed);

					if(consumed)
					{
						if(Application.isEditor)
						{
							Debug.Log("OID scan event consumed by receiver [" + lt.ReceiverName + "].");
						}

						eventConsumed = true;
						break;
					}
				}
			}

			return eventConsumed;
		}

		/// <summary>
		/// Uses the same first-consumer-wins order, but receivers get only the mapped ID, not the
		/// OID type or raw OID.
		/// </summary>
		internal static bool BroadcastMappedEvent(uint mappedID)
		{
			bool eventConsumed = false;

			for(int i = 0; i < oidEventListeners.Count; i++)
			{
				IOIDEventReceiver lt = oidEventListeners[i];

				if(lt != null)
				{
					bool consumed = false;
					lt.OnMappedOIDScan(mappedID, out consumed);

					if(consumed)
					{
						if(Application.isEditor)
						{
							Debug.Log("OID mapped scan event consumed by receiver [" + lt.ReceiverName + "].");
						}

						eventConsumed = true;
						break;
					}
				}
			}

			return eventConsumed;
		}

		internal static bool GetMappedID(OIDTypes oidType, uint oid, out uint mappedID)
		{
			int index = (int)oidType;

			// Guards against an integer outside the store array; such a value logs an error and
			// yields mappedID 0 and false.
			if(index >= 0 && index < oidStores.Length)
			{
				return oidStores[index].GetMappedID(oid, out mappedID);
			}
			else
			{
				Debug.LogError("Trying to retrieve mapped OID from unmapped OID type: " + oidType);
			}

			mappedID = 0;
			return false;
		}




		//--------------------------------------------------------------------------------

		public static void SubscribeReadEvents(IOIDEventReceiver subscriber)
		{
			// Make sure the instance is created, which allows udpates to happen
			ScanEventManager.CreateInstance();

			if(!oidEventListeners.Contains(subscriber))
			{
				oidEventListeners.Add(subscriber);
			}
		}

		public static void UnsubscribeReadEvents(IOIDEventReceiver subscriber)
		{
			if(oidEventListeners.Contains(subscriber))
			{
				oidEventListeners.Remove(subscriber);
			}
		}



		//--------------------------------------------------------------------------------

		public static void ClearMappedOIDs()
		{
			// Empties both the regions and the single mappings of every OID type.
			for (int i = 0; i < oidStores.Length; i++)
			{
				oidStores[i].Clear();
			}
		}

		public static void RegisterMappedOID(OIDTypes oidType, uint oid, uint mappedID)
		{
			int index = (int)oidType;

			if(index < oidStores.Length)
			{
				var oidstore = oidStores[index];
				// Registering an OID again replaces its previous mapped ID.
				oidstore.Register(oid, mappedID);
			}
			else
			{
				Debug.LogError("Trying to register mapped OID from unmapped OID type: " + oidType);
			}
		}

		public static void RegisterMappedOIDRegion(OIDTypes oidType, uint oidStart, uint oidEnd, uint mappedIdStart)
		{
			int index = (int)oidType;

			if(index < oidStores.Length)
			{
				var oidstore = oidStores[index];
				// Regions accumulate: registering the same range again adds another region instead
				// of replacing it, and the earlier one still wins in lookups.
				oidstore.RegisterRegion(oidStart, oidEnd, mappedIdStart);
			}
			else
			{
				Debug.LogError("Trying to register mapped OID from unmapped OID type: " + oidType);
			}
		}
	}
}
