namespace act.web.api.Services
{
	/// <summary>
	/// Defines how preferences are matched.
	/// </summary>
	public enum PreferenceLevel
	{
		/// <summary>
		/// Match is zero, so default(PreferenceLevel) is Match.
		/// </summary>
		Match = 0,
		MatchOnlyTopLevel = 1,
		MatchChildren = 2
	}
}
