using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Threading;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.Auth
{
    /// <summary>
    /// Base for a user's framework session. The Mutex guards Begin/EndUserSession.
    /// </summary>
    public abstract class ActUserInstance : IDisposable
    {
        public static readonly int TimeoutInMilliseconds;
        public static readonly int AuthTimeoutInMilliseconds;

        protected Mutex userSession;

        /// <summary>
        /// Read once per AppDomain. A missing or non-positive value means 90000 ms (90 s).
        /// </summary>
        static ActUserInstance()
        {
            AuthTimeoutInMilliseconds = Convert.ToInt32(ConfigurationManager.AppSettings["AuthTimeoutInMilliseconds"]);
            if (AuthTimeoutInMilliseconds < 1)
            {
                AuthTimeoutInMilliseconds = 90000;
            }

            TimeoutInMilliseconds = Convert.ToInt32(ConfigurationManager.AppSettings["TimeoutInMilliseconds"]);
            if (TimeoutInMilliseconds < 1)
            {
                TimeoutInMilliseconds = 90000;
            }
        }

        /// <summary>
        /// Dispose(false) releases nothing, so the mutex is closed only by an explicit Dispose.
        /// </summary>
        ~ActUserInstance()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                userSession?.Close();
                // Cleared so a repeated Dispose does not close the mutex twice.
                userSession = null;
            }
        }

        public abstract void BeginUserSession(int timeout);

        public abstract void EndUserSession();

        public abstract void LogOn(AuthenticationMechanisms mechanism, string password, string tier, bool isElevated, INeededMapProvider neededMaps);

        /// <summary>
        /// The reference to the ACT business framework for the user.
        /// </summary>
        public virtual ActFramework Framework { get; protected set; }

        public virtual Guid ID { get; protected set; }

        /// <summary>
        /// The in-memory cache of mappers loaded for the user.
        /// </summary>
        public virtual ReadOnlyDictionary<Type, Mapper> Mappers { get; set; }

        /// <summary>
        /// The ACT user making the connection
        /// </summary>
        public virtual string Username { get; protected set; }

        /// <summary>
        /// Requested connection
        /// </summary>
        public virtual string Server { get; protected set; }
        /// <summary>
        /// Requested connection
        /// </summary>
        public virtual string Database { get; protected set; }
        /// <summary>
        ///  The date of the logon for cache invalidation
        /// </summary>
        public virtual DateTime LogOnDate { get; set; }
    }
}
