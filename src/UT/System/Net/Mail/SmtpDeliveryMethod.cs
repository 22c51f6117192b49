/*
 * Where mail goes: out over the network, or into a pickup directory.
 */
namespace UT.System.Net.Mail {
	public enum SmtpDeliveryMethod : int {
		Network = 0,
		SpecifiedPickupDirectory = 1,
		PickupDirectoryFromIis = 2,
	}
}
