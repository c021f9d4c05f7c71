/*
 * Receives an exception together with a string describing its context.
 */
using System;

namespace MobileClientLayer.Callbacks
{
	public interface IHandleExceptionCallback
	{
		void HandleException(Exception ex, string context);
	}
}
