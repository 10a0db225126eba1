/*
 * Builds, from an NPC type's NPCData, FirstName and LastName getters, a parameterless instance
 * getter whose IL tests NPCData before joining the two names.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Polyfill.Bridges.Steps.S0_4_5f2_To_0_4_6f5
{
    // The one helper of the 0.4.5f2 -> 0.4.6f5 step that later steps build on.
    internal static class Set
    {
        // A string getter `name`: "" while NPCData is null, else FirstName + " " + LastName.
        internal static MethodDefinition EmitNpcName(ModuleDefinition module, TypeDefinition npc, string name)
        {
            var data = Shapes.Getter(npc, "NPCData");
            var first = Shapes.Getter(npc, "FirstName");
            var last = Shapes.Getter(npc, "LastName");
            // If any of the three getters is missing (each is looked up by name with zero
            // parameters), no method is built and the answer is null.
            if (data == null || first == null || last == null) return null;

            var strings = module.TypeSystem.String;
            // This reference is built by hand rather than imported. It is declared on
            // System.String, returns a string, takes three strings and has no this, so the call
            // binds to the static String.Concat(string, string, string).
            var concat = new MethodReference("Concat", strings, strings)
            {
                Parameters = { new ParameterDefinition(strings), new ParameterDefinition(strings), new ParameterDefinition(strings) }
            };
            var definition = new MethodDefinition(name, MethodAttributes.Public | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName, strings);

            var il = definition.Body.GetILProcessor();
            // This instruction is created first but appended only after the empty-string return,
            // so the brtrue below has a target. When NPCData is not null, control jumps here and
            // loads this again.
            var named = il.Create(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(Call(data), data);
            il.Emit(OpCodes.Brtrue, named);
            il.Emit(OpCodes.Ldstr, "");
            il.Emit(OpCodes.Ret);
            il.Append(named);
            il.Emit(Call(first), first);
            il.Emit(OpCodes.Ldstr, " ");
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(Call(last), last);
            il.Emit(OpCodes.Call, concat);
            il.Emit(OpCodes.Ret);
            return definition;
        }

        static OpCode Call(MethodDefinition method)
        {
            // The getter's own virtual flag picks the opcode, so an overridden getter is reached
            // through the object's actual type.
            return method.IsVirtual ? OpCodes.Callvirt : OpCodes.Call;
        }
    }
}
