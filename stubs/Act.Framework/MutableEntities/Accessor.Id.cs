// Stand-in for the CRM engine's accessor, continued: its id, which the site reads both as the public member guid and, by reflection, as the non-public field guid.
using System;

namespace Act.Framework.MutableEntities
{
    public partial class Accessor : AccessorRecord
    {
        public new Guid guid
        {
            get => base.guid;
            private set => base.guid = value;
        }
    }
}
