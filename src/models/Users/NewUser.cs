namespace act.web.api.models.Users
{
    /// <summary>A new user with a new contact, named by its full name and, if given, its name parts.</summary>
    public class NewUser : ConvertContact
    {
        public string FullName { get; set; }

        public string NamePrefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string NameSuffix { get; set; }

        public string Salutation { get; set; }
    }
}
