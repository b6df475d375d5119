// Small replacement of Swashbuckle.Core 5, written for this project: reads the compiler's XML
// documentation file to give operations their summary and parameters their description.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Swashbuckle.Swagger
{
    internal class XmlComments
    {
        private readonly Dictionary<string, XElement> members = new Dictionary<string, XElement>(StringComparer.Ordinal);

        /// <summary>Loads the files that exist (a path is also tried with '\' read as the local separator); missing files document nothing.</summary>
        internal XmlComments(IEnumerable<string> paths)
        {
            foreach (var given in paths)
            {
                var path = given == null || File.Exists(given) ? given : given.Replace('\\', Path.DirectorySeparatorChar);
                if (path == null || !File.Exists(path))
                    continue;
                foreach (var member in XDocument.Load(path).Descendants("member"))
                {
                    var name = (string)member.Attribute("name");
                    if (name != null)
                        members[name] = member;
                }
            }
        }

        internal string Summary(MethodInfo method) => Text(Member(method)?.Element("summary"));

        internal string ParameterDescription(MethodInfo method, string parameterName) =>
            Text(Member(method)?.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == parameterName));

        private XElement Member(MethodInfo method)
        {
            if (method == null || members.Count == 0)
                return null;
            var parameters = method.GetParameters();
            var id = "M:" + TypeName(method.DeclaringType) + "." + method.Name +
                (parameters.Length == 0 ? "" : "(" + string.Join(",", parameters.Select(p => TypeName(p.ParameterType))) + ")");
            members.TryGetValue(id, out var member);
            return member;
        }

        // The documentation-id spelling of a type: generic arguments in braces, nested types after a dot.
        private static string TypeName(Type type)
        {
            if (type.IsByRef)
                return TypeName(type.GetElementType()) + "@";
            if (type.IsArray)
                return TypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            if (type.IsGenericParameter)
                return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;

            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            var prefix = type.IsNested ? TypeName(type.DeclaringType) : type.Namespace;
            name = string.IsNullOrEmpty(prefix) ? name : prefix + "." + name;
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                name += "{" + string.Join(",", type.GetGenericArguments().Select(TypeName)) + "}";
            else if (type.IsGenericTypeDefinition && tick >= 0)
                name += type.Name.Substring(tick);
            return name;
        }

        private static string Text(XElement element)
        {
            if (element == null)
                return null;
            element = new XElement(element); // a copy: the loaded file stays as read
            // <see cref="T:Name"/> reads as its last name segment; whitespace is collapsed.
            foreach (var see in element.Descendants().Where(e => e.Name == "see" || e.Name == "seealso").ToList())
            {
                var cref = (string)see.Attribute("cref") ?? (string)see.Attribute("langword") ?? "";
                see.ReplaceWith(cref.Substring(cref.LastIndexOfAny(new[] { ':', '.' }) + 1));
            }
            var text = Regex.Replace(element.Value, @"\s+", " ").Trim();
            return text.Length == 0 ? null : text;
        }
    }
}
