// Stand-in for the CRM engine's session: its supplemental file manager.
using Act.Framework.SupplementalFiles;

namespace Act.Framework
{
    public partial class ActFramework
    {
        SupplementalFileManager supplementalFileManager;

        public SupplementalFileManager SupplementalFileManager => supplementalFileManager ?? (supplementalFileManager = new SupplementalFileManager(this));
    }
}
