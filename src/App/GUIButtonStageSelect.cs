/*
 * Loops the icon forever through a single in-place jump of power -8 lasting 60, ending where it
 * started.
 */
using DG.Tweening;
using UnityEngine;

namespace app
{
    public class GUIButtonStageSelect : MonoBehaviour
    {
        [SerializeField]
        private Transform Icon;
        [SerializeField]
        public GameObject NewText;

        private void Start()
        {
            DOTween.Sequence()
                .Append(Icon.DOLocalJump(Icon.localPosition, -8f, 1, 60f))
                .SetLoops(-1);
        }
    }    
}
