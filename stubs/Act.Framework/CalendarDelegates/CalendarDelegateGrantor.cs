// Stand-in for the CRM engine's calendar grantor: a user whose calendar is worked on.
using System;
using Act.Framework.ActivityAccessors;

namespace Act.Framework.CalendarDelegates
{
    public partial class CalendarDelegateGrantor : ActivityAccessor
    {
        internal CalendarDelegateGrantor(Guid key, string name) : base(key, name) { }
    }
}
