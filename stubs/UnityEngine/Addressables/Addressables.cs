// Stand-in for Unity's Addressables package (real: loads by key the way Resources does, done at once; Completed runs on the next frame).
using System;
using StandIn;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => Done((T)(object)Resources.Load(key?.ToString() ?? "", typeof(T)), key);

        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key) => InstantiateAsync(key, null);
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent)
        {
            var prefab = Resources.Load(key?.ToString() ?? "", typeof(GameObject)) as GameObject;
            return Done(prefab != null ? Object.Instantiate(prefab, parent) : null, key);
        }
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Vector3 position, Quaternion rotation)
        {
            var prefab = Resources.Load(key?.ToString() ?? "", typeof(GameObject)) as GameObject;
            return Done(prefab != null ? Object.Instantiate(prefab, position, rotation) : null, key);
        }

        static AsyncOperationHandle<T> Done<T>(T result, object key)
        {
            var op = new AsyncOperationHandle<T>.Operation { result = result };
            // A key with no asset still gives a valid, done handle whose Result is null, and the
            // failure is only logged. The Addressables package gives a handle whose status is
            // Failed instead.
            if (result == null) Debug.LogError($"InvalidKeyException: no asset for the key '{key}' (type {typeof(T).Name}) in the stand-in.");
            return new AsyncOperationHandle<T>(op);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        internal sealed class Operation { public TObject result; }
        readonly Operation m_Op;
        internal AsyncOperationHandle(Operation op) { m_Op = op; }

        public TObject Result => m_Op != null ? m_Op.result : default;
        public bool IsDone => m_Op != null;
        public bool IsValid() => m_Op != null;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var self = this; Engine.Later(() => value(self)); }
            // Removing a handler is ignored in this stub, so a handler once added is still called
            // on the next frame. Addressables takes it off the Completed event.
            remove { }
        }
    }
}
