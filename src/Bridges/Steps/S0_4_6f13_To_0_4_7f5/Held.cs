/*
 * Builds, with Mono.Cecil, the replacement methods for seven members an older game build exposed:
 * a dialogue setter, an appearance getter, a consume event getter and setter, a two-argument
 * product forward, an eye tint forward and a blink forward. Declare lists each one as a Bridge
 * whose Emit callback receives the module and the declaring type, and returns a new
 * MethodDefinition or null when the shape it needs is not found. Forwarding methods load their
 * arguments and call the new member directly. Held members instead go through a public static
 * delegate field added to the type. Until something assigns that field, held setters do nothing
 * and held getters return null.
 */
using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Polyfill.Core;

namespace Polyfill.Bridges.Steps.S0_4_6f13_To_0_4_7f5
{
    // 0.4.6f13 -> 0.4.7f5: members a mod reads that are held by Polyfill rather than renamed, because the
    // game no longer keeps them under this name.
    internal sealed class Held : BridgeSet
    {
        /// <summary>
        /// These are the full names of the game types the bridges attach to. Consume and Eyes are
        /// each shared by several bridges below.
        /// </summary>
        private const string Controller = "Il2CppScheduleOne.Dialogue.DialogueController";
        private const string Consume = "Il2CppScheduleOne.NPCs.Behaviour.ConsumeProductBehaviour";
        private const string Eyes = "Il2CppScheduleOne.AvatarFramework.EyeController";

        /// <summary>
        /// Equals "&lt;polyfill&gt;" plus "get_GenericDialogue", which is the field name Slot would
        /// produce for a held getter of that name. GetterSlot adds no prefix, so its callers pass a
        /// full name like this one.
        /// </summary>
        internal const string GenericDialogueGet = "<polyfill>get_GenericDialogue";

        /// <summary>
        /// Used as the reason by both the onConsumeDone getter bridge and the onConsumeDone setter
        /// bridge.
        /// </summary>
        private const string ConsumeDone = "ConsumeProductBehaviour.cs:43 on 0.4.6f13 was a UnityEvent each NPC raised when it finished using a product (:162-231, after the animation); 0.4.7 raises Action<ProductItemInstance> OnProductConsumed at the same point (ConsumeProductBehaviour.cs:319 on 0.4.7f12), which a UnityEvent listener cannot hear - so the event is put back per NPC and Polyfill raises it from OnProductConsumed";

        internal override string Step { get { return "0.4.6f13 -> 0.4.7f5 (held)"; } }
        internal override string From { get { return "0.4.7f5"; } }
        internal override string VerifiedTo { get { return "0.4.7f12"; } }

        /// <summary>
        /// ParameterCount in each entry matches the parameter count of the method its Emit builds:
        /// 1, 0, 0, 1, 2, 2, 0.
        /// </summary>
        internal override IEnumerable<Bridge> Declare()
        {
            return new Bridge[]
            {
                // The value is kept per controller and Polyfill opens it in place of the shared one.
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Controller,
                    OldName = "set_GenericDialogue",
                    ParameterCount = 1,
                    Because = "0.4.6's controller opened its own GenericDialogue field (DialogueController.cs:82, :129-147 on 0.4.6f13); 0.4.7 opens the one conversation the DialogueManager holds for every NPC (DialogueController.cs:112, :143-161 on 0.4.7f12), so the value is kept per controller and Polyfill opens it in place of the shared one for that NPC",
                    Emit = EmitSetGenericDialogue
                },

                // Appearance holds a body and an outfit now rather than one AvatarSettings; the getter
                // answers from the held value.
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = "Il2CppScheduleOne.NPCs.Framework.Appearance",
                    OldName = "get_AvatarSettings",
                    ParameterCount = 0,
                    Because = "0.4.6 NPC data held the look as one AvatarSettings (Appearance on 0.4.6f13, applied at NPC.cs:335-344); 0.4.7's holds a body and an outfit (Appearance.cs:10-16 on 0.4.7f12), so Polyfill's mod describes those two as settings, the way it answers Avatar.CurrentSettings",
                    Emit = (module, appearance) => EmitHeldGetter(module, appearance, "get_AvatarSettings", module.GetType("Il2CppScheduleOne.AvatarFramework.AvatarSettings"))
                },

                // The consume event is put back on the behaviour, one slot per NPC.
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Consume,
                    OldName = "get_onConsumeDone",
                    ParameterCount = 0,
                    Because = ConsumeDone,
                    Emit = (module, behaviour) => EmitHeldGetter(module, behaviour, "get_onConsumeDone", Forwards.TypeIn(module, "UnityEngine.CoreModule", "UnityEngine.Events", "UnityEvent"))
                },
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Consume,
                    OldName = "set_onConsumeDone",
                    ParameterCount = 1,
                    Because = ConsumeDone,
                    Emit = (module, behaviour) => EmitHeldSetter(module, behaviour, "set_onConsumeDone", Forwards.TypeIn(module, "UnityEngine.CoreModule", "UnityEngine.Events", "UnityEvent"))
                },
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Consume,
                    OldName = "SendProduct",
                    ParameterCount = 2,
                    Because = "0.4.6's SendProduct(product, removeFromInventory) was a server RPC that stored the product the next Activate consumes (ConsumeProductBehaviour.cs:66-78, :321-324 on 0.4.6f13); 0.4.7's SetProduct_Server(product, removeFromInventory) is the same RPC storing it for OnActivateOrResume (ConsumeProductBehaviour.cs:86-108, :245-249 on 0.4.7f12)",
                    Emit = (module, behaviour) => EmitForward2(module, behaviour, "SendProduct", "SetProduct_Server")
                },
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Eyes,
                    OldName = "SetEyeballTint",
                    ParameterCount = 2,
                    Because = "0.4.6's SetEyeballTint(col, overrideDefault) set both eyeballs to col at the eye's default emission 0.115 and made it the colour a reset returns to only when asked (EyeController.cs:112-121, Eye.cs:99-106 on 0.4.6f13); 0.4.7's SetEyeballColor(color, emission, setDefault) does the same with the emission spelled out (EyeController.cs:136-153 on 0.4.7f12)",
                    Emit = EmitSetEyeballTint
                },
                new Bridge
                {
                    Assembly = "Assembly-CSharp",
                    DeclaringType = Eyes,
                    OldName = "ForceBlink",
                    ParameterCount = 0,
                    Because = "renamed: 0.4.6's ForceBlink blinked both eyes and restarted the blink timer (EyeController.cs:214-219 on 0.4.6f13); 0.4.7's Blink does both (EyeController.cs:270-275 on 0.4.7f12)",
                    Emit = (module, eyes) => Forwards.EmitForward(module, eyes, "ForceBlink", "Blink")
                }
            };
        }

        // Polyfill's setter for the controller's dialogue, typed by the shadow of the conversation the
        // controller's _genericConversation getter returns.
        static MethodDefinition EmitSetGenericDialogue(ModuleDefinition module, TypeDefinition controller)
        {
            // The setter's value type is the return type of the controller's _genericConversation
            // getter, mapped through ShadowTypes.Shadowing. If either lookup yields null, no
            // setter is emitted.
            var held = Shapes.Getter(controller, "_genericConversation");
            var conversation = held == null ? null : ShadowTypes.Shadowing(module, held.ReturnType);
            if (conversation == null) return null;

            // Its slot is "<polyfill>set_GenericDialogue", a separate field from the getter slot
            // named by GenericDialogueGet.
            return EmitHeldSetter(module, controller, "set_GenericDialogue", conversation);
        }

        // SetEyeballTint(col, overrideDefault): forwards to SetEyeballColor(col, 0.115f, overrideDefault).
        static MethodDefinition EmitSetEyeballTint(ModuleDefinition module, TypeDefinition eyes)
        {
            // Only an instance SetEyeballColor(Color, Single, Boolean) qualifies. Any other
            // three-parameter shape makes this bridge emit nothing.
            var into = Shapes.Method(eyes, "SetEyeballColor", 3);
            if (into == null || into.IsStatic
                || into.Parameters[0].ParameterType.FullName != "UnityEngine.Color"
                || into.Parameters[1].ParameterType.FullName != "System.Single"
                || into.Parameters[2].ParameterType.FullName != "System.Boolean") return null;

            // Color and the flag are taken from the definition's own parameters.
            var tint = new MethodDefinition("SetEyeballTint", MethodAttributes.Public
                | MethodAttributes.HideBySig, module.TypeSystem.Void);
            // Parameter types are imported from the target's own parameters, so the call at the
            // end passes exactly the types it declares.
            tint.Parameters.Add(new ParameterDefinition("col", ParameterAttributes.None,
                module.ImportReference(into.Parameters[0].ParameterType)));
            tint.Parameters.Add(new ParameterDefinition("overrideDefault", ParameterAttributes.None,
                module.ImportReference(into.Parameters[2].ParameterType)));

            var il = tint.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            // The middle argument is fixed, so SetEyeballTint(red, true) becomes
            // SetEyeballColor(red, 0.115f, true); 0.115 is the default emission named in the
            // bridge's reason.
            il.Emit(OpCodes.Ldc_R4, 0.115f);
            il.Emit(OpCodes.Ldarg_2);
            // Callvirt is used for a virtual target so that overrides are reached; Call is used
            // otherwise.
            il.Emit(into.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, into);
            il.Emit(OpCodes.Ret);
            return tint;
        }

        // Forwards a two-argument instance method under its old name, with the target's parameters and
        // return type.
        internal static MethodDefinition EmitForward2(ModuleDefinition module, TypeDefinition type,
                                                                 string oldName, string target)
        {
            var into = Shapes.Method(type, target, 2);
            // Static targets are refused because the forward passes this as the first argument.
            if (into == null || into.IsStatic) return null;

            var definition = new MethodDefinition(oldName, MethodAttributes.Public
                | MethodAttributes.HideBySig,
                module.ImportReference(into.ReturnType));
            // Names and types are copied from the target, so SendProduct ends up with
            // SetProduct_Server's exact parameters and return type.
            foreach (var parameter in into.Parameters)
                definition.Parameters.Add(new ParameterDefinition(parameter.Name, ParameterAttributes.None,
                                                    module.ImportReference(parameter.ParameterType)));

            var il = definition.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            // Whatever the target returns is left on the stack and returned, which also works when
            // the target is void.
            il.Emit(into.IsVirtual ? OpCodes.Callvirt : OpCodes.Call, into);
            il.Emit(OpCodes.Ret);
            return definition;
        }

        // Held setter: passes the instance and the value to the delegate in the slot, if one is there.
        internal static MethodDefinition EmitHeldSetter(ModuleDefinition module, TypeDefinition type, string name, TypeReference value)
        {
            if (value == null) return null;

            // The slot is an Action<object, object> named "<polyfill>" plus the setter's name, for
            // example "<polyfill>set_onConsumeDone". There is one static slot per type and name. A
            // value is held per instance only because the delegate receives the instance as its
            // first argument.
            var closed = Closed(module, "Action", 2);
            var slot = Slot(type, "<polyfill>" + name, closed);
            var invoke = Invoke(closed, module.TypeSystem.Void, 2);

            var definition = new MethodDefinition(name, MethodAttributes.Public
                | MethodAttributes.HideBySig | MethodAttributes.SpecialName, module.TypeSystem.Void);
            definition.Parameters.Add(new ParameterDefinition("value", ParameterAttributes.None,
                module.ImportReference(value)));

            var il = definition.Body.GetILProcessor();
            var hold = il.Create(OpCodes.Ldarg_0);

            // Loads the slot's delegate and duplicates it for the null test. When the slot is
            // empty, the copy is popped and the setter returns without doing anything.
            il.Emit(OpCodes.Ldsfld, slot);
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Brtrue_S, hold);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);

            // With the delegate still on the stack, this and then value become Invoke's two object
            // arguments.
            il.Append(hold);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Callvirt, invoke);
            il.Emit(OpCodes.Ret);

            return Forwards.AsProperty(type, definition);
        }

        // Held getter: asks the delegate in the slot for the instance's value, or returns null when the
        // slot is empty.
        internal static MethodDefinition EmitHeldGetter(ModuleDefinition module, TypeDefinition type, string name, TypeReference returns)
        {
            if (returns == null) return null;

            // This Func<object, object> slot has a different name from the setter's slot. As a
            // result, get_onConsumeDone and set_onConsumeDone each need their own delegate
            // assigned.
            var closed = Closed(module, "Func", 2);
            var slot = Slot(type, "<polyfill>" + name, closed);
            // Invoke's return type is given as Func`2's second generic parameter, the open form a
            // reference on a generic instance uses to match the declared Invoke. At run time it
            // yields object.
            var invoke = Invoke(closed, closed.ElementType.GenericParameters[1], 1);

            var definition = new MethodDefinition(name, MethodAttributes.Public
                | MethodAttributes.HideBySig | MethodAttributes.SpecialName, module.ImportReference(returns));
            var il = definition.Body.GetILProcessor();
            var hold = il.Create(OpCodes.Ldarg_0);

            il.Emit(OpCodes.Ldsfld, slot);
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Brtrue_S, hold);
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ret);

            il.Append(hold);
            // With the delegate and this on the stack, the object result is cast to the declared
            // property type. A null result passes the cast unchanged.
            il.Emit(OpCodes.Callvirt, invoke);
            il.Emit(OpCodes.Castclass, module.ImportReference(returns));
            il.Emit(OpCodes.Ret);

            return Forwards.AsProperty(type, definition);
        }

        // The getter's slot, for callers outside this file.
        internal static FieldDefinition GetterSlot(ModuleDefinition module, TypeDefinition type, string name)
        {
            // Uses the same Func<object, object> type as EmitHeldGetter, so with a full prefixed
            // name this finds the field that getter created.
            return Slot(type, name, Closed(module, "Func", 2));
        }

        // Same, for the getter's invoke:
        internal static MethodReference GetterInvoke(ModuleDefinition module)
        {
            var closed = Closed(module, "Func", 2);
            return Invoke(closed, closed.ElementType.GenericParameters[1], 1);
        }

        // Polyfill's field: a public static field under the given name, reused if the type already has it.
        static FieldDefinition Slot(TypeDefinition type, string name, TypeReference of)
        {
            // An existing field with that name is returned whatever its type, so repeated calls
            // for one name share one field.
            foreach (var held in type.Fields) if (held.Name == name) return held;

            // The field is public and static so that code outside the type can assign the
            // delegate.
            var slot = new FieldDefinition(name, FieldAttributes.Public | FieldAttributes.Static, of);
            type.Fields.Add(slot);
            return slot;
        }

        // A closed System delegate type with System.Object for each generic argument.
        private static GenericInstanceType Closed(ModuleDefinition module, string name, int arity)
        {
            // For example, ("Func", 2) gives System.Func`2 scoped to the core library, with two
            // generic parameters so Invoke can refer to them, closed as Func<object, object>.
            var definition = new TypeReference("System", name + "`" + arity, module, module.TypeSystem.CoreLibrary);
            for (var i = 0; i < arity; i++)
                definition.GenericParameters.Add(new GenericParameter(definition));

            var closed = new GenericInstanceType(definition);
            for (var i = 0; i < arity; i++) closed.GenericArguments.Add(module.TypeSystem.Object);
            return closed;
        }

        // The delegate's Invoke as a reference on the closed type - `returns` is what the delegate returns;
        // the parameters are the delegate's own generic parameters.
        private static MethodReference Invoke(GenericInstanceType closed, TypeReference returns, int parameters)
        {
            var definition = closed.ElementType;

            // HasThis is set because Invoke is an instance method on the delegate.
            var invoke = new MethodReference("Invoke", returns, closed) { HasThis = true };
            // Parameter i is typed by the definition's generic parameter i, so Action`2's Invoke
            // takes !0 and !1, matching how Invoke is declared.
            for (var i = 0; i < parameters; i++)
                invoke.Parameters.Add(new ParameterDefinition(definition.GenericParameters[i]));

            return invoke;
        }
    }
}
