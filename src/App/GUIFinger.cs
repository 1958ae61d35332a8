/*
 * Provides two looping animations that callers start themselves. startMove snaps to (-155,-55),
 * waits 10, then slides to (-58,-55) over 80 with an OutSine ease. startGuard parks at (-95,-77)
 * and grows Circle from scale 0 to 1 over 60 before a pause of 10. Start hides Circle.
 */
using DG.Tweening;
using UnityEngine;

namespace app
{
    public class GUIFinger : MonoBehaviour
    {
        [SerializeField]
        private Transform Circle;
        [SerializeField]
        private Sequence sequence { get; set; }

        private void Start() 
        {
            this.Circle.gameObject.SetActive(false);
        }

        public void startMove()
        {
            DOTween.Sequence()
                .Append(this.transform.DOLocalMove(new Vector3(-155, -55, 0), 0f))
                .AppendInterval(10f)
                .Append(this.transform.DOLocalMove(new Vector3(-58, -55, 0), 80f).SetEase(Ease.OutSine))
                .SetLoops(-1);        
        }

        public void startGuard()
        {
            this.transform.localPosition = new Vector3(-95, -77, 0);

            DOTween.Sequence()
                .Append(this.Circle.DOScale(0f, 0f))
                .Append(this.Circle.DOScale(1f, 60f).SetEase(Ease.OutSine))
                .AppendInterval(10f)
                .SetLoops(-1);
        }
    }    
}
