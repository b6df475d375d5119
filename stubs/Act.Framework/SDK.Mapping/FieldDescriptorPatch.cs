// Small working replacement of the engine SDK's name patching: the property name a model uses for a field's alias or display name.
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

        /// <summary>
        /// The property name a display name gives: every character other than a letter, digit or
        /// underscore becomes an underscore, so "Invoice Number" becomes "Invoice_Number".
        /// </summary>
        public static string PatchDisplayName(string displayName)
            => displayName == null ? null : new string(displayName.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
    }
}
