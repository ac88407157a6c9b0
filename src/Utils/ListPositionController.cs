/*
 * Moves or removes one item inside a list shared with its owner. Position queries compare items
 * with object.Equals. Index is -1 once the item is gone, and IsFirst and IsLast throw on an empty
 * list.
 */
using System.Collections.Generic;

namespace ZENRIVAN.Common.Utils
{
    public class ListPositionController<TItem> : IContainerPositionController
    {
        private readonly List<TItem> _list;
        private readonly TItem _item;

        public int Index => _list.IndexOf(_item);

        public bool IsLast
        {
            get
            {
                return Equals(_list[_list.Count - 1], _item);
            }
        }

        public bool IsFirst => Equals(_list[0], _item);

        public ListPositionController(TItem item, List<TItem> list)
        {
            _item = item;
            _list = list;
        }

        public virtual void ChangeIndex(int newIndex)
        {
            // The new index counts positions after removal: in [a, b, c], moving a to 2 gives [b,
            // c, a].
            _list.Remove(_item);
            _list.Insert(newIndex, _item);
        }

        public virtual void Remove()
        {
            _list.Remove(_item);
        }
    }
}
