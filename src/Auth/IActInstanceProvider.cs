namespace act.web.api.Auth
{
    /// <summary>
    /// Hands out the cached connection of a server alias and database.
    /// </summary>
    public interface IActInstanceProvider
    {
        ActInstance GetInstance(string server, string database);
    }
}
