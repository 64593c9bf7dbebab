/*
 * Event arguments that carry the dragged object, set once in the constructor and exposed
 * read-only.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
    public class StartedDraggingEventArgs : EventArgs
    {
        private object _item;

        public object DraggingItem
        {
            get { return this._item; }
        }

        public StartedDraggingEventArgs(object item)
        {
            _item = item;
        }
    }
}
