// Stand-in for the game (RoR2.ContentManagement): loads an addressable asset reference through Addressables (which holds no assets here).
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace RoR2.ContentManagement
{
    public enum AsyncReferenceHandleUnloadType { AtWill }

    public static class AssetAsyncReferenceManager<T> where T : UnityEngine.Object
    {
        public static AsyncOperationHandle<T> LoadAsset(AssetReferenceT<T> assetReference, AsyncReferenceHandleUnloadType unloadType = AsyncReferenceHandleUnloadType.AtWill) =>
            Addressables.LoadAssetAsync<T>(assetReference.RuntimeKey);
    }
}
