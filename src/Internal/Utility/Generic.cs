using System.Collections.Generic;

namespace act.web.api.Internal.Utility
{
    /// <summary>
    /// Returns the first value that is neither null nor default(T), so for value types 0 or false
    /// is skipped. An empty list, or one holding only such values, gives default(T).
    /// </summary>
    public static class Generic
    {
        /// <summary>
        /// Given the values with at least one non-null, returns the first non-null 
        /// one with T not-default.
        /// </summary>
        /// <param name="isNullOrEmpty"></param>
        /// <param name="values"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T Coalesce<T>(bool isNullOrEmpty, IList<T> values)
        {
            foreach (var value in values)
            {
                if (value != null && !EqualityComparer<T>.Default.Equals(value, default(T)))
                {
                    return value;
                }
            }
            return default(T);
        }
    }
}
