// Stand-in for the CRM engine's activity accessor: a user whose calendar holds activities (Key is the user's id).
using System;

namespace Act.Framework.ActivityAccessors
{
    public partial class ActivityAccessor
    {
        internal ActivityAccessor(Guid key, string name)
        {
            Key = key;
            Name = name;
        }

        public Guid Key { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
