/*
 * Lets many changes to an ObservableList raise a single ListModified. The returned object turns
 * the event off when created, and when disposed it turns the event back on and raises it once, so
 * it suits a using block.
 */
using System;
using ZENRIVAN.Common.Collections;

namespace ZENRIVAN.Common.Extensions
{
	public static class ObservableListExtensions
	{
		private class ObservableListBatchOperation<T> : IDisposable
		{
			private readonly ObservableList<T> _observableList;

			public ObservableListBatchOperation(ObservableList<T> observableList)
			{
				_observableList = observableList;
				_observableList.ListModifiedEventEnabled = false;
			}

			public void Dispose()
			{
				_observableList.ListModifiedEventEnabled = true;
				_observableList.OnListModified();
			}
		}

		public static IDisposable BatchOperation<T>(this ObservableList<T> list)
		{
			return new ObservableListBatchOperation<T>(list);
		}
	}
}
