/*
 * Keeps one multicast delegate for each kind of output: notify, warning and error. Notify and
 * Error call the handlers of their kind in the order they were added, and do nothing when none is
 * registered.
 */
using System;

namespace cssys
{
	/// <summary>Hands output text, unchanged, to the sinks registered for its kind.</summary>
	public class OutputDelegateManager
	{
		/// <summary>
		/// Removing a handler that was added twice detaches only its last addition.
		/// </summary>
		private Action<string> _notify, _warning, _error;

		public void AddNotifyDelegate(Action<string> output) { _notify += output; }
		public void AddWarningDelegate(Action<string> output) { _warning += output; }
		public void AddErrorDelegate(Action<string> output) { _error += output; }
		public void RemoveNotifyDelegate(Action<string> output) { _notify -= output; }
		public void RemoveWarningDelegate(Action<string> output) { _warning -= output; }
		public void RemoveErrorDelegate(Action<string> output) { _error -= output; }

		public void Notify(string message) { _notify?.Invoke(message); }
		public void Error(string message) { _error?.Invoke(message); }
	}
}
