/*
 * Delivery formats: seven-bit, which is the zero default, or international.
 */
namespace UT.System.Net.Mail {
	public enum SmtpDeliveryFormat : int {
		SevenBit = 0,
		International = 1,
	}
}
