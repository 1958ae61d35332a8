/*
 * Runs a spinning shuriken enemy that starts asleep and idles forever in a single Wait state. Once
 * awake, it uses damage collider 0 each frame and spins its TargetTransform; while asleep the
 * collider ID is -1. Spin speed climbs while callers set isAccel and decays otherwise. Setting
 * isDamaged shows the damage sprite, stops the afterimage and resets spin speed, and clearing it
 * runs wakeup again.
 */
using app.gamemodel;
using UnityEngine;

namespace app.enemy
{
    public class EnemyShuriken : Enemy
    {
        public enum ESState
        {
            Wait = 0,
            Damage = 1,
            Attack = 2,
        }

        [SerializeField]
        private Transform TargetTransform;

        [SerializeField]
        private Vector3 BasePosition = Vector3.zero;

        [SerializeField]
        private bool Reverse;

        [SerializeField]
        public SpriteRenderer ChildSprite;

        [SerializeField]
        public SpriteRenderer Lighting;

        [SerializeField]
        private Sprite NormalSprite;

        [SerializeField]
        private Sprite DamageSprite;

        [SerializeField]
        private AfterImagerController AfterImage;

        /// <summary>
        /// Starts true; only wakeup clears it, and nothing shown sets it back.
        /// </summary>
        public bool isSleep { get; private set; } = true;

        public Color lightingColor { get; } = new Color(0f, 0f, 0.5f);

        /// <summary>
        /// Working copy of BasePosition whose y alone is rewritten by the bob, so x and z keep
        /// their base values.
        /// </summary>
        private Vector3 posOffset;

        private float actionTimer { get; set; }

        /// <summary>
        /// Spin angle in radians, turned into degrees when applied; it is not wrapped.
        /// </summary>
        private float localRotation { get; set; }

        public bool isAccel { get; set; }

        private float speed { get; set; }

        private bool _isDamaged { get; set; }

        public bool isDamaged
        {
            get
            {
                return _isDamaged;
            }
            set
            {
                // Acts only on a real change, so assigning the current value again neither
                // restarts the afterimage nor calls wakeup.
                if(_isDamaged != value)
                {
                    _isDamaged = value;
                    if(value)
                    {
                        ChildSprite.sprite = DamageSprite;
                        AfterImage.stop();
                        speed = 0.02f;
                    }
                    else
                    {
                        wakeup();
                    }
                }
            }
        }

        public void wakeup()
        {
            ChildSprite.sprite = NormalSprite;
            isSleep = false;
            requestEffect(0, 0f, false, true);
            AfterImage.start();
        }

        public void kill()
        {
            AfterImage.stop();
            addStatus(CharacterStatus.Die);
            hp = 0;
        }

        protected override void Awake()
        {
            base.Awake();

            cogOffset = 0f;
            isNoTerrainHit = true;

            createStateList<ESState>(-1);

            posOffset = BasePosition;

            createState((int)ESState.Wait)
                .add(new app.gamemodel.action.Endless());

            speed = 0.02f;
        }

        private void updateBasePosition()
        {
            // Bobs y up to 32 either side of BasePosition.y; the phase advances 0.1 per deltaTime
            // unit, so one cycle takes about 63 units.
            var d = BasePosition.y + 32f * actionTimer.sin();
            posOffset.y = d;
            position = posOffset;
            actionTimer += 0.1f * deltaTime;
        }

        public bool isDefaultSpeed()
        {
            return speed == 0.02f;
        }

        private void updateRotation()
        {
            // isAccel is a one-frame request cleared below, so speed keeps climbing only while
            // something sets it every frame; from 0.02, the 0.4 cap takes 95 deltaTime units.
            if(isAccel)
            {
                speed += 0.004f * deltaTime;
                speed = speed.min(0.4f);
            }
            else
            {
                speed -= 0.004f * deltaTime;
                speed = speed.max(0.02f);
            }
            isAccel = false;

            // The transform takes the angle from before this frame's step, so the visible spin
            // trails localRotation by one update.
            TargetTransform.transform.rotation = Quaternion.Euler(0f, 0f, localRotation.deg());
            
            if(Reverse)
            {
                localRotation -= speed * deltaTime;
            }
            else
            {
                localRotation += speed * deltaTime;
            }
        }

        public void createBarrier()
        {
            requestCollider(3);
            requestEffect(0, 0f, false, false);
        }

        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            data.addFlag(CollisionContoller.DamageData.DamageFlag.ListenerNoEffect);
            // Hits land at 75%, e.g. 40 damage becomes 30.
            data.damage *= 0.75f;
            setDamageEffect(data);
        }

        protected override void Update()
        {
            base.Update();

            if(isSleep)
            {
                DamageColliderID = -1;
            }
            else
            {
                DamageColliderID = 0;
            }

            if(!isSleep && !isDamaged)
            {
                updateRotation();
            }
        }
    }
}
