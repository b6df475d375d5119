// Stand-in for the CRM engine's field groups: saving a group adds its fields (columns "<name>_<part>") to the record type.
using System;
using System.Linq;

namespace Act.Framework.Database
{
    public partial class TemplateManager
    {
        readonly ActFramework framework;

        internal TemplateManager(ActFramework framework)
        {
            this.framework = framework;
        }

        public void Save(FieldTemplate template)
        {
            foreach (var part in template.Parts)
            {
                var field = new FieldDescriptor(template.Name + " " + part.Display, template.RecordType, part.Type, template.Name + "_" + part.Column)
                {
                    Template = template.Name,
                    TemplateKind = template.Kind,
                    IsVirtual = true
                };
                framework.Fields.Save(field);
            }
        }

        /// <summary>The fields of a group are in the schema as soon as it is saved; nothing to reload.</summary>
        public void RefreshSchema(bool full)
        {
        }

        public bool HasAddress(string name, RecordType recordType)
            => framework.Fields.GetFields(recordType).Any(f => f.TemplateKind == "Address" && string.Equals(f.Template, name, StringComparison.OrdinalIgnoreCase));

        public AddressTemplateCollection GetAddressTemplates(RecordType recordType)
            => new AddressTemplateCollection(framework.Fields.GetFields(recordType).Where(f => f.TemplateKind == "Address")
                .Select(f => f.Template).Distinct(StringComparer.OrdinalIgnoreCase).Select(n => new AddressTemplate(n, recordType)));

        /// <summary>Removes every field of the group.</summary>
        public void Delete(FieldTemplate template)
        {
            foreach (var field in framework.Fields.GetFields(template.RecordType).Where(f => f.TemplateKind == template.Kind && string.Equals(f.Template, template.Name, StringComparison.OrdinalIgnoreCase)))
                framework.Fields.Delete(field);
        }
    }
}
