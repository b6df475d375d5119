namespace act.web.api.models.ActivityWithContacts
{
    /// <summary>A contact to create for a task, and whether it is invited.</summary>
    public class ActivityNewEmbeddedContact : Contacts.Contact
    {
        public bool IsInvited { get; set; }
    }
}
