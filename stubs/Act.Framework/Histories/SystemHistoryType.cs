// Stand-in for the CRM engine's built-in history types: the type numbers the engine itself uses.
namespace Act.Framework.Histories
{
    public enum SystemHistoryType
    {
        /// <summary>A document: a history that holds an attached file.</summary>
        Attachment = -1
    }
}
