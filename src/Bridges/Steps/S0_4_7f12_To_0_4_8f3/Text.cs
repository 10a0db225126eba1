/*
 * Finds the newer game's text and console-warning routines in a Cecil module and emits IL that
 * uses them. Literal pairs the string-taking Arg.Literal.Create with the ResolvableText
 * constructor that accepts its result. Wrap emits that pair over a string already on the stack, so
 * Literal must succeed first. Warn finds its own methods and emits a whole warning call, or
 * nothing.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace Polyfill.Bridges.Steps.S0_4_7f12_To_0_4_8f3;

/// <remarks>
/// The destination replaces a plain <c>Arg.Literal.Create(string)</c> result with a <c>ResolvableText</c>
/// constructor that takes that <c>Arg</c>, so the constructor is matched against Create's return type.
/// </remarks>
internal static class Text {
    internal static (MethodDefinition, MethodDefinition) Literal(ModuleDefinition module) {
        var create = Shapes.Method(Shapes.Nested(module.GetType("Il2CppScheduleOne.Messaging.Arg"), "Literal"), "Create", 1);
        var type = module.GetType("Il2CppScheduleOne.Messaging.ResolvableText");
        MethodDefinition constructor = null;
        // Create must be static and take a string, or constructor stays null and the result is default.
        // If several constructors match, the last one scanned is kept.
        if (create is { IsStatic: true } && create.Parameters[0].ParameterType.MetadataType == MetadataType.String)
            foreach (var ctor in type?.Methods ?? new Mono.Collections.Generic.Collection<MethodDefinition>())
                if (ctor.IsConstructor && !ctor.IsStatic && ctor.Parameters.Count == 1)
                    if (ctor.Parameters[0].ParameterType.FullName == create.ReturnType.FullName) constructor = ctor;
        return constructor == null ? default : (create, constructor);
    }

    /// <summary>
    /// Turns the string on the stack into new ResolvableText(Arg.Literal.Create(x)).
    /// </summary>
    internal static void Wrap(ModuleDefinition module, ILProcessor il, (MethodDefinition Create, MethodDefinition Ctor) literal) {
        il.Emit(OpCodes.Call, module.ImportReference(literal.Create));
        il.Emit(OpCodes.Newobj, module.ImportReference(literal.Ctor));
    }

    internal static TypeDefinition Type(ModuleDefinition module) => module.GetType("Il2CppScheduleOne.Messaging.ResolvableText");

    internal static bool Warn(ModuleDefinition module, ILProcessor il, string text) {
        var log = Shapes.Method(module.GetType("Il2CppScheduleOne.Console"), "LogWarning", 2);
        var textParameter = log?.Parameters[0].ParameterType.Resolve();
        // The console's text type must have a sibling named String in the same module and
        // namespace. The implicit conversion from System.String is searched for on that sibling.
        var textType = textParameter?.Module.GetType(textParameter.Namespace, "String");
        MethodDefinition fromString = null;
        if (textType != null)
            foreach (var candidate in textType.Methods)
                if (candidate.Name == "op_Implicit" && candidate.Parameters.Count == 1 && candidate.Parameters[0].ParameterType.MetadataType == MetadataType.String && candidate.ReturnType.Resolve() == textType) {
                    fromString = candidate;
                    break;
                }
        // This check runs before any emission, so a false return leaves the IL body untouched.
        if (log is not { IsStatic: true } || fromString == null) return false;
        il.Emit(OpCodes.Ldstr, text);
        il.Emit(OpCodes.Call, module.ImportReference(fromString));
        // Null fills LogWarning's second argument.
        il.Emit(OpCodes.Ldnull);
        il.Emit(OpCodes.Call, log);
        return true;
    }
}
