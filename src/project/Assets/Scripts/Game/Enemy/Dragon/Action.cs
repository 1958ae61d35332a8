/*
 * Movement and attack actions for the dragon boss, each driven by one start call and then repeated
 * update calls with deltaTime. The base Action.start casts the shared game model to EnemyDragon
 * into cachedDragon, so every subclass must call base.start before it touches cachedDragon. The
 * movement actions steer with Vector3.SmoothDamp and all pass cachedDragon.velocity as the damping
 * state, so a new movement picks up whatever velocity the previous one left. Attack dives
 * vertically and can break the bullet eraser, while AttackFlame drops flames on a timed firing and
 * idle cycle.
 */
using app.dragon.action;
using app.bullet;
using app.manager;
using UnityEngine;

namespace app.dragon.action
{

	/// <summary>
	/// ホーミングで移動.
	/// </summary>
	class Homing:Action
	{
		public Homing()
		{
			always = true;
		}

		public override void start()
		{
			base.start();
			// Reports finished at once; the steering lives entirely in update and does not depend
			// on this flag.
			isFinished = true;
		}
		
		public override void update()
		{
			base.update();
			// Only the player's x is followed; y is pinned at 90 and z is 0 from the two-argument
			// constructor.
			Vector3 pos = new Vector3(GameManager.player.position.x , 90f);
			// smoothTime 26 is in the same units as deltaTime; a larger value makes the dragon
			// trail further behind the player.
			cachedGameModel.position = Vector3.SmoothDamp(cachedGameModel.position ,pos,ref cachedDragon.velocity, 26f, float.MaxValue , deltaTime);
		}
	}

	/// <summary>
	/// 指定位置へ移動.
	/// </summary>
	class SetPosition:Action
	{
		const float Range = 256f;
		Vector3 position { get; set; }
		float duration { get; set; }

		public SetPosition(Vector3 position ,float duration = 30f)
		{
			this.position = position;
			this.duration = duration;
		}

		public override void start()
		{
			base.start();
		}

		public override void update()
		{
			base.update();
			cachedGameModel.position = Vector3.SmoothDamp(cachedGameModel.position , position , ref cachedDragon.velocity , duration , float.MaxValue , deltaTime);
			// lengthXYSq is compared with a squared radius in Attack below, so Range 256 means
			// finishing within 16 units of the target on the XY plane, with z ignored.
			if(Vector3Extensions.lengthXYSq(cachedGameModel.position , position) <= Range)
			{
				isFinished = true;
			}
		}
	}

	/// <summary>
	/// ある地点から地点へ移動.
	/// </summary>
	class MovePosition:Action
	{
		const float Range = 256f;
		Vector3 startPos{ get; set; }
		Vector3 endPos { get; set; }

		float timer { get; set; }
		float duration { get; set; }

		public MovePosition(Vector3 startPos , Vector3 endPos ,float duration = 90f)
		{
			this.startPos = startPos;
			this.endPos = endPos;
			this.duration = duration;
		}

		public override void start()
		{
			base.start();
			timer = 0f;
		}

		public override void update()
		{
			base.update();
			timer += deltaTime;
			if(timer >= duration)
			{
				// On reaching duration the action finishes without a final move, so the dragon
				// ends only as close to endPos as the damping got it.
				isFinished = true;
				return;
			}
			// The Lerp target moves from startPos to endPos in proportion to elapsed time;
			// duration 90 and timer 45 puts it at the midpoint, and SmoothDamp with smoothTime 10
			// makes the dragon trail that moving point.
			Vector3 a = Vector3.Lerp(startPos , endPos , timer / duration);
			cachedGameModel.position = Vector3.SmoothDamp(cachedGameModel.position ,a ,ref cachedDragon.velocity , 10f , float.MaxValue , deltaTime);
		}
	}
}

namespace app.dragon.action
{
	/// <summary>
	/// ドラゴンの行動用アクションのベースクラス.
	/// </summary>
	class Action : character.action.Action
	{
		/// <summary>
		/// ドラゴン専用のキャッシュ用変数.
		/// </summary>
		/// <value>The cached dragon.</value>
		protected EnemyDragon cachedDragon{ get; set; }

		public override void start()
		{
			base.start();
			// Needs base.start to have filled cachedGameModel first; a model that is not an
			// EnemyDragon throws InvalidCastException here.
			cachedDragon = (EnemyDragon)cachedGameModel;
		}
	}

	/// <summary>
	///	地面を攻撃する. 
	/// </summary>
	class Attack:Action
	{
        private float velocity { get; set; }
        private float targetY { get; set; }
        public Attack(float velocity, float targetY)
        {
            this.velocity = velocity;
            this.targetY = targetY;
        }

		public override void update()
		{
			base.update();
            Vector3 temp = cachedDragon.position;
            // velocity is applied per unit of deltaTime, so a negative value dives; y 100,
            // velocity -5 and targetY 20 reach the target after 16 units of time, where y is
            // clamped to 20 and the action finishes.
            temp.y += velocity * deltaTime;
            if (temp.y <= targetY)
            {
                temp.y = targetY;
                isFinished = true;
            }
            cachedDragon.position = temp;
            BulletEraser guard = Singleton<manager.GameManager>.Instance.bulletEraser;
            if (guard != null)
            {
                // The eraser breaks when the dragon is within its radius plus block(2f); comparing
                // squared distances avoids a square root, and the check also runs on the finishing
                // step.
                if (Vector3Extensions.lengthXYSq(guard.transform.position, cachedDragon.position) <= FloatExtensions.sq(guard.radius + Extentions.block(2f)))
                {
                    guard.broken = true;
                }
            }
		}
	}

	/// <summary>
	/// 炎を吐く.
	/// </summary>
	class AttackFlame:Action
	{
		/// <summary>
		/// 攻撃間隔.
		/// </summary>
		float ftime { get; set; }

		/// <summary>
		/// 攻撃を追加する場所.
		/// </summary>
		/// <value>The index.</value>
		int index { get; set; }

	    float idleTimer { get; set; }
        bool isIdle { get; set; }
		public bool noIdle { get; set; }

		public override void start()
		{
			base.start();
			ftime = 0f;
			index = 0;
			isFinished = true;
			always = true;

            isIdle = false;
		}

		public override void update()
		{
			base.update();
            // With noIdle false, update alternates 60 time units of firing with 26 of pause;
            // subtracting the period instead of zeroing keeps overshoot, so idleTimer 61 becomes 1
            // at the switch.
            if (!noIdle)
            {
                idleTimer += deltaTime;
                if (isIdle)
                {
                    if (idleTimer >= 26f)
                    {
                        isIdle = false;
                        idleTimer -= 26f;
                    }
                    return;
                }
                else
                {
                    if (idleTimer >= 60f)
                    {
                        isIdle = true;
                        idleTimer -= 60f;
                    }
                }
            }
            // ftime starts at 0, so the first active update fires at once and then every 8 units;
            // adding 8 instead of assigning it keeps long frames from shifting the rhythm.
            ftime -= deltaTime;
			if(ftime <= 0f)
			{
				ftime += 8f;
				
				var flame = cachedDragon.flamePool.request<Bullet>(Singleton<manager.GameManager>.Instance.tempParent);
				// Travel direction and sprite rotation share the same value, so the flame is drawn
				// along its path.
				flame.moveDirection = flame.rotationZ = -FloatExtensions.pi(0.5f);
                flame.owner = cachedDragon;
                flame.level = cachedDragon.level;
                flame.position = cachedDragon.position + new Vector3(0,-40f,0) ;
			
				++index;
				index %= 5;
			}
		}
	}

    /// <summary>
    /// 上下運動を行う.
    /// </summary>
    class Wait : Action
    {
        float timer { get; set; }
		public override void start()
		{
			base.start();
			timer = 0f;
			always = true;
		}

		public override void update()
		{
			base.update();
			Vector3 pos = Vector3.zero;
			// At timer 0 the target is (0, 70).
			timer += deltaTime * 0.025f;

			// timer rises by 0.025 per deltaTime unit; x swings between -120 and 120 while y moves
			// at twice the frequency between 55 and 85, tracing a figure eight that takes
			// 2π/0.025, about 251 units, per loop.
			pos.x = timer.sin() * 120f;
			pos.y = (timer * 2f + FloatExtensions.pi(0.5f)).cos() * 15f + 70f;
			cachedDragon.position = Vector3.SmoothDamp(cachedGameModel.position ,pos,ref cachedDragon.velocity, 20f , float.MaxValue , deltaTime);
		}
    }
}
