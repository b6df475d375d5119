using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.CustomEntities;
using Act.SDK.Mapping.ModelBinders;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection.Emit;

namespace act.web.api.Services
{
    /// <summary>
    /// Builds a runtime model type for one custom entity, plus an OData model containing only that
    /// type.
    /// </summary>
    public class CustomEntityManager
    {
        /// <summary>
        /// Creates a new instance of <see cref="CustomEntityManager"/>.
        /// </summary>
        public CustomEntityManager(string entityName, ActFramework framework)
        {
            DAL = framework.CustomEntities.GetSubEntityManager<CustomSubEntity>(entityName);

            // load all the listed custom entity descriptors
            var fieldDescriptors = DAL.GetCustomEntityFieldDescriptors().Where(d => defaultFieldDescriptors.All(d2 => d2 != d.ColumnName))
                .OrderBy(o => o.DisplayName).ToList();

            // The five audit columns are split from the other fields by exact, case-sensitive
            // column name. Each group is ordered by display name.
            var defaultCustomEntityDescriptors = DAL.GetCustomEntityFieldDescriptors().Where(d => defaultFieldDescriptors.Any(d2 => d2 == d.ColumnName))
                .OrderBy(o => o.DisplayName).ToList();

            Type = CreateType(entityName, fieldDescriptors, defaultCustomEntityDescriptors);

            // Same order as the field properties of the generated type: custom fields first, then
            // the audit columns.
            Descriptors = fieldDescriptors.Concat(defaultCustomEntityDescriptors);

            // Register the runtime generated class as model for OData!
            var builder = new Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder();
            // The leading "ID" property gives the convention builder a key for the generated type.
            builder.AddEntityType(Type);
            EdmModel = builder.GetEdmModel();
        }

        /// <summary>
        /// These column names must stay in step with the cases in OverrideDisplayName.
        /// </summary>
        private readonly string[] defaultFieldDescriptors = new string[]
        {
            "CREATEDATE", "EDITDATE", "EDITUSERNAME", "CREATEUSERNAME", "MANAGERUSERNAME"
        };

        /// <summary>
        /// Instantiates a generic list (the type of the list is the runtime version of <seealso cref="CustomSubEntity"/>.
        /// </summary>
        public IList CreateGenericList()
        {
            // The list is typed to the generated type, so its elements are exposed as that type
            // rather than as object.
            var type = typeof(List<>).MakeGenericType(Type);
            var instance = Activator.CreateInstance(type);
            return instance as IList ?? new List<object>();
        }

        /// <summary>
        /// Custom entity manager instance.
        /// </summary>
        public CustomEntityManager<CustomSubEntity> DAL { get; set; }

        /// <summary>
        /// List of descriptors.
        /// </summary>
        public IEnumerable<CustomEntityFieldDescriptor> Descriptors { get; set; }

        /// <summary>
        /// EDM model instance.
        /// </summary>
        public Microsoft.OData.Edm.IEdmModel EdmModel { get; set; }

        /// <summary>
        /// Creates a new type based on the provided field descriptors.
        /// </summary>
        private static Type CreateType(string className, IEnumerable<CustomEntityFieldDescriptor> fieldDescriptors,
            IEnumerable<CustomEntityFieldDescriptor> defaultFieldDescriptors)
        {
            var modelTypeBuilder = new ModelTypeBuilder(className);
            var parameters = new List<Tuple<string, Type>>()
            {
                new Tuple<string, Type>("ID", typeof(Guid)),
                new Tuple<string, Type>("Companies", typeof(IEnumerable<models.Companies.EmbeddedCompany>)),
                new Tuple<string, Type>("Contacts", typeof(IEnumerable<models.Contacts.EmbeddedContact>)),
                new Tuple<string, Type>("Groups", typeof(IEnumerable<models.Groups.EmbeddedGroup>)),
                new Tuple<string, Type>("Opportunities", typeof(IEnumerable<models.Opportunities.EmbeddedOpportunity>))
            };

            // generate all the required properties for the model
            parameters.InsertRange(1, fieldDescriptors.Select(field =>
                new Tuple<string, Type>(OverrideDisplayName(field.ColumnName, field.DisplayName), field.PropertyType)));
            // Resulting order: ID, the custom fields, Companies, Contacts, Groups and
            // Opportunities, then the audit columns. Custom fields are named by DisplayName, so
            // two fields with one display name give the same property name twice.
            parameters.InsertRange(parameters.Count, defaultFieldDescriptors.Select(field =>
                new Tuple<string, Type>(OverrideDisplayName(field.ColumnName, field.DisplayName), field.PropertyType)));

            // The builder returns an instance, and only its runtime type is kept.
            var typeObj = modelTypeBuilder.CreateObject(parameters.ToArray()).GetType();
            return typeObj;
        }

        /// <summary>
        /// Gives the five audit columns fixed property names. Every other column keeps its display
        /// name.
        /// </summary>
        private static string OverrideDisplayName(string columnName, string defaultName)
        {
            switch (columnName)
            {
                case "CREATEDATE":
                    return "Created";
                case "EDITDATE":
                    return "Edited";
                case "EDITUSERNAME":
                    return "EditedBy";
                case "CREATEUSERNAME":
                    return "RecordOwner";
                case "MANAGERUSERNAME":
                    return "RecordManager";
                default:
                    return defaultName;
            }
        }

        /// <summary>
        /// Runtime type of this <see cref="CustomEntityManager"/> instance.
        /// </summary>
        public Type Type { get; set; }
    }
}
