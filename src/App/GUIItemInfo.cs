/*
 * A pooled row of two texts that can open a shared message box showing a detail string when its
 * button is clicked. setupDetail binds a new click subscription after releasing the old one, and
 * dispose releases it before returning the row to the pool, so a reused row never stacks click
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app
{
    public class GUIItemInfo : PooledObject
    {
        [SerializeField]
        public Text TextLeft;
        [SerializeField]
        public Text TextRight;                

        private string detail { get; set; } = string.Empty;
        private GUIMessageBox detailWindow { get; set; }
        private System.IDisposable disposable { get; set; }

        /// <summary>
        /// Pool reuse resets both text colors to white.
        /// </summary>
        public override void initialize() 
        {
            base.initialize();
            this.TextRight.color = Color.white;
            this.TextLeft.color = Color.white;
        }

        public void setupDetail(string detail, GUIMessageBox detailWindow)
        {
            this.release();
            this.detailWindow = detailWindow;
            this.detail = detail;            
            var button = GetComponent<Button>();
            if(button != null)
            {
                this.disposable = button.onClick.AsObservable()
                    .Subscribe(_ =>
                    {
                        onClicked();
                    })
                    .AddTo(this.gameObject);
            }
        }
        
        public override bool dispose() 
        {
            this.release();
            return base.dispose();
        }

        /// <summary>
        /// Nothing opens after release, which clears the window but keeps the detail, or when the
        /// detail is empty.
        /// </summary>
        void onClicked()
        {
            if(detailWindow != null && !string.IsNullOrEmpty(detail))
            {
                detailWindow.gameObject.SetActive(true);
                detailWindow.text = detail;
                detailWindow.enableOK();
            }            
        }

        void release() 
        {
            if(this.disposable != null)
            {
                this.disposable.Dispose();
                this.disposable = null;
            }               
            this.detailWindow = null;
        }
    }      
}
