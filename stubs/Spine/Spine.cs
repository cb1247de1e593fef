// Stand-in for the Spine runtime (spine-csharp): skeleton data with named animations of set durations and keyframe events, and an AnimationState playing them on simulated time; not Esoteric Software's code.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T>
	{
		public T[] Items = new T[4];
		public int Count;
		public void Add(T item)
		{
			if (Count == Items.Length) Array.Resize(ref Items, Count * 2);
			Items[Count++] = item;
		}
	}

	public class EventData
	{
		public string name;
		public string String { get; set; }
		public EventData(string name) { this.name = name; }
	}

	public class Event
	{
		public EventData data;
		public float time;
		public Event(float time, EventData data) { this.time = time; this.data = data; }
		public override string ToString() { return data.name; }
	}

	// Host side: an animation is a name, a duration in seconds and the events keyed at times within it.
	public class Animation
	{
		public string name;
		public float duration;
		public List<KeyValuePair<float, EventData>> events = new List<KeyValuePair<float, EventData>>();
		public Animation(string name, float duration) { this.name = name; this.duration = duration; }
		public Animation AddEvent(float time, EventData e) { events.Add(new KeyValuePair<float, EventData>(time, e)); return this; }
		public override string ToString() { return name; }
	}

	public class SkeletonData
	{
		public ExposedList<Animation> animations = new ExposedList<Animation>();
		public float fps = 30;
		public Animation FindAnimation(string animationName)
		{
			for (int i = 0; i < animations.Count; i++)
				if (animations.Items[i].name == animationName) return animations.Items[i];
			return null;
		}
	}

	public class Skeleton
	{
		public SkeletonData data;
		public Skeleton(SkeletonData data) { this.data = data; }
	}

	public class AnimationStateData
	{
		public SkeletonData skeletonData;
		public AnimationStateData(SkeletonData skeletonData) { this.skeletonData = skeletonData; }
		public SkeletonData SkeletonData { get { return skeletonData; } }
	}

	public class TrackEntry
	{
		public Animation animation;
		public int trackIndex;
		public float trackTime, delay, trackEnd = float.MaxValue;
		public bool loop;
		internal TrackEntry next;
		internal float lastTime = -1;
		internal int completions;
		public float TrackTime
		{
			get { return trackTime; }
			set
			{
				trackTime = lastTime = value;
				float d = animation.duration;
				completions = loop && d > 0 ? (int)(value / d) : 0;
			}
		}
		public bool IsComplete { get { return trackTime >= animation.duration; } }
		public override string ToString() { return animation == null ? "<none>" : animation.name; }
	}

	// No mixing: a new entry replaces the old one at once. Callbacks are queued and run after each operation, in order.
	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Spine.Event e);
		/// <summary>
		/// Only Start, End, Complete and Event exist here; spine-csharp also has Interrupt and
		/// Dispose events, which this stub never raises.
		/// </summary>
		public event TrackEntryDelegate Start, End, Complete;
		public event TrackEntryEventDelegate Event;

		static readonly Animation EmptyAnimation = new Animation("<empty>", 0);
		readonly AnimationStateData data;
		readonly List<TrackEntry> tracks = new List<TrackEntry>();
		readonly Queue<Action> pending = new Queue<Action>();
		bool draining;

		public AnimationState(AnimationStateData data) { this.data = data; }
		public AnimationStateData Data { get { return data; } }

		public TrackEntry GetCurrent(int trackIndex) { return trackIndex < tracks.Count ? tracks[trackIndex] : null; }

		Animation Find(string animationName)
		{
			Animation a = data.skeletonData.FindAnimation(animationName);
			if (a == null) throw new ArgumentException("Animation not found: " + animationName, "animationName");
			return a;
		}

		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop) { return SetAnimation(trackIndex, Find(animationName), loop); }

		public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
		{
			var entry = new TrackEntry { animation = animation, trackIndex = trackIndex, loop = loop };
			SetCurrent(trackIndex, entry);
			Drain();
			return entry;
		}

		public TrackEntry SetEmptyAnimation(int trackIndex, float mixDuration)
		{
			TrackEntry e = SetAnimation(trackIndex, EmptyAnimation, false);
			// Only trackEnd is set, so the track just ends after mixDuration seconds; spine-csharp
			// also mixes the previous animation out over that time.
			e.trackEnd = mixDuration;
			return e;
		}

		// Queued after the last entry of the track; a delay <= 0 starts it when the previous one completes (plus delay).
		public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
		{
			TrackEntry last = GetCurrent(trackIndex);
			var entry = new TrackEntry { animation = Find(animationName), trackIndex = trackIndex, loop = loop };
			if (last == null)
			{
				entry.delay = delay;
				SetCurrent(trackIndex, entry);
			}
			else
			{
				while (last.next != null) last = last.next;
				if (delay <= 0)
				{
					float d = last.animation.duration;
					if (d <= 0) delay += last.trackTime;
					else if (last.loop) delay += d * (1 + (int)(last.trackTime / d));
					else delay += Math.Max(d, last.trackTime);
				}
				entry.delay = delay;
				last.next = entry;
			}
			Drain();
			return entry;
		}

		/// <summary>
		/// Entries queued after a cleared one are dropped without any event; spine-csharp raises
		/// Dispose for them.
		/// </summary>
		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry e = tracks[i];
				if (e == null) continue;
				tracks[i] = null;
				Raise(Kind.End, e);
			}
			Drain();
		}

		void SetCurrent(int trackIndex, TrackEntry entry)
		{
			while (tracks.Count <= trackIndex) tracks.Add(null);
			TrackEntry old = tracks[trackIndex];
			tracks[trackIndex] = entry;
			// spine-csharp raises Interrupt for the replaced entry here and End only after its
			// mix-out ends; this stub raises End at once.
			if (old != null) Raise(Kind.End, old);
			Raise(Kind.Start, entry);
		}

		/// <summary>
		/// Delta is used as given; spine-csharp scales it by the state's and each entry's
		/// TimeScale, which this stub lacks.
		/// </summary>
		public void Update(float delta)
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry e = tracks[i];
				if (e == null) continue;
				float dt = delta;
				if (e.delay > 0)
				{
					e.delay -= dt;
					if (e.delay > 0) continue;
					dt = -e.delay;
					e.delay = 0;
				}
				float from = e.lastTime, to = e.trackTime + dt;
				e.trackTime = e.lastTime = to;
				Apply(e, from, to);
				if (to >= e.trackEnd)
				{
					tracks[i] = null;
					Raise(Kind.End, e);
				}
				else if (e.next != null && to >= e.next.delay)
				{
					TrackEntry n = e.next;
					e.next = null;
					n.trackTime = to - n.delay;
					n.delay = 0;
					SetCurrent(i, n);
				}
			}
			Drain();
		}

		// Raises the keyframe events in (from, to] and Complete at the end of each loop (once without loop).
		void Apply(TrackEntry e, float from, float to)
		{
			float d = e.animation.duration;
			if (e.loop && d > 0)
			{
				while (to >= (e.completions + 1) * d)
				{
					float end = (e.completions + 1) * d;
					Fire(e, from, end, e.completions * d);
					e.completions++;
					Raise(Kind.Complete, e);
					from = end;
				}
				Fire(e, from, to, e.completions * d);
			}
			else
			{
				Fire(e, from, Math.Min(to, d), 0);
				if (e.completions == 0 && to >= d)
				{
					e.completions = 1;
					Raise(Kind.Complete, e);
				}
			}
		}

		void Fire(TrackEntry e, float from, float to, float offset)
		{
			foreach (var k in e.animation.events)
			{
				float t = offset + k.Key;
				if (t > from && t <= to)
				{
					var ev = new Spine.Event(k.Key, k.Value);
					pending.Enqueue(() => { if (Event != null) Event(e, ev); });
				}
			}
		}

		enum Kind { Start, End, Complete }

		// Handlers are looked up when the queued call runs, as with Spine's event queue.
		void Raise(Kind kind, TrackEntry e)
		{
			pending.Enqueue(() =>
			{
				TrackEntryDelegate d = kind == Kind.Start ? Start : kind == Kind.End ? End : Complete;
				if (d != null) d(e);
			});
		}

		void Drain()
		{
			if (draining) return;
			draining = true;
			try { while (pending.Count > 0) pending.Dequeue()(); }
			finally { draining = false; }
		}
	}
}
