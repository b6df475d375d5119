// Stand-in for the CRM engine's note manager: notes are rows of the NOTE table.
namespace Act.Framework.Notes
{
    public partial class NoteManager : Entities.EntityManager
    {
        internal NoteManager(ActFramework framework) : base(framework, RecordType.Note, "NOTE") { }
    }
}
