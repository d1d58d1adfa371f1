/*
 * Keeps a list of observers, and NotifyAll calls Update on each of them in the order they were
 * added. Every change and every notification locks the list's SyncRoot.
 */
using System;
using System.Collections;

namespace Framework
{
	/// <summary>
	/// Summary description for Observable.
	/// </summary>
	public abstract class Observerable
	{
		private ArrayList Observers = new ArrayList();
		
		protected Observerable()
		{
		}

		/// <summary>
		/// Duplicates are kept, so an observer added twice is notified twice.
		/// </summary>
		public void AddObserver(IObserver Observer)
		{
			lock(Observers.SyncRoot)
			{
				Observers.Add(Observer);
			}
		}

		public void RemoveObserver(IObserver Observer)
		{
			lock(Observers.SyncRoot)
			{
				Observers.Remove(Observer);
			}
		}

		public void RemoveAllObservers()
		{
			lock(Observers.SyncRoot)
			{
				Observers.Clear();
			}
		}

		protected void NotifyAll()
		{
			lock(Observers.SyncRoot)
			{
				// Update runs inside the lock. An observer must not add or remove observers on
				// this object from Update, or the foreach throws.
				foreach(IObserver o in Observers)
				{
					o.Update();
				}
			}
		}

		protected void NotifyAll(object args)
		{
			lock(Observers.SyncRoot)
			{
				foreach(IObserver o in Observers)
				{
					o.Update(args);
				}
			}
		}
	}
}
