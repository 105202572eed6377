/*
 * Thread-safe double-ended queue of objects, built on a doubly linked list with two permanent
 * empty sentinel nodes, head and tail. Because real nodes always sit between the sentinels, pushes
 * and pops at either end relink neighbours without checking for null. Every mutation runs under
 * one private lock, and the pop methods return null when the queue is empty.
 */
namespace NativeInterop
{
	class DoubleEndedQueue
	{
		QueueNode head;
		QueueNode tail;
		int count;
		object sync = new object();

		public DoubleEndedQueue()
		{
			Reset();
		}

		/// <summary>
		/// Discards all items by linking fresh sentinels to each other.
		/// </summary>
		public void Reset()
		{
			lock (sync)
			{
				head = new QueueNode(null);
				tail = new QueueNode(null);
				head.next = tail;
				tail.previous = head;
				count = 0;
			}
		}

		public void PushFront(object item)
		{
			lock (sync)
			{
				QueueNode node = new QueueNode(item);
				node.next = head.next;
				node.previous = head;
				head.next.previous = node;
				head.next = node;
				count++;
			}
		}

		public void PushBack(object item)
		{
			lock (sync)
			{
				QueueNode node = new QueueNode(item);
				node.next = tail;
				node.previous = tail.previous;
				tail.previous.next = node;
				tail.previous = node;
				count++;
			}
		}

		public object PopFront()
		{
			lock (sync)
			{
				if (count == 0)
					return null;

				QueueNode node = head.next;
				head.next = node.next;
				node.next.previous = head;
				count--;
				return node.value;
			}
		}

		public object PopBack()
		{
			lock (sync)
			{
				if (count == 0)
					return null;

				QueueNode node = tail.previous;
				tail.previous = node.previous;
				node.previous.next = tail;
				count--;
				return node.value;
			}
		}

		public int Count
		{
			get { return count; }
		}

		class QueueNode
		{
			public object value;
			public QueueNode previous;
			public QueueNode next;

			public QueueNode(object value)
			{
				this.value = value;
			}
		}
	}
}
