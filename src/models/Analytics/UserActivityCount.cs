using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The activities of one type scheduled for a user in the period, and how many are cleared.</summary>
    public class UserActivityCount
    {
        public Guid UserID { get; set; }

        public string UserName { get; set; }

        public int ActivityTypeID { get; set; }

        public string ActivityTypeName { get; set; }

        public int Count { get; set; }

        public int ClearedCount { get; set; }
    }
}
