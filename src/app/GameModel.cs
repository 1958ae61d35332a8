/*
 * Base class for pooled Unity game objects that run a per-object state machine, show hit feedback,
 * spawn bullets and effects, and stop or slide their movement against terrain colliders. Awake
 * caches the transform and sibling components, Start records the starting position, and the first
 * Update after each initialize calls start() to pick the delta-time channel from the category,
 * which is inherited through the owner chain. Each Update runs the think hooks and the current
 * State's update, then sets the animator speed and counts down the tint and damage timers;
 * LateUpdate runs the state's late update. States are stored in an array sized by createStateList
 * or createStateHash and are switched by setState, which ends the old state before starting the
 * new one. updateTerrainHit checks the move from oldPosition to position against terrain, corrects
 * position, and then advances oldPosition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using app.bullet;
using app.manager;
using State = app.gamemodel.action.State;
using UnityEngine.Serialization;
using DG.Tweening;

namespace app
{
    //----------------------------------------------------------
    //	ゲーム内に登場するモデルの基底クラス
    //----------------------------------------------------------
    /// <summary>
    ///  ゲーム内に登場するオブジェクトのパフォーマンスやアクションの
    ///  基本的な部分を実装します。
    /// </summary>
    public abstract class GameModel : PooledObject
    {
        /// <summary>
        /// Bullet prefabs indexed by bullet ID; requestBullet clones the entry rather than moving
        /// the prefab itself.
        /// </summary>
        [SerializeField]
        protected List<app.bullet.Bullet> Bullets;
        /// <summary>
        /// When true and Particle is set, Update instantiates Particle under ParticleRoot once; the
        /// clone is kept in the private particle property so it is not created again.
        /// </summary>
        public bool CreateParticle = false;
        public GameObject Particle;
        [NonSerialized] public Vector3 targetPos; //! ターゲットの座標
        /// <summary>
        /// Extra renderers tinted in step with cachedSprite by setColor, updateColor and
        /// initialize; a null list is skipped.
        /// </summary>
        [SerializeField] protected List<SpriteRenderer> LinkedSprites;
        public Transform ParticleRoot;
        /// <summary>
        /// Particle systems indexed by the id passed to requestEffect, stopEffect and
        /// startEffectScaling.
        /// </summary>
        [SerializeField] protected ParticleSystem[] ParticleObject;
        /// <summary>
        /// Objects indexed by the id passed to the sprite animation methods; each must carry a
        /// SpriteAnimation component for requestSpriteAnimation.
        /// </summary>
        [SerializeField] protected GameObject[] AnimatedSPrites;
        /// <summary>
        /// Child objects switched on and off by activateObject and deactivateObject; null slots are
        /// ignored, but an id past the array length throws.
        /// </summary>
        [SerializeField] private GameObject[] SubObject;
        /// <summary>
        /// Sound table read by requestSE as SEData.Data[table].Works[id].
        /// </summary>
        [SerializeField] private SEDataResource SEData;

        /// <summary>
        ///  地形との判定用レイヤーマスク
        /// </summary>
        protected const int LayerMask = 1024;

        /// <summary>
        ///  地形属性
        /// </summary>
        [Flags]
        public enum TerrainType
        {
            /// <summary>
            /// Each value is a distinct bit, so several terrain contacts can be held in terrainType
            /// at once.
            /// </summary>
            None = 0,
            Ground = 1,
            Ceil = 2,
            Wall_BottomRight = 4,
            Wall_TopRight = 8,
            Wall_BottomLeft = 16,
            Wall_TopLeft = 32,
        }

        /// <summary>
        ///  地形属性
        /// </summary>
        protected TerrainType terrainType { get; private set; } = TerrainType.None;

        /// <summary>
        ///  指定した地形属性をもっているか
        /// </summary>
        /// <param name="type">地形属性</param>
        /// <returns></returns>
        public bool checkTerrainType(TerrainType type)
        {
            // Returns true when any bit of type is set, so a combined mask such as Ground | Ceil
            // means "either"; checking None always returns false.
            return (terrainType & type) != 0;
        }

        /// <summary>
        /// 地形属性のクリア
        /// </summary>
        public void clearTerrainType()
        {
            // terrainType has a private setter, so code outside this class can only reset it
            // through this method.
            terrainType = TerrainType.None;
        }

        //----------------------------------------------------------
        //	カテゴリ
        //----------------------------------------------------------
        /// <summary>カテゴリ</summary>
        public enum Category
        {
            Player,
            Enemy,
            /// <summary>
            /// Character shares Player's value, so it compares equal to Player and takes the same
            /// branch in damageColor and start().
            /// </summary>
            Character = Player,
        }

        //----------------------------------------------------------
        //	方向（4方向）
        //----------------------------------------------------------
        /// <summary>方向（4方向）</summary>
        public enum Direction
        {
            Up,         //!< 上
            Down,       //!< 下
            Left,       //!< 左
            Right,      //!< 右
        };

        //----------------------------------------------------------
        //	方向2（左右のみ）
        //----------------------------------------------------------
        /// <summary>方向2（左右のみ）</summary>
        public enum Direction2
        {
            Left,       //!< 左
            Right,      //!< 右
        };

        //----------------------------------------------------------
        //	方向（8方向）
        //----------------------------------------------------------
        /// <summary>方向（8方向）</summary>
        public enum Direction8
        {
            /// <summary>
            /// Ordered counter-clockwise from Right in eighth-turn steps, matching direction2rad;
            /// Max is the count of directions, and direction2rad maps it to 0.
            /// </summary>
            Right,      //!< 右
            RightUp,    //!< 右上
            Up,         //!< 上
            LeftUp,     //!< 左上
            Left,       //!< 左
            LeftDown,   //!< 左下
            Down,       //!< 下
            RightDown,  //!< 右下
            Max
        };

        /// <summary>
        /// 自身のオーナー
        /// </summary>
        public GameModel owner { get; set; } = null;

        /// <summary>
        /// Walks up the owner chain, so a bullet owned by an enemy reports the enemy's category;
        /// only a model with no owner uses its own localCategory.
        /// </summary>
        public Category category
        {
            get
            {
                if (owner != null)
                {
                    return owner.category;
                }
                return localCategory;
            }
        }

        /// <summary>
        /// The getter is private, so subclasses can set this but everything reads it through
        /// category, which an owner overrides; defaults to Enemy.
        /// </summary>
        protected Category localCategory { private get; set; } = Category.Enemy;

        /// <summary>＠位置</summary>
        public Vector3 position
        {
            get { return cachedTransform.position; }
            set { cachedTransform.position = value; }
        }

        /// <summary>
        /// 重心の高さ
        /// </summary>
        public float cogOffset { get; set; } = 0f;

        /// <summary>
        /// Centre of gravity: position raised by cogOffset on Y only; used as the spawn point for
        /// damage numbers from setDamageValue(int).
        /// </summary>
        public Vector3 cog { get { return position + new Vector3(0, cogOffset, 0); } }

        /// <summary>
        /// Reads GameManager.player on every access, so it needs a player to exist.
        /// </summary>
        protected Vector3 playerPosition => GameManager.player.position;
        /// <summary>
        /// プレイヤーの方向
        /// </summary>
        /// <returns></returns>
        public float getPlayerDirection()
        {
            // Angle of the vector from this model to the player, passed through normalizeRad, in
            // the same angle convention as moveDirection.
            return Vector3Extensions.radZ(playerPosition - position).normalizeRad();
        }

        public Quaternion rotation
        {
            get { return cachedTransform.rotation; }
            set { cachedTransform.rotation = value; }
        }

        /// <summary>前のフレームの位置</summary>
        public Vector3 oldPosition { get; protected set; }

        public float deltaTime
        {
            get
            {
                // Frame time from the channel in deltaType, so player and enemy models can run at
                // different time scales.
                return DeltaTimeController.getDeltaTime(deltaType);
            }
        }
        public float deltaSec
        {
            get
            {
                return DeltaTimeController.getDeltaSec(deltaType);
            }
        }
        /// <summary>
        /// 非停止状態での標準的なゲーム時間における1フレームあたりの経過時間
        /// </summary>
        public float baseSpeed
        {
            get
            {
                // Used in Update as the animator speed factor together with motionSpeed.
                return DeltaTimeController.getDeltaRate(deltaType);
            }
        }

        /// <summary>モーションの再生速度に対する倍率</summary>
        public float motionSpeed { get; set; } = 1f;

        /// <summary>
        /// Stays Enemy until start() runs on the first Update, where it is chosen from category.
        /// </summary>
        protected DeltaTimeController.Type deltaType { get; set; } = DeltaTimeController.Type.Enemy;

        /// <summary>
        /// Set in initCachedComponents from the object's CollisionContoller; stays null without
        /// one, and requestCollider then throws.
        /// </summary>
        public CollisionContoller cachedCollisionController { get; private set; }

        public float attackRange { get; protected set; } = 1f;

        [SerializeField] protected int DamageColliderID = -1;
        public int colliderID { get; set; } = -1;

        public int level { get; set; } = 1;

        public void requestCollider(int id, object subData = null)
        {
            // Forwards to the cached collision controller; subData is passed through unchanged.
            cachedCollisionController.requestCollider(id, subData);
        }

        protected void setDamageEffect(CollisionContoller.DamageData data)
        {
            // The flags are checked in order: NoEffect skips everything; ListenerNoEffect skips
            // only when the damaged object is not this model; after that the tint always runs,
            // while the hit effect and the damage number can each be suppressed.
            if(data.isFlag(CollisionContoller.DamageData.DamageFlag.NoEffect))
            {
                return;
            }

            // エフェクト発動対象が自分ではない時は何もしない
            if(data.isFlag(CollisionContoller.DamageData.DamageFlag.ListenerNoEffect) && data.damageObject != this)
            {
                return;
            }


            // Red tint held for 10 units of deltaTime; updateColor then restores originalColor.
            setColor(10f, Color.red);
            if (!data.isFlag(CollisionContoller.DamageData.DamageFlag.NoHitEffect))
            {
                // The SE id here is the numeric value of hitEffect, requested directly through
                // SEManager rather than from this model's SEData.
                GameManager.Instance.setHitEffect(data.damagePosition, data.effectDirection, data.hitEffect);
                SEManager.Instance.RequestSE(0, (int)data.hitEffect);
            }
            if (!data.isFlag(CollisionContoller.DamageData.DamageFlag.NoDamageValue))
            {
                setDamageValue(data);
            }
        }

        protected Color damageColor
        {
            get
            {
                // Uses category, not localCategory, so bullets and other owned models show their
                // owner's colour; Player and Character both get the player colour.
                switch (category)
                {
                    case Category.Enemy:
                        return SystemManager.Instance.Color.EnemyDamageColor;
                    default:
                        return SystemManager.Instance.Color.PlayerDamageColor;
                }
            }
        }

        protected void setDamageValue(CollisionContoller.DamageData data)
        {
            // Shows the number at the hit position and starts the 3-unit damageEffectTimer.
            GameManager.Instance.setDamage(data.damageI, data.damagePosition, damageColor);
            damageEffectTimer = 3f;
        }

        protected void setDamageValue(int dmg)
        {
            // Overload for damage without hit data: the number appears at cog instead of a hit
            // point.
            GameManager.Instance.setDamage(dmg, cog, damageColor);
            damageEffectTimer = 3f;
        }

        protected void setGuardEffect(CollisionContoller.DamageData data, bool isBreak, int damage)
        {
            // Always spawns the guard hit effect; the sound is entry 1 of SE table 1 on a break
            // and entry 0 otherwise, so SEData must hold table 1 with at least two entries or
            // requestSE throws.
            GameManager.Instance.setHitEffect(data.damagePosition, data.effectDirection, CollisionData.HitEffectType.Guard);
            if (isBreak)
            {
                requestSE(1, 1);
            }
            else
            {
                requestSE(1, 0);
            }
            GameManager.Instance.setDamage(damage, data.damagePosition, damageColor);
            damageEffectTimer = 3f;
        }

        /// <summary>
        /// Counted down in Update with the GameTimeKeeper delta, independent of this model's
        /// deltaType.
        /// </summary>
        private float damageEffectTimer { get; set; } = 0;

        /// <summary>
        /// 指定した位置にワープ
        /// </summary>
        /// <param name="position"></param>
        public void warp(Vector3 position)
        {
            // Sets oldPosition too, so the next updateTerrainHit sees no movement and does not
            // sweep a cast across the jump.
            this.position = this.oldPosition = position;
        }

        protected CollisionSystem.PressWork pressWork { get; set; }
        /// <summary>
        /// 重さの設定
        /// </summary>
        /// <param name="weight"></param>
        public void setWeight(float weight)
        {
            // No-op when no press work is assigned.
            if (pressWork == null)
            {
                return;
            }
            pressWork.weight = weight;
        }
        public bool isPushed
        {
            // False when there is no press work; Update clears the flag at the start of every
            // frame.
            get { return pressWork != null && pressWork.isPushed; }
        }

        protected MasterTable table { get; private set; } = null;

        private GameObject particle { get; set; }

        //----------------------------------------------------------
        //	ステートを総入れ替えするのに使うタイマー
        //	マイフレーム増加
        //----------------------------------------------------------
        /// <summary>ステートを総入れ替えするのに使うタイマー</summary>
        public float stateTimer { get; private set; }

        /// <summary>
        /// モデルが浮いていたらtrue
        /// </summary>
        public bool isJump { get; set; } = false;

        /// <summary>
        /// Null until the first successful setState, and null again when setState is given an id
        /// that resolves to no state.
        /// </summary>
        protected State currentState { get; private set; } = null;

        /// <summary>
        /// Remaining time of the current tint; updateColor restores originalColor when it reaches
        /// zero.
        /// </summary>
        private float colorTimer { get; set; } = 0f;
        public Color originalColor { get; private set; } = Color.white;
        public SpriteShadow shadow { get; set; } = null;

        protected void requestShadow()
        {
            // The shadow comes from GameManager and is disposed by releaseShadow.
            shadow = GameManager.Instance.createShadow();
        }

        public void releaseShadow()
        {
            if(shadow != null)
            {
                // Clearing the field makes a second call, as from dispose followed by OnDestroy,
                // do nothing.
                shadow.dispose();
                shadow = null;
            }
        }

        public override bool dispose()
        {
            // The shadow is released before the base pooled-object dispose runs.
            releaseShadow();
            return base.dispose();
        }

        public GameModel targetModel { get; set; } = null;

        protected void setColor(float timer, Color color)
        {
            // Applies the colour at once to the main sprite and every linked sprite; timer is in
            // deltaTime units and decides when updateColor restores originalColor.
            colorTimer = timer;
            if (cachedSprite != null)
            {
                cachedSprite.color = color;
            }
            if (LinkedSprites != null)
            {
                foreach (var sprite in LinkedSprites)
                {
                    sprite.color = color;
                }
            }
        }
        protected void setColor(Color color)
        {
            // A tint applied here never replaces a timed tint that is still running.
            if(colorTimer <= 0)
            {
                // A timer of Mathf.Epsilon makes the tint last only until the next updateColor
                // with a positive deltaTime.
                setColor(Mathf.Epsilon, color);
            }
        }

        //----------------------------------------------------------
        //	方向から回転角に変換する
        //
        //	Args:
        //		dir : 変換元となる方向
        //
        //	Returns:
        //		回転角
        //----------------------------------------------------------
        /// <summary>
        /// 方向から回転角に変換する
        /// </summary>
        /// <param name="dir">変換元となる方向</param>
        /// <returns>回転角</returns>
        public static float direction2rad( Direction dir )
        {
            // Angles run counter-clockwise from Right, so Up is pi/2 and Down is -pi/2, keeping
            // results in the range -pi/2 to pi.
            switch( dir ) {
                case Direction.Right: return 0;
                case Direction.Up: return Mathf.PI / 2;
                case Direction.Left: return Mathf.PI;
                case Direction.Down: return -Mathf.PI / 2;
                default: return 0;
            }
        }

        //----------------------------------------------------------
        //	方向から回転角に変換する
        //
        //	Args:
        //		dir : 変換元となる方向
        //
        //	Returns:
        //		回転角
        //----------------------------------------------------------
        /// <summary>
        /// 方向から回転角に変換する
        /// </summary>
        /// <param name="dir">変換元となる方向</param>
        /// <returns>回転角</returns>
        public static float direction2rad( Direction8 dir )
        {
            // Eighth-turn steps counter-clockwise from Right; the downward directions use negative
            // angles, so results lie between -3pi/4 and pi, and Max falls to the default 0.
            switch( dir ) {
                case Direction8.Right:      return 0;
                case Direction8.RightUp:    return Mathf.PI / 4;
                case Direction8.Up:         return Mathf.PI / 2;
                case Direction8.LeftUp:     return Mathf.PI * 3 / 4;
                case Direction8.Left:       return Mathf.PI;
                case Direction8.LeftDown:   return -Mathf.PI * 3 / 4;
                case Direction8.Down:       return -Mathf.PI / 2;
                case Direction8.RightDown:  return -Mathf.PI / 4;
                default: return 0;
            }
        }

        //----------------------------------------------------------
        //	回転角から左右の方向に変換する
        //
        //	Args:
        //		angle : 変換元となる方向
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 回転角から左右の方向に変換する
        /// </summary>
        /// <param name="angle">変換元となる方向</param>
        /// <returns>方向</returns>
        public static Direction2 getDirection2(float angle) {

            // Both bounds are inclusive and belong to Left, so an angle equal to pi(0.5f) returns
            // Left; any angle strictly between -pi(0.5f) and pi(0.5f) returns Right.
            if (angle >= FloatExtensions.pi(0.5f) || angle <= -FloatExtensions.pi(0.5f)) {
                return Direction2.Left;
            }
            else {
                return Direction2.Right;
            }
        }

        //----------------------------------------------------------
        //	回転角から方向に変換する
        //
        //	Args:
        //		angle : 変換元となる方向
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 回転角から方向に変換する
        /// </summary>
        /// <param name="angle">変換元となる方向</param>
        /// <returns>方向</returns>
        public static Direction getDirection(float angle)
        {
            // Tests run in order and share their bounds, so an angle of exactly pi(0.25f) returns
            // Up and -pi(0.25f) returns Right; everything outside the three tested bands,
            // including values outside the -pi(1f) to pi(1f) span, returns Left.
            if (angle >= FloatExtensions.pi(0.25f) && angle <= FloatExtensions.pi(0.75f)) {
                return Direction.Up;
            }
            else if (angle <= FloatExtensions.pi(0.25f) && angle >= -FloatExtensions.pi(0.25f)) {
                return Direction.Right;
            }
            else if (angle <= -FloatExtensions.pi(0.25f) && angle >= -FloatExtensions.pi(0.75f)) {
                return Direction.Down;
            }
            return Direction.Left;
        }

        //----------------------------------------------------------
        //	位置から方向を取得する
        //
        //	Args:
        //		dest : 目標地点
        //		src  : 現在位置
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 位置から方向を取得する
        /// </summary>
        /// <param name="dest">目標地点</param>
        /// <param name="src">現在位置</param>
        /// <returns>方向</returns>
        public static Direction getDirection( Vector3 dest, Vector3 src ) {
            // Picks the axis with the larger distance; ties go to Up or Down. Example: dest (3,1)
            // from src (0,0) gives 3 > 1, so Right; dest (2,2) ties and gives Up. Equal x takes
            // the left branch, and identical points return Down.
            if (dest.x > src.x) {
                if (dest.y > src.y) {
                    if ((dest.x - src.x) > (dest.y - src.y)) {
                        return Direction.Right;
                    }
                    else {
                        return Direction.Up;
                    }
                }
                else {
                    if ((dest.x - src.x) > (src.y - dest.y)) {
                        return Direction.Right;
                    }
                    else {
                        return Direction.Down;
                    }
                }
            }
            else {
                if (dest.y > src.y) {
                    if ((src.x - dest.x) > (dest.y - src.y)) {
                        return Direction.Left;
                    }
                    else {
                        return Direction.Up;
                    }
                }
                else {
                    if ((src.x - dest.x) > (src.y - dest.y)) {
                        return Direction.Left;
                    }
                    else {
                        return Direction.Down;
                    }
                }
            }
        }

        //----------------------------------------------------------
        //	方向（モーション用の４方向）を算出する
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 方向（モーション用の４方向）を算出する
        /// </summary>
        /// <returns>方向</returns>
        public Direction getDirection()
        {
            // Derived from moveDirection, not from the stored direction field.
            return getDirection(moveDirection);
        }

        //----------------------------------------------------------
        //	方向（モーション用の２方向）を算出する
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 方向（モーション用の２方向）を算出する
        /// </summary>
        /// <returns>方向</returns>
        public Direction2 getDirection2()
        {
            return getDirection2(moveDirection);
        }

        //----------------------------------------------------------
        //	方向（モーション用の8方向）を算出する
        //
        //	Returns:
        //		方向
        //----------------------------------------------------------
        /// <summary>
        /// 方向（モーション用の8方向）を算出する
        /// </summary>
        /// <returns>方向</returns>
        public Direction8 getDirection8()
        {
            // Each band is a quarter-pi wide and centred on its direction; a value on a shared
            // bound goes to the band tested first, and anything beyond pi(0.875f) either way
            // returns Left.
            if (moveDirection <= FloatExtensions.pi(0.125f) && moveDirection >= -FloatExtensions.pi(0.125f)) {
                return Direction8.Right;
            }
            else if (moveDirection >= FloatExtensions.pi(0.125f) && moveDirection <= FloatExtensions.pi(0.375f)) {
                return Direction8.RightUp;
            }
            else if (moveDirection >= FloatExtensions.pi(0.375f) && moveDirection <= FloatExtensions.pi(0.625f)) {
                return Direction8.Up;
            }
            else if (moveDirection >= FloatExtensions.pi(0.625f) && moveDirection <= FloatExtensions.pi(0.875f)) {
                return Direction8.LeftUp;
            }
            else if (moveDirection >= -FloatExtensions.pi(0.375f) && moveDirection <= -FloatExtensions.pi(0.125f)) {
                return Direction8.RightDown;
            }
            else if (moveDirection >= -FloatExtensions.pi(0.625f) && moveDirection <= -FloatExtensions.pi(0.375f)) {
                return Direction8.Down;
            }
            else if (moveDirection >= -FloatExtensions.pi(0.875f) && moveDirection <= -FloatExtensions.pi(0.625f)) {
                return Direction8.LeftDown;
            }
            return Direction8.Left;
        }

        /// <summary>
        /// Angle of travel in the convention used by the direction helpers; requestBullet also
        /// copies the firing angle into the bullet's moveDirection.
        /// </summary>
        public float moveDirection{ get; set; } = 0.0f;

        /// <summary>
        /// Stored separately and not updated by the getDirection methods.
        /// </summary>
        public Direction direction { get; set; } = Direction.Right;

        /// <summary>
        /// ステートが終了しているか
        /// </summary>
        protected bool isStateFinished
        {
            // True when no state is set, so callers waiting for a state to end are not blocked.
            get { return currentState == null || currentState.isFinished; }
        }

        private int[] stateHash { get; set; } = null;
        /// <summary>
        /// Indexed by state ID; slots that createState has not filled stay null.
        /// </summary>
        private State[] states { get; set; } = null;

        protected void createStateHash<T>(ref int[] staticHash, int length = -1) 
            where T : Enum
        {
            // Allocates the state array with an explicit length when one is given, otherwise with
            // one slot per value of the enum T; any existing states are dropped.
            if(length >= 0)
            {
                states = new State[length];
            }
            else            {
                states = new State[Enum.GetValues(typeof(T)).Length];
            }
        }

        protected void createStateList<T>(int length = -1)
            where T : Enum
        {
            // Same sizing rule as createStateHash; call before createState, which indexes into
            // this array.
            if(length >= 0)
            {
                states = new State[length];
            }
            else            {
                states = new State[Enum.GetValues(typeof(T)).Length];
            }
        }

        public State createCustomState()
        {
            // Only works when no state array exists: it builds a one-slot array and fills slot 0.
            // Once states are allocated it returns null and creates nothing.
            if(states == null)
            {
                states = new State[1];
                return createState(0);
            }
            else
            {
                return null;
            }
        }

        public State createState(int id)
        {
            // Replaces whatever is in slot id; the array must already exist and id must be within
            // its length, or this throws.
            states[id] = new State(this);
            states[id].stateID = id;
            return states[id];
        }

        /// <summary>
        /// Converts the enum value with toInt and stores the state in that slot.
        /// </summary>
        public State createState<T>(T id) where T : Enum => createState(id.toInt());

        public SpriteRenderer cachedSprite { get; private set; } = null;
        public Animator cachedAnimator { get; private set; } = null;
        public Rigidbody2D cachedRigidBody { get; private set; } = null;
        protected Transform cachedTransform { get; private set; } = null;
        /// <summary>
        /// Set again by initialize, so start() runs on the first Update after every reuse from the
        /// pool.
        /// </summary>
        public bool isFirstUpdate { get; private set; } = true;

        /// <summary>地形との判定用コライダーの大きさ</summary>
        protected float terrainColliderSize { get; set; } = 12f;

        protected virtual void Awake()
        {
            // Components are cached in Awake so other objects' Start and the first Update can
            // already use them.
            initCachedComponents();
        }

        protected virtual void Start()
        {
            // Starts the terrain sweep from the spawn point instead of the origin.
            oldPosition = position;
            table = GameManager.table;
        }

        protected virtual void initCachedComponents()
        {
            // Each GetComponent result may be null; callers such as updateColor and Update check
            // for null, while requestCollider and isState do not.
            cachedTransform = gameObject.transform;
            cachedAnimator = gameObject.GetComponent<Animator>();
            cachedRigidBody = gameObject.GetComponent<Rigidbody2D>();
            cachedSprite = gameObject.GetComponent<SpriteRenderer>();
            cachedCollisionController = gameObject.GetComponent<CollisionContoller>();
        }

        protected virtual void OnDestroy()
        {
            // Covers objects destroyed without going through dispose.
            releaseShadow();
        }

        public override void initialize()
        {
            base.initialize();
            // Forces start() to run again so deltaType follows the category the object has now.
            isFirstUpdate = true;
            if (cachedSprite != null)
            {
                // Colours go back to white, not originalColor, but colorTimer is left as it was.
                cachedSprite.color = Color.white;
            }
            if (LinkedSprites != null)
            {
                foreach (var sprite in LinkedSprites)
                {
                    sprite.color = Color.white;
                }
            }
            if (states != null)
            {
                foreach(var state in states)
                {
                    // Every created state is reset; empty slots are skipped by the
                    // null-conditional call.
                    state?.initialize();
                }
            }
        }

        /// <summary>
        /// ステート終了時に呼ばれるイベント
        /// </summary>
        protected virtual void onStateFinished()
        {

        }
        /// <summary>
        /// ステートが終了した時に呼ばれるイベント
        /// </summary>
        public Action stateFinishEvent { get; set; }

        /// <summary>
        /// setState calls this on every switch, including the first one when there was no previous
        /// state.
        /// </summary>
        protected virtual void onStateCanceled()
        {

        }

        /// <summary>
        /// オブジェクトの有効化
        /// </summary>
        /// <param name="id"></param>
        public void activateObject(int id, Vector3 pos)
        {
            if (SubObject[id] == null)
            {
                return;
            }
            // Moves the object under the shared pool parent so it no longer follows this model's
            // transform.
            SubObject[id].transform.parent = GameManager.objectPoolParent;
            if (SubObject[id].activeSelf)
            {
                // Turning an active object off and on again restarts it, so its OnDisable and
                // OnEnable run once more.
                SubObject[id].SetActive(false);
            }
            SubObject[id].SetActive(true);
            // The position is set after activation, so anything run on enable still sees the old
            // position.
            SubObject[id].transform.position = pos;
        }

        public void activateObject(int id)
        {
            if (SubObject[id] == null)
            {
                return;
            }
            // Unlike the positioned overload, this leaves the parent and position as they are.
            SubObject[id].SetActive(true);
        }
        public void deactivateObject(int id)
        {
            if (SubObject[id] == null)
            {
                return;
            }
            SubObject[id].SetActive(false);
        }

        /// <summary>
        /// エフェクト再生のリクエスト（流れて消えるタイプ）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="rotationZ">エフェクトのZ回転角</param>
        /// <param name="flip">エフェクトの左右反転フラグ</param>
        /// <returns></returns>
        public ParticleSystem requestEffect(int id, float rotationZ = 0f, bool flip = false, bool playOnly = false)
        {
            // Ids past the array return null; negative ids are not checked.
            if (id >= ParticleObject.Length)
            {
                return null;
            }
            ParticleObject[id].Play();

            // playOnly leaves the rotation and mirroring from the previous request in place.
            if (playOnly)
                return ParticleObject[id];

            var psm = ParticleObject[id].main;
            // The sign is reversed so the particle rotation matches the angle convention used
            // elsewhere in this class.
            psm.startRotation = rotationZ * -1f;
            Vector3 scale = ParticleObject[id].transform.localScale;
            if (flip)
            {
                // Only the sign of the X scale changes, so its size is kept: a scale of 2 becomes
                // -2 when flipped and stays 2 otherwise.
                scale.x = -scale.x.abs();
            }
            else
            {
                scale.x = scale.x.abs();
            }
            ParticleObject[id].transform.localScale = scale;

            return ParticleObject[id];
        }
        /// <summary>
        /// エフェクトを止める
        /// </summary>
        /// <param name="id"></param>
        public void stopEffect(int id)
        {
            ParticleObject[id].Stop();
        }

        /// <summary>
        /// スプライトアニメーション再生のリクエスト
        /// </summary>
        /// <param name="id">スプライトアニメーションのTransform（GameModelに指定されているもの）</param>
        /// <param name="rotationZ">アニメーションの角度</param>
        /// <param name="posX">アニメーションの相対位置</param>
        public void requestSpriteAnimation(int id, float rotationZ = 0, float posX = 0, int table = 0)
        {
            GameObject obj = AnimatedSPrites[id];
            // Activating the object starts the animation; table selects the animation index on its
            // SpriteAnimation.
            obj.SetActive(true);
            obj.GetComponent<SpriteAnimation>().setAnimationIndex(table);
            obj.transform.localRotation = Quaternion.Euler(0, 0, rotationZ.deg());
            // The offset lies posX along the rotationZ direction, measured from a point raised by
            // cogOffset, so the animation sits at a fixed distance from the centre of gravity.
            obj.transform.localPosition = new Vector3(rotationZ.cos() * posX, rotationZ.sin() * posX + cogOffset, 0);
        }

        public void requestSpriteAnimationWithSacle(int id, float rotationZ = 0, float posX = 0, int table = 0)
        {
            // Resets any scale left by requestSpriteAnimationWithScale or a finished
            // autoStopSpriteAnimation before playing.
            AnimatedSPrites[id].transform.localScale = Vector3.one;
            requestSpriteAnimation(id, rotationZ, posX, table);
        }

        public void setSpriteAnimationPosition(int id, Vector3 pos)
        {
            // Sets the world position, not the local offset used by requestSpriteAnimation.
            AnimatedSPrites[id].transform.position = pos;
        }

        /// <summary>
        /// スプライトアニメーションの停止リクエスト
        /// </summary>
        /// <param name="id">スプライトアニメーションのTransform（GameModelに指定されているもの）</param>
        public void stopSpriteAnimation(int id)
        {
            AnimatedSPrites[id].SetActive(false);
        }

        /// <summary>
        /// スプライトアニメーションの停止リクエスト
        /// </summary>
        /// <param name="id">スプライトアニメーションのTransform（GameModelに指定されているもの）</param>
        public void autoStopSpriteAnimation(int id)
        {
            GameObject obj = AnimatedSPrites[id];
            var scale = obj.transform.localScale;
            // Shrinks the Y scale to 0 over a 10-unit DOTween tween; the original scale is
            // captured first so it can be restored.
            var tween = obj.transform.DOScaleY(0f, 10f);
            // On completion the object is hidden and its scale restored, so the next request
            // starts at full size.
            tween.OnComplete(() => { obj?.SetActive(false); obj.transform.localScale = scale; });
            return;
        }

        /// <summary>
        /// スプライトアニメーションの大きさ調整をして再生
        /// </summary>
        /// <param name="id"></param>
        /// <param name="rotationZ"></param>
        /// <param name="posX"></param>
        /// <param name="table"></param>
        /// <param name="scale"></param>
        public void requestSpriteAnimationWithScale(int id, float rotationZ = 0, float posX = 0, int table = 0, float scale = 1.0f)
        {
            // Applies the same scale on all three axes before playing.
            AnimatedSPrites[id].transform.localScale = new Vector3(scale, scale, scale);
            requestSpriteAnimation(id, rotationZ, posX, table);
        }

        public void startEffectScaling(int id, float scale, float rotationZ = 0)
        {
            // Ids past the array do nothing.
            if (ParticleObject.Length <= id)
            {
                return;
            }

            ParticleObject[id].Play();

            var psm = ParticleObject[id].main;
            psm.startRotation = rotationZ * -1f;
            // Stretches each axis by the size of scale times that axis component of the angle, on
            // top of 1, so the stretch lies along rotationZ; Z is set to 0.
            ParticleObject[id].transform.localScale = new Vector3(1f + (scale * rotationZ.cos()).abs(), 1f + (scale * rotationZ.sin()).abs(), 0f);
        }

        /// <summary>
        /// Uses table 0 of SEData.
        /// </summary>
        public void requestSE(int id) => requestSE(0, id);

        public void requestSE(int table, int id)
        {
            // Throws a message naming the object, table and id when SEData is missing or either
            // index is too large; negative indexes fall through to the list indexer.
            if (SEData == null || SEData.Data.Count <= table || SEData.Data[table].Works.Count <= id)
            {
                throw new IndexOutOfRangeException(String.Concat(this.name, "|", table, "|", id));
            }
            SEManager.Instance.RequestSE(SEData.Data[table].Works[id]);
        }

        /// <summary>
        /// 指定したIDに該当する弾を生成する
        /// </summary>
        /// <param name="bulletID"></param>
        /// <param name="pos"></param>
        /// <param name="rotationZ"></param>
        /// <returns></returns>
        public app.bullet.Bullet requestBullet(int bulletID, Vector3 pos, float rotationZ = 0f)
        {
            // Returns null for a missing list, an id past the list, or an empty slot.
            if (Bullets == null)
            {
                return null;
            }
            if (Bullets.Count <= bulletID)
            {
                return null;
            }

            app.bullet.Bullet source = Bullets[bulletID];
            if (source == null)
            {
                return null;
            }
            // Cloned under the shared pool parent, so the bullet does not move with this model.
            app.bullet.Bullet bullet = Instantiate<app.bullet.Bullet>(source, GameManager.objectPoolParent);
            if (bullet == null)
            {
                return null;
            }
            bullet.transform.position = pos;
            // Setting the owner makes the bullet's category, and so its damage colour and time
            // channel, follow this model.
            bullet.owner = this;
            // The same angle sets both the bullet's rotation and its travel direction.
            bullet.rotationZ = rotationZ;
            bullet.moveDirection = rotationZ;
            bullet.level = level;
            // Subclasses can adjust the bullet here; the collision owner is assigned afterwards.
            onCreateBullet(bulletID, bullet);
            if(bullet.cachedCollisionController != null)
            {
                bullet.cachedCollisionController.Owner = this;
            }
            return bullet;
        }

        /// <summary>
        /// Called by requestBullet after the bullet has been positioned and configured.
        /// </summary>
        public virtual void onCreateBullet(int id, app.bullet.Bullet bul)
        {

        }
        
        protected virtual void updateThink()
        {

        }

        /// <summary>
        /// ステートを更新する
        /// </summary>
        private void updateState()
        {
            if (currentState != null)
            {
                currentState.update();
                // While the state stays finished, onStateFinished and stateFinishEvent fire on
                // every Update, and stateTimer stops growing.
                if (currentState.isFinished)
                {
                    onStateFinished();
                    if (stateFinishEvent != null)
                    {
                        stateFinishEvent();
                    }
                }
                else
                {
                    // ステートの更新時間を増加させる
                    stateTimer += deltaTime;
                }
            }
        }

        /// <summary>
        /// レンダリング直前にステートを更新する
        /// </summary>
        private void lateUpdateState()
        {

            if (currentState != null)
            {
                // onStateFinished also fires here, so a finished state can trigger it twice per
                // frame, once from Update and once from LateUpdate; stateFinishEvent fires only
                // from updateState.
                currentState.lateUpdate();
                if (currentState.isFinished)
                {
                    onStateFinished();
                }
            }
        }

        public virtual void onEventFinished()
        {

        }

        public virtual void onEventStarted()
        {

        }

        protected virtual void start()
        {
            // Decides the time channel from category, so an owner must be assigned before the
            // first Update for the model to use the owner's channel.
            if (category == Category.Player)
            {
                deltaType = DeltaTimeController.Type.Player;
            }
            else
            {
                deltaType = DeltaTimeController.Type.Enemy;
            }
        }

        protected virtual void Update()
        {
            if (isFirstUpdate)
            {
                // Runs start() before any thinking or state update in the frame.
                start();
                isFirstUpdate = false;
            }

            if (pressWork != null)
            {
                // The pushed flag is cleared at the start of each frame, so isPushed only reflects
                // pushes recorded after this point.
                pressWork.isPushed = false;
            }

            // The model's own think hook runs before the state's, and both before the state
            // update.
            updateThink();
            currentState?.updateThink();
            updateState();


            if (CreateParticle && Particle != null && particle == null)
            {
                particle = Instantiate<GameObject>(Particle, ParticleRoot);
            }

            if (cachedAnimator != null)
            {
                // Keeps animations in step with this model's time channel, scaled by motionSpeed.
                cachedAnimator.speed = baseSpeed * motionSpeed;
            }

            updateColor();

            if(damageEffectTimer > 0.0f)
            {
                // Counts down on the game time keeper's channel, so hit stop on this model's
                // channel does not freeze it.
                damageEffectTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.GameTimeKeeper);
            }
        }
        private void updateColor()
        {
            if(colorTimer > 0f)
            {
                // Counts down in this model's deltaTime, so a tint lasts longer while the model's
                // time runs slower.
                colorTimer -= deltaTime;
                if (colorTimer <= 0f)
                {
                    if (cachedSprite != null)
                    {
                        // Restores originalColor to the main sprite and all linked sprites in the
                        // same step.
                        cachedSprite.color = originalColor;
                    }
                    if (LinkedSprites != null)
                    {
                        foreach (var sprite in LinkedSprites)
                        {
                            sprite.color = originalColor;
                        }
                    }

                }
            }
        }

        protected virtual void LateUpdate()
        {
            lateUpdateState();
        }

        //ステートハッシュの初期化１
        protected virtual State initalizeState(int stateID)
        {
            // Fallback when setState gets an id outside the state array; returning null makes
            // setState log "Invalid State".
            return null;
        }

        //----------------------------------------------------------
        //	現在のモーションを取得する
        //
        //	Returns:
        //		モーションのインデックス
        //----------------------------------------------------------
        /// <summary>
        /// 現在のモーションを取得する
        /// </summary>
        /// <returns>モーションのインデックス</returns>
        public int getCurrentStateID()
        {
            if (currentState == null)
            {
                // -1 means no state is set.
                return -1;
            }
            return currentState.stateID;
        }

        public bool isState(string name)
        {
            // Checks layer 0 of the animator; needs an Animator component.
            return cachedAnimator.GetCurrentAnimatorStateInfo(0).IsName(name);
        }

        /// <summary>
        /// ステートの名前を取得する
        /// </summary>
        /// <param name="stateID"></param>
        /// <returns></returns>
        protected virtual string getStateName(int stateID)
        {
            // Its result is stored in the new state's name by setState.
            return string.Empty;
        }

        //----------------------------------------------------------
        //	モーションを変更する
        //
        //	Args:
        //		state          : 変更するモーション
        //		forceOverwrite : 強制的に上書きを行うか
        //----------------------------------------------------------
        /// <summary>
        /// モーションを変更する
        /// </summary>
        /// <param name="state">変更するモーション</param>
        /// <param name="forceOverwrite">強制的に上書きを行うか</param>
        public void setState<T>(T state, bool forceOverwrite = false)
            where T : Enum
        {
            // Converts the enum with toInt, so enum values must match the state array indexes.
            setState(state.toInt(), forceOverwrite);
        }


        public bool isState<T>(T state)
            where T : Enum
        {
            // Compares with getCurrentStateID, so any state compares false while none is set.
            return state.toInt() == getCurrentStateID();
        }

        //----------------------------------------------------------
        //	モーションを変更する
        //
        //	Args:
        //		state          : 変更するモーション
        //		forceOverwrite : 強制的に上書きを行うか
        //----------------------------------------------------------
        /// <summary>
        /// モーションを変更する
        /// </summary>
        /// <param name="state">変更するモーション</param>
        /// <param name="forceOverwrite">強制的に上書きを行うか</param>
        public void setState(int stateID, bool forceOverwrite = false)
        {

            // Asking for the current state again does nothing unless forceOverwrite is set, which
            // restarts it.
            if (currentState != null && !forceOverwrite && currentState.stateID == stateID)
            {
                return;
            }

            if (currentState != null)
            {
                // The old state ends before the new one is looked up, so it has already ended even
                // if the new id is invalid.
                currentState.end();
            }
            onStateCanceled();

            // Ids below the array length use the stored slot, which may be null; larger ids go to
            // initalizeState; stateID must not be negative.
            if (states != null && stateID < states.Length)
            {
                currentState = states[stateID];
            }
            else
            {
                currentState = initalizeState(stateID);
            }

            // With no state found, currentState stays null and stateTimer is not reset.
            if (currentState == null)
            {
                Debug.Log("Invalid State");
                return;
            }
            // stateID and name are rewritten on every switch.
            currentState.stateID = stateID;
            currentState.name = getStateName(stateID);
            currentState.start();
            // stateTimer restarts at zero for the new state.
            this.stateTimer = 0f;
        }

        /// <summary>
        /// 垂直座標のみ変更する
        /// </summary>
        /// <param name="y"></param>
        public void setPositionY(float y)
        {
            Vector3 pos = position;
            pos.y = y;
            position = pos;
        }

        /// <summary>
        /// Chooses how flipping works when there is no SpriteRenderer: 1 means negative X scale is
        /// flipped, 2 means positive X scale is flipped, any other value means no flipping.
        /// </summary>
        protected int scaleFlipMode { get; set; } = 0;

        public bool isFlip
        {
            get
            {
                // A SpriteRenderer takes priority, and scaleFlipMode is ignored when one exists.
                if(cachedSprite != null)
                {
                    return cachedSprite.flipX;
                }
                if (scaleFlipMode == 1)
                {
                    return transform.localScale.x < 0;
                }
                else if (scaleFlipMode == 2)
                {
                    return transform.localScale.x > 0;
                }
                return false;
            }
        }

        public void flipSplite(bool flag)
        {
            if (cachedSprite != null)
            {
                cachedSprite.flipX = flag;
                return;
            }
            else if (scaleFlipMode == 1)
            {
                var scale = transform.localScale;
                // Sets the X scale to exactly 1 or -1, dropping any other size on that axis.
                scale.x = flag ? -1 : 1;
                transform.localScale = scale;
                return;
            }
            else if (scaleFlipMode == 2)
            {
                var scale = transform.localScale;
                scale.x = flag ? 1 : -1;
                transform.localScale = scale;
                return;
            }
        }

        public void move(float x, float y)
        {
            // Moves by the raw amounts, not scaled by frame time.
            var pos = cachedTransform.position;
            pos.x += x;
            pos.y += y;
            cachedTransform.position = pos;
        }

        public void moveDelta(float x, float y)
        {
            // Scales by deltaTime first, so x and y are speeds per unit of this model's time.
            x *= deltaTime;
            y *= deltaTime;
            var pos = cachedTransform.position;
            pos.x += x;
            pos.y += y;
            cachedTransform.position = pos;
        }

        /// <summary>地形との判定結果</summary>
        public RaycastHit2D? terrainHitResult { get; private set; }

        /// <summary>コリジョン判定に使用する中心点のオフセット</summary>
        protected float terrainOffsetY { get; set; } = 0f;

        /// <summary>スライドしない時はtrue</summary>
        public bool isNoSlide { get; set; } = false;


        /// <summary>
        /// Filter limited to the same mask as the casts; 1024 is bit 10, so only layer 10 is
        /// selected.
        /// </summary>
        private static readonly ContactFilter2D filter = new ContactFilter2D
        {
            useLayerMask = true,
            layerMask = LayerMask
        };

        /// <summary>
        /// 地形とのあたり判定
        /// </summary>
        protected void updateTerrainHit()
        {
            // Cleared each call, so it holds a hit only for the move just checked.
            terrainHitResult = null;
            var pos = position;
            var old_pos = oldPosition;
            // With no XY movement, position snaps back to oldPosition, which also cancels any
            // Z-only change.
            if(Vector3Extensions.lengthXYSq(pos, old_pos) < Mathf.Epsilon)
            {
                position = oldPosition;
                return;
            }
            // The casts start from a point raised by terrainOffsetY, matching the collider centre
            // rather than the model's pivot.
            pos.y += terrainOffsetY;
            old_pos.y += terrainOffsetY;

            Vector3 destination = pos;
            Vector3 direction = destination - old_pos;
            var length = direction.magnitude;
            // Sweeps a circle of radius terrainColliderSize from the old centre along the whole
            // move to find the first terrain contact.
            var result = Physics2D.CircleCast(old_pos, terrainColliderSize, direction, direction.magnitude, LayerMask);

            if(result.collider != null)
            {
                if (isNoSlide)
                {
                    // isNoSlide works once: on a hit the move is cancelled and the flag is
                    // cleared, while a move with no hit leaves it set.
                    isNoSlide = false;
                    position = oldPosition;
                    return;
                }

                Vector2 p_old_pos = new Vector2(old_pos.x, old_pos.y);
                // A thin ray toward the circle's contact point; when it hits, its point and normal
                // replace the circle's.
                var result2 = Physics2D.Raycast(p_old_pos, result.point - p_old_pos, (result.point - p_old_pos).magnitude, LayerMask);
                if (result2.collider != null)
                    result = result2;

                terrainHitResult = result;

                // Places the circle centre just off the surface, radius plus 0.01 along the
                // normal.
                destination = result.point + (result.normal * (terrainColliderSize + 0.01f));

                // Distance left after reaching the contact, with the whole move measured from
                // old_pos.
                var newLength = length - (destination - old_pos).magnitude;
                // vector is the normal turned a quarter turn, the surface tangent; project is the
                // remaining move projected onto it. Example: floor normal (0,1) gives tangent
                // (-1,0); a remaining move of (1.8,-2.4) has a dot product of -1.8, so project is
                // (1.8,0).
                Vector2 vector = new Vector2(-result.normal.y, result.normal.x);
                Vector3 dir = direction.normalized * newLength;
                var cross = Vector2.Dot(vector, dir);
                Vector2 project = (cross / vector.sqrMagnitude) * vector;

                if (isPushed)
                {
                    // 反発
                    result = Physics2D.CircleCast(destination, terrainColliderSize, project, newLength, LayerMask);
                    // When pushed, any terrain along the slide cancels the whole move back to
                    // oldPosition.
                    if(result.collider != null)
                    {
                        position = oldPosition;
                        return;
                    }
                }
                else if (newLength > 0)
                {
                    // 実行できなかった場合は接触していたものとする
                    result = Physics2D.CircleCast(destination, terrainColliderSize, project, newLength, LayerMask);
                    if(result.collider != null)
                    {
                        position = oldPosition;
                        return;
                    }
                    // Stretches the slide to the full remaining distance; the example's (1.8,0)
                    // with 3 units left becomes (3,0).
                    project = project.normalized * newLength;
                }
                else
                {
                    // With nothing left to travel, the slide is checked over the length of the
                    // projection instead.
                    result = Physics2D.CircleCast(destination, terrainColliderSize, project, cross.abs(), LayerMask);
                    if (result.collider != null)
                    {
                        position = oldPosition;
                        return;
                    }
                }


                // The slide is added to the contact point to give the corrected centre.
                destination.x += project.x;
                destination.y += project.y;
                // 位置補正情報を返す
                pos = destination;
                // The offset is removed so position is a pivot point again, while pos keeps the
                // centre point for the final check.
                destination.y -= terrainOffsetY;
                position = destination;
            }

            // A final ray from the old centre to the chosen end point; any terrain in between
            // cancels the move.
            result = Physics2D.Raycast(old_pos, pos - old_pos, (pos - old_pos).magnitude, LayerMask);
            if (result.collider != null)
            {
                position = oldPosition;
            }
            // Saving the result makes the next call sweep from where this one stopped.
            oldPosition = position;
        }
    }
}
