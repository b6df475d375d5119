using System;
using System.Data.Entity.Core;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Results;
using Act.SDK.Mapping.Exceptions;
using act.web.api.OData;
using act.web.api.Security;
using log4net;

namespace act.web.api
{
	/// <summary>
	/// Turns framework exceptions into HTTP replies. The checks run in order and none of them stops
	/// the chain, so a later match overwrites a result set by an earlier one. For example, a
	/// wrapped exception whose message contains "target of an invocation" ends as 400 even after an
	/// earlier check chose 403. If nothing matches, context.Result stays unset and the exception is
	/// only logged.
	/// </summary>
	public class ActFrameworkExceptionHandler : IExceptionHandler
	{
		readonly ILog log;



		public ActFrameworkExceptionHandler(ILog logger)
		{
			this.log = logger;
		}

		public Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
		{
			bool exceptionHandled = false;

			if (context.Exception != null)
			{



				// These are exact type comparisons, so subclasses do not match here. The 'is'
				// checks below do accept derived types.
				if (context.Exception.GetType() == typeof(Microsoft.OData.ODataException) || context.Exception.GetType() == typeof(Act.Framework.Lookups.InvalidColumnException))
				{
					log.ErrorFormat("ODataException exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ODataErrorResult(context.Request) { Content = context.Exception.Message };
				}

				if (context.Exception.GetType() == typeof(ForbiddenDeleteException))
				{
					log.ErrorFormat("ForbiddenDeleteException exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.Forbidden, context.Exception.Message));
				}

				if (context.Exception is ForbiddenException)
				{
					log.ErrorFormat("ForbiddenException exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateResponse(System.Net.HttpStatusCode.Forbidden, ((ForbiddenException)context.Exception).Model, new JsonMediaTypeFormatter()));
				}

				if (context.Exception is Act.Framework.PermissionDeniedException)
				{
					log.ErrorFormat("ResponseMessageResult exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.Forbidden, context.Exception.Message));
				}

				if (context.Exception is Act.Framework.DuplicateEntityException)
				{
					log.ErrorFormat("DuplicateEntityException exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.Conflict, "Already exists", context.Exception));
				}


				// Looks only one level down for UnauthorizedAccessException. All three cases reply
				// 403, not 401.
				if (context.Exception is UnauthorizedAccessException || context.Exception?.InnerException is UnauthorizedAccessException || context.Exception?.GetType() == typeof(Act.Framework.InactiveUserException))
				{
					log.ErrorFormat("ResponseMessageResult exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.Forbidden, "Unauthorized", context.Exception));
				}

				if (context.Exception is EntityException)
				{
					if (context.Exception.InnerException != null)
					{
						log.ErrorFormat("EntityException exceptions: {0}", context.Exception.InnerException.Message);

						exceptionHandled = true;
						context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, context.Exception.InnerException.Message, context.Exception.InnerException));
					}
					else
					{
						log.ErrorFormat("EntityException exceptions: {0}", context.Exception.Message);
						exceptionHandled = true;
						context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, context.Exception.Message, context.Exception));
					}
				}

				if (context.Exception?.GetType() == typeof(ModelStateException))
				{
					log.ErrorFormat("ModelStateException exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, ((ModelStateException)context.Exception).ModelState));
				}
				else if (context.Exception.GetType().FullName.StartsWith("Act.Framework.MutableEntities.MutableEntity+FieldCollection+"))
				{
					log.ErrorFormat("Act.Framework.MutableEntities.MutableEntity+FieldCollection+ exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new StatusCodeResult(System.Net.HttpStatusCode.BadRequest, context.Request);
				}

				// Matches on message text alone, so an exception of any type that mentions this
				// connection-string name gets the webhook reply.
				if (context.Exception.Message.Contains("WebhooksDBConnectionString"))
				{
					log.ErrorFormat("WebhooksDBConnectionString exceptions: {0}", "Webhook service failure:  Make sure the 'Act! WebHook Messenger' service is started.  If it is, try cycling the service to reset the config files (this modifies the database, and both Act.Web.API and Webhooks service configuration files and their connection strings.");
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.InternalServerError, "Webhook service failure:  Make sure the 'Act! WebHook Messenger' service is started.  If it is, try cycling the service to reset the config files (this modifies the database, and both Act.Web.API and Webhooks service configuration files and their connection strings.", context.Exception));
				}

				// The type is looked up by name at run time. If the assembly or type cannot be
				// found, the result is null and this check is skipped. Only the short type name is
				// compared.
				var demoException = Type.GetType("Act.Framework.Database.DemoDataException, Act.Framework");
				if (demoException != null && context.Exception.GetType().Name == demoException.Name)
				{
					log.ErrorFormat("DemoData Exceptions: {0}", context.Exception.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, context.Exception.Message));
				}

				// Replies 400 with the inner exception's message instead of the wrapper's message.
				if (context.Exception.InnerException != null && context.Exception.Message.Contains("target of an invocation"))
				{
					log.ErrorFormat("Invocation Exceptions: {0}", context.Exception.InnerException.Message);
					exceptionHandled = true;
					context.Result = new ResponseMessageResult(context.Request.CreateErrorResponse(System.Net.HttpStatusCode.BadRequest, context.Exception.InnerException.Message, context.Exception.InnerException));
				}

				if (!exceptionHandled)
				{
					log.ErrorFormat("Unhandled exceptions: {0}", context.Exception.Message);
				}
			}

			return Task.Run(() => { }, cancellationToken);
		}


	}
}
