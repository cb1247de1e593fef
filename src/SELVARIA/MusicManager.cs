using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELVARIA
{
	// Generic stereo music player
	//
	public class MusicManager : UnityEngine.MonoBehaviour, IAudioManager {
		/// <summary>
		/// Assigned in Awake by the first instance; later duplicates destroy their own GameObject,
		/// so this always points at the surviving player.
		/// </summary>
		static MusicManager _instance;
		public static MusicManager Instance {
			get {
				return _instance;
			}
		}

		MusicState state;

		//
		// VOLUME
		private float volume = 0.8f;

		// Storing Track UnityEngine.AudioClips and names
		Dictionary<string, TrackDef> clips;

		// Array of the two stereo tracks we play to create stereo music player
		UnityEngine.AudioSource[] tracks;

		// Integer toggled when cross-fading to determine which track is
		// inbound and which outbound
		int currentTrackNum;

		// Currently playing track
		UnityEngine.AudioSource currentSource {
			get {
				// currentTrackNum only ever holds 0 or 1, because ToggleTrack is the only place
				// that changes it.
				return tracks[currentTrackNum];
			}
		}

		// The next track slated to become the "currentSource"
		UnityEngine.AudioSource nextSource {
			get {
				// Abs(n - 1) maps 0 to 1 and 1 to 0, so this is always the source that
				// currentSource is not.
				return tracks[
					UnityEngine.Mathf.Abs(currentTrackNum - 1)
				];
			}
		}

		public enum MusicState
		{
			Idle,
			Playing,
			Crossfade,
			FadingUp,
			FadingOut,
		}

		[Serializable]
		public class TrackDef {
			public string		name;
			public UnityEngine.AudioClip	clip;
			public int			caseId = -1;
		}

		// Awake is called before all Start functions are called
		//
		void Awake () {	
			// Singleton style - destroy this GameObject if there are others, and reassign reference to point to itself if not
			// 
			if ( _instance != null && _instance != this ) {
				UnityEngine.Object.Destroy( this.gameObject );
				return;
			}
			_instance = this;
			
			// Releasing the lock fades the music out, so whatever calls Play must hold the lock
			// for as long as it wants music.
			MusicLock = new FirstInLastOutLock("Music");
			MusicLock.onReleased += FadeOut;
			
			Logger.LogAwake( this );

			// Give default state
			state = MusicState.Idle;

			clips = new Dictionary<string, TrackDef> ();
			tracks = new UnityEngine.AudioSource[2];
			for ( int i = 0; i < 2; ++i ) {
				// Two looping sources start silent and stopped; every fade raises volume from
				// wherever it currently is, so 0 is the assumed starting point.
				UnityEngine.AudioSource t = this.gameObject.AddComponent<UnityEngine.AudioSource>();
				t.loop = true;
				t.playOnAwake = false;
				t.volume = 0f;
				tracks[i] = t;
			}

			// Load volume from preferences
			string musVol = DB.DataService.GetKeyVal( "musicVolume" );
			if ( !System.String.IsNullOrEmpty( musVol ) )
			{
				// The saved preference is only applied when present; otherwise the 0.8 default
				// stays.
				SetVolume( float.Parse( musVol ) );
			}				

		}

		public FirstInLastOutLock MusicLock;
		
		private string CleanName(string trackName) {
			if (trackName == "defaultLoop") {
				trackName = "room";
			}
			return trackName;
		}

		// Begins playing the named track.  If already transitioning to it,
		// or already playing it, does nothing.
		//
		public void Play(string trackName, UnityEngine.Object locker) {
			MusicLock.Acquire(locker);
			
			trackName = CleanName(trackName);
			
			UnityEngine.AudioClip nextTrack = GetClip( trackName );

			if ( nextTrack == null ) {
				Logger.LogSoundError("There is no song called '{0}'", trackName);
				return;
			}
			
			if (state == MusicState.Crossfade) {
				// FIRST check if we're already transitioning to this song
				if ( nextSource.clip == nextTrack ) {
					Logger.LogSound( "Already crossfading to song '{0}'", nextTrack.name );
					return;
				}

				// Otherwise stop the current actions and figure out what to do
				StopActions();

				if ( currentSource.clip == nextTrack ) {
					// If the current source is the one we are supposed to be
					// transitioning to, we reverse!
					Logger.LogSound( "Was crossfading from {0} but now crossfading back to it.", nextTrack.name );
					// Swapping roles makes the old track the inbound one; CrossFade reads both
					// current volumes, so the reversal continues from where the fade stood.
					ToggleTrack();
					StartCoroutine( CrossFade() );
					return;
				}
				else {
					// Make sure the current source has the greater volume -this
					// will happen if we were still fading in (UnityEngine.Mathf.Lerp
					// isn't set to clamp)
					if ( currentSource.volume < nextSource.volume ) {
						// Keep the louder track as current so it is the one that carries on while
						// the quieter one is dropped.
						ToggleTrack();
					}
					
					// Otherwise we stop the next source and clean it out
					nextSource.Stop();
					nextSource.clip = null;
					
					// Now we're ready to crossfade
					state = MusicState.Playing;
				}
			} // END IF IN STATE STATE CROSSFADE

			Logger.LogSound( "Playing music track '{0}'", trackName );

			// If fading up or down, adjust things
			if ( state == MusicState.FadingUp || state == MusicState.FadingOut ) {
				// --
				// if it's the same song we were fading to, continue on!
				// --
				if ( currentSource.clip == nextTrack ) {
					// If we were fading out at the time, play it back again
					if ( state == MusicState.FadingOut ) {
						Logger.LogSound( "Already playing song '{0}' but it is in state {1} - replaying it.",
							nextTrack.name, state );

						// If the next source was also fading out, we were intercepted BEFORE the cross fade!
						if ( nextSource.isPlaying ) {
							Logger.LogSound("Interrupted a double fade out - going to cross fade");
							ToggleTrack();
							StartCoroutine( CrossFade() );						
						}
						else {
							// FadeUp will take us from FadingOut back into Playing
							StartCoroutine( FadeUp() );						
						}
					}
					else {
						// If the music is not fading out, we're already
						// playing what we want!
						Logger.LogSound( "Already fading up to song '{0}'. Doing nothing", nextTrack.name );
					}

					return;	
				}
				else {
					// Set state to playing, so we cross fade to the new song
					state = MusicState.Playing;
				}
			}

			//
			// MAIN LOGIC -> SET UP PLAYING AND TRANSITIONS
			//
			
			// If we are not fading and are already playing the song, do nothing
			// (if the new track is the same as the current, but I was fading
			// away from it, then we would have fallen through to here.
			if ( state == MusicState.Playing ) {
				// The same clip while Playing is a no-op, which makes repeated Play calls with one
				// name harmless.
				if ( currentSource.clip == nextTrack ) {
					Logger.LogSound( "Already playing song '{0}'. Doing nothing",
					                nextTrack.name );
					return;
				} // END IF SONG IS THE SAME

				Logger.LogSound("Beginning crossfade.");
				
				nextSource.clip = nextTrack;
				StartCoroutine( CrossFade() );
			} // END IF PLAYING
			else {
				// Otherwise we are idle - we must fade in
				Logger.LogSound("Beginning fade up.");
				
				// From Idle both sources are stopped and cleared, so the current source is loaded
				// directly and faded up.
				currentSource.clip = nextTrack;
				StartCoroutine( FadeUp() );
			}
		}

		// Stop the current crossfading or fading in/out actions
		//
		void StopActions() {
			Logger.LogSound("Stopping all Music coroutines.");
			// This stops every coroutine on this behaviour, not only the music fades.
			StopAllCoroutines();
		}

		// Fades out the currently playing track
		//
		public void FadeOut() {
			// With nothing playing there is nothing to fade, and this also keeps a lock release
			// while idle from starting a fade.
			if (state == MusicState.Idle)
			{
				return;
			}

			Logger.LogSound("Fading out music.");
			StopActions();
			StartCoroutine( AnimFadeOut() );
		}
		

		// -----------------------
		//
		// Crossfade the two tracks between current and next
		//
		// -----------------------
		
		// Fade up the current track
		// can be used after fading out, or just after 'Play'
		IEnumerator FadeUp() {
			state = MusicState.FadingUp;
			
			// Timing uses scaled game time. For example, with the 5 s duration, 2.5 s in gives t =
			// 0.5.
			float start = UnityEngine.Time.time;
			const float fadeDuration = 5f;
			float t = 0f;
			// Starting from the present volume lets a fade resumed mid-way continue without a
			// jump.
			float startVolume = currentSource.volume;

			Logger.LogSound("Fading up to {0}.", currentSource.clip.name);

			if ( !currentSource.isPlaying ) {
				currentSource.Play();	
			}

			while ( t < 1f ) {
				// If we changed choices part way in, get outta here
				if ( state != MusicState.FadingUp ) {
					Logger.LogSound(
						"Music changed to {0} mid fade up", state);
					yield break;
				}
				
				t = ( UnityEngine.Time.time - start ) / fadeDuration;
				// t can pass 1 on the last frame. SmoothStep clamps it, so the volume settles
				// exactly at the target, and the target is re-read each frame so SetVolume changes
				// are followed.
				currentSource.volume = UnityEngine.Mathf.SmoothStep(
					startVolume,
					volume,
					t
					);
				
				yield return null;
			}

			Logger.LogSound("Fade up complete.");
			state = MusicState.Playing;
		}

		IEnumerator AnimFadeOut() {
			
			state = MusicState.FadingOut;
		
			float start = UnityEngine.Time.time;
			const float fadeDuration = 3f;
			float t = 0f;
			float startVolume = currentSource.volume;
			// Both sources are faded because one may still be sounding from an interrupted
			// crossfade.
			float nextStartVolume = nextSource.volume;

			Logger.LogSound("Fading out from {0}.", currentSource.clip.name);

			if ( nextSource.isPlaying ) {
				Logger.LogSound("ALSO Fading out from {0}. (We must have been mid-crossfade)",
				                nextSource.clip.name);
			}

			while ( t < 1f ) {
				// If we changed choices part way in, get outta here
				if ( state != MusicState.FadingOut ) {
					Logger.LogSound(
						"Music state changed to {0} mid fade out", state);
					yield break;
				}
				
				t = ( UnityEngine.Time.time - start ) / fadeDuration;
				currentSource.volume = UnityEngine.Mathf.SmoothStep(
					startVolume,
					0f,
					t
					);
				nextSource.volume = UnityEngine.Mathf.SmoothStep(
					nextStartVolume,
					0f,
					t
				);

				yield return null;
			}

			Logger.LogSound("Fade out complete.");
			
			// On completion both sources are stopped and cleared, which is what the Idle branch of
			// Play relies on.
			state = MusicState.Idle;
			currentSource.Stop();
			currentSource.clip = null;
			nextSource.Stop();
			nextSource.clip = null;
		}

		// Fades out the current track and fades in the next
		IEnumerator CrossFade() {
			state = MusicState.Crossfade;
						
			float start = UnityEngine.Time.time;
			const float fadeDuration = 1.8f;
			float t = 0f;
			float startVolume = currentSource.volume;
			float startNextVolume = nextSource.volume;

			Logger.LogSound("Crossfading from {0} to {1}.",
				currentSource.clip.name, nextSource.clip.name);

			if ( !nextSource.isPlaying ) {
				nextSource.Play();	
			}

			while ( t < 1f ) {
				// If we changed choices part way in, get outta here
				if ( state != MusicState.Crossfade ) {
					Logger.LogSound(
						"Music changed to {0} mid crossfade", state);
					yield break;
				}
				
				// The effect of these lerping values is a smooth crossfade
				t = ( UnityEngine.Time.time - start ) / fadeDuration;
				// Lerp clamps its factor, so an overshooting t leaves the volumes at their end
				// values.
				currentSource.volume = UnityEngine.Mathf.Lerp(
					startVolume,
					0f,
					Easing.Quadratic.Out(t)
				);
				nextSource.volume = UnityEngine.Mathf.Lerp(
					startNextVolume,
					volume,
					Easing.Quadratic.In(t)
				);
				
				yield return null;
			}

			Logger.LogSound("Crossfade complete");

			currentSource.Stop();
			currentSource.clip = null;

			// The outgoing source is stopped and cleared first; the toggle then makes the inbound
			// source current.
			ToggleTrack();
			state = MusicState.Playing;
		}


		//
		// Load functions
		//
		UnityEngine.AudioClip GetClip(string trackName) {
			if ( !clips.ContainsKey( trackName ) ) return null;

			return clips[trackName].clip;
		}

		public void AddMusic(TrackDef def) {
			Logger.LogSound("Adding new song '{0}'", def.name);
			
			// Adding a name that already exists replaces its definition.
			clips[def.name] = def;
		}

		void ToggleTrack() {
			currentTrackNum = UnityEngine.Mathf.Abs( currentTrackNum - 1 );	
		}

		void RefreshSettings() {
			foreach( UnityEngine.AudioSource t in tracks ) {
				// Volume changes are applied directly only in the steady Playing state; running
				// fades pick up the new level themselves on their next frame.
				if ( state == MusicState.Playing ) {
					if ( t.isPlaying ) {
						t.volume = volume;
					}	
				}
			}
		}

		// Interface Methods
		public void SetVolume(float volume) {
			this.volume = volume;
			DB.DataService.SetKeyVal( "musicVolume", volume.ToString() );
			RefreshSettings();
		}
		
		public float GetVolume() {
			return volume;
		}
		
		public bool IsPlaying() {
			return state != MusicState.Idle;
		}
		
		public MusicState GetState() {
			return state;
		}

		public string[] GetMusicNames() {
			return clips.Keys.ToArray();
		}

		public UnityEngine.AudioClip GetCurrentOrNextClip() {
			// During a crossfade the clip that matters is the inbound one; fading out or idle
			// reports no clip.
			if (state == MusicState.Crossfade) 
			{
				return nextSource.clip;
			} 
			else if (state == MusicState.Playing||state == MusicState.FadingUp) 
			{
				return currentSource.clip;
			}
			return null;
		}
	} // END CLASS MusicManager

} // END NAMESPACE SELVARIA
