using System;
using System.IO;
using System.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace act.web.api.Tests
{
    /// <summary>
    /// Copies stubs/install into a run folder of its own and points the registry at it, as the
    /// start script does for the site.
    /// </summary>
    public static class Install
    {
        static readonly Lazy<string> path = new Lazy<string>(() =>
        {
            var repository = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(repository.FullName, "stubs", "install")))
                repository = repository.Parent;

            var run = Path.Combine(Path.GetTempPath(), "act.web.api.Tests", Guid.NewGuid().ToString("N"));
            var install = Path.Combine(run, "install");
            var source = Path.Combine(repository.FullName, "stubs", "install");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(install, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            var key = Path.Combine(run, "registry", "LocalMachine", "software", "act", "install");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), string.Format("<values><value name=\"InstallPath\" type=\"string\">{0}</value></values>", install));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(run, "registry"));

            // The data folder (ActDataFolder is empty: the working folder), as the start script
            // runs the site in run/data.
            Directory.CreateDirectory(Path.Combine(run, "data", "Backup"));
            Directory.CreateDirectory(Path.Combine(run, "data", "Databases"));
            Directory.SetCurrentDirectory(Path.Combine(run, "data"));
            // The uploads' temporary folder, made ready as the host's setup does: the site gives a new
            // folder a Windows access rule, which this platform does not have.
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "act.web.api"));
            return install;
        });

        public static string Folder => path.Value;

        static object ownSettings;

        /// <summary>
        /// Under Mono, System.Web takes the configuration over when it is used outside a web host
        /// (HttpUtility, HostingEnvironment), after which the test assembly's appSettings,
        /// sections and connection strings read as null: put the test assembly's configuration
        /// back. The site calls this before each request.
        /// </summary>
        public static void KeepTheApplicationSettings()
        {
            var system = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (ownSettings == null)
            {
                ownSettings = system.GetValue(null);
                System.Web.HttpUtility.ParseQueryString(string.Empty);
                _ = System.Web.Hosting.HostingEnvironment.IsHosted;
            }
            system.SetValue(null, ownSettings);
        }
    }
}
