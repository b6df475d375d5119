// Stand-in for the CRM engine's contact, continued: its e-mail address when it is a well-formed one.
using System.Net.Mail;

namespace Act.Framework.Contacts
{
    public partial class Contact
    {
        /// <summary>The contact's e-mail address, or null when it has none or it is not well formed.</summary>
        public string ValidEmailAddress
        {
            get
            {
                var email = (Row["EMAIL"] as string)?.Trim();
                if (string.IsNullOrEmpty(email))
                    return null;
                try
                {
                    return new MailAddress(email).Address == email ? email : null;
                }
                catch (System.FormatException)
                {
                    return null;
                }
            }
        }
    }
}
