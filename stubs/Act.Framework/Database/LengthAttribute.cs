// Stand-in for the CRM engine's length of a field.
namespace Act.Framework.Database
{
    public partial class LengthAttribute
    {
        public LengthAttribute(int length)
        {
            Length = length;
        }

        public int Length { get; }
    }
}
