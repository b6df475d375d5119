using Act.Framework;
using act.web.api.models.WebHooks;
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;
using System.Security;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the WebhooksService contract.
	/// </summary>
	public interface IWebhooksService
	{
		/// <summary>
		/// Gets the specified webhook.
		/// </summary>
		/// <param name="id">The webhook identifier.</param>
		/// <param name="userId">The active Act! user identifier.</param>
		/// <returns><see cref="RegistrationViewModel"/>.</returns>
		RegistrationViewModel Get(Guid id, Guid userId);

		/// <summary>
		/// Gets all webhooks for the specified user.
		/// </summary>
		/// <param name="userId">The Act! user identifier.</param>
		/// <param name="options">OData query options.</param>
		/// <returns><see cref="IQueryable"/>.</returns>
		IQueryable Get(Guid userId, ODataQueryOptions<RegistrationViewModel> options);

		/// <summary>
		/// Creates the specified webhook.
		/// </summary>
		/// <remarks>
		/// The parameters <paramref name="server"/> and <paramref name="database"/> are components of the ActFramework.
		/// Making these available allows additional scenarios, such as when the Web API is not hosted by CRM server.
		/// For example, during development or remote connections.
		/// </remarks>
		/// <param name="userID">The active Act! user identifier.</param>
		/// <param name="server">The full server name.</param>
		/// <param name="database">The database name.</param>
		/// <param name="name">The name of the user.</param>
		/// <param name="url">The url used for processing, such as http://localhost:8423/Webhooks/act.web.api.</param>
		/// <param name="authority">The authority token.</param>
		/// <param name="token">The API token.</param>
		/// <param name="webhook">The webhook requested to be named.</param>
		/// <returns><see cref="RegistrationViewModel"/>.</returns>
		RegistrationViewModel Create(Guid userID, string server, string database, string name, string url, string authority,
			SecureString token, WebhookRequest webhook);

		/// <summary>
		/// Updates the specified webhook.
		/// </summary>
		/// <remarks>
		/// The parameters <paramref name="server"/> and <paramref name="database"/> are components of the ActFramework.
		/// Making these available allows additional scenarios, such as when the Web API is not hosted by CRM server.
		/// For example, during development or remote connections.
		/// </remarks>
		/// <param name="id">The webhook identifier.</param>
		/// <param name="userID">The active Act! user identifier.</param>
		/// <param name="server">The full server name.</param>
		/// <param name="database">The database name.</param>
		/// <param name="name">The name of the user.</param>
		/// <param name="url">The url used for processing, such as http://localhost:8423/Webhooks/act.web.api.</param>
		/// <param name="authority">The authority token.</param>
		/// <param name="token">The API token.</param>
		/// <param name="webhook">The webhook requested to be named.</param>
		/// <param name="partial">if set to <c>true</c> [partial].</param>
		/// <returns><see cref="RegistrationViewModel"/>.</returns>
		RegistrationViewModel Update(Guid id, Guid userID, string server, string database, string name, string url, string authority, SecureString token,
			WebhookRequest webhook, bool partial = false);

		/// <summary>
		/// Suspends the specified webhook.
		/// </summary>
		/// <param name="id">The webhook identifier.</param>
		/// <param name="userID">The active Act! user identifier.</param>
		/// <returns><c>true</c> if webhook suspended, <c>false</c> otherwise.</returns>
		bool? Suspend(Guid id, Guid userID);

		/// <summary>
		/// Continues the specified webhook.
		/// </summary>
		/// <param name="id">The webhook identifier.</param>
		/// <param name="userID">The active Act! user identifier.</param>
		/// <returns><c>true</c> if webhook continued, <c>false</c> otherwise.</returns>
		bool? Continue(Guid id, Guid userID);

		/// <summary>
		/// Deletes the specified webhook.
		/// </summary>
		/// <param name="id">The webhook identifier.</param>
		/// <param name="userId">The active Act! user identifier.</param>
		/// <returns><c>true</c> if webhook deleted, <c>false</c> otherwise.</returns>
		bool? Delete(Guid id, Guid userId);

		/// <summary>
		/// Resets all webhooks for the specified user.
		/// </summary>
		/// <param name="userID">The active Act! user identifier.</param>
		/// <param name="server">The full server name.</param>
		/// <param name="database">The database name.</param>
		/// <param name="name">The name of the user.</param>
		/// <param name="authority">The authority token.</param>
		/// <param name="token">The API token.</param>
		/// <returns>Collection of <see cref="RegistrationViewModel"/>.</returns>
		IQueryable ResetToken(Guid userID, string server, string database, string name, string authority, SecureString token);
	}
}
