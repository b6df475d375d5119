namespace act.web.api.models.Utilities
{
    /// <summary>
    /// The size of a paged list: Count entries in all, over Pages pages of the requested $top.
    /// The list's service fills it; the controller sends both as response headers.
    /// </summary>
    public class Pagination
    {
        public int Count { get; set; }

        public int Pages { get; set; }
    }
}
