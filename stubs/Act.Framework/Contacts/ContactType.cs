// Stand-in for the CRM engine's contact kinds: a plain contact, or the contact record of a user.
namespace Act.Framework.Contacts
{
    public enum ContactType
    {
        Text,
        User
    }
}
