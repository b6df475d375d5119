// Stand-in for the CRM engine's role, continued: the features (permissions) the role holds, as the seed data's roles list them.
using System;
using System.Collections;
using System.Linq;
using Act.Framework.Features;

namespace Act.Framework.Users
{
    public partial class Role
    {
        internal Store.SeedData Seed { get; set; }

        /// <summary>A fresh enumerator over the role's features.</summary>
        public IEnumerator Permissions =>
            (Seed?.Roles.FirstOrDefault(r => string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase))?.Features ?? Enumerable.Empty<Guid>().ToList())
                .Select(id => new Feature(id) { Seed = Seed })
                .ToList()
                .GetEnumerator();

        internal bool Holds(Guid featureId) => Seed?.Roles.Any(r => string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase) && r.Features.Contains(featureId)) == true;
    }
}
