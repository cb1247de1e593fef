/*
 * Plays named sound effects through one AudioSource, picking one clip at random per play.
 * Definitions are registered at runtime with AddSounds and kept in a list. Those tagged with a
 * case id are dropped when the player changes to another case, while caseId -1 keeps a sound
 * across cases. The global volume is persisted as text and restored in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SELVARIA.DB;
using SELVARIA.Toolkit;


namespace SELVARIA {
	[Serializable]
	public class SFXDef {
		public string name;
		public AudioClip[] clips;
		[Range(0,1)]
		public float sfxVolume = 1;
		/// <summary>
		/// -1 ties the sound to no case. Any other value gets the def removed on a change to a
		/// different case.
		/// </summary>
		public int caseId = -1;

		public override string ToString ()
		{
			return string.Format ("[SFXDef: name={0}, sfxVolume={1}, numClips={2}, caseId={3}]", name, sfxVolume, clips.Length, caseId);
		}
	}

	public class SFXManager : MonoBehaviour, IAudioManager {

		private List<SFXDef> sfxs;
		private AudioSource audioSource;
		private float globalVolume = 1;
		private static SFXManager _instance;

		public static SFXManager Instance {
			get {
				return _instance;
			}
		}

		/// <summary>
		/// Stored as text with float's ToString and read back with float.Parse in Awake.
		/// </summary>
		public void SetVolume(float newVol) {

			globalVolume = newVol;
			DataService.SetKeyVal ("sfxVolume", newVol.ToString ());

		}

		public float GetVolume() {
			return globalVolume;
		}

		public bool IsPlaying() {
			return audioSource.isPlaying;
		}

		// Use this for initialization
		void Awake () {
			if (_instance != null && _instance != this) {
				Destroy (this.gameObject);
			} else {
				_instance = this;
				sfxs = new List<SFXDef> ();
				audioSource = GetComponent<AudioSource> ();
				string v = DataService.GetKeyVal ("sfxVolume");
				if (!string.IsNullOrEmpty (v)) {
					SetVolume (float.Parse (v));
				}
			}
		}

		void OnEnable() {
			PlayerManager.onCaseChanged += PlayerManager_OnCaseChanged;
		}

		void OnDisable() {
			PlayerManager.onCaseChanged -= PlayerManager_OnCaseChanged;
		}

		void PlayerManager_OnCaseChanged(int currentCase) {

			// Removals are collected first, because removing from sfxs while enumerating it would
			// throw.
			List<SFXDef> caseSFXsToDelete = new List<SFXDef> ();

			foreach (SFXDef def in sfxs) {
				if (def.caseId > -1 && def.caseId != currentCase) {
					caseSFXsToDelete.Add (def);
				}
			}
			foreach (SFXDef def in caseSFXsToDelete) {
				Logger.LogSound ("Removing SFX from case {0}: {1}", def.caseId, def.name);
				sfxs.Remove (def);
			}
		}

		/// <summary>
		/// Unknown names and defs without clips play nothing. The final volume is the def's volume
		/// times the global volume, for example 0.5 × 0.8 = 0.4. PlayOneShot lets overlapping
		/// sounds play together.
		/// </summary>
		public void PlaySound (string name) {
			SFXDef def = GetDef (name);
			if (def == null) {
				return;
			}
			AudioClip randomClip = GetRandomClip (def);
			if (randomClip == null) {
				return;
			}
			Logger.LogSound ("Playing SFX: {0}:{1}", def, randomClip);
			audioSource.volume = def.sfxVolume * globalVolume;
			audioSource.PlayOneShot (randomClip);
		}

		AudioClip GetRandomClip(SFXDef def) {
			if (def == null || def.clips == null || def.clips.Length == 0) {
				return null;
			}
			// The int overload of Random.Range excludes its maximum, so any index from 0 to
			// Length-1 can be picked.
			return def.clips [UnityEngine.Random.Range (0, def.clips.Length)];
		}

		AudioClip GetRandomClip(string name) {
			SFXDef def = GetDef (name);
			if (def == null) {
				Logger.LogSoundError ("SFX does not exist: {0}", name);
				return null;
			}
			return GetRandomClip (def);

		}

		/// <summary>
		/// A def whose name is already registered is ignored, so the first registration for a name
		/// wins.
		/// </summary>
		public void AddSounds (SFXDef soundToAdd)
		{
			List<string> clipNames = new List<string> ();

			foreach (SFXDef def in sfxs) {
				clipNames.Add (def.name);
			}

			if (!clipNames.Contains (soundToAdd.name)) {
				sfxs.Add (soundToAdd);
			}
		}

		SFXDef GetDef(string name) {
			foreach (SFXDef def in sfxs) {
				if (def.name == name) {
					return def;
				}
			}
			return null;
		}
		
	}
}
