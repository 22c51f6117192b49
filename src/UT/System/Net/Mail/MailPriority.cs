/*
 * Mail priority levels, where Normal is zero and so is the default.
 */
namespace UT.System.Net.Mail {
	public enum MailPriority : int {
		Normal = 0,
		Low = 1,
		High = 2,
	}
}
