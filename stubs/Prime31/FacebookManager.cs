// Stands in for Prime31's FacebookManager: the plugin's events, raised by the other stand-ins.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class FacebookManager
	{
		public static Action<P31Error> loginFailedEvent;
		public static Action sessionOpenedEvent;
		public static Action<string> dialogCompletedWithUrlEvent;
		public static Action<P31Error> dialogFailedEvent;
		public static Action<P31Error> reauthorizationFailedEvent;
		public static Action reauthorizationSucceededEvent;
		public static Action<P31Error> shareDialogFailedEvent;
		public static Action<Dictionary<string, object>> shareDialogSucceededEvent;
	}
}
