// Stand-in for the CRM engine's note type: the kinds a note can be.
namespace Act.Framework.Notes
{
    public partial class NoteType
    {
        internal NoteType(int id, string name)
        {
            NoteTypeId = id;
            Name = name;
        }

        public int NoteTypeId { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
