// Small working replacement of the engine SDK's name patching: the property name a model uses for
// a field's alias or display name.
using System.Linq;

namespace Act.SDK.Mapping
{
    public static class FieldDescriptorPatch
    {
        /// <summary>
        /// Keeps letters, digits, underscores and spaces, and turns every other character into an
        /// underscore, so "Fax/Phone" becomes "Fax_Phone".
        /// </summary>
        public static string PatchAlias(this string alias)
            => alias == null ? null : new string(alias.Select(c => char.IsLetterOrDigit(c) || c == '_' || c == ' ' ? c : '_').ToArray());
    }
}
