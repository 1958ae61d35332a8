/*
 * Base class for pooled objects. dispose deactivates the object and hands it back to the pool that
 * created it, which later reactivates it and calls initialize again.
 */
using UnityEngine;

namespace app
{
    /// <summary>
    /// ObjectPool で使い回すオブジェクトの基底。dispose でプールへ戻す。
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        /// <summary>生成元のプール（プール外で作られたものは null）</summary>
        public ObjectPool pool { get; set; }

        /// <summary>プールから取り出されたときに呼ばれる</summary>
        public virtual void initialize()
        {
        }

        /// <summary>プールへ戻す。プールに属さないときは false（呼び出し側で破棄する）</summary>
        public virtual bool dispose()
        {
            if (pool == null)
            {
                // The caller is expected to destroy an object that has no pool.
                return false;
            }
            // The object is deactivated before release, so it is already inactive when it is
            // queued as free.
            gameObject.SetActive(false);
            pool.release(this);
            return true;
        }

        /// <summary>名前で子孫から指定のコンポーネントを探す</summary>
        public T findSpecificComponentInChildren<T>(string name) where T : Component
        {
            // The search includes inactive objects and the object itself, and returns the first
            // name match in the order Unity returns them, or null if none matches.
            foreach (var c in GetComponentsInChildren<T>(true))
            {
                if (c.gameObject.name == name)
                {
                    return c;
                }
            }
            return null;
        }
    }
}
