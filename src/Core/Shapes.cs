/*
 * Looks up the members a bridge builds over, by name and parameter count or by exact parameter
 * type names. It also builds the Defaulted bridge, which keeps an old call shape by calling the
 * longer new method with fixed trailing arguments. GenericUp instead climbs the base types to
 * close a generic method over a given type argument. Lookups answer null when nothing matches, and
 * a null from an emitter is reported by the applier as not bridged.
 */
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Polyfill.Core
{
    // Finds the members the bridges build over.
    internal static class Shapes
    {
        internal static MethodDefinition Method(TypeDefinition type, string name, int count)
        {
            // Parameter types are not compared, so among overloads with equal counts the first in
            // the type's method list is taken. A null type gives null.
            return type?.Methods.FirstOrDefault(method => method.Name == name && method.Parameters.Count == count);
        }

        internal static MethodDefinition Getter(TypeDefinition type, string name)
        {
            return Method(type, "get_" + name, 0);
        }

        internal static TypeDefinition Nested(TypeDefinition type, string name)
        {
            // Nested types match on their simple Name.
            return type?.NestedTypes.FirstOrDefault(nested => nested.Name == name);
        }

        // The first instance generic method `name`<T>() going up from concrete, closed over argument.
        internal static MethodReference GenericUp(ModuleDefinition module, TypeDefinition concrete, string name,
                                                  TypeReference argument)
        {
            // Each base type is resolved through the module's resolver. The first match wins, so a
            // method on concrete hides one of the same name further up.
            for (var type = concrete; type != null; type = type.BaseType?.Resolve())
                foreach (var method in type.Methods)
                    if (method.Name == name && !method.IsStatic && method.GenericParameters.Count == 1
                        && method.Parameters.Count == 0)
                    {
                        var generic = new GenericInstanceMethod(module.ImportReference(method));
                        // Both the open method and the argument are imported into module because
                        // they may live in other assemblies. For example, TryCast<T> on a base
                        // class becomes TryCast<argument>.
                        generic.GenericArguments.Add(module.ImportReference(argument));
                        return generic;
                    }
            return null;
        }

        // The old shape of a method that gained trailing parameters: the leading ones are passed on and
        // each of values fills one of the rest.
        internal static Bridge Defaulted(string typeName, string method, string[] newTypes, object[] values,
                                         string because)
        {
            // Example: newTypes { System.Single, System.Boolean } with values { false } gives
            // oldTypes { System.Single }, so the bridge looks for and builds Get12HourTime with
            // one float parameter.
            var oldTypes = newTypes.Take(newTypes.Length - values.Length).ToArray();
            return new Bridge
            {
                Assembly = "Assembly-CSharp",
                DeclaringType = typeName,
                OldName = method,
                ParameterCount = oldTypes.Length,
                AllowOverload = true,
                ParameterTypes = oldTypes,
                Because = because,
                Emit = (module, type) =>
                {
                    // The new method must match newTypes exactly by full name, so the type strings
                    // must be written as Cecil prints them.
                    var into = type.Methods.FirstOrDefault(candidate => candidate.Name == method
                        && candidate.Parameters.Select(p => p.ParameterType.FullName).SequenceEqual(newTypes));
                    if (into == null) return null;

                    var definition = new MethodDefinition(method, MethodAttributes.Public | MethodAttributes.HideBySig
                        | (into.IsStatic ? MethodAttributes.Static : 0), module.ImportReference(into.ReturnType));
                    for (var i = 0; i < oldTypes.Length; i++)
                        definition.Parameters.Add(new ParameterDefinition(into.Parameters[i].Name,
                            ParameterAttributes.None, module.ImportReference(into.Parameters[i].ParameterType)));

                    var il = definition.Body.GetILProcessor();
                    // Only an instance target needs this on the stack.
                    if (!into.IsStatic) il.Emit(OpCodes.Ldarg_0);
                    foreach (var parameter in definition.Parameters) il.Emit(OpCodes.Ldarg, parameter);
                    // Every value is pushed as a 32-bit integer: false becomes 0 and true becomes
                    // 1.
                    foreach (var value in values) il.Emit(OpCodes.Ldc_I4, Convert.ToInt32(value));
                    il.Emit(into.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, into);
                    il.Emit(OpCodes.Ret);
                    return definition;
                }
            };
        }
    }
}
