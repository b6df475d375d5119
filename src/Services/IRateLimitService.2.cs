using act.web.api.Models;

namespace act.web.api.Services
{
    /// <summary>
    /// Interface that defines the RateLimitService contract.
    /// </summary>
    public interface IRateLimitService
    {
        /// <summary>
        /// Gets a value indicating whether the API is being rate limited.
        /// </summary>
        bool RateLimited { get; }

        /// <summary>
        /// Determines whether the API can process the request or whether to return a 429.
        /// </summary>
        ThrottleAPIResponse Authorize();
    }
}
