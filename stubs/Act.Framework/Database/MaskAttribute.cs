// Stand-in for the CRM engine's input mask of a text field.
namespace Act.Framework.Database
{
    public partial class MaskAttribute
    {
        public MaskAttribute(string mask)
        {
            Mask = mask;
        }

        public string Mask { get; }

        public override string ToString() => Mask;
    }
}
