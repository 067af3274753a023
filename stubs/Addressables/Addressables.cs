// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets.Addressables). There is no catalogue: a key
// resolves to the object the host or a test registered with Engine.RegisterAsset(key, obj). Loads complete on the
// frame loop's next tick; a key with nothing registered (or an object of another type) fails as Unity's does:
// Status Failed, OperationException an InvalidKeyException, an error logged, Result null.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; }
        public Type Type { get; }
        public InvalidKeyException(object key, Type type)
            : base("No asset of type " + type?.Name + " is registered under the key '" + key + "'.") { Key = key; Type = type; }
    }

    public static class Addressables
    {
        public enum MergeMode { None = 0, UseFirst = 0, Union = 1, Intersection = 2 }

        public static ResourceManager ResourceManager { get; } = new ResourceManager();

        static string KeyOf(object key) => key is IResourceLocation l ? l.PrimaryKey : key?.ToString();

        static bool TryFind(string key, Type type, out Object asset) =>
            Engine.TryGetAsset(key, out asset) && asset != null && (type == null || type.IsInstanceOfType(asset));

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            string k = KeyOf(key);
            return new AsyncOperationHandle<TObject>(Operation.Later(() =>
            {
                if (k != null && TryFind(k, typeof(TObject), out var asset)) return asset;
                throw new InvalidKeyException(k, typeof(TObject));
            }));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location) => LoadAssetAsync<TObject>((object)location);

        /// <summary>One location per distinct key that has an object of the type registered (every merge mode acts as Union).</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(IEnumerable keys, MergeMode mode, Type type = null)
        {
            var wanted = new List<string>();
            foreach (var key in keys) { var k = KeyOf(key); if (k != null && !wanted.Contains(k)) wanted.Add(k); }
            return new AsyncOperationHandle<IList<IResourceLocation>>(Operation.Later(() =>
            {
                var found = new List<IResourceLocation>();
                foreach (var k in wanted)
                    if (TryFind(k, type, out var asset)) found.Add(new ResourceLocation(k, type ?? asset.GetType()));
                return (IList<IResourceLocation>)found;
            }));
        }

        public static void Release(AsyncOperationHandle handle) { if (handle.op != null) handle.op.Released = true; }
    }
}
