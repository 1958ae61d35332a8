/*
 * Passes the inspector-assigned grass effect objects to GameManager's initializeGrasses when the
 * scene starts.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

namespace app
{
    public class TutorialSetup : MonoBehaviour
    {
        [SerializeField]
        private PooledObject[] GrassEffects;
        void Start()
        {
            manager.GameManager.Instance.initializeGrasses(GrassEffects);
        }
    }
}
