// Small working replacement of the engine SDK's model type builder: makes at run time a class with one property per (name, type) pair.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Act.SDK.Mapping.ModelBinders
{
    public class ModelTypeBuilder
    {
        static readonly ConcurrentDictionary<string, Type> built = new ConcurrentDictionary<string, Type>();
        static readonly Lazy<ModuleBuilder> module = new Lazy<ModuleBuilder>(() =>
            AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Act.SDK.Mapping.ModelTypes"), AssemblyBuilderAccess.Run).DefineDynamicModule("Act.SDK.Mapping.ModelTypes"));
        static int count;

        readonly string className;

        public ModelTypeBuilder(string className)
        {
            this.className = FieldDescriptorPatch.PatchDisplayName(className);
        }

        public object CreateObject(Tuple<string, Type>[] properties)
        {
            var patched = properties.Select(p => Tuple.Create(FieldDescriptorPatch.PatchDisplayName(p.Item1), p.Item2))
                .GroupBy(p => p.Item1).Select(g => g.First()).ToArray();
            var key = className + "|" + string.Join("|", patched.Select(p => p.Item1 + ":" + p.Item2.AssemblyQualifiedName));
            return Activator.CreateInstance(built.GetOrAdd(key, k => Build(patched)));
        }

        Type Build(Tuple<string, Type>[] properties)
        {
            lock (module)
            {
                var name = className + (System.Threading.Interlocked.Increment(ref count) == 1 ? "" : "_" + count);
                var type = module.Value.DefineType(name, TypeAttributes.Public | TypeAttributes.Class);
                foreach (var property in properties)
                {
                    var field = type.DefineField("_" + property.Item1, property.Item2, FieldAttributes.Private);
                    var builder = type.DefineProperty(property.Item1, PropertyAttributes.None, property.Item2, null);
                    const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

                    var getter = type.DefineMethod("get_" + property.Item1, accessor, property.Item2, Type.EmptyTypes);
                    var il = getter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    il.Emit(OpCodes.Ret);
                    builder.SetGetMethod(getter);

                    var setter = type.DefineMethod("set_" + property.Item1, accessor, null, new[] { property.Item2 });
                    il = setter.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Stfld, field);
                    il.Emit(OpCodes.Ret);
                    builder.SetSetMethod(setter);
                }
                return type.CreateTypeInfo().AsType();
            }
        }
    }
}
