namespace act.web.api.models.Utilities
{
    /// <summary>
    /// The versions of the API and of the engine it runs on, the last update applied, and the
    /// culture the request runs under.
    /// </summary>
    public class SystemInfo
    {
        public string ApiVersion { get; set; }

        public string SdkVersion { get; set; }

        public int Update { get; set; }

        public Culture Culture { get; set; }
    }
}
