/*
 * Walks the bridges a concrete step declares and finds each one's type through a module opener the
 * caller supplies. A bridge is skipped when its type is missing or the old member already exists;
 * otherwise the emitted method is added and its module collected. Every outcome is written to the
 * report as one line, under a header naming the step and its versions. The returned set tells the
 * caller which modules need writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;

namespace Polyfill.Core
{
    // The bridges of one step between two game versions, and the applying of them.
    internal abstract class BridgeSet
    {
        internal abstract string Step { get; }
        internal abstract string From { get; }
        internal abstract string VerifiedTo { get; }
        internal abstract IEnumerable<Bridge> Declare();

        // Applies every bridge to the module open() gives for its assembly (null when there is none),
        // reports each one, and answers the modules that gained a member.
        internal ISet<ModuleDefinition> Apply(Func<string, ModuleDefinition> open, TextWriter report)
        {
            var changed = new HashSet<ModuleDefinition>();
            report.WriteLine(Step + " (from " + From + ", verified to " + VerifiedTo + ")");
            foreach (var bridge in Declare())
            {
                var module = open(bridge.Assembly);
                // A null module, from an assembly the opener cannot give, falls into the same not
                // found line as a missing type.
                var type = module?.GetType(bridge.DeclaringType);
                var member = bridge.DeclaringType + "." + bridge.OldName;
                if (type == null)
                {
                    report.WriteLine("  not found: " + bridge.Assembly + " " + member);
                    continue;
                }
                if (Has(type, bridge))
                {
                    report.WriteLine("  already there: " + member);
                    continue;
                }
                var method = bridge.Emit(module, type);
                if (method == null)
                {
                    report.WriteLine("  not bridged: " + member);
                    continue;
                }
                type.Methods.Add(method);
                // The set keeps each module once, however many of its bridges land.
                changed.Add(module);
                report.WriteLine("  bridged: " + member + ": " + bridge.Because);
            }
            return changed;
        }

        static bool Has(TypeDefinition type, Bridge bridge)
        {
            // Without AllowOverload, any method of that name counts as present. With it, the
            // parameter count must match and, when ParameterTypes is set, so must the full type
            // names in order. Example: old Get12HourTime(System.Single) against an existing
            // Get12HourTime(System.Single, System.Boolean) is not found, so it is built; a second
            // run then finds it and reports it already there.
            return type.Methods.Any(method => method.Name == bridge.OldName && (!bridge.AllowOverload
                || method.Parameters.Count == bridge.ParameterCount && (bridge.ParameterTypes == null
                    || method.Parameters.Select(p => p.ParameterType.FullName).SequenceEqual(bridge.ParameterTypes))));
        }
    }
}
