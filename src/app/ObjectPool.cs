/*
 * Reuses instances of one prefab. request takes a returned instance from frees or instantiates a
 * new one, records it in actives, activates it and calls initialize. PooledObject.dispose and
 * disposeAll move instances back from actives to frees through release. Entries whose Unity object
 * has been destroyed compare equal to null, so they are skipped or removed along the way.
 */
using System.Collections.Generic;
using UnityEngine;

namespace app
{
    /// <summary>
    /// プレハブの複製を使い回すプール。request で取り出し（有効化して initialize）、PooledObject.dispose で戻す。
    /// </summary>
    public class ObjectPool
    {
        private PooledObject prefab { get; }
        private Transform parent { get; }
        private List<PooledObject> actives { get; } = new List<PooledObject>();
        private Queue<PooledObject> frees { get; } = new Queue<PooledObject>();   // 戻された順に取り出す（並びを保つ）

        /// <summary>使用中の数</summary>
        public int count => actives.Count;

        public ObjectPool(PooledObject prefab) : this(prefab, null)
        {
        }

        public ObjectPool(PooledObject prefab, Transform parent)
        {
            this.prefab = prefab;
            this.parent = parent;
        }

        public T request<T>() where T : PooledObject => request<T>(null);

        public T request<T>(Transform parent) where T : PooledObject
        {
            // A parent passed to this call wins over the pool's default parent. Both may be null,
            // which places the instance at the scene root.
            var p = parent != null ? parent : this.parent;
            PooledObject obj = null;
            // Discards queued entries whose objects were destroyed while free, until a live one is
            // found or the queue is empty.
            while (obj == null && frees.Count > 0)
            {
                obj = frees.Dequeue();
            }
            if (obj == null)
            {
                obj = Object.Instantiate(prefab, p);
                // Recording the pool lets PooledObject.dispose send this instance back here.
                obj.pool = this;
            }
            else if (obj.transform.parent != p)
            {
                obj.transform.SetParent(p);
            }
            actives.Add(obj);
            // Activation comes before initialize, so initialize runs on an active object.
            obj.gameObject.SetActive(true);
            obj.initialize();
            // Gives null if the pooled object is not a T.
            return obj as T;
        }

        /// <summary>使用中のうち最も古いものを取り出し直す（無ければ新しく取り出す）</summary>
        public T requestLast<T>(Transform parent) where T : PooledObject
        {
            // Drops destroyed instances so that actives[0] is a live object.
            actives.RemoveAll(o => o == null);
            if (actives.Count == 0)
            {
                return request<T>(parent);
            }
            // The oldest active instance is moved to the end of the list and initialized again. It
            // is not reparented, so the parent argument only matters when nothing is active.
            var obj = actives[0];
            actives.RemoveAt(0);
            actives.Add(obj);
            obj.initialize();
            return obj as T;
        }

        internal void release(PooledObject obj)
        {
            // Only instances still in actives are queued, so releasing the same instance twice
            // does not enqueue it twice.
            if (actives.Remove(obj))
            {
                frees.Enqueue(obj);
            }
        }

        public void disposeAll() => disposeAll(false);

        /// <summary>使用中をすべて戻す。immediate なら dispose が後回しにしても即座に無効化する</summary>
        public void disposeAll(bool immediate)
        {
            // Iterates over a copy, because release and Remove change actives during the loop.
            foreach (var obj in actives.ToArray())
            {
                if (obj == null)
                {
                    actives.Remove(obj);
                }
                else if (!obj.dispose() || immediate)
                {
                    obj.gameObject.SetActive(false);
                    release(obj);
                }
            }
        }
    }
}
