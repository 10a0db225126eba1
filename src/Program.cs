/*
 * Checks that one argument names a folder, then opens each game assembly from it on first request.
 * It runs the step sets in order against those shared modules, writes back the modified modules
 * and disposes them all. Because modules are cached, a later set sees members an earlier one
 * added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;
using Polyfill.Bridges.Steps.S0_4_6f13_To_0_4_7f5;
using Polyfill.Bridges.Steps.S0_4_7f12_To_0_4_8f3;

namespace Polyfill
{
    // Applies each step's bridges, in step order, to the game's assemblies in one folder.
    internal static class Program
    {
        internal static int Main(string[] args)
        {
            return Run(args, Console.Out, Console.Error);
        }

        internal static int Run(string[] args, TextWriter output, TextWriter error)
        {
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                error.WriteLine("usage: Polyfill <folder of the game's assemblies>");
                // Exit code 2 means bad usage; a run that bridges nothing still answers 0.
                return 2;
            }

            var folder = args[0];
            using var resolver = new DefaultAssemblyResolver();
            // References between the game's assemblies resolve from the same folder.
            resolver.AddSearchDirectory(folder);
            var modules = new Dictionary<string, ModuleDefinition>();
            ModuleDefinition Open(string assembly)
            {
                // A missing file is cached as null too, so each assembly is looked up only once.
                if (!modules.TryGetValue(assembly, out var module))
                {
                    var path = Path.Combine(folder, assembly + ".dll");
                    // ReadWrite lets module.Write() later save over the file the module was read
                    // from.
                    module = File.Exists(path)
                        ? ModuleDefinition.ReadModule(path, new ReaderParameters { AssemblyResolver = resolver, ReadWrite = true })
                        : null;
                    modules[assembly] = module;
                }
                return module;
            }

            var changed = new HashSet<ModuleDefinition>();
            foreach (var set in new BridgeSet[] { new Held(), new Set() })
                changed.UnionWith(set.Apply(Open, output));
            foreach (var module in changed) module.Write();
            // Disposal comes only after all writes, and module?. skips the cached nulls.
            foreach (var module in modules.Values) module?.Dispose();
            return 0;
        }
    }
}
