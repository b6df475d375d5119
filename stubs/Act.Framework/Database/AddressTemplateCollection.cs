// Stand-in for the CRM engine's address groups of a record type.
using System.Collections.Generic;

namespace Act.Framework.Database
{
    public partial class AddressTemplateCollection
    {
        readonly List<AddressTemplate> templates;

        internal AddressTemplateCollection(IEnumerable<AddressTemplate> templates)
        {
            this.templates = new List<AddressTemplate>(templates);
        }

        public int Count => templates.Count;

        public AddressTemplate this[int index] => templates[index];
    }
}
