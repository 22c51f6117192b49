/*
 * Callback signature for a completed asynchronous send, receiving the sender and the completion
 * arguments.
 */
using System.ComponentModel;

namespace UT.System.Net.Mail {
	public delegate void SendCompletedEventHandler(object sender,AsyncCompletedEventArgs e);
}
