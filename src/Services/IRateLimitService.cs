/*
 * Authorize yields a ThrottleAPIResponse for the current request, and RateLimited exposes the
 * throttling state as a flag.
 */
using act.web.api.Models;

namespace act.web.api.Services
{
    public interface IRateLimitService
    {
        ThrottleAPIResponse Authorize();

        /// <summary>
        /// A value indicating if the user is whitelisted or if in fact their activity is throttled.
        /// </summary>
        bool RateLimited { get; }
    }
}
