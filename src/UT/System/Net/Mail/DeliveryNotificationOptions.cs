/*
 * Delivery notification options are bit flags that combine, so OnSuccess | OnFailure gives 3.
 */
using System;

namespace UT.System.Net.Mail {
	[Flags]
	public enum DeliveryNotificationOptions {
		None = 0,
		OnSuccess = 1,
		OnFailure = 2,
		Delay = 4,
		Never = 134217728
	}
}
