/*
 * Provides the shared base for game characters. It tracks health, dead points, status bit flags
 * and elemental bad statuses, reads player input, and reacts to collision hits. Start registers
 * the character with the enemy manager, subscribes onDamageHit and onAttackHit to the collision
 * controller, and adds a press body when the parameter resource gives a press radius; OnDestroy
 * undoes the registration and flags that body for disposal. Each Update refreshes the current room
 * and decays bad-status buildup, while LateUpdate reverts detained movement, runs terrain
 * collision and applies any active bad status. Damage flows from onDamageHit into hp, dp and
 * setDieStatus, which ends in the onDie hook.
 */
namespace app
{
    using app.manager;
    using app.gamemodel.action;
    using System.Collections.Generic;
    using app.vfx;
    using UnityEngine;

    /// <summary>
    /// Unity adds the collision controller automatically, and Start subscribes to its hit events.
    /// </summary>
    [RequireComponent(typeof(CollisionContoller))]
    public abstract class Character : GameModel
    {
        public enum EffectTarget
        {
            Root,
            Attack00,
        }

        public enum EffectType
        {
            Attack00,
            Attack01,
        }

        /// <summary>
        /// Short-lived flags. swapStatus copies them into characterTempStatusOld and clears them,
        /// so isTempStatusOld sees the set gathered before the last swap.
        /// </summary>
        [System.Flags]
        public enum CharacterTempStatus
        {
            Jump = 1 << 0,
            Damage = 1 << 1,
            JumpTrigger = 1 << 2,
            AutoFall = 1 << 3,
            AutoWait = 1 << 4,
            DieTriggered = 1 << 5,
            RoomChanged = 1 << 6,
            Attack = 1 << 7,
            AttackStart = 1 << 8,
            DamageHit = 1 << 9,
            Detention = 1 << 10,
            DetentionRelease = 1 << 11,
            HideAttackIcon = 1 << 12,
            NoDamage = 1 << 13,
            AttackHit = 1 << 14,
            Push = 1 << 15,
            SmallKnockBack = 1 << 16,
            NoKnockBack = 1 << 17,
            PressOff = 1 << 18,
            Poison = 1 << 19,
            NoBadStatus = 1 << 20,

            NoLockon = 1 << 20,

        }

        /// <summary>
        /// Lasting flags set by setDieStatus and removed only through subStatus.
        /// </summary>
        [System.Flags]
        public enum CharacterStatus
        {
            Die = 1 << 0,
            DieEnd = 1 << 1,
        }

        private enum ActionID
        {
            Wait,
        }

        /// <summary>
        /// isButtonOn and isButtonTrigger take one value at a time and pass its name to Unity's
        /// Input, so each name must be defined as a button in the input settings.
        /// </summary>
        public enum Button
        {
            Jump = 1 << 0,
            NormalAttack = 1 << 1,
            Right = 1 << 2,
            Left = 1 << 3,
            Up = 1 << 4,
            Down = 1 << 5,
            Dash = 1 << 6,
            PowerAttack = 1 << 7,
            Guard = 1 << 8,
        }

        /// <summary>
        /// Max is only a count that sizes badStatusValue and bounds the loops. The loops start at
        /// Fire, so the None slot is never reset or decayed.
        /// </summary>
        public enum BadStatus
        {
            None,
            Fire,
            Thunder,
            Ice,
            Max,
        }

        public GameObject vfxAttack00;

        /// <summary>
        /// Interval between fire damage ticks, in the same units as deltaTime; setBadStatus loads
        /// it and updateBadStatus counts it down.
        /// </summary>
        private const float FireDamageTiming = 30f;

        // 移動パラメータ.
        public float Speed;

        // ノックバック移動ベクトル.
        [System.NonSerialized]
        public Vector3 knockBackVec;

        /// <summary>
        /// Subclasses supply this. Start reads PressRadius, PressOffset and DefaultWeight from it
        /// and skips the press body when it is null.
        /// </summary>
        protected abstract CharacterParameterResource characterParameter { get; }

        public Vector3 pushVector
        {
            get;
            set;
        }

        public bool isNoTerrainHit { get; set; }

        protected bool autoDieDisabled { get; set; }

        public int randomSeed { get; set; }

        public GameModel weakPoint { get; protected set; }

        bool isRequestEffect { get; set; }

        EffectType effectType { get; set; }

        /// <summary>
        /// Stores the requested effect type and raises a request flag for checkEffect, which
        /// LateUpdate calls.
        /// </summary>
        public void A_RequestEffect(EffectType effect)
        {
            isRequestEffect = true;
            effectType = effect;
        }

        void checkEffect()
        {
        }

        /// <summary>
        /// Stops the EffectGenerator on each held effect object and then empties the list.
        /// Destroyed entries are skipped, and objects without a generator are only dropped from the
        /// list.
        /// </summary>
        private void clearAllCreatedEffects()
        {
            foreach (var vfx in createdEffectHolder)
            {
                if (vfx == null || vfx.gameObject == null)
                {
                    continue;
                }

                var generator = vfx.gameObject.GetComponent<EffectGenerator>();

                if (generator != null)
                {
                    generator.StopAll();
                }
            }

            createdEffectHolder.Clear();
        }

        /// <summary>
        /// Current flags, gathered with addTempStatus until swapStatus moves them into
        /// characterTempStatusOld.
        /// </summary>
        CharacterTempStatus characterTempStatus { get; set; }

        CharacterTempStatus characterTempStatusOld { get; set; }

        /// <summary>
        /// OR-ing lets several flags build up between swaps; a flag that is already set stays set.
        /// </summary>
        public void addTempStatus(CharacterTempStatus status)
        {
            characterTempStatus |= status;
        }

        public bool isTempStatus(CharacterTempStatus status)
        {
            // True when any bit of status is set, so passing several flags tests them as OR.
            return (characterTempStatus & status) != 0;
        }

        public bool isTempStatusOld(CharacterTempStatus status)
        {
            return (characterTempStatusOld & status) != 0;
        }


        CharacterStatus characterStatus { get; set; }

        public void addStatus(CharacterStatus status)
        {
            characterStatus |= status;
        }

        /// <summary>
        /// Clears just the given bits and leaves the others alone.
        /// </summary>
        public void subStatus(CharacterStatus status)
        {
            characterStatus &= ~status;
        }

        public bool isStatus(CharacterStatus status)
        {
            return (characterStatus & status) != 0;
        }

        // バッドステータス.
        BadStatus badStatus { get; set; }
        /// <summary>
        /// Buildup for each bad status, indexed by the enum value. addBadStatus raises it,
        /// updateBadStatusTimer decays it and setBadStatus zeroes it.
        /// </summary>
        float[] badStatusValue { get; set; } = new float[(int)BadStatus.Max];
        /// <summary>
        /// Remaining duration of the active bad status. While it is above zero, isBadStatus can
        /// report the status and addBadStatus refuses new buildup.
        /// </summary>
        float badStatusTimer { get; set; }
        /// <summary>
        /// Countdown to the next fire damage tick.
        /// </summary>
        float fireDamageTiming { get; set; }

        /// <summary>
        /// Zeroes the buildup of each real status and clears the active one. badStatusTimer is left
        /// as it is; updateBadStatus calls this only after the timer has run out.
        /// </summary>
        protected void resetBadStatus()
        {
            for (var i = BadStatus.Fire; i < BadStatus.Max; ++i)
            {
                badStatusValue[(int)i] = 0f;
            }

            badStatus = BadStatus.None;
        }

        /// <summary>
        /// Drains buildup by a quarter of deltaTime per call, so a value of 50 with deltaTime 1
        /// drops to 49.75. A value can dip slightly below zero on its last step and is then left
        /// alone.
        /// </summary>
        void updateBadStatusTimer()
        {
            for (var i = BadStatus.Fire; i < BadStatus.Max; ++i)
            {
                if (badStatusValue[(int)i] > 0f)
                {
                    badStatusValue[(int)i] -= deltaTime * 0.25f;
                }
            }
        }

        /// <summary>
        /// Buildup is ignored while a bad status is active. For example, adding 60 and then 50
        /// gives 110, which passes the 100 threshold and calls setBadStatus.
        /// </summary>
        public void addBadStatus(BadStatus status, float value)
        {
            // ステータス攻撃の治療中はダメ.
            if (badStatusTimer > 0f)
            {
                return;
            }

            // バッドステータスの加算.
            badStatusValue[(int)status] += value;

            // しきい値を超えたので強制的にステータスを変更する.
            if (badStatusValue[(int)status] >= 100f)
            {
                this.setBadStatus(status);
            }
        }

        /// <summary>
        /// Activating one status wipes all buildup and replaces any previous status. Bosses and
        /// strong characters get a timer of 180 and others 900, and the fire tick countdown
        /// restarts at FireDamageTiming.
        /// </summary>
        void setBadStatus(BadStatus status)
        {
            for (var i = BadStatus.Fire; i < BadStatus.Max; ++i)
            {
                badStatusValue[(int)i] = 0f;
            }

            badStatus = status;

            this.fireDamageTiming = FireDamageTiming;

            if (this.isBoss || this.isStrong)
            {
                badStatusTimer = 180f;
            }
            else
            {
                badStatusTimer = 900f;
            }
        }

        /// <summary>
        /// Reports the status only while its timer is positive, so an expired status reads as
        /// inactive even before resetBadStatus clears it.
        /// </summary>
        public bool isBadStatus(BadStatus status)
        {
            if (badStatusTimer <= 0f)
            {
                return false;
            }

            return badStatus == status;
        }

        public virtual string detail
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Effect objects that are stopped and cleared whenever a state finishes or is canceled.
        /// </summary>
        private List<GameObject> createdEffectHolder { get; set; } = new List<GameObject>();

        public GameModel target { get; set; }

        public int yoyakuID { get; set; } = -1;

        /// <summary>
        /// Room containing the character, refreshed in Update; it keeps its last value when no
        /// stage generator exists.
        /// </summary>
        public StageGenerator.Room currentRoom { get; private set; }

        /// <summary>
        /// Distance to the player, computed by lengthXY between the two positions.
        /// </summary>
        public float getPlayerDistance()
        {
            return GameManager.player.position.lengthXY(position);
        }

        /// <summary>
        /// Both finishing and canceling a state stop the held effects after the base handling.
        /// </summary>
        protected override void onStateFinished()
        {
            base.onStateFinished();

            this.clearAllCreatedEffects();
        }

        protected override void onStateCanceled()
        {
            base.onStateCanceled();

            this.clearAllCreatedEffects();
        }

        // 体力.
        public virtual int hp { get; protected set; }
        public virtual int maxHP { get; protected set; }
        public float attack { get; set; }

        /// <summary>
        /// Integer hp over float maxHP, so 30 of 120 gives 0.25. A zero maxHP yields NaN or
        /// infinity.
        /// </summary>
        public float hpRate
        {
            get
            {
                return this.hp / (float)this.maxHP;
            }
        }

        /// <summary>
        /// Sets maximum and current hp together, so the character starts at full health.
        /// </summary>
        public void initializeHP(int h)
        {
            this.maxHP = this.hp = h;
        }

        // デッドポイント.
        public float dp { get; protected set; }

        public float maxDP { get; private set; }

        public bool isMaxHp
        {
            get
            {
                return this.hp >= this.maxHP;
            }
        }

        /// <summary>
        /// Sets maximum and current dp together, the same way initializeHP does.
        /// </summary>
        public void initializeDP(float d)
        {
            this.maxDP = this.dp = d;
        }

        protected void resetHP()
        {
            this.hp = this.maxHP;
        }

        protected void resetDP()
        {
            this.dp = this.maxDP;
        }

        public virtual void requestFootStep()
        {
        }

        /// <summary>
        /// hp at or below zero counts as dead. onDamageHit clamps hp only for NoDie attacks, so
        /// hits can push it below zero.
        /// </summary>
        public bool isDead
        {
            get
            {
                return this.hp <= 0f;
            }
        }

        /// <summary>
        /// True once DieEnd is set, which setDieStatus skips when autoDieDisabled is true.
        /// </summary>
        public bool isDeadEnd
        {
            get
            {
                return this.isStatus(CharacterStatus.DieEnd);
            }
        }

        public  bool isBoss { get; protected set; }

        public bool isStrong { get; protected set; }

        public bool isTrap { get; set; }

        protected bool isEventPlaying { get; private set; }

        /// <summary>
        /// While an event plays, every input query reports no input.
        /// </summary>
        public override void onEventStarted()
        {
            base.onEventStarted();
            isEventPlaying = true;
        }

        public override void onEventFinished()
        {
            base.onEventFinished();
            isEventPlaying = false;
        }

        /// <summary>
        /// Moves the current temp flags into the old set and starts an empty set, so
        /// isTempStatusOld answers for the flags gathered before this call.
        /// </summary>
        public void swapStatus()
        {
            this.characterTempStatusOld = this.characterTempStatus;
            this.characterTempStatus = 0;
        }

        /// <summary>
        /// Right is checked before Left, so holding both reads as a right direction; on each side
        /// Up wins over Down. For example, holding Left and Down gives DownLeft.
        /// </summary>
        public pad.Direction getPadDirection()
        {
            if (this.isEventPlaying)
            {
                return pad.Direction.None;
            }

            if (this.isButtonOn(Button.Right))
            {
                if (this.isButtonOn(Button.Up))
                {
                    return pad.Direction.UpRight;
                }
                else if(this.isButtonOn(Button.Down))
                {
                    return pad.Direction.DownRight;
                }
                else
                {
                    return pad.Direction.Right;
                }
            }
            else if (this.isButtonOn(Button.Left))
            {
                if (this.isButtonOn(Button.Up))
                {
                    return pad.Direction.UpLeft;
                }
                else if (this.isButtonOn(Button.Down))
                {
                    return pad.Direction.DownLeft;
                }
                else
                {
                    return pad.Direction.Left;
                }
            }
            else
            {
                if (this.isButtonOn(Button.Up))
                {
                    return pad.Direction.Up;
                }
                else if(this.isButtonOn(Button.Down))
                {
                    return pad.Direction.Down;
                }
                else
                {
                    return pad.Direction.None;
                }
            }
        }

        /// <summary>
        /// Direction buttons report the held state, either the button or the axis past 0.5, rather
        /// than only the press. Jump, NormalAttack, Dash and PowerAttack are true only on the frame
        /// the button goes down, and any other button returns false.
        /// </summary>
        public bool isButtonTrigger(Button button)
        {
            if (this.isEventPlaying)
            {
                return false;
            }

            switch (button)
            {
                case Button.Left:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Horizontal") <= -0.5f;
                }
                case Button.Right:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Horizontal") >= 0.5f;
                }
                case Button.Up:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Vertical") <= -0.5f;
                }
                case Button.Down:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Vertical") >= 0.5f;
                }
                case Button.Jump:
                case Button.NormalAttack:
                {
                    return Input.GetButtonDown(button.ToString());
                }
                case Button.Dash:
                {
                    return Input.GetButtonDown(button.ToString());
                }
                case Button.PowerAttack:
                {
                    return Input.GetButtonDown(button.ToString());
                }
            }

            return false;
        }

        /// <summary>
        /// Held-state check. Jump and NormalAttack use GetButton, Dash still uses GetButtonDown,
        /// and PowerAttack and Guard fall through to false.
        /// </summary>
        public bool isButtonOn(Button button)
        {
            if (this.isEventPlaying)
            {
                return false;
            }

            switch (button)
            {
                case Button.Left:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Horizontal") <= -0.5f;
                }
                case Button.Right:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Horizontal") >= 0.5f;
                }
                case Button.Up:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Vertical") <= -0.5f;
                }
                case Button.Down:
                {
                    return Input.GetButton(button.ToString()) || Input.GetAxisRaw("Vertical") >= 0.5f;
                }
                case Button.Jump:
                case Button.NormalAttack:
                {
                    return Input.GetButton(button.ToString());
                }
                case Button.Dash:
                {
                    return Input.GetButtonDown(button.ToString());
                }
            }

            return false;
        }

        public bool isDirectionButtonOn()
        {
            return this.isButtonOn(Button.Left) || this.isButtonOn(Button.Right) || this.isButtonOn(Button.Up) || this.isButtonOn(Button.Down);
        }

        /// <summary>
        /// Builds an animation action named through getStateName; the two flags pass straight
        /// through.
        /// </summary>
        protected PlayAnimation createPlayAnimation(int stateID, bool _noAutoFinish = false, bool _noWaitFinish = false)
        {
            return new PlayAnimation(0) { animationName = this.getStateName(stateID), noAutoFinish = _noAutoFinish, noWaitFinish = _noWaitFinish, };
        }

        /// <summary>
        /// Appends the state's animation with noAutoFinish true and noWaitFinish false.
        /// </summary>
        protected void addWaitAction(State s, int stateID)
        {
            s.add(this.createPlayAnimation(stateID, true));
        }

        protected override void Awake()
        {
            base.Awake();

            this.cogOffset = 16f;
        }

        protected override void Start()
        {
            base.Start();

            // The null-conditional call lets a character start even when no enemy manager exists.
            EnemyManager.Instance?.registerCharacter(this);

            // These handlers drive hp loss, death and the AttackHit flag.
            var collisionController = this.cachedCollisionController;
            collisionController.onDamageHit += this.onDamageHit;
            collisionController.onAttackHit += this.onAttackHit;

            // A press body is added only when a parameter resource exists and its radius is
            // positive, so pressWork can stay null.
            if (this.characterParameter != null && this.characterParameter.PressRadius > 0f)
            {
                this.pressWork = Singleton<CollisionSystem>.Instance.add(
                    this.characterParameter.PressRadius,
                    this.transform,
                    this.characterParameter.PressOffset,
                    this.characterParameter.DefaultWeight);
            }
        }

        protected override void OnDestroy()
        {
            EnemyManager.Instance?.releaseCharacter(this);

            base.OnDestroy();

            if (this.pressWork != null)
            {
                // Flags the press body for disposal instead of removing it directly.
                this.pressWork.dispose = true;
            }
        }

        protected override void Update()
        {
            // The room is compared before base.Update, so the RoomChanged flag is already set when
            // the base logic runs.
            var old = this.currentRoom;

            if (GameManager.Instance.stagegenerator != null)
            {
                this.currentRoom = GameManager.Instance.stagegenerator.getRoom(position);
            }

            if (old != this.currentRoom)
            {
                this.addTempStatus(CharacterTempStatus.RoomChanged);
            }

            base.Update();

            // 必要なくなった.
            if (this.isTempStatus(CharacterTempStatus.PressOff))
            {
                this.pressWork.weight = -1f;
            }

            // Buildup decays on every Update, even while the character is dead or a status is
            // active.
            this.updateBadStatusTimer();
        }

        protected override void LateUpdate()
        {
            base.LateUpdate();

            // 移動をキャンセルする.
            if (this.isTempStatus(CharacterTempStatus.Detention))
            {
                // Restores oldPosition before terrain collision runs.
                this.position = this.oldPosition;
            }

            // 地形との当たり判定をとる.
            if (!this.isNoTerrainHit)
            {
                this.updateTerrainHit();
            }

            // ジャンプ状態を即反映させたい.
            if (this.isTempStatus(CharacterTempStatus.Jump))
            {
                this.isJump = true;
            }

            this.checkEffect();

            // Handles at most one active status per call, checked in the order Fire, Ice, Thunder.
            this.updateBadStatus();
        }

        // バッドステータス.
        void updateBadStatus()
        {
            // 死んでいる場合はしない.
            if (this.isDead)
            {
                return;
            }

            // 炎状態.
            if (this.isBadStatus(BadStatus.Fire))
            {
                // Tints the character while it burns; Ice and Thunder use their own colors.
                this.setColor(ColorResource.orange);

                // 間隔ごとに最大HP、最低１のダメージが入る.
                {
                    // With FireDamageTiming 30 and deltaTime 1, damage lands every 30 calls.
                    // Adding the interval back keeps any leftover time instead of dropping it.
                    this.fireDamageTiming -= this.deltaTime;

                    if (this.fireDamageTiming <= 0f)
                    {
                        this.fireDamageTiming += FireDamageTiming;

                        // 人型で１の場合はダメージがない.
                        if (this.hp != 1 || this.category != CampType.Enemy)
                        {
                            // Integer division: maxHP 1000 gives 3 per tick for bosses and strong
                            // characters and 20 for others. max(1) then lifts small results, such
                            // as 40 / 50 = 0, to 1.
                            var damage = this.isBoss || this.isStrong ? this.maxHP / 300 : this.maxHP / 50;

                            damage = damage.max(1);

                            // Enemies are left at 1 hp; for example, hp 5 with damage 20 takes 4.
                            // An enemy already at 1 is skipped by the check above, so fire never
                            // kills an enemy.
                            if (this.category == CampType.Enemy && damage >= this.hp)
                            {
                                damage = this.hp - 1;
                            }

                            this.hp -= damage;

                            this.setDamageValue(damage);

                            // For non-enemy characters, the player is passed as the attack owner.
                            if (this.isDead)
                            {
                                if (this.category == CampType.Enemy)
                                {
                                    this.setDieStatus(null);
                                }
                                else
                                {
                                    this.setDieStatus(GameManager.player);
                                }
                            }
                        }
                    }
                }

                // 失効.
                this.badStatusTimer -= this.deltaTime;
                // The countdown runs only inside this branch, so it pauses while the character is
                // dead.
                if (this.badStatusTimer <= 0f)
                {
                    this.resetBadStatus();
                }
            }
            // 氷状態.
            else if (this.isBadStatus(BadStatus.Ice))
            {
                this.setColor(Color.blue);

                // 失効.
                this.badStatusTimer -= this.deltaTime;
                if (this.badStatusTimer <= 0f)
                {
                    this.resetBadStatus();
                }
            }
            // 雷状態.
            else if (this.isBadStatus(BadStatus.Thunder))
            {
                this.setColor(Color.yellow);

                // 失効.
                this.badStatusTimer -= this.deltaTime;
                if (this.badStatusTimer <= 0f)
                {
                    this.resetBadStatus();
                }
            }
        }

        // ダメージ情報.
        public CollisionContoller.DamageData damageInfo { get; set; }

        // ダメージが当たった時の処理.
        protected virtual void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            // 死亡したかどうか.
            var aliv = !this.isDead;

            // Thunder raises incoming damage by 25%, so 40 becomes 50. A poison hit then overrides
            // it with 10% of maxHP, so the two never stack.
            if (this.isBadStatus(BadStatus.Thunder))
            {
                data.damage *= 1.25f;
            }

            if (data.coll.hasAttribute(CollisionData.Attribute.Poison))
            {
                data.damage = this.maxHP * 0.1f;
            }

            // ダメージを記録する.
            this.hp -= data.damageI;

            // 死なない攻撃
            if (data.isFlag(CollisionContoller.DamageData.DamageFlag.NoDie))
            {
                // NoDie leaves at least 1 hp; dp still drops, and death is not triggered.
                this.hp = this.hp.max(1);
            }

            // デッドポイント側の処理.
            this.dp -= data.dpDamage;

            // ダメージをくらったフラグを建てる.
            this.addTempStatus(CharacterTempStatus.DamageHit);
            // Keeps the latest hit's data for later reads; each new hit overwrites it.
            this.damageInfo= data;

            // 死亡したので死亡処理を割り込ませる.
            if (aliv && this.isDead)
            {
                // aliv was captured before the hit, so death handling runs once, on the change to
                // dead, and never for hits on a character that is already dead.
                this.setDieStatus(owner);
            }     
        }

        /// <summary>
        /// Sets DieTriggered in the current temp set and Die permanently, and adds DieEnd unless
        /// autoDieDisabled. onDie then receives the attacker, which may be null.
        /// </summary>
        protected void setDieStatus(GameModel attackOwner)
        {
            this.addTempStatus(CharacterTempStatus.DieTriggered);
            this.addStatus(CharacterStatus.Die);
            if (!this.autoDieDisabled)
            {
                this.addStatus(CharacterStatus.DieEnd);
            }

            this.onDie(attackOwner);
        }

        protected virtual void onDie(GameModel owner)
        {
        }

        // 攻撃が当たった次の瞬間.
        protected virtual void onAttackHit(CollisionContoller.DamageData damage, CollisionData parameter, GameModel attackOwner)
        {
            // The AttackHit flag is raised here, so overrides that skip base lose it.
            this.addTempStatus(CharacterTempStatus.AttackHit);
        }

        protected void setupTargetDirection()
        {
            // Aims straight at the player: targetPos takes the player position, and moveDirection
            // takes the angle radZ gives for the offset.
            this.targetPos = this.playerPosition;
            this.moveDirection = (playerPosition - this.position).radZ();
        }

        protected void setupDirection8()
        {
            var eight = this.getDirection8();
            this.moveDirection = Character.direction2rad(eight);
        }

        protected void setupDirection()
        {
            var dir = this.getDirection();
            this.moveDirection = Character.direction2rad(dir);
        }
    }
}
