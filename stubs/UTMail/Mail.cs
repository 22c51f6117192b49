// Stand-in for the UT Mail plug-in (UT.MailMessage, UT.Mail): composing a mail opens no mail app
// here; the mail is kept as a "mail" item (StandIn.Kept) for the host to print.
using System;
using System.Collections.Generic;
using StandIn;

namespace UT
{
    public class MailMessage : IDisposable
    {
        internal readonly List<string> To = new List<string>();
        internal bool IsHtml;

        public string Subject { get; set; }
        public string Body { get; set; }

        public MailMessage AddTo(string address)
        {
            To.Add(address);
            return this;
        }

        public MailMessage SetBodyHtml(bool isHtml)
        {
            IsHtml = isHtml;
            return this;
        }

        /// <summary>Nothing native is held here.</summary>
        public void Dispose()
        {
        }
    }

    public static class Mail
    {
        /// <summary>Keeps "To: ...\nSubject: ...\n\n" + body.</summary>
        public static void Compose(MailMessage message, string title)
        {
            Kept.Keep("mail", "To: " + string.Join(", ", message.To) + "\nSubject: " + message.Subject + "\n\n" + message.Body);
        }
    }
}
