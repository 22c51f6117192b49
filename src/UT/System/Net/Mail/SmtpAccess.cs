/*
 * Levels of SMTP access, from none up to connecting to unrestricted ports.
 */
namespace UT.System.Net.Mail {
	public enum SmtpAccess : int {
		None = 0,
		Connect = 1,
		ConnectToUnrestrictedPort = 2,
	}
}
