/*
 * Inspector-editable asset of named groups, each pairing a Name with a list of SEManager.SEWork
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;


namespace app
{
    [CreateAssetMenu(menuName = "Resource/SEDataResource", fileName = "SEDataResource")]
    public class SEDataResource : ScriptableObject
    {
        [System.Serializable]
        public class Work
        {
            [SerializeField]
            public string Name;

            public List<app.manager.SEManager.SEWork> Works = new System.Collections.Generic.List<app.manager.SEManager.SEWork>();
        }

        [SerializeField]
        public List<Work> Data = new List<Work>();
    }

}
