using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Component for adding audio source components into named groups to make it possible to 
/// control their volumes together without having to actually know about all the instances.
/// 
/// By default, all sound groups also have a Priority value attached to them. When a sound
/// with a non-zero priority is played, all sounds with lower priority than it will have their
/// volume turned down to a specified value (see settings file). When the non-zero priority sound
/// stops or its priority value is changed, the grouped sounds will be turned back to their original
/// volume smoothly using the specified amount of time in the settings file.
/// </summary>
public class SoundGroup : MonoBehaviour {
	/// <summary>
	/// Shared state for every SoundGroup using one name: base volume, an exclusive-mode volume
	/// multiplier, a priority and the live instances.
	/// </summary>
	private class Group {
		#region Variables
		private string name;

		private float volume = 1.0f;
		private float volumeMod = 1.0f;

		private int priority;

		private int interpolateIndex = -1;
		private int modInterpolateIndex = -1;

		private List<SoundGroup> instances;
		#endregion
		#region Properties
		public string Name {
			get { return name; }
		}

		public float Volume {
			// Effective volume is base times modifier; e.g. 0.8 with a 0.2 modifier gives 0.16.
			get { return volume * volumeMod; }
		}

		public float UnscaledVolume {
			get { return volume; }
		}

		public float VolumeMod {
			get { return volumeMod; }
		}

		public int Priority {
			get { return priority; }
		}

		/// <summary>
		/// -1 means no volume interpolation is running; each new one increments it and older
		/// coroutines stop when it no longer matches theirs.
		/// </summary>
		public int InterpolateIndex {
			get { return interpolateIndex; }
			set { interpolateIndex = value; }
		}

		public int ModInterpolateIndex {
			get { return modInterpolateIndex; }
			set { modInterpolateIndex = value; }
		}

		public int InstanceCount {
			get { return instances.Count; }
		}

		public IEnumerable<SoundGroup> Instances {
			get { return instances; }
		}
		#endregion
		#region Public methods
		public Group( string name, float volume, int priority ) {
			this.name = name;
			this.volume = volume;
			this.volumeMod = 1.0f;
			this.priority = priority;
			this.instances = new List<SoundGroup>();
		}

		public void AddInstance( SoundGroup instance ) {
			instances.Add( instance );
		}

		public void RemoveInstance( SoundGroup instance ) {
			instances.Remove( instance );
		}

		public void SetVolume( float volume ) {
			this.volume = Mathf.Clamp01( volume );
			UpdateVolumes();
		}

		public void SetVolumeMod( float volumeMod ) {
			this.volumeMod = Mathf.Clamp01( volumeMod );
			UpdateVolumes();
		}

		private void UpdateVolumes() {
			var totalVolume = volume * volumeMod;
			for( int i = 0; i < instances.Count; ++i )
				instances[i].SetVolume( instances[i].volume * totalVolume );
		}

		public void SetPriority( int priority ) {
			// Priority is held in 0..255; 0 means the group never takes part in exclusive
			// handling.
			this.priority = Mathf.Clamp( priority, 0, 255 );
		}

		public void Stop() {
			for( int i = 0; i < instances.Count; ++i )
				instances[i].Stop();
		}

		/// <summary>
		/// Keeps in sounds only the waiting instances of the highest priority seen so far, clearing
		/// the list whenever a higher one appears.
		/// </summary>
		public void CollectWaitingExclusive( List<SoundGroup> sounds, ref int maxExclusivePrio ) {
			foreach( var instance in instances ) {
				if( instance.isWaitingExclusive ) {
					if( priority > maxExclusivePrio ) {
						maxExclusivePrio = priority;
						sounds.Clear();
						sounds.Add( instance );
					}
					else if( priority == maxExclusivePrio ) {
						sounds.Add( instance );
					}
				}
			}
		}

		/// <summary>
		/// Instances that lose exclusive status go back to waiting, and each one leaving lowers the
		/// global exclusive playing count.
		/// </summary>
		public void SetExclusive( bool enabled ) {
			for( int i = 0; i < instances.Count; ++i ) {
				if( enabled != instances[i].isExclusive ) {
					instances[i].isExclusive = enabled;
					instances[i].isWaitingExclusive = !enabled;
					if( !enabled )
						--exclusivePlayingCount;
				}
			}
		}

		public void CollectAudioSources( List<AudioSource> audioSources ) {
			for( int i = 0; i < instances.Count; ++i ) 
				instances[i].CollectAudioSources( audioSources );
		}
		#endregion
	}

	/// <summary>
	/// Enables or disables automatic exclusive handling when an AudioSource stops playing. Makes sure components
	/// always know when they stop to free priority handling even when in Loop mode. The downside to this
	/// approach is that it means components must have at least one valid AudioSource in Awake() to make sure
	/// it is able to get all of them.
	/// </summary>
	public bool checkForStopped = true;

	/// <summary>
	/// Sets the name of the group this object should belong to.
	/// </summary>
	public string groupName = "global";

	/// <summary>
	/// Sets the volume of the sound group. If this changes then the volume of all AudioSource instances
	/// is updated to reflect the new volume, multiplied by this coefficient.
	/// </summary>
	[Range( 0.0f, 1.0f )]
	[SerializeField]
	private float volume = 1.0f;
	/// <summary>
	/// Setting this scales every AudioSource by this value times the group's effective volume.
	/// </summary>
	public float Volume {
		get { return volume; }
		set { 
			volume = Mathf.Clamp01( value );
			var fullVolume = GetGroupVolume( groupName );
			SetVolume( volume * fullVolume );
		}
	}

	/// <summary>
	/// When manually registering audio sources, the component will not automatically check for all child audio sources and register them.
	/// </summary>
	public AudioSource[] manualRegister;

	private Group registeredGroup = null;

	#region Exclusive settings

	private const string ExclusiveJobName = "ResetExclusiveSound";

	/// <summary>
	/// Specifies how much time to wait (in seconds) before resetting the volume of 
	/// other sound groups when the last exclusive sound has finished playing.
	/// </summary>
	public static float ExclusiveIdleTime {
		get { return exclusiveIdleTime; }
		set { exclusiveIdleTime = Mathf.Max( value, 0.0f ); }
	}

	/// <summary>
	/// Specifies the volume mod for other sound groups when currently playing an exclusive sound.
	/// </summary>
	public static float ExclusiveOtherVolume {
		get { return exclusiveOtherVolume; }
		set { exclusiveOtherVolume = Mathf.Clamp01( value ); }
	}

	/// <summary>
	/// Specifies how fast the other sounds volume mod should fade when playing an exclusive sound.
	/// </summary>
	public static float ExclusiveOtherFadeTime {
		get { return exclusiveOtherFadeTime; }
		set { exclusiveOtherFadeTime = Mathf.Max( value, 0.0f ); }
	}

	/// <summary>
	/// Specifies how fast the other sounds volume mod should return back to normal when the exclusive sound has stopped playing.
	/// </summary>
	public static float ExclusiveOtherResetTime {
		get { return exclusiveOtherResetTime; }
		set { exclusiveOtherResetTime = Mathf.Max( value, 0.0f ); }
	}

	private static bool hasLoadedSettings = false;
	private static List<string> temporaryVolGroups = null;
	private static float temporaryVolume = 1.0f;
	/// <summary>
	/// -1 means no exclusive sound is active; any positive group priority is then high enough to
	/// take over.
	/// </summary>
	private static int exclusivePrio = -1;
	private static int exclusivePlayingCount = 0;
	private static float exclusiveIdleTime = 0.2f;
	private static float exclusiveOtherVolume = 0.2f;
	private static float exclusiveOtherFadeTime = 0.0f;
	private static float exclusiveOtherResetTime = 0.0f;

	#endregion

	private float[] awakeVolumes;
	private static Dictionary<string, Group> s_groups = new Dictionary<string, Group>();

	private AudioSource[] audioSources;
	
	private bool isExclusive = false;
	private bool isWaitingExclusive = false;
	private bool isQuitting = false;
	
	private void Awake() {
		// Load settings once.
		if( !hasLoadedSettings ) {
			hasLoadedSettings = true;
			Reload();
		}

		// Collect all audio source components.
		if( manualRegister == null || manualRegister.Length == 0 ) {
			// Volumes at Awake are kept as the base that every later volume change multiplies, so
			// repeated changes do not compound.
			audioSources = GetComponentsInChildren<AudioSource>();
			if( audioSources != null && audioSources.Length > 0 ) {
				awakeVolumes = new float[audioSources.Length];
				for( int i = 0; i < audioSources.Length; ++i ) {
					awakeVolumes[i] = audioSources[i].volume;
				}
			}
		}
		else {
			// Manually listed sources are used as given, so a null entry would fail here.
			audioSources = manualRegister;
			awakeVolumes = new float[audioSources.Length];
			for( int i = 0; i < audioSources.Length; ++i ) {
				awakeVolumes[i] = audioSources[i].volume;
			}
		}
	}

	void OnEnable() {
		// Make sure we are put into the right group.
		RegisterGroup();
	}

	void OnApplicationQuit() {
		isQuitting = true;
	}

	/// <summary>
	/// Skipped when quitting, so exclusive handover and volume changes do not run during shutdown.
	/// </summary>
	void OnDisable() {
		if( !isQuitting ) {
			// Transfer exclusive status, if any.
			if( isExclusive ) {
				OnStopExclusive();
			}
		}

		// Remove from group.
		if( registeredGroup != null ) {
			// Leaving the group stops group-wide volume and Stop calls from reaching this object
			// while it is disabled.
			registeredGroup.RemoveInstance( this );
			registeredGroup = null;
		}
	}

	void Update() {
		// Check if this component should turn off priority handling automatically when the sound stops.
		if( checkForStopped && isExclusive ) {
			bool allStopped = true;

			for( int i = 0; i < audioSources.Length; ++i ) {
				if( audioSources[i].isPlaying ) {
					allStopped = false;
					break;
				}
			}

			if( allStopped ) {
				OnStopExclusive();
			}
		}
	}

	/// <summary>
	/// Registers the group.
	/// </summary>
	public void RegisterGroup() {
		// Re-registering after groupName changes moves this instance between groups instead of
		// listing it twice.
		if( registeredGroup != null ) {
			registeredGroup.RemoveInstance( this );
			registeredGroup = null;
		}

		registeredGroup = GetGroup( groupName );
		// Volume is applied before joining the group so sources start at the group's current
		// level.
		SetVolume( volume * registeredGroup.Volume );
		
		registeredGroup.AddInstance( this );
	}

	/// <summary>
	/// Call this to start playing the sound in the AudioSources, and start priority handling if needed.
	/// </summary>
	public void Play() {
		int priority = registeredGroup != null ? registeredGroup.Priority : GetGroupPriority( groupName );

		// Our group's priority was lowered while we played exclusively: give up the old level first.
		if( isExclusive && priority < exclusivePrio ) {
			OnStopExclusive();
		}

		// Calculate priority.
		if( priority > 0 ) {
			// Equal or higher priority joins or takes over exclusive play; lower priority only
			// waits.
			if( priority >= exclusivePrio ) {
				// We are able to play this exclusively.
				if( exclusivePlayingCount == 0 ) {
					// First one to play, do temporary sets.
					TimedJobs.TerminateJobs( ExclusiveJobName );
				}

				var samePrio = priority == exclusivePrio;

				exclusivePrio = priority;
				if( !isExclusive )
					++exclusivePlayingCount;

				isExclusive = true;
				isWaitingExclusive = false;

				// Other groups are only turned down again when the exclusive priority level
				// changes.
				if( !samePrio ) {
					TempSetGroupVolumes( exclusiveOtherVolume, exclusivePrio );
				}
			}
			else {
				// A higher priority sound is playing, just remember that we want
				// to play this.
				isExclusive = false;
				// Waiting sounds still play below; they can become exclusive when the higher sound
				// stops.
				isWaitingExclusive = true;
			}
		}
		else {
			isExclusive = false;
			isWaitingExclusive = false;
		}

		for( int i = 0; i < audioSources.Length; ++i ) {
			if( !audioSources[i].isPlaying )
				audioSources[i].Play();
		}
	}

	/// <summary>
	/// Stop playing the sound in the AudioSources.
	/// </summary>
	public void Stop() {
		for( int i = 0; i < audioSources.Length; ++i ) {
			if( audioSources[i].isPlaying ) {
				audioSources[i].Stop();
			}
		}
	}


	public void CollectAudioSources( List<AudioSource> audioSources ) {
		if( this.audioSources != null )
			audioSources.AddRange( this.audioSources );
	}

	/// <summary>
	/// Get a group by its name. This will create the group if it doesn't already exist.
	/// </summary>
	/// <returns>The group.</returns>
	/// <param name="groupName">Group name.</param>
	private static Group GetGroup( string groupName ) {
		// Any name creates a group at full volume and priority 0, so queries never return null.
		Group group;
		if( !s_groups.TryGetValue( groupName, out group ) ) {
			group = new Group( groupName, 1.0f, 0 );
			s_groups.Add( groupName, group );
		}
		return group;
	}

	/// <summary>
	/// Get the volume for a particular group.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	public static float GetGroupVolume( string groupName ) {
		var group = GetGroup( groupName );
		return group.Volume;
	}

	/// <summary>
	/// Gets the groups unscaled volume. Prefer GetGroupVolume unless you really want
	/// to avoid volume modifiers from exclusive functionality.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	public static float GetGroupUnscaledVolume( string groupName ) {
		var group = GetGroup( groupName );
		return group.UnscaledVolume;
	}

	/// <summary>
	/// Set the volume for a particular group. This will update the volume of all instances in
	/// the group, and make the instances keep track of the groups volume for their added components.
	/// 
	/// If an interpolation is already in progress, it will be canceled.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	/// <param name="groupVolume">Volume.</param>
	public static void SetGroupVolume( string groupName, float groupVolume ) {
		var group = GetGroup( groupName );
		// Setting -1 makes any running volume coroutine see a mismatched index and stop.
		group.InterpolateIndex = -1; // Cancel interpolation.
		group.SetVolume( groupVolume );
	}

	/// <summary>
	/// Set the volume for a particular group but smoothly interpolate its volume to the new value.
	/// 
	/// If another interpolation is already in progress, it will be canceled.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	/// <param name="groupVolume">Volume.</param>
	/// <param name="interpolateTime">Interpolation time.</param>
	public static void InterpolateSetGroupVolume( string groupName, float groupVolume, float interpolateTime ) {
		var group = GetGroup( groupName );
		// Starts from the current effective volume, including the exclusive modifier, but applies
		// it as base volume. Does nothing if no TimedJobs is active.
		TimedJobs.RunCoroutine( InterpolateGroupVolumeRoutine( group, group.Volume, groupVolume, interpolateTime ) );
	}

	static IEnumerator InterpolateGroupVolumeRoutine( Group group, float fromVolume, float toVolume, float time ) {
		float timer = 0.0f;
		// Taking a new index makes any earlier interpolation on this group stop on its next step.
		int ourInterpolateIndex = ++group.InterpolateIndex;

		while( timer < time ) {
			// Stop if another interpolate was started.
			if( group.InterpolateIndex != ourInterpolateIndex )
				yield break;

			// With a time of zero or less the loop is skipped and the target is set at once, so
			// this never divides by zero.
			var t = timer / time;
			group.SetVolume( Mathf.Lerp( fromVolume, toVolume, t ) );

			timer += Time.deltaTime;
			yield return null;
		}

		// The final value is only written if no newer interpolation has taken over.
		if( group.InterpolateIndex == ourInterpolateIndex ) {
			group.SetVolume( toVolume );
			group.InterpolateIndex = -1;
		}
	}

	static IEnumerator InterpolateGroupVolumeModRoutine( Group group, float fromVolumeMod, float toVolumeMod, float time ) {
		float timer = 0.0f;
		// Uses a separate index from base volume, so fades of the modifier and of the base volume
		// do not cancel each other.
		int ourInterpolateIndex = ++group.ModInterpolateIndex;

		while( timer < time ) {
			// Stop if another interpolate was started.
			if( group.ModInterpolateIndex != ourInterpolateIndex )
				yield break;

			var t = timer / time;
			group.SetVolumeMod( Mathf.Lerp( fromVolumeMod, toVolumeMod, t ) );

			timer += Time.deltaTime;
			yield return null;
		}

		if( group.ModInterpolateIndex == ourInterpolateIndex ) {
			group.SetVolumeMod( toVolumeMod );
			group.ModInterpolateIndex = -1;
		}
	}

	#region Exclusive priority stuff

	void OnStopExclusive() {
		if( isExclusive ) {
			isExclusive = false;

			// Exclusive sound is not playing anymore.
			// Every sound still marked exclusive is counted; one replaced by a higher
			// level was already subtracted when that level took over.
			if( exclusivePlayingCount > 0 ) {
				--exclusivePlayingCount;

				if( exclusivePlayingCount == 0 ) {
					// Last playing exclusive sound.
					// Terminate pending reset jobs.
					if( !ResetExclusiveStatus() ) {
						// Start reset in a certain amount of time.
						TimedJobs.EnqueueJob( ExclusiveJobName, exclusiveIdleTime, TempResetGroupVolumes );
					}
				}
			}
		}
	}

	/// <summary>
	/// Promotes the highest-priority waiting sounds to exclusive; returns false when none wait.
	/// </summary>
	bool ResetExclusiveStatus() {
		int maxExclusivePrio = -1;
		var maxExclusiveSounds = new List<SoundGroup>();

		foreach( var pair in s_groups ) {
			if( pair.Value.Priority > 0 ) {
				pair.Value.CollectWaitingExclusive( maxExclusiveSounds, ref maxExclusivePrio );
			}
		}

		if( maxExclusivePrio >= 0 ) {
			// Track which groups we should keep turning down volume on.
			temporaryVolGroups = new List<string>();
			foreach( var pair in s_groups ) {
				// This list is rebuilt by TempSetGroupVolumes below; kept for when no higher level
				// applies.
				if( pair.Value.Priority >= maxExclusivePrio ) {
					temporaryVolGroups.Add( pair.Key );
				}
			}
		}
		else {
			temporaryVolGroups = null;
		}

		exclusivePrio = maxExclusivePrio;
		// The count is rebuilt from the promoted sounds only.
		exclusivePlayingCount = 0;

		if( maxExclusivePrio >= 0 ) {
			foreach( var sound in maxExclusiveSounds ) {
				sound.isExclusive = true;
				sound.isWaitingExclusive = false;
				++exclusivePlayingCount;
			}
			TempSetGroupVolumes( exclusiveOtherVolume, exclusivePrio );
			return true;
		}
		return false;
	}

	private static void TempSetGroupVolumes( float groupVolume, int exceptPrio ) {
		groupVolume = Mathf.Clamp01( groupVolume );

		temporaryVolume = groupVolume;
		temporaryVolGroups = new List<string>();

		// Find groups to track volumes for.
		foreach( var pair in s_groups ) {
			// Groups at or above the exclusive priority keep full volume; every other group is
			// turned down.
			if( pair.Value.Priority >= exceptPrio ) {
				temporaryVolGroups.Add( pair.Key );
			}
		}
		foreach( var pair in s_groups ) {
			if( !temporaryVolGroups.Contains( pair.Key ) ) {
				// Exclusive sounds in the turned-down groups lose their status and go back to
				// waiting.
				pair.Value.SetExclusive( false );

				if( exclusiveOtherFadeTime > 0.0f ) {
					// Skips starting a fade when the modifier is already at the target, but still
					// cancels a restore fade that has not moved it yet.
					if( pair.Value.VolumeMod != temporaryVolume ) {
						TimedJobs.RunCoroutine( InterpolateGroupVolumeModRoutine( pair.Value, pair.Value.VolumeMod, temporaryVolume, exclusiveOtherFadeTime ) );
					}
					else {
						pair.Value.ModInterpolateIndex = -1;
					}
				}
				else {
					pair.Value.ModInterpolateIndex = -1;
					pair.Value.SetVolumeMod( groupVolume );
				}
			}
		}
	}

	private static void TempResetGroupVolumes() {
		foreach( var pair in s_groups ) {
			// Only groups that were turned down are restored.
			if( pair.Value.VolumeMod != 1.0f ) {
				if( exclusiveOtherResetTime > 0.0f ) {
					TimedJobs.RunCoroutine( InterpolateGroupVolumeModRoutine( pair.Value, pair.Value.VolumeMod, 1.0f, exclusiveOtherResetTime ) );
				}
				else {
					pair.Value.ModInterpolateIndex = -1;
					pair.Value.SetVolumeMod( 1.0f );
				}
			}
		}
		temporaryVolume = 1.0f;
		if( temporaryVolGroups != null ) {
			temporaryVolGroups.Clear();
			temporaryVolGroups = null;
		}
	}

	#endregion Exclusive priority stuff

	#region Global stuff

	/// <summary>
	/// Get the priority for a particular group.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	public static int GetGroupPriority( string groupName ) {
		var group = GetGroup( groupName );
		return group.Priority;
	}

	/// <summary>
	/// Set the priority for a particular group.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	/// <param name="groupPriority">Priority.</param>
	public static void SetGroupPriority( string groupName, int groupPriority ) {
		var group = GetGroup( groupName );
		group.SetPriority( groupPriority );
	}

	/// <summary>
	/// Stops all audio sources in a particular group.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	public static void StopGroup( string groupName ) {
		var group = GetGroup( groupName );
		group.Stop();
	}

	/// <summary>
	/// Gets the groups that are currently loaded. This does not mean that they are necessarily used by any
	/// instances, but you can use the Resources>Settings>SoundGroups asset to pre-load every defined group.
	/// </summary>
	/// <returns>The groups.</returns>
	public static string[] GetGroups() {
		var returnValue = new string[s_groups.Count];
		s_groups.Keys.CopyTo( returnValue, 0 );
		return returnValue;
	}

	/// <summary>
	/// Removes a group regardless of how many instances may be using it.
	/// </summary>
	/// <param name="groupName">Group name.</param>
	public static void RemoveGroup( string groupName ) {
		s_groups.Remove( groupName );
	}

	/// <summary>
	/// Gets all audio sources in a group, including the ones not added to permanently using it.
	/// </summary>
	/// <returns>The all audio sources in group.</returns>
	/// <param name="groupName">Group name.</param>
	public static AudioSource[] GetAllAudioSourcesInGroup( string groupName ) {
		var group = GetGroup( groupName );
		if( group != null ) {
			var results = new List<AudioSource>();
			group.CollectAudioSources( results );
			return results.ToArray();
		}
		return new AudioSource[0];
	}

	/// <summary>
	/// Gets all instances of SoundGroup currently using a particular group.
	/// </summary>
	/// <returns>The all instances in group.</returns>
	/// <param name="groupName">Group name.</param>
	public static SoundGroup[] GetAllInstancesInGroup( string groupName ) {
		var group = GetGroup( groupName );
		if( group != null ) {
			var results = new List<SoundGroup>();
			results.AddRange( group.Instances );
			return results.ToArray();
		}
		return new SoundGroup[0];
	}

	/// <summary>
	/// Refreshes the settings that may have changed in the settings file.
	/// </summary>
	public static void Reload() {
		var settings = Resources.Load( "Settings/SoundGroups", typeof( TextAsset ) ) as TextAsset;
		if( settings != null ) {
			Reload( settings.text );
		}
	}

	/// <summary>
	/// An overload of Reload where settings can be loaded from a custom text string. This was created for custom settings editor for the component.
	/// </summary>
	/// <param name="settings">Settings.</param>
	public static void Reload( string settings ) {
		// In the editor outside play mode old groups are cleared so removed lines in the file take
		// effect.
		if( UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying ) {
			// Clear out existing data when reload is called from editor.
			s_groups.Clear();
		}

		// Reset first so a file without this setting does not keep a value from an earlier load.
		exclusiveOtherVolume = 0.2f;

		var lines = settings.Split( '\n' );
		for( int i = 0; i < lines.Length; ++i ) {
			var line = lines[i];
			if( !string.IsNullOrEmpty( line ) ) {
				var values = line.Split( ':' );
				// Group lines are name:volume:priority; setting lines are key:value.
				if( values.Length == 3 ) {
					var groupName = values[0];

					float groupVolume;
					// Invariant culture so a decimal point reads the same on every device locale.
					if( float.TryParse( values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out groupVolume ) ) {
						int groupPriority;
						// Priority uses the current culture, unlike the volume.
						if( int.TryParse( values[2], out groupPriority ) ) {
							SetGroupVolume( groupName, groupVolume );
							SetGroupPriority( groupName, groupPriority );
						}
						else {
							UnityEngine.Debug.LogWarning( "Failed to parse priority from group settings: " + values[2] );
						}
					}
					else {
						UnityEngine.Debug.LogWarning( "Failed to parse volume from group settings: " + values[1] );
					}
				}
				else if( values.Length == 2 ) {
					switch( values[0] ) {
						case "exclusiveIdleTime":
							if( float.TryParse( values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out exclusiveIdleTime ) ) {
								// Times read from the file are clamped to 0..1 seconds, tighter
								// than the public setters allow.
								exclusiveIdleTime = Mathf.Clamp01( exclusiveIdleTime );
							}
							else {
								exclusiveIdleTime = 0.2f;
								UnityEngine.Debug.LogWarning( "Failed to parse exclusiveIdleTime from group settings: " + values[1] );
							}
							break;

						case "exclusiveOtherVolume":
							if( float.TryParse( values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out exclusiveOtherVolume ) ) {
								exclusiveOtherVolume = Mathf.Clamp01( exclusiveOtherVolume );
							}
							else {
								exclusiveOtherVolume = 0.2f;
								UnityEngine.Debug.LogWarning( "Failed to parse exclusiveOtherVolume from group settings: " + values[1] );
							}
							break;

						case "exclusiveOtherFadeTime":
							if( float.TryParse( values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out exclusiveOtherFadeTime ) ) {
								exclusiveOtherFadeTime = Mathf.Clamp01( exclusiveOtherFadeTime );
							}
							else {
								exclusiveOtherFadeTime = 0.0f;
								UnityEngine.Debug.LogWarning( "Failed to parse exclusiveOtherFadeTime from group settings: " + values[1] );
							}
							break;

						case "exclusiveOtherResetTime":
							if( float.TryParse( values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out exclusiveOtherResetTime ) ) {
								exclusiveOtherResetTime = Mathf.Clamp01( exclusiveOtherResetTime );
							}
							else {
								exclusiveOtherResetTime = 0.0f;
								UnityEngine.Debug.LogWarning( "Failed to parse exclusiveOtherResetTime from group settings: " + values[1] );
							}
							break;

						default:
							UnityEngine.Debug.LogWarning( "Found invalid setting type in group settings: " + values[0] );
							break;
					}
				}
				else {
					UnityEngine.Debug.LogWarning( "Found invalid line in group settings: " + line );
				}
			}
		}
	}

	#endregion


	/// <summary>
	/// Index-matched with awakeVolumes, so both arrays must come from the same Awake pass.
	/// </summary>
	private void SetVolume( float volume ) {
		for( int i = 0; i < audioSources.Length; ++i ) {
			audioSources[i].volume = awakeVolumes[i] * volume;
		}
	}

	/// <summary>
	/// Sets this instance's own coefficient and applies it with the group volume given by the
	/// caller.
	/// </summary>
	public void SetVolume( float newVolume, float groupVolume ) {
		volume = Mathf.Clamp01( newVolume );
		SetVolume( volume * groupVolume );
	}
}
