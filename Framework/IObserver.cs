using System;

namespace Framework
{
	/// <summary>
	/// Summary description for IObserver.
	/// </summary>
	public interface IObserver
	{
		/// <summary>
		/// Called by Observerable.NotifyAll while it holds the lock on its observer list.
		/// </summary>
		void Update();

		void Update(object Args);
	}
}
