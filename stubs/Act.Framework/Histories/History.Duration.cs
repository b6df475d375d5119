// Stand-in for the CRM engine's history, continued: how long the recorded activity took.
using System;

namespace Act.Framework.Histories
{
    public partial class History
    {
        public TimeSpan Duration => EndTime - StartTime;
    }
}
