/*
 * Makes old members out of new ones on the same type. Forward copies the target's return and
 * parameter types into a method that loads this and every argument, then calls the target. The
 * rename helpers mark such a forward as an accessor and hang it on a property through AsProperty,
 * while Empty describes a bridge whose emitted body only returns. TypeIn names a type in an
 * assembly the module already refers to, without loading that assembly. The forward builders
 * answer null when their target cannot be found, which the bridge applier reports as not bridged.
 */
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Polyfill.Core
{
    // Builds old members as forwards to new ones, as property accessors, or as empty bodies.
    internal static class Forwards
    {
        // ns.name in the assembly the module already references, or null when it references none.
        internal static TypeReference TypeIn(ModuleDefinition module, string assembly, string ns, string name)
        {
            // The reference is matched by simple name and the first match wins; nothing is
            // resolved or loaded here.
            var scope = module.AssemblyReferences.FirstOrDefault(reference => reference.Name == assembly);
            return scope == null ? null : new TypeReference(ns, name, module, scope);
        }

        internal static MethodDefinition EmitForward(ModuleDefinition module, TypeDefinition type, string oldName,
                                                     string target)
        {
            return Forward(module, type, oldName, target, 0);
        }

        internal static MethodDefinition EmitForward1(ModuleDefinition module, TypeDefinition type, string oldName,
                                                      string target)
        {
            // Count 1 here and 0 above only choose which overload of target is found; the forward
            // copies all of that overload's parameters.
            return Forward(module, type, oldName, target, 1);
        }

        internal static MethodDefinition EmitGetterRename(ModuleDefinition module, TypeDefinition type,
                                                          string oldName, string target)
        {
            // For oldName get_message and target _currentMessage, the body calls
            // get__currentMessage, and AsProperty files it as the getter of a property named
            // message.
            return AsProperty(type, Accessor(Forward(module, type, oldName, "get_" + target, 0)));
        }

        internal static MethodDefinition EmitSetterRename(ModuleDefinition module, TypeDefinition type,
                                                          string oldName, string target)
        {
            // Same path for a setter: set_target must take exactly one parameter, whose type
            // becomes the property type when the property is new.
            return AsProperty(type, Accessor(Forward(module, type, oldName, "set_" + target, 1)));
        }

        // Makes get_X or set_X the getter or setter of property X, which is created when the type has none.
        internal static MethodDefinition AsProperty(TypeDefinition type, MethodDefinition accessor)
        {
            // Null from a failed forward passes straight through, so the bridge ends as not
            // bridged.
            if (accessor == null) return null;

            var getter = accessor.Name.StartsWith("get_");
            // Strips the four-character get_ or set_ prefix to get the property name.
            var name = accessor.Name.Substring(4);
            // Reusing an existing property lets a renamed getter and setter with the same name end
            // up on one property.
            var property = type.Properties.FirstOrDefault(candidate => candidate.Name == name);
            if (property == null)
            {
                property = new PropertyDefinition(name, PropertyAttributes.None,
                    getter ? accessor.ReturnType : accessor.Parameters[0].ParameterType);
                type.Properties.Add(property);
            }
            // An accessor of the same kind already on the property is replaced.
            if (getter) property.GetMethod = accessor;
            else property.SetMethod = accessor;
            return accessor;
        }

        // A member of Assembly-CSharp whose body only returns.
        internal static Bridge Empty(string declaringType, string name, int parameterCount,
                                     Func<ModuleDefinition, TypeReference> returns, string because,
                                     params Func<ModuleDefinition, TypeReference>[] parameterTypes)
        {
            // AllowOverload stays false, so any method already on the type with this name makes
            // the applier skip the bridge, and ParameterCount is not compared; the parameter list
            // comes from parameterTypes.
            return new Bridge
            {
                Assembly = "Assembly-CSharp",
                DeclaringType = declaringType,
                OldName = name,
                ParameterCount = parameterCount,
                Because = because,
                Emit = (module, type) =>
                {
                    var accessor = name.StartsWith("get_") || name.StartsWith("set_");
                    var definition = new MethodDefinition(name, MethodAttributes.Public | MethodAttributes.HideBySig
                        | (accessor ? MethodAttributes.SpecialName : 0), returns(module));
                    foreach (var parameter in parameterTypes)
                        definition.Parameters.Add(new ParameterDefinition(parameter(module)));
                    definition.Body.GetILProcessor().Emit(OpCodes.Ret);
                    // Names starting get_ or set_ got SpecialName above and get a property here,
                    // as the renames do.
                    return accessor ? AsProperty(type, definition) : definition;
                }
            };
        }

        // oldName(arguments) calling the instance method target with the same arguments.
        static MethodDefinition Forward(ModuleDefinition module, TypeDefinition type, string oldName, string target,
                                        int count)
        {
            var into = Shapes.Method(type, target, count);
            // The target is found by name and parameter count alone, taking the first match. A
            // missing or static target gives null, because the forward passes this.
            if (into == null || into.IsStatic) return null;

            var definition = new MethodDefinition(oldName, MethodAttributes.Public | MethodAttributes.HideBySig,
                module.ImportReference(into.ReturnType));
            foreach (var parameter in into.Parameters)
                definition.Parameters.Add(new ParameterDefinition(parameter.Name, ParameterAttributes.None,
                    module.ImportReference(parameter.ParameterType)));

            var il = definition.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            // Ldarg with the ParameterDefinition lets Cecil count past this, so the first copied
            // parameter is argument 1.
            foreach (var parameter in definition.Parameters) il.Emit(OpCodes.Ldarg, parameter);
            il.Emit(into.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, into);
            il.Emit(OpCodes.Ret);
            return definition;
        }

        static MethodDefinition Accessor(MethodDefinition method)
        {
            // SpecialName is the flag that marks get_ and set_ methods as accessors.
            if (method != null) method.Attributes |= MethodAttributes.SpecialName;
            return method;
        }
    }
}
