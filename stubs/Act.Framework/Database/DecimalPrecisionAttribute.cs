// Stand-in for the CRM engine's precision of a decimal field: digits before and after the point.
namespace Act.Framework.Database
{
    public partial class DecimalPrecisionAttribute
    {
        public DecimalPrecisionAttribute(int integerDigits, int scale)
        {
            IntegerDigits = integerDigits;
            Scale = scale;
        }

        public int IntegerDigits { get; }

        public int Scale { get; }
    }
}
