/*
 * Per-object hit detection: each controller queues attack and damage shapes, tests its attack
 * capsules against the damage capsules of every controller registered in CollisionSystem, and
 * reports hits through callbacks. requestCollider takes a pooled work node and puts it in attacks
 * or damages for one frame, or into timerWorks when the entry has a Duration. LateUpdate turns
 * each timed work into a fresh one-frame copy every frame, then runs updateAttack, which builds a
 * world capsule per attack and calls checkDamage on every controller. Update returns all one-frame
 * works to the shared pool, so a one-frame request made before this controller's Update in the
 * same frame is dropped before LateUpdate sees it. A hit records the attacker in a short-lived
 * history that blocks repeat hits from it, shared with an optional DamageListener that also
 * receives each hit.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
 
namespace app {
	public class CollisionContoller : MonoBehaviour {
		/// <summary>
		/// One instance per controller is reused for every hit it deals, so setup overwrites all
		/// values and a callback sees only the current hit.
		/// </summary>
		public class DamageData {
			/// <summary>
			/// Bit flags combined with addFlag; checkDamage reads NoHit (set by an onAttackHit
			/// handler to skip this capsule), Guarded (picks onGuard or onNoGuard) and Once (stops
			/// after the first hit), and damageHit adds NoHitEffect for Poison attacks.
			/// </summary>
			[System.Flags]
			public enum DamageFlag {
				None					= 0,
				NoEffect				= (1 << 0),
				NoHitEffect				= (1 << 1),
				Guarded					= (1 << 2),
				NoDamageValue			= (1 << 3),
				NoDie					= (1 << 4),
				Once					= (1 << 5),
				NoHit					= (1 << 6),
				ListenerNoEffect		= (1 << 7),
			}
			public object subData {
				get;
				set;
			}
			public float damage {
				get;
				set;
			}
			/// <summary>
			/// Rounds up, so a damage of 3.2 gives 4.
			/// </summary>
			public int damageI {
				get {
					return Mathf.CeilToInt( damage );
				}
			}
			public float dpDamage {
				get;
				set;
			}
			public float knockBack {
				get;
				set;
			}
			public GameModel damageObject {
				get;
				set;
			}
			public GameModel attackObject {
				get;
				set;
			}
			public float damageDirection {
				get;
				set;
			}
			public float effectDirection {
				get;
				set;
			}
			public Vector3 damagePosition {
				get;
				set;
			}
			public CollisionData coll {
				get;
				private set;
			}
			public Character.BadStatus element {
				get;
				set;
			}
			public float elementDmg {
				get;
				set;
			}
			public CollisionData.HitEffectType hitEffect {
				get;
				set;
			}
			public DamageFlag flag {
				get;
				set;
			}
			public bool isFlag( DamageFlag f ) {
				return (flag & f) != 0;
			}
			public void addFlag( DamageFlag f ) {
				flag |= f;
			}
			/// <summary>
			/// Damage is drawn from BaseDamage plus or minus 20%, so BaseDamage 10 gives a value in
			/// Range(8, 12); flag, element and elementDmg are reset because the instance carries
			/// values over from the previous hit.
			/// </summary>
			public void setup( CollisionData data, float damageDir, object subData ) {
				float offset = data.BaseDamage * 0.2f;
				damage = UnityEngine.Random.Range( data.BaseDamage - offset, data.BaseDamage + offset );
				dpDamage = data.DurabilityDamage;
				knockBack = data.KnockBack.block();
				flag = DamageFlag.None;
				damageDirection = damageDir;
				// The entry's EffectDirection, passed through rad(), is added to the hit
				// direction.
				effectDirection = data.EffectDirection.rad() + damageDir;
				coll = data;
				element = Character.BadStatus.None;
				elementDmg = 0.0f;
				hitEffect = coll.HitEffect;
				this.subData = subData;
            }
        }

		public const int FilterGround	= 1<<10;
		public const int FilterCharacter	= 1<<11;
		/// <summary>
		/// A value of exactly 1 makes CollisionSystem.addContoller put this controller at the front
		/// of the list, so every attack tests it before the others.
		/// </summary>
		[SerializeField]	public int Priority;								//	当たり判定優先度
		/// <summary>
		/// Another controller that gets its own history entry for each attacker that hits this one
		/// and receives every hit forwarded from damageHit, with this controller's partsID.
		/// </summary>
		public CollisionContoller DamageListener;
		public GameModel Owner;
		public JointShakeController JointShake;
		public System.Action<DamageData,CollisionData,GameModel> onAttackHit { get; set; }
		public System.Action< DamageData,GameModel,int> onDamageHit { get; set; }
		public System.Action onGuard { get; set; }
		public System.Action onNoGuard { get; set; }
		/// <summary>
		/// Works that live for several frames; nodes come from the CollisionSystem pool and must be
		/// unlinked here before going back through removeWork.
		/// </summary>
		public LinkedList<CollisionSystem.CollisionWork> timerWorks { get; set; } = new LinkedList<CollisionSystem.CollisionWork>();
		/// <summary>
		/// Attack and damage works valid for the current frame only; clearList hands every node
		/// back to the pool.
		/// </summary>
		public List<LinkedListNode<CollisionSystem.CollisionWork>> attacks { get; set; } = new List<LinkedListNode<CollisionSystem.CollisionWork>>();
		public List<LinkedListNode<CollisionSystem.CollisionWork>> damages { get; set; } = new List<LinkedListNode<CollisionSystem.CollisionWork>>();
		[SerializeField]	public int PartsID;
		/// <summary>
		/// When zero or more, replaces p1.x of the attack capsule before rotation; the default -1
		/// leaves the shape as authored.
		/// </summary>
		public float attackCapsuleSizeXow { get; set; } = -1.0f;
		/// <summary>
		/// When set, the DamageListener's history no longer blocks hits on this controller; only
		/// its own history does.
		/// </summary>
		[SerializeField]	private bool IgnoreListenerHistory;
		private DamageData damage { get; set; } = new DamageData();
		private int currentDamageID { get; set; }
		public int requestID { get; private set; }
		public CollisionResource Resource;
		
		/// <summary>
		/// One cooldown slot: a positive timer means the owner may not hit again; Update clears
		/// owner once the timer runs out.
		/// </summary>
		public class History {
			public float timer;
			public GameModel owner;
			public History() {
				timer = 0.0f;
				owner = null;
			}
		}
		/// <summary>
		/// Awake fills all five slots up front so addHistory normally reuses slots instead of
		/// allocating.
		/// </summary>
		readonly List<History> histories = new List<History>(5);

		LinkedListNode<CollisionSystem.CollisionWork> getWork() {
			return CollisionSystem.Instance.getWork();
		}

		void removeWork(LinkedListNode<CollisionSystem.CollisionWork> w) {
			CollisionSystem.Instance.removeWork(w);
		}

		/// <summary>
		/// The next node is read before Remove because a removed LinkedListNode loses its links.
		/// </summary>
		public void clearWorks() {
			clearList();
			LinkedListNode<CollisionSystem.CollisionWork> current = timerWorks.First;
			while( current != null ) {
				LinkedListNode<CollisionSystem.CollisionWork> next = current.Next;
				timerWorks.Remove( current );
				removeWork( current );
				current = next;
			}
		}

		/// <summary>
		/// Takes the first expired slot with the timer passed through max(3.0f); if every slot is
		/// in use it logs a warning and appends a new slot, so the list can grow but never shrinks.
		/// </summary>
		public void addHistory( GameModel g, float timer ) {
			for( int i=0;i<histories.Count;i ++ ) {
				if( histories[i].timer <= 0.0f ) {
					var h = histories[ i ];
					h.timer = timer.max( 3.0f );
					h.owner = g;
					return;
				}
			}
			Debug.LogWarning( "History Overflow" );
			var hi = new History();
			histories.Add( hi );
			hi.timer = timer.max( 3.0f );
			hi.owner = g;
		}

		/// <summary>
		/// Matches by reference; slots whose timer expired have owner set to null by Update and so
		/// no longer match a model.
		/// </summary>
		bool containsHistory( GameModel g ) {
			for( int i=0;i<histories.Count;i++ ) {
				if( histories[ i ].owner == g ) {
					return true;
				}
			}
			return false;
		}

		private float noHitTimer { get; set; }
		/// <summary>
		/// While positive, checkDamage rejects every attack on this controller.
		/// </summary>
		public bool isNoHit => (noHitTimer > 0.0f);

		Transform cachedTransform { get; set; }
		GameModel cachedGameModel { get; set; }
		Vector3 position => (cachedTransform != null) ? cachedTransform.position : (Vector3.zero);
		float deltaTime => app.manager.DeltaTimeController.getDeltaTime( app.manager.DeltaTimeController.Type.DEFAULT );

		/// <summary>
		/// Starts from the entry's first shape, applies the p1.x override, rotates by pi only when
		/// the model is flipped for FlipOnly entries, otherwise by moveDirection unless NoRot is
		/// set, then moves both points by the model's cog and scales the radius by attackRange
		/// (radius 2 with attackRange 1.5 gives 3); rotation comes before the move so it acts on
		/// the local shape.
		/// </summary>
		public Capsule2D getAttackCapsule( int index ) {
			Capsule2D d = Resource.CollisionList[ index ].Shapes[ 0 ];
			if( attackCapsuleSizeXow >= 0.0f ) {
				d.p1.x = attackCapsuleSizeXow;	
			}
			
			Vector3 center = cachedGameModel.cog;
			if( Resource.CollisionList[ index ].hasAttribute( CollisionData.Attribute.FlipOnly ) ) {
				if( cachedGameModel.isFlip ) {
				    d.rotate( Mathf.PI );
                }
            }
            else if ( !Resource.CollisionList[ index ].hasAttribute( CollisionData.Attribute.NoRot ) ) {
				d.rotate(cachedGameModel.moveDirection);
			}
			d.p0.x += center.x;
			d.p0.y += center.y;
			d.p1.x += center.x;
			d.p1.y += center.y;
			d.radius *= cachedGameModel.attackRange;
			return d;
		}

		/// <summary>
		/// Fills histories up to its initial capacity of five empty slots.
		/// </summary>
		void Awake() {
			for( int i=0;i<histories.Capacity;i ++ ) {
				histories.Add( new History() );
			}
		}
		/// <summary>
		/// cachedGameModel stays null until Start runs; getAttackCapsule, getDamagCapsule and
		/// checkDamage read it without a check.
		/// </summary>
		void Start() {
			CollisionSystem.Instance.addContoller( this );
			cachedTransform = gameObject.GetComponent<Transform>();
			cachedGameModel = gameObject.GetComponent<GameModel>();
		}
		/// <summary>
		/// Pool return and unregistering run only while the CollisionSystem instance still exists.
		/// </summary>
		void OnDestroy() {
			if( CollisionSystem.Instance != null ) {
				clearWorks();
				CollisionSystem.Instance.removeController( this );
			}
		}

		public int getDamageCount() {
			return damages.Count;
		}

		public bool isDamageRegistered => damages.Count > 0;

		/// <summary>
		/// The index counts into damages, not into the resource list; only p0 is moved to world
		/// space, and checkDamage tests the shape with intersectSphere.
		/// </summary>
		public Capsule2D getDamagCapsule( int index = 0 ) {
			Capsule2D d = Resource.CollisionList[ damages[index].Value.index ].Shapes[ 0 ];
			Vector3 c = cachedGameModel.cog;
			d.p0.x += c.x;
			d.p0.y += c.y;
			return d;
		}

		/// <summary>
		/// Returns silently when there is no resource or the entry is null; the entry's Duration
		/// decides between a timed work and a one-frame work, and its Category between attacks and
		/// damages.
		/// </summary>
		public void requestCollider( int index, System.Object subData = null ) {
			if( Resource == null ) {
				return;
			}
			CollisionData data = Resource.CollisionList[ index ];
			if( data == null ) {
				return;
			}
			if( data.Duration > 0.0f ) {//	永続的に処理して、時間切れで削除
				var w = getWork();
				w.Value.timer = data.Duration;
				w.Value.data = subData;
				w.Value.index = index;
				timerWorks.AddLast( w );
			}
			else {
				if( data.Category == CollisionData.CollisionCategory.Attack ) {//	次のアップデートで削除
					var w = getWork();
					w.Value.index = index;
					w.Value.data = subData;
					attacks.Add( w );
				}
				else {
					var w = getWork();
					w.Value.index = index;
					w.Value.data = subData;
					damages.Add( w );
				}
			}
		}
		/// <summary>
		/// History timers tick with the attacker's own deltaTime when it is known, so the cooldown
		/// follows that model's time scale.
		/// </summary>
		void Update() {
			//	ノーヒットタイマーの更新
			if( noHitTimer > 0.0f ) {
				noHitTimer -= deltaTime;
			}
			for( int i=0;i<histories.Count;i ++ ) {
				History h = histories[ i ];
				if( h.timer > 0.0f ) {
					if( h.owner != null ) {
						h.timer -= h.owner.deltaTime;
					}
					else {
						h.timer -= deltaTime;
					}
					if( histories[i].timer <= 0.0f ) {
						h.owner = null;
					}
				}
			}
			clearList();
        }

		void clearList() {
			foreach( LinkedListNode<CollisionSystem.CollisionWork> c in attacks ) {
				removeWork( c );
			}
			attacks.Clear();
			foreach( LinkedListNode<CollisionSystem.CollisionWork> c in damages ) {
				removeWork( c );
			}
			damages.Clear();
		}
			
		/// <summary>
		/// Each timed work spends its time first and then emits a one-frame copy: with Duration 3
		/// and deltaTime 1 the timer goes 2, 1, 0, giving three copies before the node is removed
		/// at 0. Whether another controller's attack sees the damage copies added here in the same
		/// frame depends on which LateUpdate runs first.
		/// </summary>
		void LateUpdate() {
			LinkedListNode<CollisionSystem.CollisionWork> current = timerWorks.First;
			while( current != null ) {
				var d = current.Value;
				d.timer -= deltaTime;
				CollisionData data = Resource.CollisionList[ d.index ];
				if( data != null ) {
					if( data.Category == CollisionData.CollisionCategory.Attack ) {
						var w = getWork();
						w.Value.index = d.index;
						w.Value.data = d.data;
						attacks.Add( w );
					}
					else {
						var w = getWork();
						w.Value.index = d.index;
						w.Value.data = d.data;
						damages.Add( w );
					}

				}
				var next = current.Next;
				if( current.Value.timer <= 0.0f ) {
					timerWorks.Remove( current );
					removeWork( current );
				}
				current = next;
			}
			updateAttack();
		}
        /// <summary>
        /// In play mode only, draws the first shape of the first entry as a sphere at p0 offset by
        /// the model's cog.
        /// </summary>
        private void OnDrawGizmosSelected() {
			if ( !Application.isPlaying ) {
				return;
			}
			if( Resource !=null && (Resource.CollisionList.Count > 0) && (Resource.CollisionList[0].Shapes.Count > 0) && (cachedGameModel != null) ) {
				var c = Resource.CollisionList[ 0 ].Shapes;
				Gizmos.color = Color.yellow;
				Gizmos.DrawSphere(new Vector3( c[0].p0.x + cachedGameModel.cog.x, c[ 0 ].p0.y + cachedGameModel.cog.y, 0.0f), c[ 0 ].radius );
				
			}
        }

		/// <summary>
		/// Records the attacker in this controller's and the listener's history before the
		/// callbacks, shakes the joint, and falls back to this controller's PartsID when none is
		/// given; the forwarded call passes that resolved partsID on, and the listener then records
		/// the attacker again in its own damageHit.
		/// </summary>
		public void damageHit( DamageData damage, CollisionData data, GameModel attackOwner, int partsID = -1 ) {
			addHistory( attackOwner, data.NoHitTimer );
			if( DamageListener != null ) {
				DamageListener.addHistory( attackOwner, data.NoHitTimer );
			}
			if( JointShake != null ) {
				JointShake.setup(0.075F, 30.0f);
			}
			if( partsID == -1 ) {
				partsID = PartsID;
			}
			if( damage.coll.hasAttribute( CollisionData.Attribute.Poison ) ) {
				damage.addFlag( DamageData.DamageFlag.NoHitEffect );
			}
			if( onDamageHit != null ) {
				onDamageHit( damage, attackOwner, partsID );
			}
			if( DamageListener != null ) {
				DamageListener.damageHit( damage, data, attackOwner, partsID );
			}
        }

		/// <summary>
		/// Prefers the explicit Owner, then the GameModel on this object; with neither it logs and
		/// treats the object as Enemy.
		/// </summary>
		GameModel.Category getCategory() {
			if( Owner != null ) {
				return Owner.category;
			}
			if( cachedGameModel != null ) {
				return cachedGameModel.category;
			}
			Debug.Log( "[Collision]オーナーが存在せずGameModelコンポーネントも使用されていません" );
			return GameModel.Category.Enemy;
		}
		/// <summary>
		/// Rejects the target in order: same category (unless the attack has FriendlyFire), no-hit
		/// timer, own history, listener history (unless IgnoreListenerHistory), disabled component.
		/// Since the history check runs once before the loop, several damage capsules of one target
		/// can each take a hit in the same call unless a handler sets Once.
		/// </summary>
		void checkDamage( int attackID, CollisionContoller controller, Capsule2D capsule, System.Object subData ) {
			//	フレンドリーファイヤはしない設定
			if( (Resource.CollisionList[attackID].Attr & CollisionData.Attribute.FriendlyFire) == 0 ) {
				if( controller.Owner != null ) {//	オーナーが設定されているなら優先
					if( controller.Owner.category == getCategory() ) {
						return;
					}
				}
				else if( controller.cachedGameModel != null && controller.cachedGameModel.category == getCategory() )
				{
					return;
				}
			}

			if( controller.isNoHit ) {
				return;
			}
			if( controller.containsHistory( cachedGameModel ) ) {
				return;
			}
			if( controller.DamageListener != null && controller.DamageListener.containsHistory( cachedGameModel ) && !controller.IgnoreListenerHistory ) {
				return;
			}
			if( !controller.enabled ) {
				return;
			}
			for( int i=0;i<controller.getDamageCount(); i++ ) {
				Capsule2D d = controller.getDamagCapsule( i );
				if( capsule.intersectSphere( d ) ) {
					Vector3 p = controller.cachedGameModel.cog - cachedGameModel.cog;
					CollisionData data = Resource.CollisionList[ attackID ];
					damage.setup( data, Mathf.Atan2( p.y, p.x ), subData );
					damage.damageObject = controller.cachedGameModel;
					damage.attackObject = cachedGameModel;
					// Point on the line from attacker to target, short of the target's centre by
					// the damage radius: p = (4, 3) with radius 1 gives the attacker's cog plus
					// (3.2, 2.4).
					damage.damagePosition = cachedGameModel.cog + p.normalized * (p.magnitudeXY() - d.radius);
					if( onAttackHit != null ) {
						onAttackHit( damage, data, cachedGameModel );
					}
					//	ヒットしなかった事にしたい場合
					if( damage.isFlag( DamageData.DamageFlag.NoHit ) ) {
						continue;
					}
                    controller.damageHit( damage, data, cachedGameModel );
                    if( damage.isFlag( DamageData.DamageFlag.Guarded ) ) {
						onGuard?.Invoke();
                    }
                    else {
						onNoGuard?.Invoke();
					}
					if( damage.isFlag( DamageData.DamageFlag.Once ) ) {//	ダメージを一つしか受けない場合
						break;
					}
				}
            }
        }
		/// 攻撃
		void checkAttack( int attackID, System.Object subData ) {
			Capsule2D capsule = getAttackCapsule( attackID );
			if( cachedGameModel.category == GameModel.Category.Enemy ) {
				var s = Singleton<app.manager.GameManager>.Instance.stagegenerator?.getAster( position );
				if( s != null ) {
					s.reaping( capsule );
				}
			}
			//	フィールド上すべての判定情報とあたり判定を行う
			foreach( var dst in CollisionSystem.Instance.controllers ) {
				checkDamage( attackID, dst, capsule, subData );
			}
		}
		/// <summary>
		/// Runs once per attack work added this frame, both direct requests and copies from timed
		/// works.
		/// </summary>
		void updateAttack() {
			foreach( LinkedListNode<CollisionSystem.CollisionWork> c in attacks ) {
				checkAttack( c.Value.index, c.Value.data );
			}
		}
    }
	/// <summary>
	/// One authored collision entry; the controller reads only its first shape, and Category sets
	/// which list requestCollider and LateUpdate add it to.
	/// </summary>
	[System.Serializable]
	public class CollisionData {
		[System.Flags]
		public enum Attribute {
			None				= 0x00000000,
			FriendlyFire		= (1 << 0),
			JustGuard			= (1 << 1),
			NoRot				= (1 << 2),
			FlipOnly			= (1 << 6),
			Poison				= (1 << 7),
			Fire				= (1 << 3),
			Ice					= (1 << 4),
			Thunder				= (1 << 5),
		}
		[SerializeField]	public CollisionCategory Category;
		[SerializeField]	public Attribute Attr;
		public bool hasAttribute( Attribute attr ) {
			return (Attr & attr) != 0;
		}
		public enum HitEffectType {
			Slash,
			Explode,
			Guard,
			Blow,
			Ice,
			Thunder,
			Special,
			Special2,
			Fire,
		}

		public enum CollisionCategory {
			Attack,
			Damage,
		}
		[SerializeField]	public List<Capsule2D>	Shapes;
		[SerializeField]	public string			Name = string.Empty;
		/// <summary>
		/// A positive Duration makes requestCollider keep the entry active over frames; zero or
		/// less keeps it for one frame.
		/// </summary>
		[SerializeField]	public float			Duration = 3.0f;
		[SerializeField]	public float			BaseDamage = 1.0f;
		[SerializeField]	public float			HitStop;
		[SerializeField]	public float			KnockBack;
		/// <summary>
		/// Passed to addHistory as the cooldown before the same attacker can hit the target again.
		/// </summary>
		[SerializeField]	public float			NoHitTimer = 10.0f;
		[SerializeField]	public float			MPDamage = 25.0f;
		[SerializeField]	public float			MPCharge;
		[SerializeField]	public float			DurabilityDamage = 80.0f;
		[SerializeField]	public float			EffectDirection;
		[SerializeField]	public float			ElementDamage;
		[SerializeField]	public HitEffectType	HitEffect;
	}
}
