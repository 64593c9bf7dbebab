/*
 * Event data carrying a single read-only flag that reports the outcome of a conversion.
 */
using System;

namespace Sytemex.Converter.UI.Model
{
	public class ConvertedEventArgs : EventArgs
	{
		private readonly bool _convertedResult;

		public bool ConvertedResult
		{
			get { return _convertedResult; }
		}

		public ConvertedEventArgs(bool result)
		{
			_convertedResult = result;
		}
	}
}
