/*
 * Turns pen OIDs from the letter-tracing range into per-letter trace events and hands them to
 * subscribed receivers. The static constructor builds a fixed table of lowercase letters, each
 * owning a contiguous OID span. HandleTracing finds the span holding a scanned OID and broadcasts
 * the letter plus the OID's offset within it. Receivers are tried in subscription order until one
 * reports the event consumed. ScanEventManager drives the flow: it calls UpdateListeners from
 * Update and routes OIDs through IsOIDForLetterTracing and HandleTracing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CalmCentral;

namespace Toys
{
	/// <summary>
	/// Letter trace event data.
	/// </summary>
	public class LetterTraceEventData
	{
		public readonly Letters letter;
		public readonly char letterChar;
		/// <summary>
		/// Zero-based offset of the scanned OID from the first OID of the letter's span.
		/// </summary>
		public readonly int areaIndex;

		// This constructor is not intended for users of this library
		internal LetterTraceEventData(Letters letter, char letterChar, int areaIndex)
		{
			this.letter = letter;
			this.letterChar = letterChar;
			this.areaIndex = areaIndex;
		}
	}

	/// <summary>
	/// Manager class for utilizing the letter tracing apparatus
	/// </summary>
	public static class LetterTracingManager
	{
		// Constants
		private const uint RalvonexPenStartOID = 401;
		/// <summary>
		/// Inclusive bounds checked by IsOIDForLetterTracing; the letter spans set up below fill
		/// 401..558 of this range.
		/// </summary>
		private const uint RalvonexPenEndOID = 600;



		//--------------------------------------------------------------------------------

		private static readonly LetterStore[] letterStores;
		private class LetterStore
		{
			public readonly Letters letter;

			public readonly char letterChar;

			/// <summary>
			/// Inclusive OID span for this letter; spans must not overlap, since HandleTracing
			/// stops at the first match.
			/// </summary>
			public readonly uint startOID;
			public readonly uint endOID;

			public LetterStore(Letters letter, char letterChar, uint startOID, uint endOID)
			{
				this.letter = letter;
				this.letterChar = letterChar;
				this.startOID = startOID;
				this.endOID = endOID;
			}
		}



		//--------------------------------------------------------------------------------

		static LetterTracingManager()
		{
			List<LetterStore> letterStores = new List<LetterStore>();
			SetupEnglishLetters(letterStores);
			// Copies the list into an array, so the table cannot change after type initialization.
			LetterTracingManager.letterStores = letterStores.ToArray();
		}

		private static void SetupEnglishLetters(List<LetterStore> letterStores)
		{
			// Spans are contiguous and ascending, a starting at 401 and z ending at 558; sizes
			// differ per letter, e.g. a has six areas (401..406) and m has ten (470..479).
			letterStores.Add(new LetterStore(Letters.LOWER_A, 'a', 401, 406));
			letterStores.Add(new LetterStore(Letters.LOWER_B, 'b', 407, 412));
			letterStores.Add(new LetterStore(Letters.LOWER_C, 'c', 413, 416));
			letterStores.Add(new LetterStore(Letters.LOWER_D, 'd', 417, 423));
			letterStores.Add(new LetterStore(Letters.LOWER_E, 'e', 424, 429));
			letterStores.Add(new LetterStore(Letters.LOWER_F, 'f', 430, 436));
			letterStores.Add(new LetterStore(Letters.LOWER_G, 'g', 437, 443));
			letterStores.Add(new LetterStore(Letters.LOWER_H, 'h', 444, 450));
			letterStores.Add(new LetterStore(Letters.LOWER_I, 'i', 451, 454));
			letterStores.Add(new LetterStore(Letters.LOWER_J, 'j', 455, 459));
			letterStores.Add(new LetterStore(Letters.LOWER_K, 'k', 460, 466));
			letterStores.Add(new LetterStore(Letters.LOWER_L, 'l', 467, 469));
			letterStores.Add(new LetterStore(Letters.LOWER_M, 'm', 470, 479));
			letterStores.Add(new LetterStore(Letters.LOWER_N, 'n', 480, 486));
			letterStores.Add(new LetterStore(Letters.LOWER_O, 'o', 487, 492));
			letterStores.Add(new LetterStore(Letters.LOWER_P, 'p', 493, 499));
			letterStores.Add(new LetterStore(Letters.LOWER_Q, 'q', 500, 506));
			letterStores.Add(new LetterStore(Letters.LOWER_R, 'r', 507, 510));
			letterStores.Add(new LetterStore(Letters.LOWER_S, 's', 511, 515));
			letterStores.Add(new LetterStore(Letters.LOWER_T, 't', 516, 521));
			letterStores.Add(new LetterStore(Letters.LOWER_U, 'u', 522, 527));
			letterStores.Add(new LetterStore(Letters.LOWER_V, 'v', 528, 533));
			letterStores.Add(new LetterStore(Letters.LOWER_W, 'w', 534, 543));
			letterStores.Add(new LetterStore(Letters.LOWER_X, 'x', 544, 548));
			letterStores.Add(new LetterStore(Letters.LOWER_Y, 'y', 549, 553));
			letterStores.Add(new LetterStore(Letters.LOWER_Z, 'z', 554, 558));
		}



		//--------------------------------------------------------------------------------

		private static List<ILetterTraceEventReceiver> traceEventListeners = new List<ILetterTraceEventReceiver>();


		/// <summary>
		/// Returns true as soon as a receiver sets consumed; later receivers are then skipped, so
		/// subscription order decides priority. Null entries are passed over here rather than
		/// removed.
		/// </summary>
		private static bool BroadcastEvent(LetterTraceEventData traceEvent)
		{
			bool eventConsumed = false;

			for(int i = 0; i < traceEventListeners.Count; i++)
			{
				ILetterTraceEventReceiver lt = traceEventListeners[i];

				if(lt != null)
				{
					bool consumed = false;
					lt.OnLetterTraced(traceEvent, out consumed);

					if(consumed)
					{
						// The consuming receiver is logged only when running in the editor.
						if(Application.isEditor)
						{
							Debug.Log("Letter trace event consumed by receiver [" + lt.ReceiverName + "].");
						}

						eventConsumed = true;
						break;
					}
				}
			}

			return eventConsumed;
		}



		//--------------------------------------------------------------------------------

		internal static void UpdateListeners()
		{
			// Drops null entries and destroyed Unity objects; the overloaded == on
			// UnityEngine.Object reports a destroyed object as null even though the reference is
			// still held. Stepping i back after RemoveAt keeps the entry that shifts into slot i
			// from being skipped.
			for(int i = 0; i < traceEventListeners.Count; i++)
			{
				if(traceEventListeners[i] == null)
				{
					traceEventListeners.RemoveAt(i);
					i--;
				}
				else if(traceEventListeners[i] is UnityEngine.Object)
				{
					UnityEngine.Object temp = traceEventListeners[i] as UnityEngine.Object;

					if(temp == null)
					{
						traceEventListeners.RemoveAt(i);
						i--;
					}
				}
			}
		}

		internal static bool IsOIDForLetterTracing(OIDTypes oidType, uint oid)
		{
			// Only pen OIDs qualify; an OID of any other OIDTypes value is never treated as
			// tracing, even inside the range.
			if(oidType == OIDTypes.RalvonexPen && (oid >= RalvonexPenStartOID && oid <= RalvonexPenEndOID))
				return true;

			return false;
		}

		internal static void HandleTracing(OIDTypes oidType, uint oid)
		{
			if(oidType != OIDTypes.RalvonexPen)
				return;

			// Linear search of the table; for OID 410 the b span (407..412) matches and the event
			// index is 410 - 407 = 3. An OID that falls in no span produces no event.
			for (int i = 0; i < letterStores.Length; i++)
			{
				if(oid >= letterStores[i].startOID && oid <= letterStores[i].endOID)
				{
					// Calculate Index
					int index = (int)(oid - letterStores[i].startOID);

					// The result of BroadcastEvent is not used, and ScanEventManager does not pass
					// a tracing OID on to the general OID receivers either.
					BroadcastEvent(new LetterTraceEventData(letterStores[i].letter, letterStores[i].letterChar, index));
					break;
				}
			}
		}



		//--------------------------------------------------------------------------------

		public static void SubscribeReadEvents(ILetterTraceEventReceiver subscriber)
		{
			// Make sure the instance is created, which allows udpates to happen
			ScanEventManager.CreateInstance();

			// A receiver already in the list is not added again, so it receives each event once.
			if(!traceEventListeners.Contains(subscriber))
			{
				traceEventListeners.Add(subscriber);
			}
		}

		public static void UnsubscribeReadEvents(ILetterTraceEventReceiver subscriber)
		{
			// Unsubscribing a receiver that was never subscribed does nothing.
			if(traceEventListeners.Contains(subscriber))
			{
				traceEventListeners.Remove(subscriber);
			}
		}
	}
}
