using System;
using Mono.Cecil;

namespace Polyfill.Core
{
    // One old member to put back: where it lives, how it is told apart, why, and how it is built.
    internal sealed class Bridge
    {
        internal string Assembly { get; set; }
        internal string DeclaringType { get; set; }
        internal string OldName { get; set; }
        internal int ParameterCount { get; set; }
        internal bool AllowOverload { get; set; }
        internal string[] ParameterTypes { get; set; }
        internal string Because { get; set; }
        internal Func<ModuleDefinition, TypeDefinition, MethodDefinition> Emit { get; set; }
    }
}
