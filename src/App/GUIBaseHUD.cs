/*
 * Runs the in-game HUD. Start hands the serialized joystick to AppInput, the four action handlers
 * forward presses to AppInput, and each unpaused frame shows and then consumes GameManager's
 * common message. In Farm mode, a per-frame count watcher rebuilds one name label per
 * EnemyManager.enemyWorks entry through setupPetLabel. LateUpdate then keeps each label over its
 * enemy on screen.
 */
using System.Collections.Generic;
using app.manager;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

namespace app
{
    public class GUIBaseHUD : MonoBehaviour
    {
        enum Mode
        {
            Base,
            Farm
        }

        [SerializeField]
        private Joystick JoyStick;
        [SerializeField]
        private Text CommonMessage;
        [SerializeField]
        private Mode HUDMode;
        [SerializeField]
        private GameObject PetText;
        /// <summary>
        /// Created lazily by setupPetLabel, so it stays null in Base mode and LateUpdate skips it.
        /// </summary>
        private List<(Enemy enemy, GameObject obj)> works { get; set; }

        private void Start()
        {
            Singleton<AppInput>.Instance.joyStick = this.JoyStick;

            if(HUDMode == Mode.Farm)
            {
                // Only a change in the enemyWorks count triggers a rebuild; the subscription is
                // disposed with this GameObject.
                Singleton<FarmController>.Instance.ObserveEveryValueChanged(x => Singleton<EnemyManager>.Instance.enemyWorks.Count)
                    .Subscribe(_ =>
                    {                        
                        setupPetLabel();
                    })
                    .AddTo(this.gameObject);
            }                    
        }

        private void Update()
        {
            // While paused, the message is neither shown nor consumed, so the label keeps its last
            // state.
            if(Singleton<BaseManager>.Instance != null && !Singleton<BaseManager>.Instance.isPaused)
            {
                // The message is cleared after every read, so it stays visible only while its
                // producer sets it again each frame.
                var text = Singleton<GameManager>.Instance.commonMessageText;
                if(!string.IsNullOrEmpty(text))
                {
                    CommonMessage.gameObject.SetActive(true);
                    CommonMessage.text = text;
                }
                else
                {
                    CommonMessage.gameObject.SetActive(false);
                }

                Singleton<GameManager>.Instance.clearCommonMessage();
            }                                    
        }

        void setupPetLabel()
        {
            if(works == null)
                works = new List<(Enemy, GameObject)>();
            
            foreach(var work in Singleton<EnemyManager>.Instance.enemyWorks)
            {
                bool isWork = false;
                // An enemy that is already paired keeps its label, so repeated rebuilds never
                // duplicate labels.
                foreach(var x in works)
                {
                    if(x.Item1 == work)
                    {
                        isWork = true;
                        break;
                    }
                }

                if(!isWork)
                {
                    var obj = Instantiate(PetText, this.transform);
                    // Placed first among siblings so it draws behind the other HUD children.
                    obj.transform.SetAsFirstSibling();
                    works.Add((work, obj));

                    var text = obj.GetComponent<Text>();
                    text.text = work.petWork.name;
                }
            }

            // Stops right after one removal, since continuing the foreach over a changed list
            // would throw; other entries with a null enemy wait for the next rebuild.
            foreach(var x in works)
            {
                if(x.Item1 == null)
                {
                    Destroy(x.Item2);
                    works.Remove(x);
                    break;
                }
            }
        }

        private void LateUpdate()
        {
            if(HUDMode == Mode.Farm && works != null)
            {
                foreach(var work in works)
                {
                    if(work.Item1 == null)
                        continue;
                    
                    // Done in LateUpdate so the label follows the enemy after this frame's
                    // movement.
                    work.Item2.transform.position = RectTransformUtility.WorldToScreenPoint(GameCamera.uiCamera, work.Item1.transform.position);
                }
            }    
        }

        /// <summary>
        /// All four handlers follow the same pattern: while ButtonInteractableManager is
        /// interactable, the press becomes a submit instead of the button's own action.
        /// </summary>
        public void onAttackA()
        {
            if(Singleton<ButtonInteractableManager>.Instance.isInteractable)
            {
                Singleton<AppInput>.Instance.setSubmit();
                return;
            }
            
            Singleton<AppInput>.Instance.setAttackATrigger();
        }

        public void onAttackB()
        {
            if(Singleton<ButtonInteractableManager>.Instance.isInteractable)
            {
                Singleton<AppInput>.Instance.setSubmit();
                return;
            }

            Singleton<AppInput>.Instance.setAttackBTrigger();
        }

        public void onAttackX()
        {
            if(Singleton<ButtonInteractableManager>.Instance.isInteractable)
            {
                Singleton<AppInput>.Instance.setSubmit();
                return;
            }

            Singleton<AppInput>.Instance.setArtsATrigger();
        }

        public void onAttackY()
        {
            if(Singleton<ButtonInteractableManager>.Instance.isInteractable)
            {
                Singleton<AppInput>.Instance.setSubmit();
                return;
            }

            Singleton<AppInput>.Instance.setArtsBTrigger();
        }
    }    
}
