using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Runtime.CompilerServices;

namespace act.web.api.Webhooks.Schema
{
    public class WebhookContext : DbContext
    {
        public DbSet<Registration> Registrations { get; set; }

        public WebhookContext()
            : base("name=WebhooksDBConnectionString")
        {
            // EF never creates or migrates this database, so the Webhooks schema must already
            // exist.
            Database.SetInitializer<WebhookContext>(null);
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Copies each [DefaultValue] value into a "DefaultValueBinding" column annotation.
            // Columns without the attribute get null.
            var defaultValueConvention =
                new AttributeToColumnAnnotationConvention<DefaultValueAttribute, string>("DefaultValueBinding",
                    (p, attributes) => attributes.SingleOrDefault()?.Value.ToString());

            modelBuilder.Conventions.Add(defaultValueConvention);
        }
    }
}
