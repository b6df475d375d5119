using System.Collections.Generic;
using act.web.api.models.Users;

namespace act.web.api.models.Contacts
{
    /// <summary>
    /// Who may see a record: its access type and, when limited, the users and teams on its list.
    /// </summary>
    public class AccessLevel
    {
        public AccessTypes Type { get; set; }

        public List<Accessor> Accessors { get; set; } = new List<Accessor>();
    }
}
