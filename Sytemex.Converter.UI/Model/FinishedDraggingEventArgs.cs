/*
 * Event data carrying the object that a finished drag operation refers to as its "after" item.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
	public class FinishedDraggingEventArgs : EventArgs
	{
		private readonly object _afterItem;
		
		public object AfterItem
		{
			get { return _afterItem; }
		}

		public FinishedDraggingEventArgs(object afterItem)
		{
			_afterItem = afterItem;
		}
	}
}
