/*
 * Collects nested, named timing samples into a tree and writes them out as a text table. BeginRoot
 * points the shared cursor current at root. Each BeginSample descends into a child keyed by name,
 * taking a pooled entry on first use, and each EndSample adds the elapsed ticks and climbs back to
 * the parent. EndRoot closes the root and clears the cursor. The tree is never cleared, so totals
 * and run counts accumulate across root runs, and Summarize sizes the name column before printing
 * the rows recursively. The public methods carry Conditional("CALMPROF_ENABLE"), so calls to them
 * are dropped wherever that symbol is not defined.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

namespace CytaZa {
	/// <summary>
	/// Simple internal profiler for the plugin.
	/// </summary>
	internal static class InternalProfiler {
		#region Entry

		/// <summary>
		/// A profiler entry containing, one specific sample and its sub samples.
		/// </summary>
		private class Entry {
			#region Fields
			/// <summary>
			/// Null only for root, which is how EndSample detects an End with no matching Begin.
			/// </summary>
			public Entry parent;
			public string name;
			/// <summary>
			/// Sum of the stopwatch ticks over every completed run of this sample.
			/// </summary>
			public long totalTicks;
			public int runCount;
			public Stopwatch stopwatch = new Stopwatch();
			/// <summary>
			/// Keyed by sample name, so repeating a name under the same parent reuses one entry and
			/// accumulates into it, while the same name under a different parent gets its own
			/// entry.
			/// </summary>
			public Dictionary<string, Entry> children = new Dictionary<string, Entry>();
			#endregion
		}

		#endregion
		// Constants /////////////////////////////////////////////////////////

		#region Constants

		private const int PreAllocatedEntries = 100000;
		/// <summary>
		/// Each tree level indents the name column by TabCharsPerLevel copies of this space.
		/// </summary>
		private const char TabCharacter = ' ';
		private const int TabCharsPerLevel = 1;

		#endregion
		// Static Fields /////////////////////////////////////////////////////

		#region Static Fields

		private static Entry root = new Entry();
		/// <summary>
		/// Filled by the static constructor so BeginSample rarely allocates; entries are never
		/// returned to it.
		/// </summary>
		private static Queue<Entry> availableEntries = new Queue<Entry>();
		/// <summary>
		/// Null outside a BeginRoot/EndRoot pair, which turns BeginSample and EndSample into
		/// no-ops.
		/// </summary>
		private static Entry current = null;
		/// <summary>
		/// Set by Summarize and read by PrintLine and PrintEntry so that separators and rows share
		/// one name width.
		/// </summary>
		private static int maxNameLength = 0;

		#endregion
		// Constructors //////////////////////////////////////////////////////

		#region Constructors

		static InternalProfiler() {

			root.name = "root";

			for(int i = 0; i < PreAllocatedEntries; ++i) {
				availableEntries.Enqueue(new Entry());
			}
		}

		#endregion
		// Static Methods ////////////////////////////////////////////////////

		#region Static Methods

		/// <summary>
		/// Begin profiling.
		/// </summary>
		[Conditional("CALMPROF_ENABLE")]
		[DebuggerStepThrough]
		public static void BeginRoot() {
			current = root;
			// Reset before Start so ElapsedTicks covers only this run; the running sum lives in
			// totalTicks.
			root.stopwatch.Reset();
			root.stopwatch.Start();
		}

		/// <summary>
		/// End profiling.
		/// </summary>
		[Conditional("CALMPROF_ENABLE")]
		[DebuggerStepThrough]
		public static void EndRoot() {

			root.stopwatch.Stop();
			++root.runCount;
			root.totalTicks += root.stopwatch.ElapsedTicks;

			// A sample left open means a BeginSample had no EndSample; the cursor is dropped
			// anyway, so that open sample's time is never added.
			if(current != root) {
				Debug.LogError("Mismatch between the amount of Begin and End samples for profiler.");
			}

			current = null;
		}

		/// <summary>
		/// Begin a specific sample by its name
		/// </summary>
		/// <param name="sampleName">The name of the sample, eg: "Load File".</param>
		[Conditional("CALMPROF_ENABLE")]
		[DebuggerStepThrough]
		public static void BeginSample(string sampleName) {

			if(current != null) {
				Entry entry;
				if(!current.children.TryGetValue(sampleName, out entry)) {
					if(availableEntries.Count > 0) {
						entry = availableEntries.Dequeue();
					}
					else {
						entry = new Entry();
					}
					current.children.Add(sampleName, entry);
					entry.parent = current;
					entry.name = sampleName;
				}
				// The child becomes the cursor, so later samples nest under it until its matching
				// EndSample.
				current = entry;

				entry.stopwatch.Reset();
				entry.stopwatch.Start();
			}
		}

		/// <summary>
		/// End the last sample (see BeginSample(name)).
		/// </summary>
		[Conditional("CALMPROF_ENABLE")]
		[DebuggerStepThrough]
		public static void EndSample() {

			if(current != null) {
				current.stopwatch.Stop();
				++current.runCount;
				current.totalTicks += current.stopwatch.ElapsedTicks;

				// Ending while the cursor is root leaves current null, and sampling then stops
				// until the next BeginRoot.
				current = current.parent;

				if(current == null) {
					Debug.LogError("Mismatch between the amount of Begin and End samples for profiler.");
				}
			}
		}

		/// <summary>
		/// Print different metrics about the overall samples.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		[Conditional("CALMPROF_ENABLE")]
		[DebuggerStepThrough]
		public static void Summarize(string filePath) {

			// Root is passed at depth -1 so its children count at indent 0; a child "Load" (4)
			// with a grandchild "Parse File" (10 plus indent 1) gives 11.
			int nameLength = GetLongestEntryName(root, -1);

			maxNameLength = nameLength;

			using(var fileStream = File.Create(filePath))
			using(var writer = new StreamWriter(fileStream, Encoding.UTF8)) {

				PrintLine(writer);
				// "| " plus the name width plus " |" lines up with PrintLine's "+ " plus the
				// dashes plus "-+".
				string format = "| {0,-" + nameLength + "} | {1,10} | {2,10} | {3,10} | {4,16} | {5,16} | {6,16} |";
				writer.WriteLine(string.Format(format, "Sample Name", "Percentage", "Self Perc", "Run Count", "Total Time", "Avg Time", "Self Time"));
				PrintLine(writer);

				// Root's own row is never printed; its children start at indent 0.
				PrintEntryChilds(root, 0, writer);

				PrintLine(writer);

				writer.Flush();
			}

		}

		/// <summary>
		/// Calculates the longest name of a sample in the tree diagram for the output.
		/// </summary>
		private static int GetLongestEntryName(Entry entry, int tabIndex) {
			
			int nameLength = entry.name.Length + tabIndex;

			foreach(var child in entry.children.Values) {
				int childLength = GetLongestEntryName(child, tabIndex + 1);
				if(childLength > nameLength) {
					nameLength = childLength;
				}
			}

			return nameLength;
		}

		/// <summary>
		/// Prints a splitting line in the output.
		/// </summary>
		private static void PrintLine(StreamWriter writer) {

			writer.Write('+');
			writer.Write(TabCharacter);
			writer.Write(new string('-', maxNameLength));
			writer.WriteLine("-+------------+------------+------------+------------------+------------------+------------------+");
		}

		/// <summary>
		/// Prints a specific sample entry.
		/// </summary>
		private static void PrintEntry(Entry entry, int tabIndex, StreamWriter writer) {

			writer.Write('|');
			writer.Write(TabCharacter);

			// Indent spaces go before the name and the field width shrinks by the same amount, so
			// at width 11 and indent 1 the row has one space plus 10 padded characters.
			if(tabIndex > 0) {
				string tabs = new string(TabCharacter, tabIndex);
				writer.Write(tabs);
			} 

			long childTicks = 0;
			foreach(var child in entry.children.Values) {
				childTicks += child.totalTicks;
			}

			// Self time is whatever remains after subtracting the children's totals.
			long selfTicks = entry.totalTicks - childTicks;
			// Relative to root's total over all runs, so 50 ticks out of 200 root ticks shows 25.
			double percentage = ((double)entry.totalTicks) * 100.0 / (double)root.totalTicks;
			double selfPercentage = ((double)selfTicks) * 100.0 / (double)root.totalTicks;

			var totalSpan = TimeSpan.FromTicks(entry.totalTicks);
			// Integer division: 10 ticks over 3 runs gives 3.
			var averageSpan = TimeSpan.FromTicks(entry.totalTicks / entry.runCount);
			var selfSpan = TimeSpan.FromTicks(selfTicks);

			string format = "{0,-" + (maxNameLength - tabIndex) + "} | {1,10:00.00000} | {2,10:00.00000} | {3,10} | {4,16} | {5,16} | {6,16} |";
			writer.Write(string.Format(format , entry.name, percentage, selfPercentage, entry.runCount, totalSpan, averageSpan, selfSpan));

			writer.Write('\n');

			// Depth-first recursion, so each row is followed directly by its subtree.
			PrintEntryChilds(entry, tabIndex + 1, writer);
		}

		/// <summary>
		/// Prints a specific sample entries childs.
		/// </summary>
		private static void PrintEntryChilds(Entry entry, int tabIndex ,StreamWriter writer) {
			
			foreach(var child in entry.children.Values) {
				PrintEntry(child, tabIndex, writer);
			}
		}

		#endregion
	}
}
