// Stand-in for the control-box server, which commands hardware boxes and is not part of this project.
using System;
using System.Collections.Generic;
using System.Threading;

namespace RscServerStub
{
	/// <summary>
	/// The remote listeners of the stand-in server or of one of its boxes. Each call goes out on the
	/// thread pool, so no call waits on a client; a listener whose call fails is dropped.
	/// </summary>
	internal class Listeners<ListenerType> where ListenerType : class
	{
		private List<ListenerType> listeners = new List<ListenerType> ();

		/// <summary>
		/// Listeners are compared by reference: Equals on a proxy would be a remote call.
		/// </summary>
		public void Attach (ListenerType l)
		{
			lock (listeners) {
				if (!listeners.Exists (x => x == l)) {
					listeners.Add (l);
				}
			}
		}

		public void Detach (ListenerType l)
		{
			lock (listeners) {
				listeners.RemoveAll (x => x == l);
			}
		}

		public void Notify (Action<ListenerType> call)
		{
			ListenerType[] current;
			lock (listeners) {
				current = listeners.ToArray ();
			}
			foreach (ListenerType l in current) {
				ThreadPool.QueueUserWorkItem ((object o) => {
					try {
						call ((ListenerType)o);
					} catch (Exception) {
						Detach ((ListenerType)o);
					}
				}, l);
			}
		}
	}
}
