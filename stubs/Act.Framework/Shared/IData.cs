// Stand-in for the CRM engine's data item: what the engine's record lists hold.
namespace Act.Shared.Collections
{
    public interface IData
    {
    }
}
