namespace act.web.api.models.Utilities
{
    /// <summary>The registration of the installation: its serial number, kind and user count.</summary>
    public class LicenseInfo
    {
        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public uint UserLicenses { get; set; }
    }
}
