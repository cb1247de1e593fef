/*
 * Adds each track that has a clip to MusicManager and then removes itself; tracks missing a clip
 * are logged and skipped. Awake loads only if MusicManager already exists, otherwise Start tries.
 */
using UnityEngine;
using System.Collections.Generic;
using SELVARIA;
using Logger = SELVARIA.Logger;

public class MusicLoader : MonoBehaviour
{
	public List<SELVARIA.MusicManager.TrackDef> allTracks;

	public int caseId;

	public void Awake()
	{
		if(MusicManager.Instance == null){
			return;
		}
		Load();
	}
	// Use this for initialization
	void Start()
	{
		Load();
	}

	void Load()
	{
		foreach (SELVARIA.MusicManager.TrackDef t in allTracks)
		{
			if (t.clip == null)
			{
				Logger.LogError("Music loader error: Song '{0}' has no audio clip", t.name);
				continue;
			}
			MusicManager.Instance.AddMusic(t);
		}
		Destroy(this);
	}
}
