// Stand-in for the CRM engine's preference value: a preference's key path and its content.
namespace Act.Framework.Preferences
{
    public partial class Value
    {
        public Value(string keyPath, object content)
        {
            KeyPath = keyPath;
            Content = content;
        }

        public string KeyPath { get; }

        public object Content { get; }
    }
}
