using System.Threading;

namespace cssys
{
	/// <summary>A thread-safe counter whose waits block until the count leaves or reaches a value.</summary>
	public class SyncObject
	{
		private int _count;

		public SyncObject(int initialCount)
		{
			_count = initialCount;
		}

		public int LockCount
		{
			get { lock (this) { return _count; } }
		}

		public void IncrementLock()
		{
			lock (this) {
				_count++;
				Monitor.PulseAll(this);
			}
		}

		public void DecrementLock()
		{
			lock (this) {
				_count--;
				Monitor.PulseAll(this);
			}
		}

		/// <summary>Blocks while the count equals n.</summary>
		public void WaitLockIfEquals(int n)
		{
			lock (this) {
				while (_count == n)
					Monitor.Wait(this);
			}
		}

		/// <summary>Blocks while the count differs from n.</summary>
		public void WaitLockIfNotEquals(int n)
		{
			lock (this) {
				while (_count != n)
					Monitor.Wait(this);
			}
		}
	}
}
