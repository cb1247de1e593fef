// Stand-in for spine-unity (SkeletonDataAsset, SkeletonRenderer, SkeletonAnimation): runs the AnimationState on simulated time and renders nothing; not Esoteric Software's code.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public float defaultMix;
		public SkeletonData skeletonData;   // host side: what the exported skeleton file would hold
		/// <summary>
		/// The quiet argument is ignored and the host-set data is returned as is; the real asset
		/// builds it from the exported skeleton file and atlases.
		/// </summary>
		public SkeletonData GetSkeletonData(bool quiet) { return skeletonData; }
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public bool clearStateOnDisable;
		protected Skeleton _skeleton;
		public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
		public Skeleton skeleton { get { Initialize(false); return _skeleton; } }

		public virtual void Awake() { Initialize(false); }

		public virtual void Initialize(bool overwrite)
		{
			if (_skeleton != null && !overwrite) return;
			SkeletonData sd = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
			_skeleton = sd == null ? null : new Skeleton(sd);
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		public bool loop;
		AnimationState _state;
		public AnimationState state { get { Initialize(false); return _state; } }

		public override void Initialize(bool overwrite)
		{
			if (_state != null && !overwrite) return;
			base.Initialize(overwrite);
			if (_skeleton == null) return;
			_state = new AnimationState(new AnimationStateData(_skeleton.data));
		}

		public virtual void Update()
		{
			if (state != null) state.Update(Time.deltaTime);
		}

		public virtual void OnDisable()
		{
			if (clearStateOnDisable && _state != null) _state.ClearTracks();
		}
	}
}
