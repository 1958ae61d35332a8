/*
 * Shows an icon for an Enemy's petState; Start subscribes to the owner's state, and each new value
 * indexes Icons, so Icons must follow PetState order and owner must be set before Start.
 */
using System;
using UniRx;
using UnityEngine;

namespace app
{
    public class PetIcon : MonoBehaviour {

        [SerializeField] private Sprite[] Icons;
        [SerializeField] private SpriteRenderer Renderer;

        public Enemy owner { get; set; }

        // Start is called before the first frame update
        void Start() {
            if(owner != null) {
                owner.ObserveEveryValueChanged(x => x.petState).Subscribe(x => changeIcon(x)).AddTo(owner.gameObject);
            }
        }

        private void changeIcon(Enemy.PetState state) {
            Renderer.sprite = Icons[(int)state];
        }

    }
}
