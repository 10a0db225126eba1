/*
 * Copies three assemblies from the test's output folder into a new temporary folder, where
 * Program.Run patches them in place. The patched copies are then loaded into this collectible load
 * context so tests can reflect over and create their types. Load resolves only names with a
 * matching file in that folder. Already-loaded assemblies are reused rather than loaded twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace Polyfill.Tests
{
    // A temporary copy of the stand-in's assemblies, patched by the start and loaded on their own.
    public sealed class Game : AssemblyLoadContext
    {
        public static readonly string[] Files = { "Assembly-CSharp", "Il2CppScheduleOne.Core", "UnityEngine.CoreModule" };
        /// <summary>
        /// A GUID makes each instance's folder unique, so tests never share or overwrite each
        /// other's copies.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "polyfill-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Passing true makes the context collectible.
        /// </summary>
        public Game() : base(true)
        {
            Directory.CreateDirectory(Folder);
            foreach (var file in Files)
                File.Copy(Path.Combine(AppContext.BaseDirectory, file + ".dll"), Path.Combine(Folder, file + ".dll"));
        }

        public string Run()
        {
            var output = new StringWriter();
            // Run must return 0; its error writer is discarded and the report text comes from the
            // first writer.
            Assert.Equal(0, Program.Run(new[] { Folder }, output, TextWriter.Null));
            return output.ToString();
        }

        /// <summary>
        /// Names under the Core namespace prefix come from that assembly, all others from
        /// Assembly-CSharp; passing true makes a missing type throw rather than return null.
        /// </summary>
        public Type Type(string name) => Assembly(name.StartsWith("Il2CppScheduleOne.Core.") ? "Il2CppScheduleOne.Core" : "Assembly-CSharp").GetType(name, true);

        public dynamic New(string name, params object[] args) => Activator.CreateInstance(Type(name), args);

        Assembly Assembly(string name) => Assemblies.FirstOrDefault(a => a.GetName().Name == name) ?? LoadFromAssemblyName(new AssemblyName(name));

        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(Folder, name.Name + ".dll");
            // Returning null lets the default context resolve anything not copied, such as
            // framework assemblies.
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
