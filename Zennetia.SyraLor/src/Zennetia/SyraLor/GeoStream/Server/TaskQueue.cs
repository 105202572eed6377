using System.Collections.Generic;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// A first-in first-out queue of worker pool tasks that can also take urgent tasks at the
	/// front and drop a task that is no longer wanted. Not thread safe: the pool locks around it.
	/// </summary>
	internal class TaskQueue<T>
	{
		readonly LinkedList<T> items = new LinkedList<T>();

		public int Count
		{
			get { return items.Count; }
		}

		public void Enqueue(T item)
		{
			items.AddLast(item);
		}

		public void EnqueueFirst(T item)
		{
			items.AddFirst(item);
		}

		public T Dequeue()
		{
			T item = Peek();
			items.RemoveFirst();
			return item;
		}

		public T Peek()
		{
			if (items.Count == 0) throw new System.InvalidOperationException("The queue is empty.");
			return items.First.Value;
		}

		public bool Remove(T item)
		{
			return items.Remove(item);
		}

		public T[] GetArrayOfValues()
		{
			var array = new T[items.Count];
			items.CopyTo(array, 0);
			return array;
		}
	}
}
