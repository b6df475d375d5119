namespace act.web.api.Internal.Enums
{
    /// <summary>How long a timestamped file name stays the same: Unique gives a new name each time.</summary>
    public enum FileNameSpan
    {
        Unique
    }
}
