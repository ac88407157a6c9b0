/*
 * Extends List<T> so that its own mutating methods raise ListModified after each change, unless
 * ListModifiedEventEnabled is false.
 */
using System;
using System.Collections.Generic;

namespace ZENRIVAN.Common.Collections
{
	public class ObservableList<T> : List<T>
	{
		private bool _listModifiedEventEnabled = true;

		public bool ListModifiedEventEnabled
		{
			get { return _listModifiedEventEnabled; }
			set { _listModifiedEventEnabled = value; }
		}

		public event Action ListModified;

		/// <summary>
		/// These methods hide the base ones rather than override them, so changes made through a
		/// List&lt;T&gt; reference or the indexer raise no event.
		/// </summary>
		public new void Add(T item)
		{
			base.Add(item);
			OnListModified();
		}

		public new bool Remove(T item)
		{
			var success = base.Remove(item);
			// The event is raised even when the item was absent and nothing changed.
			OnListModified();
			return success;
		}

		public new void RemoveAt(int index)
		{
			base.RemoveAt(index);
			OnListModified();
		}

		public new void Insert(int index, T item)
		{
			base.Insert(index, item);
			OnListModified();
		}

		public new void AddRange(IEnumerable<T> items)
		{
			base.AddRange(items);
			OnListModified();
		}

		public new void Clear()
		{
			base.Clear();
			OnListModified();
		}

		public new void InsertRange(int index, IEnumerable<T> items)
		{
			base.InsertRange(index, items);
			OnListModified();
		}

		/// <summary>
		/// This is public so callers can raise the event by hand, and it stays silent while the
		/// flag is off.
		/// </summary>
		public virtual void OnListModified()
		{
			if (!ListModifiedEventEnabled)
			{
				return;
			}

			var handler = ListModified;
			if (handler != null)
			{
				handler();
			}
		}
	}
}
