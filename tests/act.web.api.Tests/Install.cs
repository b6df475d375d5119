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
            return install;
        });

        public static string Folder => path.Value;
    }
}
