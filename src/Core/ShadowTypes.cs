using Mono.Cecil;

namespace Polyfill.Core
{
    internal static class ShadowTypes
    {
        // How module names the type that `type` names: its own definition, or the type imported.
        internal static TypeReference Shadowing(ModuleDefinition module, TypeReference type)
        {
            TypeDefinition definition;
            try
            {
                definition = type?.Resolve();
            }
            catch (AssemblyResolutionException)
            {
                return null;
            }
            if (definition == null) return null;
            return (TypeReference)module.GetType(definition.FullName) ?? module.ImportReference(definition);
        }
    }
}
