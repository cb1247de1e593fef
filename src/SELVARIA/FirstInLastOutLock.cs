using System.Collections.Generic;

namespace SELVARIA
{
	/// <summary>
	/// Named lock with any number of holders: locked while anyone holds it. onAcquired fires when
	/// the first holder takes it, onReleased when the last one leaves. A holder counts once, so a
	/// second Acquire by the same holder does nothing, and Release by a non-holder does nothing.
	/// </summary>
	public class FirstInLastOutLock
	{
		public delegate void OnLockChanged();

		public OnLockChanged onAcquired;
		public OnLockChanged onReleased;

		readonly string name;
		// By reference: a destroyed UnityEngine.Object equals null and every other destroyed one.
		readonly HashSet<object> holders = new HashSet<object>(ReferenceEqualityComparer.Instance);

		public FirstInLastOutLock(string name)
		{
			this.name = name;
		}

		public bool Locked
		{
			get { return holders.Count > 0; }
		}

		public void Acquire(object locker)
		{
			if (!holders.Add(locker))
			{
				return;
			}
			Logger.LogCore("[{0} lock] acquired by {1} ({2} holders)", name, locker, holders.Count);
			if (holders.Count == 1 && onAcquired != null)
			{
				onAcquired();
			}
		}

		public void Release(object locker)
		{
			if (!holders.Remove(locker))
			{
				return;
			}
			Logger.LogCore("[{0} lock] released by {1} ({2} holders)", name, locker, holders.Count);
			if (holders.Count == 0 && onReleased != null)
			{
				onReleased();
			}
		}
	}
}
