namespace act.web.api.Security
{
	/// <summary>
	/// The numeric codes sent in the Errors array of a 403 answer (ForbiddenException.Model).
	/// </summary>
	public enum ExceptionCode
	{
		ForbiddenIncompatibility = 1,
		ForbiddenSubscriptionRequired = 2,
		ForbiddenUserAccessNotAllowed = 3
	}
}
