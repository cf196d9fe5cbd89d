using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Helper component to schedule functions at given time.
/// </summary>
public class TimedJobs : MonoBehaviour {
	/// <summary>
	/// A pending job: a name used for termination and seconds left before it runs.
	/// </summary>
	private abstract class BaseEntry {
		public string jobName;
		public float waitTime;
		public abstract void Execute();
		public BaseEntry( string jobName, float waitTime ) {
			this.jobName = jobName;
			this.waitTime = waitTime;
		}
	}

	private class EntryNoArgs : BaseEntry {
		public System.Action action;

		public EntryNoArgs( string jobName, float waitTime, System.Action action ) : base( jobName, waitTime ) {
			this.action = action;
		}

		public override void Execute() {
			if( action != null ) {
				action();
			}
		}
	}

	private class EntryOneArg<T> : BaseEntry {
		public System.Action<T> action;
		public T argument;

		public EntryOneArg( string jobName, float waitTime, System.Action<T> action, T argument ) : base( jobName, waitTime ) {
			this.action = action;
			this.argument = argument;
		}

		public override void Execute() {
			if( action != null ) {
				action( argument );
			}
		}
	}


	/// <summary>
	/// Only the last enabled instance is used; when none is active, jobs and coroutines are
	/// silently dropped.
	/// </summary>
	private static TimedJobs instance = null;

	private List<BaseEntry> entries;
	private List<BaseEntry> removeEntries;

	private void Awake() {
		entries = new List<BaseEntry>();
		removeEntries = new List<BaseEntry>();
	}

	private void OnEnable() {
		if( instance != null )
			Debug.LogWarning( "More than one timed jobs are active at the same time.", this );
		instance = this;
	}

	private void OnDisable() {
		instance = null;
	}

	/// <summary>
	/// Uses scaled time, so jobs pause with Time.timeScale set to zero.
	/// </summary>
	private void Update() {
		var dT = Time.deltaTime;
		for( int i = 0; i < entries.Count; ++i ) {
			entries[i].waitTime -= dT;
			if( entries[i].waitTime <= 0.0f && !removeEntries.Contains( entries[i] ) ) {
				// Runs before removal, so a job may queue new jobs; those are added at the end and
				// checked later in the same loop.
				entries[i].Execute();

				// Remove entry.
				removeEntries.Add( entries[i] );
			}
		}
		// Removal is deferred to after the loop so the list is never shifted while it is being
		// iterated.
		if( removeEntries.Count > 0 ) {
			for( int i = 0; i < removeEntries.Count; ++i ) {
				// Terminated jobs already in this list are removed here too; one terminated after
				// its time ran out this frame has already executed.
				entries.Remove( removeEntries[i] );
			}
			removeEntries.Clear();
		}
	}


	/// <summary>
	/// Enqueues a job that will be executed after a certain amount of time has passed.
	/// 
	/// You can have multiple jobs performing the same methods.
	/// </summary>
	/// <param name="jobName">Job name.</param>
	/// <param name="waitTime">Wait time.</param>
	/// <param name="action">Action.</param>
	public static void EnqueueJob( string jobName, float waitTime, System.Action action ) {
		if( instance != null ) {
			BaseEntry entry = new EntryNoArgs( jobName, waitTime, action );
			instance.entries.Add( entry );
		}
	}

	/// <summary>
	/// Enqueues a job that will be executed after a certain amount of time has passed,
	/// with a single argument.
	/// 
	/// You can have multiple jobs performing the same methods.
	/// </summary>
	/// <param name="jobName">Job name.</param>
	/// <param name="waitTime">Wait time.</param>
	/// <param name="action">Action.</param>
	/// <param name="argument">Argument.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static void EnqueueJob<T>( string jobName, float waitTime, System.Action<T> action, T argument ) {
		if( instance != null ) {
			BaseEntry entry = new EntryOneArg<T>( jobName, waitTime, action, argument );
			instance.entries.Add( entry );
		}
	}

	/// <summary>
	/// Terminate the first job with the specified name.
	/// </summary>
	/// <returns>True if any job was terminated, false otherwise.</returns>
	/// <param name="jobName">Job name.</param>
	public static bool TerminateJob( string jobName ) {
		// Limit 1 removes only the first matching job in queue order.
		return TerminateJobs( jobName, 1 ) >= 1 ? true : false;
	}

	/// <summary>
	/// Terminate all jobs with the specified name.
	/// </summary>
	/// <returns>Number of jobs terminated.</returns>
	/// <param name="jobName">Job name.</param>
	public static int TerminateJobs( string jobName ) {
		return TerminateJobs( jobName, int.MaxValue );
	}

	/// <summary>
	/// Terminates up to a limited amount of jobs with the specified name.
	/// </summary>
	/// <returns>Number of jobs terminated.</returns>
	/// <param name="jobName">Job name.</param>
	/// <param name="limitCount">Number after which the termination stops.</param>
	public static int TerminateJobs( string jobName, int limitCount ) {
		if( instance != null ) {
			int terminated = 0;
			for( int i = 0; i < instance.entries.Count && limitCount > 0; ++i ) {
				if( instance.entries[i].jobName == jobName && !instance.removeEntries.Contains( instance.entries[i] ) ) {
					// Remove entry.
					instance.removeEntries.Add( instance.entries[i] );
					--limitCount;
					++terminated;
				}
			}
			return terminated;
		}
		return 0;
	}

	/// <summary>
	/// Executes a coroutine, utilizes the standard Coroutine Unity functionality but makes sure we
	/// find an instance for executing the supplied coroutine. Useful when we have static methods where
	/// an outside coroutine is required.
	/// </summary>
	/// <returns>The coroutine.</returns>
	public static Coroutine RunCoroutine( IEnumerator routine ) {
		if( instance != null ) {
			// The coroutine belongs to this instance, so disabling or destroying it stops the
			// routine.
			return instance.StartCoroutine( routine );
		}
		return null;
	}
}
