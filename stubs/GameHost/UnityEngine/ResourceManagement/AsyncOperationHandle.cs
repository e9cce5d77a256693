// Stand-in for Unity's engine (UnityEngine.ResourceManagement.AsyncOperations): an operation handle that is already complete.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(TObject result) { Result = result; }
        public TObject Result { get; }
        public TObject WaitForCompletion() => Result;
    }
}
