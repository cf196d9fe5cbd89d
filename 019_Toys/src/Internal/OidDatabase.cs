/*
 * Maps pen-scanned OID numbers to toy types using two lookup tables that the static constructor
 * fills once, before first use. One table serves the BLE pen path and the other the GA pen path,
 * and each has its own lookup method. Both return ToyType.UNDEFINED for an OID not in their table,
 * which ScanEventManager uses to route the scan on as a raw OID event instead of a toy scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Ionic.Zlib;

namespace Toys.Internal
{
	internal static class OidDatabase
	{
		private static Dictionary<uint, ToyType> badaOIDs = null;
		private static Dictionary<uint, ToyType> gaOIDs = null;


		// Static constructor
		static OidDatabase()
		{
			badaOIDs = new Dictionary<uint, ToyType>();
			gaOIDs = new Dictionary<uint, ToyType>();

			InitializeBada();
			InitializeGA();
		}


		private static void InitializeBada()
		{
			// Maps OIDs 201..226 onto ToyType values 1..26, e.g. 201 gives 1 and 226 gives 26.
			// Dictionary.Add throws on a repeated key, so no two ranges here may overlap.
			for(uint i = 0; i < (26); i++)
			{
				badaOIDs.Add(201 + i, (ToyType)(1 + i));
			}

			// Number 0 outside of range because starts at 310
			for(uint i = 0; i < (9); i++)
			{
				badaOIDs.Add(301 + i, (ToyType)(37 + i));
			}

			badaOIDs.Add(310, ToyType.NUMBER_0);

			for(uint i = 0; i < (10); i++)
			{
				badaOIDs.Add(311 + i, (ToyType)(46 + i));
			}

			for(uint i = 0; i < (20); i++)
			{
				// OIDs 326..345 map to values 86..105, ending just below the PLUS characters at
				// 346.
				badaOIDs.Add(326 + i, (ToyType)(86 + i));
			}

			for(uint i = 0; i < (4); i++)
			{
				badaOIDs.Add(101 + i, (ToyType)(106 + i));
			}

			for(uint i = 0; i < (4); i++)
			{
				badaOIDs.Add(125 + i, (ToyType)(130 + i));
			}

			// PLUS characters
			badaOIDs.Add(346, ToyType.ABBY);
			badaOIDs.Add(347, ToyType.BADA);
			badaOIDs.Add(348, ToyType.CURLY);
			badaOIDs.Add(349, ToyType.JESS);
			badaOIDs.Add(350, ToyType.MIMI);
			badaOIDs.Add(351, ToyType.PUNK);
		}



		private static void InitializeGA()
		{
			gaOIDs.Add(65793,   ToyType.ACTION_RED);
			gaOIDs.Add(66049,   ToyType.ACTION_GREEN);

			gaOIDs.Add(6156546, ToyType.BADA);
			gaOIDs.Add(6163970, ToyType.CURLY);
			gaOIDs.Add(6160898, ToyType.JESS);
		}



		public static ToyType GetToyType(uint oid)
		{
			ToyType resultToyType;

			// Try to get the Type of the OID from the cache
			if(badaOIDs.TryGetValue(oid, out resultToyType))
			{
				return resultToyType;
			}

			return ToyType.UNDEFINED;
		}

		public static ToyType GetGAToyType(uint oid)
		{
			ToyType resultToyType;

			// Try to get the Type of the OID from the cache
			if (gaOIDs.TryGetValue(oid, out resultToyType))
			{
				return resultToyType;
			}

			return ToyType.UNDEFINED;
		}
	}
}
