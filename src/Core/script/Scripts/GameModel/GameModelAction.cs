/*
 * Builds game-model behaviour from small Action steps grouped into States. A State is filled
 * through chained add calls, which set each action's owning GameModel, and then started: setup
 * runs first, then every action's start. Each update ticks all unfinished actions in parallel, and
 * the State counts as finished once none remain unfinished. Actions that finish at start
 * (noWaitFinish or always) never block a State, and those marked always keep being updated after
 * they finish. end calls each action's end and then the finalizer; think and thinkFinished hooks
 * run from updateThink, depending on isFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace app.gamemodel.action
{
    /// <summary>
    /// Holds actions that run side by side, together with optional setup, think and finalize
    /// callbacks, all built with a fluent interface.
    /// </summary>
    public class State
    {
        private List<Action> actions { get; set; }
        public bool isFinished { get; private set; }

        protected GameModel cachedGameModel { get; private set; }

        public int stateID { get; set; }

        public string name { get; set; } = null;

        System.Action think;

        System.Action thinkFinished;

        System.Action setup;
        System.Action finalize;

        public void initialize()
        {
            isFinished = false;
        }

        public State(GameModel owner)
        {
            actions = new List<Action>();
            cachedGameModel = owner;
        }

        /// <summary>
        /// Every add overload ends here; it shares the State's GameModel with the action, which
        /// must happen before start, because start reads cachedGameModel.cachedAnimator.
        /// </summary>
        public State add(Action act)
        {
            actions.Add(act);
            act.cachedGameModel = cachedGameModel;
            return this;
        }

        /// <summary>
        /// Wraps act so that it runs only if condition is true at the moment the State starts.
        /// </summary>
        public State conditional(Action act, Func<bool> condition)
        {
            return add(new Conditional(condition, act));
        }

        public State add(Func<bool> awaiter)
        {
            return add(new Funk(awaiter));
        }

        public State wait(float timer)
        {
            return add(new Timer(timer));
        }

        /// <summary>
        /// A plain callback becomes a GeneralEvent with noWaitFinish set, so it never holds the
        /// State open.
        /// </summary>
        public State add(System.Action act)
        {
            return add(new GeneralEvent() { onStart = act, noWaitFinish = true });
        }

        public State addFinalizer(System.Action finalizer)
        {
            finalize += finalizer;
            return this;
        }

        public State addThinkEvent(System.Action act)
        {
            think += act;
            return this;
        }

        public State addSetupEvent(System.Action s)
        {
            setup += s;
            return this;
        }

        public State addThinkFinishedEvent(System.Action act)
        {
            thinkFinished += act;
            return this;
        }

        /// <summary>
        /// The setup callbacks run before any action starts, and each start resets that action's
        /// own finish flag.
        /// </summary>
        public void start()
        {
            if (setup != null)
            {
                setup();
            }
            foreach (var index in actions)
            {
                index.start();
            }
            isFinished = false;
        }

        /// <summary>
        /// While the State is running the think callbacks are called; after it has finished,
        /// thinkFinished is called on every call instead.
        /// </summary>
        public void updateThink()
        {
            if (isFinished)
            {
                if (thinkFinished != null)
                {
                    thinkFinished();
                }
                return;
            }

            if (think != null)
            {
                think();
            }
        }

        /// <summary>
        /// Finished actions are skipped unless marked always. The State finishes once every action
        /// has finished after this tick, and an empty list finishes on the first update.
        /// </summary>
        public virtual void update()
        {
            bool f = false;
            foreach (var index in actions)
            {
                if (index.isFinished)
                {
                    if (index.always)
                    {
                        index.update();
                    }
                }
                else
                {
                    index.update();
                    if (index.isFinished == false)
                    {
                        f = true;
                    }
                }
            }
            this.isFinished = !f;
        }

        public virtual void lateUpdate()
        {
            foreach (var index in actions)
            {
                index.lateUpdate();
            }
        }

        /// <summary>
        /// Each action's end runs before the finalizers, so finalizers see the actions already
        /// ended.
        /// </summary>
        public virtual void end()
        {
            foreach (var index in actions)
            {
                index.end();
            }
            if (finalize != null)
            {
                finalize();
            }
        }

        /// <summary>
        /// Debug text: one line per action, the type name then its getInfo, separated by '|'.
        /// </summary>
        public string getInfo()
        {
            string t = string.Empty;
            foreach(var index in actions)
            {
                t += index.GetType().ToString() + "|"+ index.getInfo() + "\n";
            }
            return t;
        }
    };

    /// <summary>
    /// Base step. Subclasses set isFinished when they are done; they may also override lateUpdate,
    /// end and getInfo.
    /// </summary>
    public abstract class Action
    {
        public bool isParallel { get; set; }
        /// <summary>
        /// Marks an action that is finished from the start yet is still updated every frame by
        /// State.update, as SetWeight does.
        /// </summary>
        public bool always { get; set; }
        public bool isFinished { get; set; }
        /// <summary>
        /// Finishes the action as soon as it starts, so the State does not wait for it.
        /// </summary>
        public bool noWaitFinish { get; set; }
        public GameModel cachedGameModel { protected get; set; }

        public Animator cachedAnimator { protected get; set; }

        protected float deltaTime
        {
            get { return cachedGameModel.deltaTime; }
        }

        /// <summary>
        /// True once layer 0 has played through at least once (normalizedTime &gt;= 1); always
        /// false without an animator.
        /// </summary>
        protected bool isAnimationFinished()
        {
            if (cachedAnimator != null)
            {
                if (cachedAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1.0f)
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void start()
        {
            if (noWaitFinish || always)
            {
                isFinished = true;
            }
            else
            {
                isFinished = false;
            }

            // Copies the model's animator on each start; subclasses may replace it afterwards.
            cachedAnimator = cachedGameModel.cachedAnimator;
        }

        public virtual void update()
        {

        }

        public virtual void lateUpdate()
        {

        }

        public virtual void end()
        {
        }

        public virtual string getInfo()
        {
            return string.Empty;
        }
    };

    /// <summary>
    /// Plays a state on the model's animator or on targetAnimator, and by default finishes when
    /// layer 0 reaches the end of the clip.
    /// </summary>
    public class PlayAnimation : Action
    {
        public string animationName { get; set; }

        /// <summary>
        /// A non-zero hash takes precedence over animationName.
        /// </summary>
        public int hashID { get; set; }

        /// <summary>
        /// When set, the action never finishes by itself, so the State waits until something else
        /// ends it.
        /// </summary>
        public bool noAutoFinish { get; set; }
        public bool noFlip { get; set; }

        public Animator targetAnimator { get; set; }

        /// <summary>
        /// Skips the finish check on the first update after Play, so that check cannot see state
        /// info that predates the Play call.
        /// </summary>
        bool skipFirst { get; set; } = true;

        public PlayAnimation(int id = 0)
        {
            hashID = id;            
        }

        /// <summary>
        /// The base version leaves hashID unchanged and only flips the sprite. A moveDirection in
        /// radians within [-90°, 90°) keeps it unflipped, and anything else (for example π) flips
        /// it.
        /// </summary>
        protected virtual void updateHashID()
        {
            if (noFlip)
            {
                return;
            }
            if (cachedGameModel.moveDirection < Mathf.Deg2Rad * 90 && cachedGameModel.moveDirection >= -Mathf.Deg2Rad * 90)
            {
                cachedGameModel.flipSplite(false);
            }
            else
            {
                cachedGameModel.flipSplite(true);
            }
        }

        public override void start()
        {
            base.start();

            if(targetAnimator != null) { cachedAnimator = targetAnimator; }
            // Re-enables a disabled animator, since otherwise Play would have no effect.
            if (cachedAnimator != null && cachedAnimator.enabled == false) { cachedAnimator.enabled = true; }
            updateHashID();
            if (cachedAnimator != null)
            {
                if (hashID != 0)
                {
                    // Layer -1 with time 0 restarts the state from its beginning.
                    cachedAnimator.Play(hashID, -1, 0.0f);
                }
                else
                {
                    cachedAnimator.Play(animationName, -1, 0.0f);
                }
            }
            skipFirst = true;
        }

        public override void update()
        {
            base.update();
            if(skipFirst)
            {
                skipFirst = false;
                return;
            }
            if (!noAutoFinish && isAnimationFinished())
            {
                isFinished = true;
            }
        }
    };

    /// <summary>
    /// Picks one of three animations from the model's facing. Left reuses the right clip with the
    /// sprite flipped.
    /// </summary>
    public class PlayAnimation3 : PlayAnimation
    {
        private int animD { get; set; }
        private int animU { get; set; }
        private int animR { get; set; }

        public bool updateDirection { get; set; }
        public GameModel.Direction dir { get; set; }

        /// <summary>
        /// Tuple order is (right, up, down).
        /// </summary>
        public PlayAnimation3((int, int, int) anim) : base(0)
        {
            this.animR = anim.Item1;
            this.animU = anim.Item2;
            this.animD = anim.Item3;
        }

        public override void start()
        {
            // Reads the direction before base.start, because base.start calls updateHashID, which
            // reads dir.
            dir = cachedGameModel.getDirection();
            base.start();
        }

        public override void update()
        {
            base.update();
            // With updateDirection, a change of facing switches the clip but keeps the current
            // normalizedTime, so the motion carries on without restarting.
            if(updateDirection)
            {
                var d = cachedGameModel.getDirection();
                if(dir != d)
                {
                    dir = d;
                    updateHashID();
                    if (cachedAnimator != null)
                    {
                        cachedAnimator.Play(hashID, -1, cachedAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime);
                    }
                }
            }
        }

        protected override void updateHashID()
        {
            switch(dir)
            {
                case GameModel.Direction.Right:
                    hashID = animR;
                    cachedGameModel.flipSplite(false); 
                    break;
                case GameModel.Direction.Left:
                    hashID = animR;
                    cachedGameModel.flipSplite(true);
                    break;
                case GameModel.Direction.Up:
                    hashID = animU;
                    cachedGameModel.flipSplite(false);
                    break;
                case GameModel.Direction.Down:
                    hashID = animD;
                    cachedGameModel.flipSplite(false);
                    break;
            }
        }
    }

    /// <summary>
    /// With the default flag true it hides the model's sprite, and false shows it again; it
    /// finishes on its first update.
    /// </summary>
    public class HideSprite : Action
    {
        private bool flag { get; set; }

        public HideSprite(bool flag = true)
        {
            this.flag = flag;
        }

        public override void update()
        {
            if (cachedGameModel.cachedSprite != null)
            {
                cachedGameModel.cachedSprite.enabled = !flag;
            }
            isFinished = true;
        }
    };

    /// <summary>
    /// Moves in a straight line from the model's position to targetPos over maxTime. The shadow
    /// rises and grows to suggest a drop, while the model keeps to the line.
    /// </summary>
    public class StraightJump : Action
    {
        private Vector3 startPos { get; set; }
        private Vector3 endPos { get; set; }
        private float maxHeight { get; set; } = 0;
        private float maxTime { get; set; } = 0;
        /// <summary>
        /// Negative means no limit. Otherwise the end point is pulled in along the same direction;
        /// for example, start (0,0), target (10,0) and limit 4 give an end of (4,0).
        /// </summary>
        public float maxDistance { get; set; } = -1;
        private float timer { get; set; } = 0;

        private SpriteShadow shadow { get; set; } = null;

        public bool half { get; set; } = false;

        public StraightJump(float maxTime = 60, float maxHeight = 32)
        {
            this.maxTime = maxTime;
            this.maxHeight = maxHeight;
        }

        public override void start()
        {
            base.start();
            timer = 0;
            startPos = cachedGameModel.position;
            endPos = cachedGameModel.targetPos;
            if (maxDistance >= 0.0f)
            {
                var difference = endPos - startPos;
                if (difference.magnitude > maxDistance)
                {
                    endPos = startPos + difference.normalized * maxDistance;
                }
            }
            shadow = cachedGameModel.shadow;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            // Snaps exactly to endPos on the last frame, so the accumulated time never overshoots
            // the target.
            if (timer >= maxTime)
            {
                cachedGameModel.position = endPos;
                isFinished = true;
                return;
            }

            float time = timer / maxTime;
            Vector3 pos = Vector3.Lerp(startPos ,endPos ,time);

            if(shadow != null)
            {
                // The shadow starts maxHeight plus 0.5f.block() below the path and rises to
                // 0.5f.block() below it. Its size grows linearly from 0.5 to 1.
                shadow.transform.position = pos + new Vector3(0, (time - 1.0f) * maxHeight - 0.5f.block(), 0);
                shadow.setSize(0.5f + time * 0.5f);
            }

            cachedGameModel.position = pos;
        }

        public override void end()
        {
            shadow = null;
            base.end();
        }
    };

    /// <summary>
    /// Moves from the model's position to targetPos along an arc; the height is maxHeight times
    /// FloatExtensions.sin of time·factor. half keeps only the rising part, ending raised by
    /// maxHeight.
    /// </summary>
    public class Parabola : Action
    {
        private Vector3 startPos { get; set; }
        private Vector3 endPos { get; set; }
        public float maxHeight { get; set; } = 0;
        public float maxTime { get; set; } = 0;
        public float maxDistance { get; set; } = -1;
        private float timer { get; set; } = 0;

        private SpriteShadow shadow { get; set; } = null;

        public bool half { get; set; } = false;

        public Parabola(float maxTime = 60 , float maxHeight = 32)
        {
            this.maxTime = maxTime;
            this.maxHeight = maxHeight;
        }

        public override void start()
        {
            base.start();
            timer = 0;
            startPos = cachedGameModel.position;
            endPos = cachedGameModel.targetPos;
            if( maxDistance >= 0.0f)
            {
                Vector3 difference = endPos - startPos;
                if(difference.magnitude > maxDistance)
                {
                    endPos = startPos + difference.normalized * maxDistance;
                }
            }
            shadow = cachedGameModel.shadow;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;

            // At the end of a half arc the model stays maxHeight above endPos while the shadow
            // sits under endPos at size 0.5; a full arc lands on endPos.
            if ( timer >= maxTime)
            {
                if(half)
                {
                    Vector3 pos = endPos;
                    if (shadow != null)
                    {
                        shadow.transform.position = pos + new Vector3(0, - 0.5f.block(), 0);
                        shadow.setSize(0.5f);
                    }
                    pos.y += maxHeight;
                    cachedGameModel.position = pos;
                }
                else
                {
                    cachedGameModel.position = endPos;
                }
                isFinished = true;
                return;
            }

            var time = timer / maxTime;
            Vector3 start = Vector3.Lerp(this.startPos, endPos, time);

            // The argument runs from 0 to π for a full arc and from 0 to π/2 for half.
            float factor = half ? 0.5f * Mathf.PI : 1.0f * Mathf.PI;

            float sin = FloatExtensions.sin(time * factor);

            if (shadow != null)
            {
                shadow.transform.position = start + new Vector3(0, - 0.5f.block(), 0);
                // Shadow size is 1 when the sin value is 0 and shrinks toward 0.5 as the value
                // approaches 1; the shadow stays on the ground line.
                shadow.setSize(0.5f + (1.0f - sin) * 0.5f);
            }

            start.y += sin * maxHeight;

            cachedGameModel.position = start;
        }

        public override void end()
        {
            shadow = null;
            base.end();
        }
    };

    /// <summary>
    /// Finishes on the first update where waiter returns true; a null waiter never finishes.
    /// </summary>
    public class WaitUntil : Action
    {
        private Func<bool> waiter { get; set; }

        public WaitUntil(Func<bool> waiter)
        {
            this.waiter = waiter;
        }

        public override void update()
        {
            base.update();

            if (waiter != null)
            {
                if (waiter())
                {
                    isFinished = true;
                }
            }
        }
    }

    /// <summary>
    /// Evaluates condition only once, at start. When it is false the wrapper is finished at once,
    /// and the inner action is neither started nor ended.
    /// </summary>
    public class Conditional : Action
    {
        Func<bool> condition { get; set; }
        Action action { get; set; }
        bool started { get; set; } = false;
        public Conditional(Func<bool> condition , Action action)
        {
            this.condition = condition;
            this.action = action;
        }

        public override void start()
        {
            base.start();
            started = false;
            if (!condition())
            {
                isFinished = true;
                return;
            }
            action.cachedGameModel = cachedGameModel;
            action.start();
            started = true;
        }

        /// <summary>
        /// Mirrors the inner action's finish flag, so the wrapper ends when the inner action does.
        /// </summary>
        public override void update()
        {
            base.update();
            action.update();
            isFinished = action.isFinished;
        }

        public override void lateUpdate()
        {
            base.lateUpdate();
            if (started)
            {
                action.lateUpdate();
            }
        }

        public override void end()
        {
            if (started)
            {
                action.end();
                started = false;
            }
            base.end();
        }
    }

    /// <summary>
    /// Finishes once the summed deltaTime reaches the duration, so a duration of 0 finishes on the
    /// first update.
    /// </summary>
    public class Timer : Action
    {
        private float time { get; set; }
        private float timer { get; set; }

        public Timer(float t = 0)
        {
            this.time = t;
        }

        public override void start()
        {
            base.start();
            timer = 0;
        }

        public override void update()
        {
            base.update();
            timer += cachedGameModel.deltaTime;
            if(timer >= time)
            {
                isFinished = true;
            }
        }
    }

    /// <summary>
    /// Turns the model's Z rotation from its angle at start to degZ over duration, then snaps
    /// exactly to degZ.
    /// </summary>
    public class ChangeRotationZ : Action
    {
        public float duration { get; set; } = 10;
        public float degZ { get; set; } = 0;
        float timer { get; set; } = 0;
        float originalZ { get; set; } = 0;

        public override void start()
        {
            base.start();
            timer = 0;
            originalZ = cachedGameModel.transform.eulerAngles.z;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            if(timer >= duration)
            {
                var e = cachedGameModel.transform.eulerAngles;
                e.z = degZ;
                cachedGameModel.transform.eulerAngles = e;
                isFinished = true;
                return;
            }
            var o = cachedGameModel.transform.eulerAngles;
            // LerpAngle takes the shorter way round, so 350° to 10° turns through 0°, covering
            // 20°.
            o.z = Mathf.LerpAngle(originalZ, degZ, timer / duration);

            cachedGameModel.transform.eulerAngles = o;
        }
    }

    /// <summary>
    /// Asks the game camera for a shake and finishes after one update. State.update calls it again
    /// only if always is set; then, with repeatTimer &gt; 0, it shakes on the first tick and every
    /// repeatTimer after that.
    /// </summary>
    public class RequestCameraShake : Action
    {
        private float amp { get; set; }
        private float duration { get; set; }

        public float repeatTimer { get; set; } = 0.0f;
        private float timer { get; set; } = 0.0f;

        public RequestCameraShake(float amp = 2.5f , float duration = 0.2f)
        {
            this.amp = amp;
            this.duration = duration;
        }

        public override void update()
        {
            base.update();

            if(repeatTimer > 0.0f)
            {
                timer -= deltaTime;
                if(timer <= 0.0f)
                {
                    app.manager.GameManager.gameCamera.RequestCameraShake(amp, duration);
                    // Adding the period instead of resetting keeps the leftover time, so the
                    // interval does not drift.
                    timer += repeatTimer;
                }
            }
            else
            {
                app.manager.GameManager.gameCamera.RequestCameraShake(amp, duration);
            }

            isFinished = true;
        }
    };

    /// <summary>
    /// Requests collider id on owner when set, and on the model that runs it otherwise; it finishes
    /// after one call.
    /// </summary>
    public class RequestCollision : Action
    {
        int id;
        public GameModel owner { get; set; } = null;

        public RequestCollision(int i = 0)
        {
            id = i;
        }

        public override void update()
        {
            base.update();
            if(owner != null)
            {
                owner.requestCollider(id);
            }
            else
            {
                cachedGameModel.requestCollider(id);
            }
            isFinished = true;
        }
    }

    /// <summary>
    /// The constructor sets always, so the action never blocks the State, which reapplies the
    /// weight on every update.
    /// </summary>
    public class SetWeight : Action
    {
        float weight { get; set; } = 100;

        public SetWeight(float w = 100)
        {
            weight = w;
            always = true;
        }
        public override void update()
        {
            base.update();
            cachedGameModel.setWeight(weight);
            isFinished = true;
        }
    };

    /// <summary>
    /// Runs the callback during start and finishes there, so the callback fires even if the action
    /// is never updated.
    /// </summary>
    public class EventTrigger : Action
    {
        System.Action action { get; set; }

        public EventTrigger(System.Action action)
        {
            this.action = action;
        }

        public override void start()
        {
            base.start();
            if (action != null)
            {
                action();
            }
            isFinished = true;
        }
    };

    /// <summary>
    /// Wraps a DOTween tween and finishes from its onComplete callback.
    /// </summary>
    public class TweenAction : Action
    {
        Tween tween { get; set; } = null;

        public TweenAction(Tween tween)
        {
            // Auto-kill is disabled and the tween paused so the same tween can be restarted each
            // time the action starts; assigning onComplete replaces any callback it already had.
            tween.SetAutoKill(false);
            tween.Pause();
            this.tween = tween;
            this.tween.onComplete = setFinish;
        }

        private void setFinish()
        {
            isFinished = true;
        }

        public override void start()
        {
            base.start();
            // Restarts from the beginning including the delay; -1 leaves the delay unchanged.
            tween.Restart(true, -1);
        }

        public override void end()
        {
            tween.Pause();
            base.end();
        }
    }

    /// <summary>
    /// Sets the model's motionSpeed for the life of the State: applied at start, finished at once,
    /// and reset to 1 at end.
    /// </summary>
    public class MotionSpeed : Action
    {
        float speed { get; set; }

        public MotionSpeed(float speed)
        {
            this.speed = speed;
        }

        public override void start()
        {
            base.start();
            cachedGameModel.motionSpeed = speed;
            isFinished = true;
        }

        public override void end()
        {
            cachedGameModel.motionSpeed = 1.0f;
            base.end();
        }
    }

    /// <summary>
    /// Moves the model from its start position to target over duration, linearly or with an in-out
    /// ease, and lands exactly on target.
    /// </summary>
    public class LerpPosition : Action
    {
        float duration { get; set; }
        float timer { get; set; }

        public Vector3 target { get; set; }
        Vector3 self { get; set; }

        public bool isFixedPosition { get; set; } = false;

        public EasingLerps.EasingInOutType easing { get; set; }
        public bool useEasing { get; set; } = false;

        public LerpPosition(float duration)
        {
            this.duration = duration;
        }

        public override void start()
        {
            base.start();
            timer = 0;
            self = cachedGameModel.position;
            // Unless isFixedPosition is set, the target is taken from the model's targetPos at
            // start.
            if (!isFixedPosition)
            {
                target = cachedGameModel.targetPos;
            }
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            if (timer >= duration)
            {
                isFinished = true;
                cachedGameModel.position = target;
                return;
            }

            if(useEasing)
            {
                cachedGameModel.position = Vector3.Lerp(self, target, EasingLerps.EasingLerp(EasingLerps.EasingLerpsType.InOut, easing, timer / duration,0, 1, 1));
            }
            else
            {
                cachedGameModel.position = Vector3.Lerp(self, target, timer / duration);
            }


        }
    }

    /// <summary>
    /// Rushes along the model's moveDirection until the travelled distance reaches maxDistance,
    /// then brakes to a stop; it also brakes when it meets terrain head-on.
    /// </summary>
    public class MoveRush : Action
    {
        float maxDistance { get; set; }
        float originalSpeed { get; set; }
        float speed { get; set; }
        Vector3 moveVector { get; set; }
        float distance { get; set; }
        /// <summary>
        /// Phase: 0 is rushing and 1 is braking.
        /// </summary>
        int rno { get; set; }
        
        public MoveRush(float maxDistance , float speed)
        {
            this.maxDistance = maxDistance;
            this.originalSpeed = speed;
        }

        public override void start()
        {
            base.start();
            // The unit direction is built from the cos and sin of moveDirection, taken once at
            // start.
            moveVector = new Vector3(cachedGameModel.moveDirection.cos(), cachedGameModel.moveDirection.sin(), 0);
            distance = 0.0f;
            rno = 0;
            this.speed = this.originalSpeed;
        }

        public override void update()
        {
            base.update();

            switch(rno)
            {
                case 0:
                {
                    if(cachedGameModel.terrainHitResult != null)
                    {
                        var d = cachedGameModel.terrainHitResult.Value.normal.dot(moveVector);

                        // A dot product below -0.5 means the surface normal points back against
                        // the move direction, within 60° of straight on; the action then brakes
                        // for this frame instead of moving.
                        if( d < -0.5f)
                        {
                            updateBreak();
                            return;
                        }
                    }

                    // The distance is counted as speed × deltaTime, while moveDelta receives the
                    // raw speed.
                    distance += speed * deltaTime;
                    if(distance >= maxDistance)
                    {
                        rno = 1;
                    }
                    cachedGameModel.moveDelta(moveVector.x * speed, moveVector.y * speed);
                }
                break;
                case 1:
                {
                    updateBreak();
                }
                break;
            }
        }
        
        /// <summary>
        /// Lowers the speed by 0.75 × deltaTime and finishes once it reaches 0. For example, speed
        /// 3 with deltaTime 1 steps 2.25, 1.5, 0.75, 0 and finishes on the fourth call.
        /// </summary>
        private void updateBreak()
        {
            speed -= deltaTime * 0.75f;
			if( speed <= 0.0f)
            {
                isFinished = true;
                return;
            }
            cachedGameModel.moveDelta(moveVector.x * speed, moveVector.y * speed);
        }
    }
};
