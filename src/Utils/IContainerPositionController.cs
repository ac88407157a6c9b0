/*
 * Contract for an item that reports and changes its container position.
 */
namespace ZENRIVAN.Common.Utils
{
	public interface IContainerPositionController
	{
		int Index { get; }
		bool IsLast { get; }
		bool IsFirst { get; }

		void ChangeIndex(int newIndex);
		void Remove();
	}
}
