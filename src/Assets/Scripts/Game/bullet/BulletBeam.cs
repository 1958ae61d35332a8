/*
 * Beam bullet that goes through the states Start, Loop and End. In Start it grows from zero Y
 * scale, in Loop it keeps collider CollisionID active for Duration, and in End it shrinks and
 * kills itself. With a Notice sprite assigned, Start first shows the notice along the beam for
 * NoticeFrame and hides it before the grow tween; without one the tween starts at once and a
 * looping SE plays. Each Update clips the beam against walls, shortening the sprite and the attack
 * capsule to the distance to the hit point. erase jumps to End from Start or Loop so the shrink
 * and kill still happen.
 */
using DG.Tweening;
using app.gamemodel.action;
using UnityEngine;

namespace app.bullet
{
    public class BulletBeam : Bullet
    {
        [SerializeField]
        int CollisionID = 1;
        [SerializeField]
        float Duration = 60f;
        [SerializeField]
        float Wait = 40f;

        [SerializeField]
        float NoticeFrame = 40f;

        [SerializeField]
        private SpriteRenderer Notice = null;
        [SerializeField]
        public float SizeX = 224f;
        private const float SizeY = 16f;
        private enum State
        {
            Start,
            Loop,
            End,
        }
        protected override void Awake()
        {
            base.Awake();

            this.createStateList<State>();

            if (Notice != null)
            {
                // Wait serves as both the tween length and the wait after it, so the beam reaches
                // full height just as the state finishes.
                var t = transform.DOScaleY(1.0f, Wait).SetEase(Ease.InSine);
                var s = new app.gamemodel.action.Sequence()
                    .add(showNotice)
                    .wait(NoticeFrame)
                    .add(hideNotice)
                    .add(new TweenAction(t))
                    .wait(Wait)
                    ;
                createState((int)State.Start)
                    .add(s)
                    .add(new RequestCommonSE(3, 15))
                    .addThinkFinishedEvent(() =>
                    {
                        this.setState(State.Loop, false);
                    })
                    ;
            }
            else
            {
                var t = transform.DOScaleY(1.0f, Wait).SetEase(Ease.InSine);

                createState((int)State.Start)
                    .add(new TweenAction(t))
                    .wait(Wait)
                    .add(new RequestCommonSE(3, 14){loopTimer = 10f})
                    .addThinkFinishedEvent(() =>
                    {
                        this.setState(State.Loop, false);
                    })
                    ;

            }


            createState((int)State.Loop)
                .wait(Duration)
                .add(new RequestCollision(CollisionID) { always = true })
                .addThinkFinishedEvent(() =>
                {
                    this.setState(State.End, false);
                })
                ;

            // End shrinks Y to zero over 10 units and waits the same 10 before killing.
            var t2 = transform.DOScaleY(0.0f, 10f).SetEase(Ease.InSine);
            createState((int)State.End)
                .add(new TweenAction(t2))
                .wait(10f)
                .addThinkFinishedEvent(kill)
                ;

            // A zero Y scale keeps the beam invisible until the Start tween grows it.
            transform.localScale = new Vector3(1f, 0f, 1f);
        }

        public void erase()
        {
            // A call during End is ignored, so repeated erase calls do not restart the shrink.
            if(this.isState(State.Loop) || this.isState(State.Start))
            {
                this.setState(State.End, false);
            }  
        }

        protected override void start()
        {
            base.start();
            transform.localScale = new Vector3(1f, 0f, 1f);
            this.setState(State.Start, false);
        }

        protected override void Start()
        {
            base.Start();
            if (Notice != null)
            {
                // Moving Notice under the beam's parent keeps it from being squashed by the beam's
                // own Y-scale tween.
                Notice.transform.SetParent(transform.parent);
                Notice.transform.localScale = Vector3.one;
            }
        }

        private void showNotice()
        {
            if(Notice != null)
            {
                Notice.gameObject.SetActive(true);
                // SpriteRenderer.size is a struct property, so it is copied, edited and assigned
                // back.
                var s = Notice.size;
                s.x = SizeX;
                Notice.size = s;
                Notice.transform.position = position;
                Notice.transform.rotation = rotation;
            }
        }

        protected override void OnDestroy()
        {
            if (Notice != null)
            {
                // Notice no longer sits under the beam's transform, so it is destroyed here
                // separately.
                Destroy(Notice);
            }
            base.OnDestroy();
        }

        private void hideNotice()
        {
            if (Notice != null)
            {
                Notice.gameObject.SetActive(false);
            }
        }

        public override bool dispose()
        {
            // The notice is hidden before disposal so it does not stay on screen.
            hideNotice();
            return base.dispose();
        }

        protected override void Update()
        {
            base.Update();

            size.x = SizeX;
            size.y = SizeY;
            var rad = moveDirection;
            // The wall test runs from position along moveDirection for SizeX. With SizeX 224 and a
            // wall 100 away, size.x and the capsule both become 100; with no wall they stay 224.
            if (app.manager.GameManager.Instance.stagegenerator.checkWall(position, position + new Vector3(SizeX * rad.cos(), SizeX * rad.sin()), ref result, 16 ))
            {
                size.x = (position - result).magnitudeXY();
                cachedCollisionController.attackCapsuleSizeXow = size.x;
                cachedSprite.size = size;
            }
            else
            {
                cachedCollisionController.attackCapsuleSizeXow = SizeX;
                cachedSprite.size = size;
            }
        }

        /// <summary>
        /// Filled through the ref argument of checkWall with the wall hit point.
        /// </summary>
        private Vector3 result;
        private Vector3 size;
    }

}
