// Stand-in for Unity Addressables (Addressables, AssetReference, AsyncOperationHandle), written for this project from its callers.
// Loads complete at once: the asset is the game's template for its key or a blank placeholder (RoR2.LegacyResourcesAPI).
namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        public static ResourceManagement.AsyncOperations.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
            => new ResourceManagement.AsyncOperations.AsyncOperationHandle<T>(RoR2.LegacyResourcesAPI.Load<T>(key?.ToString()));
    }

    public partial class AssetReference
    {
        readonly string guid;
        public AssetReference(string guid) { this.guid = guid; }
        public virtual object RuntimeKey => guid;
        public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(guid);
    }

    public partial class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }
    }

    public partial class AssetReferenceGameObject : AssetReferenceT<GameObject>
    {
        public AssetReferenceGameObject(string guid) : base(guid) { }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public bool IsDone => true;
        public TObject WaitForCompletion() => Result;
    }
}
