using System;
using Act.Framework;

namespace act.web.api.models.SupplementalFiles
{
    /// <summary>A layout file of a record type: its name, whether it is the type's preferred one, and when it was last edited.</summary>
    public class Layout
    {
        public Layout(RecordType entity, string layout, bool isPreference, DateTime lastEdit)
        {
            Entity = entity;
            Name = layout;
            IsPreference = isPreference;
            LastEdit = lastEdit;
        }

        public RecordType Entity { get; set; }

        public string Name { get; set; }

        public bool IsPreference { get; set; }

        public DateTime LastEdit { get; set; }
    }
}
