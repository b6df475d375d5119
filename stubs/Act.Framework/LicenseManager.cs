// Stand-in for the CRM engine's licence manager: the registration facts of the installation, read from the install key of the registry.
using Microsoft.Win32;

namespace Act.Framework
{
    public partial class LicenseManager
    {
        /// <summary>The serial number the installation was registered with; empty when it was not registered.</summary>
        public string SerialNumber => Registry.LocalMachine.OpenSubKey(@"Software\Act\Install")?.GetValue("SerialNumber")?.ToString() ?? string.Empty;

        /// <summary>
        /// The user seats that the given serial numbers grant. This installation holds no licence,
        /// so no serial number grants any seat.
        /// </summary>
        public uint GetTotalUserCount(string[] serialNumbers) => 0;

        /// <summary>Whether the licence is a subscription; this installation holds no licence.</summary>
        public bool isTierSubscription() => false;
    }
}
