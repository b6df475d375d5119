// Stand-in for the CRM engine's supplemental file manager: attachments under the database's data root and layouts under the install folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Act.Framework.SupplementalFiles
{
    public partial class SupplementalFileManager
    {
        readonly ActFramework framework;

        internal SupplementalFileManager(ActFramework framework)
        {
            this.framework = framework;
        }

        string AttachmentsFolder => Path.Combine(framework.ActDatabase.GetDataRootPath(), "attachments");

        static string LayoutsFolder => Path.Combine(Store.Database.InstallPath ?? ".", "Layouts");

        /// <summary>Keeps a copy of the file in the attachments folder, under the file's own name.</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string path, string displayName)
        {
            if (path == null || !File.Exists(path))
                return null;
            Directory.CreateDirectory(AttachmentsFolder);
            var fileName = Path.Combine(AttachmentsFolder, Path.GetFileName(path));
            File.Copy(path, fileName, true);
            return new Attachment(mate, fileName, displayName ?? Path.GetFileName(path));
        }

        /// <summary>Attaches the file to the activity, history or note with this id.</summary>
        public void AddAttachment(Attachment attachment, Guid id)
        {
            if (attachment == null)
                return;
            lock (framework.Store.Sync)
            {
                var row = Owner(attachment.Mate, id);
                if (row == null)
                    return;
                attachment.OwnerID = id;
                row["ATTACHMENT"] = attachment;
            }
        }

        // Found by the site by its name: detaches the file from its record and deletes it.
        void DeleteAttachment(Attachment attachment)
        {
            if (attachment == null)
                throw new ArgumentNullException(nameof(attachment));
            lock (framework.Store.Sync)
            {
                var row = Owner(attachment.Mate, attachment.OwnerID);
                if (row != null && row["ATTACHMENT"] == attachment)
                    row["ATTACHMENT"] = null;
            }
            if (File.Exists(attachment.FileName))
                File.Delete(attachment.FileName);
        }

        Store.Row Owner(AttachmentMate mate, Guid id)
        {
            var table = mate == AttachmentMate.Activity ? "ACTIVITY" : mate == AttachmentMate.Note ? "NOTE" : "HISTORY";
            return framework.Store.Table(table).Get(id);
        }

        /// <summary>The layout file of this name, open for reading; null when there is none.</summary>
        public FileStream GetLayout(string filename)
        {
            var file = LayoutFiles().Select(f => f.Item2).FirstOrDefault(f => string.Equals(f.Name, filename, StringComparison.OrdinalIgnoreCase));
            return file == null ? null : new FileStream(file.FullName, FileMode.Open, FileAccess.Read);
        }

        public IEnumerable<LayoutDefinition> GetLayoutDefinitions()
        {
            return LayoutFiles().GroupBy(f => f.Item1).SelectMany(g =>
            {
                var latest = g.Max(f => f.Item2.LastWriteTime);
                return g.Select(f => new LayoutDefinition(f.Item1, f.Item2, f.Item2.LastWriteTime == latest));
            }).ToList();
        }

        static IEnumerable<Tuple<RecordType, FileInfo>> LayoutFiles()
        {
            if (!Directory.Exists(LayoutsFolder))
                return new Tuple<RecordType, FileInfo>[0];
            return new DirectoryInfo(LayoutsFolder).GetDirectories()
                .Where(d => Enum.TryParse(d.Name, true, out RecordType _))
                .SelectMany(d => d.GetFiles().Select(f => Tuple.Create((RecordType)Enum.Parse(typeof(RecordType), d.Name, true), f)))
                .OrderBy(f => f.Item2.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
