/*
 * Keeps a duplicate-free listener list under a lock and fans each notification out to the thread
 * pool, one work item per listener. Callbacks therefore run concurrently, in no set order,
 * possibly after Notify returns.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace RscOptimizedRmtIFace
{
	/// <summary>
	/// Keeps a list of listeners and notifies each of them on the thread pool.
	/// </summary>
	internal class LocalNotifier<ListenerType>
	{
		public delegate void NotifyMethod(ListenerType l);

		private List<ListenerType> listeners = new List<ListenerType>();

		public void AttachListener(ListenerType l)
		{
			lock (listeners) {
				if (!listeners.Contains (l)) {
					listeners.Add (l);
				}
			}
		}

		public void DetachListener(ListenerType l)
		{
			lock (listeners) {
				listeners.Remove (l);
			}
		}

		public void Notify(NotifyMethod nm)
		{
			ListenerType[] current;
			// The snapshot lets listeners attach or detach during dispatch without affecting this
			// round.
			lock (listeners) {
				current = new ListenerType[listeners.Count];
				listeners.CopyTo (current);
			}
			foreach (ListenerType l in current) {
				ThreadPool.QueueUserWorkItem ((object o) => nm ((ListenerType)o), l);
			}
		}
	}
}
