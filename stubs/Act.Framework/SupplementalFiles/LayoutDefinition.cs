// Stand-in for the CRM engine's layout definition: a layout file under the install folder's Layouts/<record type> folder.
using System;
using System.IO;

namespace Act.Framework.SupplementalFiles
{
    public partial class LayoutDefinition
    {
        internal LayoutDefinition(RecordType entity, FileInfo file, bool isPreference)
        {
            Entity = entity;
            Layout = file.Name;
            LastEdit = file.LastWriteTime;
            IsPreference = isPreference;
        }

        public RecordType Entity { get; }

        /// <summary>The layout's file name.</summary>
        public string Layout { get; }

        /// <summary>Whether this is the layout the record type opens with: its most recently edited one.</summary>
        public bool IsPreference { get; }

        public DateTime LastEdit { get; }
    }
}
