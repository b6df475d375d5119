// Stand-in for the CRM engine's precision of a decimal field: the digits after the point.
namespace Act.Framework.Database
{
    public partial class DecimalPrecisionAttribute
    {
        public DecimalPrecisionAttribute(int integerDigits, int scale)
        {
            Scale = scale;
        }

        public int Scale { get; }
    }
}
