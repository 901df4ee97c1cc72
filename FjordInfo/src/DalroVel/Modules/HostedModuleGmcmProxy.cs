/*
 * Wraps an API object in a DispatchProxy that implements a given interface and swaps every
 * IManifest argument for a per-module manifest before forwarding the call to the real object. Wrap
 * takes the interface as a runtime Type, so it uses reflection to close the generic WrapTyped over
 * it, because DispatchProxy.Create needs a type argument. WrapTyped then fills the proxy's Inner
 * and Manifest fields. The synthetic manifest takes every field from the parent except Name and
 * UniqueID, which get the module key appended. Exceptions thrown by the wrapped object come back
 * unwrapped.
 */
using System.Runtime.ExceptionServices;
using System.Reflection;
using StardewModdingAPI;

namespace DalroVel.Modules;

public static class HostedModuleGmcmProxy
{
    public const string GenericModConfigMenuId = "spacechase0.GenericModConfigMenu";

    /// <summary>
    /// Calls are forwarded as interface MethodInfo objects invoked on api, so api's runtime type
    /// must implement interfaceType. Errors inside WrapTyped reach the caller wrapped in a
    /// TargetInvocationException, because the call goes through MethodInfo.Invoke.
    /// </summary>
    public static object Wrap(object api, Type interfaceType, IManifest parentManifest, string moduleKey)
    {
        return typeof(HostedModuleGmcmProxy)
            .GetMethod(nameof(WrapTyped), BindingFlags.Static | BindingFlags.NonPublic)!
            .MakeGenericMethod(interfaceType)
            .Invoke(null, [api, parentManifest, moduleKey])!;
    }

    private static object WrapTyped<TApi>(object api, IManifest parentManifest, string moduleKey) where TApi : class
    {
        // The returned object's runtime class derives from GmcmApiDispatchProxy, which is why the
        // cast through object on the next line succeeds.
        var proxy = DispatchProxy.Create<TApi, GmcmApiDispatchProxy>();
        var dispatch = (GmcmApiDispatchProxy)(object)proxy;
        dispatch.Inner = api;
        dispatch.Manifest = new HostedModuleConfigManifest(parentManifest, moduleKey);
        return proxy;
    }

    private sealed class HostedModuleConfigManifest : IManifest
    {
        private readonly IManifest Parent;

        public HostedModuleConfigManifest(IManifest parent, string moduleKey)
        {
            Parent = parent;
            // For example, parent name "Foo" and key "Fish" give the name "Foo — Fish", and parent
            // ID "a.b" gives the UniqueID "a.b.Module.Fish".
            Name = parent.Name + " — " + moduleKey;
            UniqueID = parent.UniqueID + ".Module." + moduleKey;
        }

        public string Name { get; }
        public string UniqueID { get; }
        public string Description => Parent.Description;
        public string Author => Parent.Author;
        public ISemanticVersion Version => Parent.Version;
        public ISemanticVersion MinimumApiVersion => Parent.MinimumApiVersion;
        public ISemanticVersion MinimumGameVersion => Parent.MinimumGameVersion;
        public string EntryDll => Parent.EntryDll;
        public IManifestContentPackFor ContentPackFor => Parent.ContentPackFor;
        public IManifestDependency[] Dependencies => Parent.Dependencies;
        public string[]? UpdateKeys => Parent.UpdateKeys;
        public IDictionary<string, object> ExtraFields => Parent.ExtraFields;
    }

    public class GmcmApiDispatchProxy : DispatchProxy
    {
        /// <summary>
        /// Both fields are set by WrapTyped straight after creation and stay null until then.
        /// </summary>
        internal object Inner = null!;
        internal IManifest Manifest = null!;

        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        {
            if (targetMethod is null)
            {
                throw new MissingMethodException();
            }

            if (args is not null)
            {
                for (var i = 0; i < args.Length; i++)
                {
                    // The argument array is edited in place, so the caller's own manifest is
                    // replaced in every IManifest position.
                    if (args[i] is IManifest)
                    {
                        args[i] = Manifest;
                    }
                }
            }

            try
            {
                return targetMethod.Invoke(Inner, args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException is not null)
            {
                // Rethrows the target's exception with its original stack trace. The following
                // throw only satisfies the compiler's requirement that every path returns or
                // throws.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }

}
