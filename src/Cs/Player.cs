/*
 * Runs the player character: input-driven state changes, weapon attacks, arts, guarding, HP/MP,
 * experience and a bullet-time gauge, all on top of Character's state machine and damage hooks.
 * Awake builds every state with chained actions. Start sizes MP, binds the shared inventory and
 * watches both weapon slots. Each frame, the Wait, Run and Guard think events poll input in a
 * fixed order (guard, then attack, then arts, then movement), while Update ticks the shared timers
 * (invincibility, just-guard window, knockback, floor damage, bullet time). onAttackHit and
 * onDamageHit rewrite outgoing and incoming damage from weapon skills, armor, orbs and pet bonuses
 * read through the inventory.
 */
using System;
using UnityEngine;
using app;
using app.bullet;
using app.gamemodel;
using app.gamemodel.action;
using app.manager;
using app.player.action;
using app.character.action;
using System.Linq;
using UniRx;

namespace app {
	public class Player : Character  {
		const float MoveSpeed =  2f;

		/// <summary>
		/// Arts states are not picked by name: checkArtsInternal computes ArtsStart + 100 *
		/// (int)category + arts, so each arts block must sit at 100 + 100 × its weapon category's
		/// numeric value; for example SwordArts0 = 200 is reached only when Sword's value is 1 and
		/// the weapon's arts index is 0. DaggerArtsCounter is entered directly from onDamageHit,
		/// not through that formula. MaxStates sizes the state hash table, so it must stay above
		/// every other value.
		/// </summary>
		public enum State {
			Wait = 0,
			Run = 1,

			AttackBare = 2,
			AttackSword = 3,
			AttackSpear = 4,
			AttackDagger = 5,
			AttackWhip = 6,
			AttackBow = 7,
			AttackHammer = 8,
			AttackBoomerang = 9,
			AttackFireRune = 10,
			AttackThunderRune = 11,
			AttackIceRune = 12,

			AttackFireRuneDual = 13,
			AttackThunderRuneDual = 14,
			AttackIceRuneDual = 15,

			Guard = 16,
			JustGuard = 17,
			DetentionRelease = 18,

			ArtsStart = 100,
			SwordArts0 = 200,
			SwordArts1,

			SpearArts0 = 300,
			SpearArts1,

			DaggerArts0 = 400,
			DaggerArts1,
			DaggerArtsCounter = 440,

			WhipArts0 = 500,
			WhipArts1 = 501,

			BowArts0 = 600,
			BowArts1,

			HammerArts0 = 700,
			HammerArts1,

			FireRuneArts0 = 800,
			ThunderRuneArts0 = 900,
			IceRuneArts0 = 1000,
			BoomerangArts0 = 1100,
			MaxStates
		}
		/// <summary>
		/// Bit flags meant to be OR-ed together; Empty is the zero value that has no bits set.
		/// </summary>
		[Flags]
		public enum CancelFlag {
			Empty = 0,
			All = 1 << 0,
			Jump = 1 << 1,
			Attack = 1 << 2,
			Combo = 1 << 3
		}
		public AStarController astar { get; private set; }
		/// <summary>
		/// Feeds auto-aim in setupAttackDirection and setupAttackDirection8, and is advanced once
		/// per frame at the end of Update with the unscaled ALWAYS delta.
		/// </summary>
		Lockon lockon { get; } = new Lockon();
		/// <summary>
		/// Animator hashes are computed once per type so that setAttackAnimation can call Play
		/// without hashing strings on every attack.
		/// </summary>
		static readonly int MAttackR = Animator.StringToHash("AttackR");
		static readonly int MAttackBR = Animator.StringToHash("AttackBR");
		static readonly int MAttackFR = Animator.StringToHash("AttackFR");
		static readonly int MAttackF = Animator.StringToHash("AttackF");
		static readonly int MAttackB = Animator.StringToHash("AttackB");
		/// <summary>
		/// Static, so all Player instances share one table, which createStateHash fills during
		/// Awake.
		/// </summary>
		static int[] stateHashes;

		public Animator EffectAnimator;
		public SpriteRenderer EffectSprite;

		//スキル系
		public WeaponData.Skills getWeaponSkill () {
			return inventory.getWeaponSkills(activeWeaponIndex);
		}

		public bool hasWeaponSkill(WeaponData.Skills s) {
			return inventory.hasWeaponSkills(s, activeWeaponIndex);
		}

		public bool hasArmorSkill(ArmorData.Skills s) {
			return inventory.hasArmorSkills(s);
		}
		//スキル系（終わり）

		public WeaponData currentWeapon {
			get {
				return inventory.getWeapon(activeWeaponIndex);
			}
		}

		/// <summary>
		/// Attack speed is a percentage bonus: an inventory speed of 20 gives 1 + 20 × 0.01 = 1.2.
		/// </summary>
		public float getAttackSpeed () {
			int speed = inventory.getWeaponAttackSpeed(activeWeaponIndex);
			return 1f + speed * 0.01f;
		}

		/// <summary>
		/// Slot 0 and slot 1 are the two weapon hands, as weaponAttackR and weaponAttackL read
		/// slots 0 and 1.
		/// </summary>
		public int activeWeaponIndex { get; set; }
		public float weaponAttack { get { return inventory.getWeaponAttack(activeWeaponIndex); } }
		public float weaponAttackR { get { return inventory.getWeaponAttack(0); } }
		public float weaponAttackL { get { return inventory.getWeaponAttack(1); } }

		/// <summary>
		/// Each of armor, helm and boots that carries NoDamagePlus adds 4, so the result ranges
		/// from 0 to 12; helm and boots alone give 8. Empty slots are skipped by the null checks.
		/// </summary>
		public float getNoDamageTimerAdd () {
			float add = 0f;
			if(inventory.armor != null && inventory.armor.hasSkill(ArmorData.Skills.NoDamagePlus)) {
				add += 4f;
			}
			if(inventory.helm != null && inventory.helm.hasSkill(ArmorData.Skills.NoDamagePlus)) {
				add += 4f;
			}
			if(inventory.boots != null && inventory.boots.hasSkill(ArmorData.Skills.NoDamagePlus)) {
				add += 4f;
			}
			return add;
		}

		/// <summary>
		/// Maps the facing angle to one of three clips in eight 45° sectors. Shared boundaries go
		/// to the earlier branch, so exactly π/8 plays AttackR. Positive angles use the B clips,
		/// negative the F clips. Angles beyond ±7π/8 (facing left) match no range and fall through
		/// to AttackR, so left-facing attacks reuse the right-facing clips and rely on
		/// cachedSprite.flipX, which setAttack and setupAttackDirection set.
		/// </summary>
		public void setAttackAnimation () {
			float rad = moveDirection.normalizeRad();
			if (rad <= FloatExtensions.pi(0.125f) && rad >= -FloatExtensions.pi(0.125f)) {
				cachedAnimator.Play(MAttackR, -1, 0);
				return;
			}
			if (rad >= FloatExtensions.pi(0.125f) && rad <= FloatExtensions.pi(0.375f)) {
				cachedAnimator.Play(MAttackBR, -1, 0);
				return;
			}
			if (rad >= FloatExtensions.pi(0.375f) && rad <= FloatExtensions.pi(0.625f)) {
				cachedAnimator.Play(MAttackB, -1, 0);
				return;
			}
			if (rad >= FloatExtensions.pi(0.625f) && rad <= FloatExtensions.pi(0.875f)) {
				cachedAnimator.Play(MAttackBR, -1, 0);
				return;
			}
			if (rad >= -FloatExtensions.pi(0.375f) && rad <= -FloatExtensions.pi(0.125f)) {
				cachedAnimator.Play(MAttackFR, -1, 0);
				return;
			}
			if (rad >= -FloatExtensions.pi(0.625f) && rad <= -FloatExtensions.pi(0.375f)) {
				cachedAnimator.Play(MAttackF, -1, 0);
				return;
			}
			if (rad >= -FloatExtensions.pi(0.875f) && rad <= -FloatExtensions.pi(0.625f)) {
				cachedAnimator.Play(MAttackFR, -1, 0);
				return;
			}
			cachedAnimator.Play(MAttackR, -1, 0);
		}
		//MP系
		public const float MPBlock = 25;
		public const float MPAddRate = 0.5f;
		public const float MPRecoveryTime = 60f;
		public float mp { get; set; }
		public float mpBlock { get { return SystemManager.Instance.skillData.mp; } }
		/// <summary>
		/// The default of 50 is replaced in Start with (DefaultMP + skillData.mp) × MPBlock; for
		/// example skillData.mp = 1 gives (2 + 1) × 25 = 75.
		/// </summary>
		public float maxMP { get; private set; } = 50;
		public bool isMaxMp { get { return mp >= maxMP; } }
		public const float DefaultMP = 2f;
		public const float MPRecoveryTimeShortage = 300f;

		/// <summary>
		/// updateGuard sets this to MPRecoveryTime (60) while guarding and to
		/// MPRecoveryTimeShortage (300) when the guard drops for lack of MP.
		/// </summary>
		float mpRecoveryTimer { get; set; }

		bool isGuardEnabled { get { return mp >= MPBlock; } }
		/// <summary>
		/// checkGuard opens a 20-frame window on a guard press and Update counts it down;
		/// onDamageHit accepts a just guard only while it is still ≥ 10, so only the first 10
		/// frames after the press count.
		/// </summary>
		float justGuardFrame { get; set; }

		//武器生成系
		ObjectPool boomerangPool { get; set; }
		ObjectPool boomerangArtsPool { get; set; }

		/// <summary>
		/// The pool is created lazily on the first throw from prefab Bullets[9] and reused
		/// afterwards. The bullet takes the equipped boomerang's sprite only when the active slot
		/// really holds a boomerang. This is added as an action to the AttackBoomerang state, so it
		/// runs after that state's setup event has aimed moveDirection.
		/// </summary>
		void createBoomerang () {//ブーメランのオブジェクトプール
			if(boomerangPool == null) {
				boomerangPool = new ObjectPool(Bullets[9], GameManager.temp);
			}

			var boomerang  = boomerangPool.request<Bullet>(GameManager.temp);
			if(this.currentWeaponCategory == WeaponData.Category.Boomerang && currentWeapon != null) {
				boomerang.cachedSprite.sprite = currentWeapon.sprite;
			}
			this.initializeBullet(boomerang);
			boomerang.skill = this.getWeaponSkill();
			boomerang.weapon = this.currentWeapon;
		}

		/// <summary>
		/// Uses its own pool from prefab Bullets[10]. Unlike the normal throw, it leaves the
		/// bullet's skill, weapon and sprite as they are.
		/// </summary>
		void createBoomerangArts () {//ブーメランのオブジェクトプール
			if(boomerangArtsPool == null) {
				boomerangArtsPool = new ObjectPool(Bullets[10], GameManager.temp);
			}

			var boomerang  = boomerangArtsPool.request<Bullet>(GameManager.temp);
			this.initializeBullet(boomerang);
		}

		/// <summary>
		/// Spawns at the character's centre of gravity and copies moveDirection into both rotation
		/// and travel direction, so the aim chosen in the state's setup event decides the flight
		/// path. Damage comes from the physical formula in getWeaponDamage.
		/// </summary>
		void initializeBullet (Bullet bullet) {
			bullet.level = playerLevel;
			bullet.transform.position = cog;
			bullet.rotationZ = bullet.moveDirection = moveDirection;
			bullet.owner = this;
			bullet.baseAttack = getWeaponDamage();
		}


		//ガードと無敵時間
		public bool isNoDamageColliderReq { get; set; }
		float noDamageTimer { get; set; }
		//残像
		public bool reqAfterImage { get; set; }
		//バレットタイム
		float bulletTimeDownTimer { get; set; }
		public float bulletTimeGauge { get; private set; }

		public float hideWeaponTimer { get; set; }

		/// <summary>
		/// Does nothing until the MainScenario03_Ruin flag is set, and is ignored while bullet time
		/// is already running. The gauge is clamped at 100, and reaching it starts bullet time; for
		/// example 80 + 30 clamps to 100 and triggers. Every accepted call rearms the 120-unit
		/// delay that Update waits through before the idle gauge starts draining.
		/// </summary>
		public void addBulletTime (float val) {
			if(!SystemManager.Instance.scenario.isScenario(Scenario.ScenarioFlag.MainScenario03_Ruin)) {
				return;
			}
			if(isBulletTime) {
				return;
			}

			bulletTimeGauge += val;
			if(bulletTimeGauge >= 100) {
				bulletTimeGauge = 100;
				isBulletTime = true;
				requestSE(2, 7);//bullet time
			}
			bulletTimeDownTimer = 120f;
		}

		/// <summary>
		/// Skips the scenario and running-bullet-time checks of addBulletTime, so it can top up the
		/// gauge during bullet time too; the sound plays only on the transition into bullet time.
		/// </summary>
		public void addBulletTimeDirect (float val) {
			bulletTimeGauge += val;
			if(bulletTimeGauge >= 100) {
				bulletTimeGauge = 100;
				if(!isBulletTime) {
					isBulletTime = true;
					requestSE(2, 7);//bullet time
				}
			}
			bulletTimeDownTimer = 120f;
		}

		/// <summary>
		/// Clamps at zero but does not end a running bullet time; Update does that when the gauge
		/// reaches 0.
		/// </summary>
		public void subBulletTime (float val) {
			bulletTimeGauge = (bulletTimeGauge - val).max(0f);
		}

		public bool isBulletTime { get; private set; }

		//プレイヤー入力
		public AppInput input { get; private set; }

		// 床ダメージ
		float damageFloorTimer { get; set; }

		//足音
		float footStepTimer { get; set; }

		[SerializeField]
		SpriteAnimation GuardAnimation;

		[SerializeField]
		ParticleSystem[] FootPrint;

		[SerializeField]
		public PlayerParameterResource Parameter;

		[SerializeField]
		public SpriteRenderer WeaponSprite;

		public void onBlessing () {
			requestSE(3, 0);
		}

		/// <summary>
		/// oldAttribute of None means no footprint particle is playing, so there is nothing to
		/// stop. It is reset to None so that the next startFootPrint call is never skipped as a
		/// repeat.
		/// </summary>
		void stopFootPrint () {
			if(FootPrint == null) {
				return;
			}

			if(oldAttribute == CustomTile.TileAttribute.None) {
				return;
			}

			foreach(var f in FootPrint) {
				f.Stop();
			}
			oldAttribute = CustomTile.TileAttribute.None;
		}

		/// <summary>
		/// Restarts particles only when the tile attribute changes. Brick and Wood share
		/// FootPrint[1], and Grass uses FootPrint[0]. Any other attribute is stored in oldAttribute
		/// but plays nothing.
		/// </summary>
		void startFootPrint (CustomTile.TileAttribute attribute) {
			if(oldAttribute == attribute) {
				return;
			}

			stopFootPrint();
			oldAttribute = attribute;

			if(attribute == CustomTile.TileAttribute.None) {
				return;
			}

			switch(attribute) {
				case CustomTile.TileAttribute.Brick:
				case CustomTile.TileAttribute.Wood:
					FootPrint[1].Play();
					break;
				case CustomTile.TileAttribute.Grass:
					FootPrint[0].Play();
					break;
			}
		}

		CustomTile.TileAttribute oldAttribute { get; set; }


		/// <summary>
		/// Level and experience live on SystemManager rather than on this component, so they
		/// persist beyond this object.
		/// </summary>
		public int playerLevel {
			get {
				return SystemManager.Instance.level;
			}
			set {
				SystemManager.Instance.level = value;
			}
		}

		public long playerExp {
			get {
				return SystemManager.Instance.exp;
			}
			set {
				SystemManager.Instance.exp = value;
			}
		}

		/// <summary>
		/// getExp(level) is the threshold that addExp compares playerExp against to leave that
		/// level; at max level the last real threshold, getExp(maxLevel - 1), is returned instead.
		/// </summary>
		public long nextExp {
			get {
				if(playerLevel < maxLevel) {
					return table.getExp(playerLevel);
				}else {
					return table.getExp(maxLevel - 1);
				}
			}
		}

		public PlayerParameter parameter { get; set; }

		protected override CharacterParameterResource characterParameter { get { return Parameter; } }

		/// <summary>
		/// HP and max HP are stored in parameter, so it must be assigned before anything reads or
		/// writes them.
		/// </summary>
		public override int hp {
			get {
				return parameter.hp;
			}
			protected set {
				parameter.hp = value;
			}
		}

		public override int maxHP {
			get {
				return parameter.maxHP;
			}
			protected set {
				parameter.maxHP = value;
			}
		}

		public float mpRate {
			get {
				return mp / maxMP;
			}
		}

		[ContextMenu("体力回復テスト")]
		public void addHpTest () {
			addHP(0.1f);
		}



		//体力を割合回復
		public void addHP (float rate) {
			// If the missing fraction is smaller than rate, HP is simply filled. Otherwise at
			// least 1 HP is added. With maxHP 200 and rate 0.1: hp 150 is missing 0.25, so it
			// gains 20 and becomes 170; hp 190 is missing only 0.05, so it becomes 200.
			if((maxHP - hp) / (float)maxHP < rate) {
				hp = maxHP;
				return;
			}

			var val = ((int)(rate * maxHP)).max(1);
			hp = (hp + val).min(maxHP);
		}

		//MPを割合回復
		public void addMP (float rate) {
			// Same rule as addHP(float) in floating point, with at least 1 MP added; for example
			// maxMP 75 at 30 MP with rate 0.2 gains 15.
			if((maxMP - mp) / maxMP < rate) {
				mp = maxMP;
				return;
			}

			var val = (rate * maxMP).max(1);
			mp = (mp + val).min(maxMP);
		}

		//ホーリージュエル用MP回復
		public void addMP () {
			// Flat 10 MP, capped at maxMP.
			mp = (mp + 10).min(maxMP);
		}

		//体力を固定値回復
		public void addHP (int value) {
			// Adds the value as given and caps at maxHP; the value is not clamped from below.
			hp = (hp + value).min(maxHP);
		}

		//ノックバック
		bool isKnockBack { get { return knockBack > 0f; } }
		float knockBack { get; set; }
		const float knockBackSpeed = 6.4f;

		/// <summary>
		/// The level cap depends on Maniac mode: 150 there, 100 otherwise.
		/// </summary>
		int maxLevel {
			get {
				if(SystemManager.Instance.isManiacMode) {
					return 150;
				}
				return 100;
			}
		}

		/// <summary>
		/// In Arena mode no experience is gained. Otherwise the gain is scaled by orbExpRate and
		/// logged even when the player is already capped. The loop allows several level-ups from
		/// one gain; for example at level 5 with exp 90, getExp(5) = 100 and a gain of 30 gives
		/// 120, which runs levelUp once and then compares against getExp(6). On reaching the cap,
		/// experience is pinned to the last threshold.
		/// </summary>
		public void addExp (long e) {

			if (GameManager.Instance.Mode == GameManager.GameMode.Arena) {
				return;
			}

			e = (long)((double)e * inventory.orbExpRate);
			if(SystemManager.Instance.isManiacMode) {
				if(SystemManager.Instance.isExpUP()) {
					e = e;
				}
			}else {
				if(!SystemManager.Instance.isExpUP()) {
					e /= 1;
				}
			}

			GameManager.Instance.pushBattleLog(e + "Exp");
			if(playerLevel >= maxLevel) {
				return;
			}

			playerExp += e;
			var exp = table.getExp(playerLevel);
			var isLevelUp = false;

			while(playerExp >= exp) {
				isLevelUp = true;
				levelUp();
				if(playerLevel >= maxLevel) {
					playerExp = table.getExp(playerLevel - 1);
					break;
				}
				exp = table.getExp(playerLevel);
			}

			if(isLevelUp) {
				LevelUpAnimation.SetActive(true);
			}
		}

		/// <summary>
		/// The old max HP is captured before setupMaxHP so that HP rises by exactly the max-HP
		/// gain, keeping the missing amount the same: max 200 → 220 with hp 150 gives 170.
		/// </summary>
		public void levelUp () {
			var p = maxHP;
			playerLevel++;
			setupMaxHP();
			hp += (maxHP - p).max(0).min(maxHP);
		}

		/// <summary>
		/// Installed as the inventory callback in Start. Max HP is recomputed from the orbs, and HP
		/// is only clamped down, never raised, when the max shrinks.
		/// </summary>
		void onInventoryParameterUpdated () {
			setupMaxHP();
			hp = hp.min(maxHP);
		}

		/// <summary>
		/// Level-table HP scaled by the orb HP rate and truncated; 400 × 1.05 gives 420.
		/// </summary>
		void setupMaxHP () {
			maxHP = (int)(table.getHP(playerLevel) * inventory.orbHPRate);
		}



		[SerializeField]
		GameObject LevelUpAnimation;
		public AfterImagerController cachedAfterImage { get; set; }

		protected override void initCachedComponents () {
			base.initCachedComponents();
			cachedAfterImage = GetComponent<AfterImagerController>();
		}

		/// <summary>
		/// Physical damage pairs armorAttack with orbAttackRate, and magic damage pairs
		/// armorMagicAttack with orbMagicAttackRate. In both cases petAttackRate is added to the
		/// orb rate, and it is reset in lateUpdataPet, so a pet bonus counts only if it is set
		/// again each frame.
		/// </summary>
		float getWeaponDamage (bool isWeapon = true) {
			if(isWeapon) {
				return table.getDamage(playerLevel, weaponAttack, armorAttack, inventory.orbAttackRate + petAttackRate);
			}
			return table.getDamage(playerLevel, weaponAttack, armorMagicAttack, inventory.orbMagicAttackRate + petAttackRate);
		}

		/// <summary>
		/// Unlike getWeaponDamage, this reads a fixed slot (left = 1, right = 0) regardless of
		/// activeWeaponIndex, and picks the magic stats when that slot holds a rune.
		/// </summary>
		public int getWeaponAttack (bool isLeft) {

			if(isLeft) {
				if(WeaponData.isRune(inventory.getWeaponCategory(1))) {
					return (int)table.getWeaponAttack(weaponAttackL, armorMagicAttack, inventory.orbMagicAttackRate);
				}
				return (int)table.getWeaponAttack(weaponAttackL, armorAttack, inventory.orbAttackRate);
			} else {
				if(WeaponData.isRune(inventory.getWeaponCategory(0))) {
					return (int)table.getWeaponAttack(weaponAttackR, armorMagicAttack, inventory.orbMagicAttackRate);
				}
				return (int)table.getWeaponAttack(weaponAttackR, armorAttack, inventory.orbAttackRate);
			}
		}

		public int getDefence () {
			return (int)table.getArmorDefence(armorDefence, inventory.orbDefenceRate);
		}

		/// <summary>
		/// The orb agility rate is treated as a fraction of 100; for example moveSpeed 50 with rate
		/// 0.1 gives 60.
		/// </summary>
		public int getMoveSpeed () {
			return (int)(moveSpeed + 100 * inventory.orbAgilityRate);
		}
		public void setState (State stateID) {
			setState((int)stateID);
		}

		public bool isState (State state) {
			return (int)state == getCurrentStateID();
		}

		/// <summary>
		/// True only in Wait or Run, the two states in which the think events read free input.
		/// </summary>
		public bool isLocomotion {
			get {
				return isState(State.Wait) || isState(State.Run);
			}
		}

		/// <summary>
		/// While set, updateWait does nothing and updateRun forces Wait, so the player cannot act.
		/// </summary>
		public bool bindControl { get; set; }

		public float petAttackRate { get; set; }
		public float petDefenceRate { get; set; }

		[SerializeField]
		SpriteSelector PetSupportIcon;

		SpriteSelector petAttackUpIcon { get; set; }
		SpriteSelector petDefenceUpIcon { get; set; }

		float getElementDamageRate (float baseDamage) {
			return baseDamage * inventory.orbElementRate;
		}

		/// <summary>
		/// The base handler runs first, then damage is overwritten. A JustGuard collision deals
		/// fixed table damage (weapon attack 1, no armor bonus, rate 1). Any other hit deals weapon
		/// damage × col.BaseDamage and applies skills: Fire, then Ice, then Thunder, only the first
		/// one present. Steal spawns a bronze coin 20% of the time. Absorb heals 1% of the damage,
		/// at least 1. Every hit shakes the camera.
		/// </summary>
		protected override void onAttackHit (CollisionContoller.DamageData damage, CollisionData col, GameModel attackOwner) {
			base.onAttackHit(damage, col, attackOwner);

			if(col.hasAttribute(CollisionData.Attribute.JustGuard)) {
				damage.damage = table.getDamage(playerLevel, 1f, 0f, 1f);
			}else {
				damage.damage = getWeaponDamage() * col.BaseDamage;
				if(hasWeaponSkill(WeaponData.Skills.Bomb)) {
					damage.addFlag(CollisionContoller.DamageData.DamageFlag.NoHitEffect);
					requestBullet(0, damage.damagePosition);
				}
				if(hasWeaponSkill(WeaponData.Skills.Knockback)) {
					damage.knockBack *= 1.5f;
				}
				if(hasWeaponSkill(WeaponData.Skills.Absorb)) {
					requestAbsorb(damage.damage);
				}
				if(hasWeaponSkill(WeaponData.Skills.Fire)) {
					damage.element = BadStatus.Fire;
					damage.elementDmg = getElementDamageRate(20);
					damage.hitEffect = CollisionData.HitEffectType.Fire;
				}else if(hasWeaponSkill(WeaponData.Skills.Ice)) {
					damage.element = BadStatus.Ice;
					damage.elementDmg = getElementDamageRate(20);
					damage.hitEffect = CollisionData.HitEffectType.Ice;
				}else if(hasWeaponSkill(WeaponData.Skills.Thunder)) {
					damage.element = BadStatus.Thunder;
					damage.elementDmg = getElementDamageRate(20);
					damage.hitEffect = CollisionData.HitEffectType.Thunder;
				}
				if(hasWeaponSkill(WeaponData.Skills.Steal)) {
					if(AppRandom.check(AppRandom.freeRandom, 0.2f)) {
						GameManager.Instance.createCoin(damage.damagePosition, Coin.CoinType.Bronze, 1);
					}
				}
				//ヒットストップ
				DeltaTimeController.setDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK, 0, col.HitStop);
				// MP gain comes from the hit collider; a bow with Penetrate gets only 75%, so an
				// MPCharge of 4 adds 3.
				if(mp < maxMP && col.MPCharge > 0) {
					var para = col.MPCharge;
					if(currentWeaponCategory == WeaponData.Category.Bow) {
						if(hasWeaponSkill(WeaponData.Skills.Penetrate)) {
							para *= 0.75f;
						}
					}
					mp = (mp + para).min(maxMP);
				}
			}

			GameManager.gameCamera.RequestCameraShake(2.5f, 0.2f);//カメラシェイク 手動で入れています 
		}

		public void chargeMP (float charge) {
			if(mp < maxMP && charge > 0) {
				mp = (mp + charge).min(maxMP);
			}
		}

		void updateDurability () {

		}

		void isEquipmentBroken (ItemData.ItemType type) {
			requestEffect(3, 0f, false, true);
			SEManager.Instance.RequestSE(1);
		}

		//アブソーブ
		public void requestAbsorb (float damage) {
			// 1% of the dealt damage, at least 1 HP: 350 damage heals 3, and 40 damage heals 1.
			int val = ((int)(damage * 0.01f)).max(1);
			addHP(val);
		}

		/// <summary>
		/// Bullet id 8 is the arrow created by the bow states. It is cast to BulletStraight, so
		/// that prefab must be one. The arrow is marked as a skill shot while in BowArts0, and its
		/// sprite is chosen by the weapon's rarityRaw. Other bullet ids with a weapon equipped use
		/// magic damage; with no weapon, physical damage is used and no skill is assigned.
		/// </summary>
		public override void onCreateBullet (int id, Bullet bul) {
			bul.elementDamageRate = inventory.orbElementRate;
			if(currentWeapon == null) {
				bul.baseAttack = getWeaponDamage();
			}else {
				if(id == 8) {
					bul.weapon = currentWeapon;
					bul.baseAttack = getWeaponDamage();
					var type = (BulletStraight)bul;
					if(isState(State.BowArts0)) {
						type.isSkill = true;
					}
					bul.cachedSprite.sprite = InventoryManager.Instance.Resource.Arrow[(int)currentWeapon.rarityRaw];
				}else {
					bul.baseAttack = getWeaponDamage(false);
				}
				bul.skill = getWeaponSkill();
			}

			base.onCreateBullet(id, bul);
		}

		bool isTutorial { get { return SystemManager.Instance.isTutorial; } }
		public int guardCount { get; set; }

		/// <summary>
		/// The order of checks matters. After a boss kill all hits are ignored. An armed dagger
		/// counter and a just guard are both tested before the invincibility timer, so they still
		/// fire while invulnerable. isPoison is true when the collision lacks the Poison attribute;
		/// such hits are the only ones that can be countered, guarded, grant invincibility and MP,
		/// and play the hit sound.
		/// </summary>
		protected override void onDamageHit (CollisionContoller.DamageData data, GameModel owner, int partsID) {
			if(GameManager.Instance.isBossDefeated) {
				return;
			}

			var isPoison = !data.coll.hasAttribute(CollisionData.Attribute.Poison);

			if(counter && isPoison) {
				damageInfo = data;
				setNoDamage(20f + inventory.noDamageTime);
				this.setState(State.DaggerArtsCounter);
				return;
			}
			//ジャストガード
			if(justGuardFrame >= 10 && !justGuardDisabled && !isTutorial && isPoison) {
				setState(State.JustGuard);
				requestSE(1, 2);
				data.addFlag(CollisionContoller.DamageData.DamageFlag.Guarded);
				setNoDamage(20f + inventory.noDamageTime);
				addBulletTime(30);
				return;
			}

			if(noDamageTimer > 0)
				return;

			if(hasWeaponSkill(WeaponData.Skills.Curse)) {
				data.damage *= 1.25f;
			}

			if(data.knockBack > 0) {
				knockBack = data.knockBack;
				knockBackVec.x = data.damageDirection.cos();
				knockBackVec.y = data.damageDirection.sin();
			}

			// Each guarded hit drains MPDamage × orbShieldRate. If MP hits 0 the guard breaks:
			// time slows, and half the damage goes on through the armor step below. Otherwise the
			// hit is fully blocked, with invincibility and 7 bullet-time gauge.
			if(isState(State.Guard) && isPoison) {
				guardCount++;
				mp = (mp - data.coll.MPDamage * inventory.orbShieldRate).max(0);
				if(mp == 0) {
					DeltaTimeController.setDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK, 0.1f, 20);
					data.damage *= 0.5f;
					setGuardEffect(data, true, (int)data.damage);
				}else {
					setGuardEffect(data, false, 0);
					data.addFlag(CollisionContoller.DamageData.DamageFlag.Guarded);
					setNoDamage(20f + inventory.noDamageTime);
					addBulletTime(7);
					return;
				}
			}

			// Armor reduction is followed by a difficulty multiplier: 0.75 in Maniac mode, 0.5
			// otherwise.
			data.damage = table.getArmor(data.damage, armorDefence, inventory.orbDefenceRate + petDefenceRate);

			if(SystemManager.Instance.isManiacMode) {
				data.damage *= 0.75f;
			}else {
				data.damage *= 0.5f;
			}

			setColor(20f, Color.red);

			if(isPoison) {
				setNoDamage(20f + inventory.noDamageTime);
				// Taking damage refunds MP in proportion to the HP fraction lost, capped at a full
				// bar: losing 40 of 200 HP with orbMPRate 1 gives 0.2 × 25 × 2 = 10 MP.
				var b = (data.damage / (float)maxHP).min(1) * MPBlock * 2f * inventory.orbMPRate;
				mp = (mp + b).min(maxMP);
				GameManager.gameCamera.RequestCameraShake(2.5f, 0.2f);
				requestSpriteAnimation(6, 0f, 0f);

			}

			base.onDamageHit(data, owner, partsID);

			GameManager.Instance.setDamage(data.damageI, cog, damageColor);
			if(!data.coll.hasAttribute(CollisionData.Attribute.Poison)) {
				GameManager.Instance.setHitEffect(data.damagePosition, 0, CollisionData.HitEffectType.Blow);
			}

			if(isPoison) {
				SEManager.Instance.RequestSE(0, 0);
			}

			// In the tutorial HP is refilled after every hit, and onDie returns early, so the
			// player cannot die there.
			if(isTutorial) {
				hp = maxHP;
			}

			subBulletTime(10f);  //被弾時バレットゲージに補正かける
		}

		/// <summary>
		/// Counts as dying at 40% HP or less: 80 of 200 qualifies.
		/// </summary>
		public bool isDying {
			get {
				return hp / (float)maxHP <= 0.4f;
			}
		}

		/// <summary>
		/// Returns one potion up to skillData.portionNum, refills HP and MP, clears both death
		/// statuses and grants 120 frames of invincibility.
		/// </summary>
		public void revive () {
			inventory.portionCount = (inventory.portionCount + 1).min(SystemManager.Instance.skillData.portionNum);
			hp = maxHP;
			mp = maxMP;
			subStatus(CharacterStatus.Die);
			subStatus(CharacterStatus.DieEnd);
			setNoDamage(120);
		}


		/// <summary>
		/// The timer never goes below 20 frames, whatever frame is passed.
		/// </summary>
		void setNoDamage (float frame) {
			noDamageTimer = Mathf.Max(20, frame);
		}

		//ポーション
		public int portionNum { get { return inventory.portionCount; } }
		public bool isPortionUsable { get { return inventory.portionCount > 0; } }
		public bool isMaxPortion { get { return inventory.isMaxPortion; } }

		public void addPortion (bool callSE = false) {
			if(inventory.isMaxPortion) {
				return;
			}
			inventory.portionCount++;
			if(callSE) {
				requestSE(3, 0);
			}
		}

		/// <summary>
		/// Refuses when both HP and MP are full, or when no potion is left. The heal is (0.5 +
		/// orbPortionRate) × maxHP, so 200 max HP with a rate of 0.1 heals 120. MP is part of the
		/// refusal check but is not restored here.
		/// </summary>
		public bool usePortion () {//ポーションの使用
			if(isMaxHp && mp == maxMP) {
				return false;
			}
			if(!isPortionUsable) {
				return false;
			}
			inventory.portionCount--;
			hp = (hp + (int)(maxHP * (0.5f + inventory.orbPortionRate))).min(maxHP);
			resetBadStatus();
			setHealEffect();
			return true;
		}

		public void setHealEffect () {
			requestEffect(2, 0f, false, true);
			requestSE(3, 0);
		}

		public Inventory inventory { get; private set; }

		/// <summary>
		/// States are built here, before Start calls setState(State.Wait), so the Wait state
		/// already exists at that point.
		/// </summary>
		protected override void Awake () {
			base.Awake();
			terrainOffsetY = 8f;
			localCategory = Category.Player;
			createState();
		}

		/// <summary>
		/// Update holds attackTimer at 10 while the Attack temp status is present (now or on the
		/// previous frame) and counts it down afterwards, so isAttack stays true briefly after an
		/// attack ends.
		/// </summary>
		public bool isAttack { get { return attackTimer > 0f; } }
		float attackTimer { get; set; }

		/// <summary>
		/// Each state chains its actions; an optional setup event runs on entry (usually auto-aim),
		/// and addThinkFinishedEvent(gotoWait) returns to Wait when the state finishes. Attacks
		/// with colliderID -1 have no melee hitbox and deal damage through bullets created by later
		/// actions.
		/// </summary>
		protected void createState () {

			createStateHash<State>(ref stateHashes, (int)State.MaxStates);

			createState((int)State.Wait)
				.add(new Wait())
				.addThinkEvent(updateWait);

			createState((int)State.Run)
				.add(new Run())
				.addThinkEvent(updateRun)
				.addFinalizer(finishRun);

			createState((int)State.AttackBare)
				.addSetupEvent(() => {
					setupAttackDirection(2);
				})
				.add(new Attack {
					colliderID = 10,
					effectID = 0,
					duration = 16,
					type = Attack.AnimationType.None,
				})
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);


			createState((int)State.AttackSword)
				.addSetupEvent(() => {
					setupAttackDirection(2);
				})
				.add(new Attack {
					colliderID = 11,
					effectID = 1,
					duration = 16,
					type = Attack.AnimationType.Slash,
				})
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackSpear)
				.addSetupEvent(() => {
					setupAttackDirection(3);
				})
				.add(new Attack {
					colliderID = 12,
					effectID = 2,
					duration = 20,
					type = Attack.AnimationType.Strike,
				})
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackDagger)
				.addSetupEvent(() => {
					setupAttackDirection(1.5f);
				})
				.add(new Attack {
					colliderID = 13,
					effectID = 3,
					duration = 12,
					type = Attack.AnimationType.StrikeMini
				})
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackWhip)
				.add(new Attack {
					colliderID = 14,
					effectID = 4,
					duration = 22,
					type = Attack.AnimationType.None
				})
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackBow)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new Attack {
					colliderID = -1,
					effectID = -1,
					duration = 18,
					type = Attack.AnimationType.Stay
				})
				.add(new CreateBullet(8, true))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackHammer)
				.addSetupEvent(() => {
					setupAttackDirection(3);
				})
				.add(new Attack {
					colliderID = 16,
					effectID = 6,
					duration = 30,
					type = Attack.AnimationType.Slash
				})
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackBoomerang)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new Attack {
					colliderID = -1,
					effectID = -1,
					duration = 24,
					type = Attack.AnimationType.None
				})
				.add(createBoomerang)
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);



			// 16 is State.Guard's value. updateGuard leaves the state itself, and finishRun stops
			// footprints when it ends.
			createState(16)
				.add(new Wait())
				.addThinkEvent(updateGuard)
				.addThinkFinishedEvent(finishRun);

			// Entered from onDamageHit. For 5 frames it shows the guard effects, keeps the damage
			// collider suppressed through NoDamageColliderReq and holds the Attack temp status.
			var j = createState((int)State.JustGuard)
				.add(new RequestCollision(1))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new RequestEffect(0, false) { isPlayOnly = true })
				.add(new RequestEffect(6, false) { isPlayOnly = true })
				.add(new Timer(5))
				.add(new AttackAnimation())
				.add(new NoDamageColliderReq())
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.DetentionRelease)
				.add(new Timer(12))
				.add(new AttackAnimation())
				.add(new AddTempStatus(CharacterTempStatus.DetentionRelease, true))
				.addThinkFinishedEvent(gotoWait);



			// Sword arts step: wait 10 frames, dash 4 blocks over 14 frames, then the arts
			// collider and animation.
			var d = new Sequence()
					.add(new Timer(10), false)
					.add(new MoveStraight(4f.block(), 14), false)
					.add(new RequestCollision(20), true)
					.add(new ArtsAnimation(WeaponData.Category.Sword), true)
					.add(new Cancel(0), false)
					;

			createState((int)State.SwordArts0)
				.addSetupEvent(() => {
					setupAttackDirection(3);
				})
				.add(new AfterImage(4, 10))
				.add(new AddTempStatus(CharacterTempStatus.PressOff, false))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(d)
				.add(new RequestSE(2, 2))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			// Five spear thrusts. The random angle offset in each object initializer is evaluated
			// once here, while the states are built, so the five offsets stay the same for every
			// later use of the state.
			var a2 = new Sequence();
			for(int i = 0; i < 5; i++) {
				a2
				.add(new RequestCollision(24), false)
				.add(new AttackAnimation(), true)
				.add(new RequestSpriteAnimation(0, 10) { offset = AppRandom.range(AppRandom.freeRandom, -22.5f.deg(), 22.5f.deg()), xOffset = 16 }, true)
				.add(new RequestSE(2, 2), false)
				.add(new Timer(6), true);
			}

			createState((int)State.SpearArts0)
				.addSetupEvent(() => {
					setupAttackDirection(3);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new MotionSpeed(2))
				.add(new MoveStraight(1f.block(), 50))
				.add(new AfterImage(12, 20))
				.add(a2)
				.addThinkFinishedEvent(gotoWait);

			// Opens a 16-frame counter stance; the Counter action is what can make onDamageHit see
			// counter as true, since Update clears it every frame.
			createState((int)State.DaggerArts0)
				.addSetupEvent(() => {
					setColor(16f, Color.blue);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new Timer(16))
				.add(new Counter())
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			// damageInfo was stored by onDamageHit just before entering this state; adding π
			// reverses the incoming hit direction, so the dash goes back toward the attacker.
			createState((int)State.DaggerArtsCounter)
				.addSetupEvent(() => {
					moveDirection = damageInfo.damageDirection + FloatExtensions.pi();
					DeltaTimeController.setDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK, 0.1f, 10);
				})
				.add(new AfterImage(4, 10))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new RequestSE(1, 2))
				.add(new MoveStraight(2f.block(), 10))
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new Attack {
					colliderID = 23,
					effectID = 2,
					duration = 0
				}).add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.WhipArts0)
				.add(new AfterImage(12, 20))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new RequestCollision(25) { always = true })
				.add(new Timer(90))
				.add(new RequestSERepeat(2, 4, 10))
				.add(new AttackAnimation())
				.add(new RequestEffect(4, true))
				.add(new WhipArts())
				.addThinkFinishedEvent(gotoWait);

			// 0.1963495 rad is 11.25°, so the six arrows fan out at 0, +11.25°, −11.25°, 0, +22.5°
			// and −22.5° around the aim, 4 frames apart.
			var c = new Sequence()
					.add(new CreateBullet(8, true), false)
					.add(new RequestSE(0, 5), true)
					.add(new AttackAnimation(), false)
					.add(new Timer(4), false)
					.add(new CreateBullet(8, true) { rotOffset = 0.1963495f }, false)
					.add(new RequestSE(0, 5), true)
					.add(new AttackAnimation(), false)
					.add(new Timer(4), false)
					.add(new CreateBullet(8, true) { rotOffset = -0.1963495f }, false)
					.add(new RequestSE(0, 5), true)
					.add(new AttackAnimation(), false)
					.add(new Timer(4), false)
					.add(new CreateBullet(8, true) { rotOffset = 0f }, false)
					.add(new RequestSE(0, 5), true)
					.add(new AttackAnimation(), false)
					.add(new Timer(4), false)
					.add(new CreateBullet(8, true) { rotOffset = 22.5f.deg() }, false)
					.add(new RequestSE(0, 5), true)
					.add(new AttackAnimation(), false)
					.add(new Timer(4), false)
					.add(new CreateBullet(8, true) { rotOffset = -22.5f.deg() }, false)
					;

			createState((int)State.BowArts0)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new MotionSpeed(2))
				.add(c)
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);


			// Hammer arts: after 10 frames the arts collider is requested, then Cancel(16).
			var d1 = new Sequence()
			.add(new Timer(10), false)
					.add(new RequestCollision(22), true)
					.add(new Cancel(16), false)
					;

			createState((int)State.HammerArts0)
				.addSetupEvent(() => {
					setupAttackDirection(3);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new ActivateObject(0, new Vector3(2f.block(), 0, 0)))
				.add(new RequestSpriteAnimation(0, 6) { xOffset = 64 })
				.add(new RequestCameraShake(2.5f, 0.2f))
				.add(new RequestCommonSE(3, 1))
				.add(d1)
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.BoomerangArts0)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new Attack {
					colliderID = -1,
					effectID = -1,
					duration = 28,
					type = Attack.AnimationType.None
				})
				.add(createBoomerangArts)
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackFireRune)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new RequestCommonSE(3, 0))
				.add(new Cancel(20))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new CreateBullet(2, true))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.FireRuneArts0)
				.addSetupEvent(() => {
					setupAttackDirection8(true);
				})
				.add(new RequestCommonSE(3, 0))
				.add(new Cancel(30))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new CreateBullet(3, true))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackThunderRune)
				.addSetupEvent(() => {
					setupAttackDirection8(true);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new Cancel(30))
				.add(new CreateBullet(6, true))
				.add(new AttackAnimation())
				.add(new RequestSE(2, 5))
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.ThunderRuneArts0)
				.addSetupEvent(() => {
					setupAttackDirection8(true);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new CreateBulletRangeStrike(7, true))
				.add(new AttackAnimation())
				.add(new Cancel(42))
				.addThinkFinishedEvent(gotoWait);

			// Ice rune: three bullets at 0° and ±45° around the aim.
			var d2 = createState((int)State.AttackIceRune)
						.addSetupEvent(() => {
							setupAttackDirection8();
						})
						.add(new AddTempStatus(CharacterTempStatus.Attack, false))
						.add(new CreateBullet(4, true))
						.add(new CreateBullet(4, true) { rotOffset = 45f.deg() })
						;
			d2
				.add(new CreateBullet(4, true) { rotOffset = -45f.deg() })
				.add(new AttackAnimation())
				.add(new RequestEffect(5, false))
				.add(new RequestSE(2, 3))
				.add(new Cancel(16))
				.addThinkFinishedEvent(gotoWait);
			createState((int)State.IceRuneArts0)
				.addSetupEvent(() => {
					setupAttackDirection8(true);
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new RequestSE(2, 3))
				.add(new CreateBullet(5, true))
				.add(new AttackAnimation())
				.add(new Cancel(16))
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackFireRuneDual)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new Cancel(20))
				.add(new RequestCommonSE(3, 0))
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new CreateBulletOffsetX(2, -16f))
				.add(new CreateBulletOffsetX(2, 16f))
				.add(new AttackAnimation())
				.addThinkFinishedEvent(gotoWait);

			createState((int)State.AttackThunderRuneDual)
				.addSetupEvent(() => {
					setupAttackDirection8();
				})
				.add(new AddTempStatus(CharacterTempStatus.Attack, false))
				.add(new Cancel(30))
				.add(new CreateBullet(6, true))
				.add(new CreateBullet(6, true) { rotOffset = FloatExtensions.pi() })
				.add(new AttackAnimation())
				.add(new RequestSE(2, 5))
				.addThinkFinishedEvent(gotoWait);

			// Dual ice rune: the same three bullets plus two at ±22.5°, five in total.
			var d3 = createState((int)State.AttackIceRuneDual)
						.addSetupEvent(() => {
							setupAttackDirection8();
						})
						.add(new AddTempStatus(CharacterTempStatus.Attack, false))
						.add(new CreateBullet(4, true))
						.add(new CreateBullet(4, true) { rotOffset = 45f.deg() })
						;
			d3.add(new CreateBullet(4, true) { rotOffset = -45f.deg() })
				.add(new CreateBullet(4, true) { rotOffset = 22.5f.deg() })
				.add(new CreateBullet(4, true) { rotOffset = -22.5f.deg() })
				.add(new AttackAnimation())
				.add(new RequestEffect(5, false))
				.add(new RequestSE(2, 3))
				.add(new Cancel(16))
				.addThinkFinishedEvent(gotoWait);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so auto-aim runs with AutoAim on, or with AutoAimSemi
		/// on while no movement is held. range is passed to the lock-on search. The sprite is
		/// mirrored whenever the result points outside ±90°.
		/// </summary>
		protected void setupAttackDirection (float range) {
			if(SystemManager.Instance.configuration.isFlag(Configuration.Flag.AutoAim) || SystemManager.Instance.configuration.isFlag(Configuration.Flag.AutoAimSemi) && !input.isMoveInput) {
				moveDirection = lockon.getDirection(moveDirection, cog, range, input.isMoveInput, true);
				cachedSprite.flipX = !moveDirection.rangeRad(-FloatExtensions.pi(0.5f), FloatExtensions.pi(0.5f));
			}
		}

		/// <summary>
		/// Ranged version: lock-on with range 5 when auto-aim applies, otherwise the facing snaps
		/// to one of eight directions from getDirection8.
		/// </summary>
		protected void setupAttackDirection8 (bool isPenetrate = false) {
			if(SystemManager.Instance.configuration.isFlag(Configuration.Flag.AutoAim) || SystemManager.Instance.configuration.isFlag(Configuration.Flag.AutoAimSemi) && !input.isMoveInput) {
				moveDirection = lockon.getDirection(moveDirection, cog, 5, input.isMoveInput, isPenetrate);
				cachedSprite.flipX = !moveDirection.rangeRad(-FloatExtensions.pi(0.5f), FloatExtensions.pi(0.5f));
			} else {
				var d = getDirection8();
				moveDirection = GameModel.direction2rad(d);
			}
		}

		/// <summary>
		/// Arts count as owned for a slot only when the weapon's category has arts level 1 or more
		/// in skillData; an empty slot or level 0 clears the flag.
		/// </summary>
		public void checkArtsOwn (bool typeA, WeaponData w) {
			if(w == null) {
				if(typeA) {
					input.isArtsAOwned = false;
				} else {
					input.isArtsBOwned = false;
				}
				return;
			}

			if(SystemManager.Instance.skillData.artsLevel[(int)w.category] >= 1) {
				if(typeA) {
					input.isArtsAOwned = true;
				} else {
					input.isArtsBOwned = true;
				}
			} else {
				if(typeA) {
					input.isArtsAOwned = false;
				} else {
					input.isArtsBOwned = false;
				}
			}
		}

		/// <summary>
		/// ObserveEveryValueChanged checks each slot every frame, and UniRx emits the current value
		/// first, so the arts flags are set at start and refreshed whenever a slot's weapon object
		/// changes. AddTo ends the subscriptions when this GameObject is destroyed.
		/// </summary>
		protected override void Start () {
			base.Start();

			maxMP = (DefaultMP + SystemManager.Instance.skillData.mp) * MPBlock;
			mp = maxMP;

			input = AppInput.Instance;
			setState(State.Wait);
			inventory = GameManager.inventory;

			this.ObserveEveryValueChanged((Player a) => a.inventory.weapons[0]).Subscribe((WeaponData x) => {
				this.checkArtsOwn(true, x);
			}).AddTo(gameObject);
			this.ObserveEveryValueChanged((Player a) => a.inventory.weapons[1]).Subscribe((WeaponData x) => {
				this.checkArtsOwn(false, x);
			}).AddTo(gameObject);
			inventory.onInventoryParameterUpdated = onInventoryParameterUpdated;
		}

		public int armorAttack { get { return inventory.armorAttack; } }
		public int armorMagicAttack { get { return inventory.armorMagicAttack; } }
		public int armorDefence { get { return inventory.armorDefence; } }

		public int attackSpeedWeaponA { get { return inventory.getWeaponAttackSpeed(0); } }
		public int attackSpeedWeaponB { get { return inventory.getWeaponAttackSpeed(1); } }
		public int moveSpeed { get { return inventory.moveSpeed; } }
		public WeaponData.Category currentWeaponCategory { get { return inventory.getWeaponCategory(activeWeaponIndex); } }

		bool subDurability { get; set; }
		public bool counter { get; set; }

		/// <summary>
		/// The table speed is doubled for per-frame movement in updateRunCore.
		/// </summary>
		public float getSpeed () {
			return table.getSpeed(moveSpeed, inventory.orbAgilityRate) * 2f;
		}

		/// <summary>
		/// A rune attack costs 5 MP, or 3 with the Half skill.
		/// </summary>
		float getRuneMP (int weaponIndex) {
			if(inventory.hasWeaponSkills(WeaponData.Skills.Half, weaponIndex)) {
				return 3f;
			}
			return 5f;
		}

		/// <summary>
		/// Rune categories are RuneStart through RuneStart + 2. If MP is too low the call returns
		/// before anything changes, including activeWeaponIndex. Held movement input overrides the
		/// facing before the attack state's setup event runs. Categories without a case fall back
		/// to the sword attack.
		/// </summary>
		void setAttack (int weaponIndex) {

			var c = inventory.getWeaponCategory(weaponIndex);
			if(c >= WeaponData.Category.RuneStart && c <= WeaponData.Category.RuneStart + 2) {
				if(mp < getRuneMP(weaponIndex)) {
					return;
				}
				mp -= getRuneMP(weaponIndex);
			}

			activeWeaponIndex = weaponIndex;
			if(input.isMoveInput) {
				moveDirection = input.inputDirection;
				cachedSprite.flipX = !input.inputDirection.rangeRad(-FloatExtensions.pi(0.5f), FloatExtensions.pi(0.5f));
			}
			switch(currentWeaponCategory) {
				case WeaponData.Category.Bare: {
					setState(State.AttackBare);
					break;
				}
				case WeaponData.Category.Spear: {
					setState(State.AttackSpear);
					break;
				}
				case WeaponData.Category.Sword: {
					setState(State.AttackSword);
					break;
				}
				case WeaponData.Category.Dagger: {
					setState(State.AttackDagger);
					break;
				}
				case WeaponData.Category.Whip: {
					setState(State.AttackWhip);
					break;
				}
				case WeaponData.Category.Bow: {
					setState(State.AttackBow);
					break;
				}
				case WeaponData.Category.Hammer: {
					setState(State.AttackHammer);
					break;
				}
				case WeaponData.Category.RuneStart: {
					if(inventory.hasWeaponSkills(WeaponData.Skills.Dual, weaponIndex)) {
						setState(State.AttackFireRuneDual);
					} else {
						setState(State.AttackFireRune);
					}
					break;
				}
				case WeaponData.Category.ThunderRune: {
					if(inventory.hasWeaponSkills(WeaponData.Skills.Dual, weaponIndex)) {
						setState(State.AttackThunderRuneDual);
					} else {
						setState(State.AttackThunderRune);
					}
					break;
				}
				case WeaponData.Category.IceRune: {
					if(inventory.hasWeaponSkills(WeaponData.Skills.Dual, weaponIndex)) {
						setState(State.AttackIceRuneDual);
					} else {
						setState(State.AttackIceRune);
					}

					break;
				}
				case WeaponData.Category.Boomerang: {
					setState(State.AttackBoomerang);
					break;
				}


				default:
					setState(State.AttackSword);
					break;
			}
		}

		/// <summary>
		/// During Detention any attack input, or a stored yoyakuID, releases the hold instead of
		/// attacking. Slot A (index 0) wins over slot B when both are pressed. Setting yoyakuID to
		/// -1 consumes a stored request so it fires only once.
		/// </summary>
		bool checkAttack () {
			if(isTempStatusOld(CharacterTempStatus.Detention)) {
				if(input.isAttackATrigger || input.isAttackAOn || yoyakuID == 0 || input.isAttackBTrigger || input.isAttackBOn || yoyakuID == 1) {
					yoyakuID = -1;
					setState(State.DetentionRelease);
					return true;
				}
			}
			if(input.isAttackATrigger || input.isAttackAOn || yoyakuID == 0) {
				yoyakuID = -1;
				setAttack(0);
				return true;
			} else if(input.isAttackBTrigger || input.isAttackBOn || yoyakuID == 1) {
				yoyakuID = -1;
				setAttack(1);
				return true;
			}

			return false;
		}
		void gotoWait () {
			setState((int)State.Wait);
		}
		/// <summary>
		/// Priority order guard → attack → arts → run; the first check that changes state ends the
		/// frame's decision.
		/// </summary>
		void updateWait () {
			if(bindControl) {
				return;
			}
			if(checkGuard()) {
				return;
			}
			if(checkAttack()) {
				return;
			}
			if(checkArts()) {
				return;
			}
			if(input.isMoveInput) {
				setState(State.Run);
			}
		}
		/// <summary>
		/// Guard is left when the button is released or MP drops below 25, with a longer MP
		/// recovery delay (300) in the second case. While guard is held the delay stays at 60.
		/// </summary>
		void updateGuard () {
			if(!input.isGuard || !isGuardEnabled) {

				if(!isGuardEnabled) {
					mpRecoveryTimer = MPRecoveryTimeShortage;
				}

				if(input.isMoved) {
					setState(State.Run);
				} else {
					setState(State.Wait);
				}
			} else {
				mpRecoveryTimer = MPRecoveryTime;
			}
		}

		bool checkWeaponChange () {
			return false;
		}

		bool justGuardDisabled { get; set; }

		/// <summary>
		/// A guard press opens the 20-frame just-guard window even when MP is too low to actually
		/// guard. Pressing again while the window is still open sets justGuardDisabled, blocking
		/// just guards until Update lets the window run out, so repeated tapping does not keep it
		/// open.
		/// </summary>
		bool checkGuard () {
			if(!isGuardEnabled) {
				if(input.isGuard && input.isGuardTrigger) {
					if(justGuardFrame <= 0) {
						justGuardFrame = 20f;
					} else {
						justGuardDisabled = true;
					}
				}
				return false;
			}

			if(input.isGuard) {
				if(input.isGuardTrigger) {
					if(justGuardFrame <= 0) {
						justGuardFrame = 20f;
					} else {
						justGuardDisabled = true;
					}
				}
				this.setState(State.Guard);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same Detention rule as checkAttack, for arts buttons. Slot 0 is tried before slot 1.
		/// </summary>
		bool checkArts () {
			if(isTempStatusOld(CharacterTempStatus.Detention)) {
				if(input.isArtsATrigger || input.isArtsBTrigger) {
					setState(State.DetentionRelease);
					return true;
				}
			}
			if(checkArtsInternal(0)) {
				return true;
			}

			if(checkArtsInternal(1)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rune arts cost 50 MP, or 37.5 with Half; all other arts cost MPBlock (25).
		/// </summary>
		float getBlock (WeaponData.Category data, int weaponIndex) {
			if(data >= WeaponData.Category.RuneStart && data <= WeaponData.Category.RuneStart + 2) {
				if(inventory.hasWeaponSkills(WeaponData.Skills.Half, weaponIndex)) {
					return 37.5f;
				}
				return 50;
			}
			return MPBlock;
		}

		/// <summary>
		/// A negative arts index means the weapon has no arts. The state id is 100 + 100 × category
		/// + arts, so every reachable combination needs a state created in createState. MP is taken
		/// only when the state is entered.
		/// </summary>
		bool checkArtsInternal (int index = 0) {
			var isDown = index == 0 ? input.isArtsATrigger || input.isArtsAOn : input.isArtsBTrigger || input.isArtsBOn;
			var w = inventory.weapons[index];

			if(w != null) {
				float block = getBlock(w.category, index);
				if(isDown) {
					if(w.arts >= 0 && mp >= block) {
						activeWeaponIndex = index;
						setState((int)State.ArtsStart + 100 * (int)w.category + w.arts);
						mp -= block;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same order as updateWait, but releasing movement returns to Wait, and bindControl forces
		/// Wait instead of just pausing.
		/// </summary>
		public void updateRun () {

			if(bindControl) {
				setState(State.Wait);
				return;
			}
			if(checkGuard()) {
				return;
			}

			if(checkAttack()) {
				return;
			}

			if(checkArts()) {
				return;
			}


			if(!input.isMoveInput) {
				setState(State.Wait);
				return;
			}

			updateRunCore();
		}

		/// <summary>
		/// Facing is split into four 90° quadrants; at exactly π/4 the Up test wins because it
		/// comes first. Movement is skipped while knockback remains, since Update moves the player
		/// then. Without a stage generator or tile data the footstep sound falls back to Ground.
		/// </summary>
		void updateRunCore () {
			moveDirection = input.inputDirection;
			var rad = moveDirection.normalizeRad();
			if(rad >= FloatExtensions.pi(0.25f) && rad <= FloatExtensions.pi(0.75f)) {
				direction = Direction.Up;
			} else if(rad >= FloatExtensions.pi(0.75f) || rad <= -FloatExtensions.pi(0.75f)) {
				direction = Direction.Left;
			} else if(rad >= -FloatExtensions.pi(0.75f) && rad <= -FloatExtensions.pi(0.25f)) {
				direction = Direction.Down;
			} else {
				direction = Direction.Right;
			}

			cachedSprite.flipX = !input.inputDirection.rangeRad(-FloatExtensions.pi(0.5f), FloatExtensions.pi(0.5f));
			if(!isKnockBack) {
				var speed = getSpeed();
				moveDelta(moveDirection.cos() * speed, moveDirection.sin() * speed);
			}

			var aster = GameManager.Instance.stagegenerator?.getAster(position);
			if(aster != null) {
				var attribute = aster.getAttribute(position);
				setFootStep(attribute);
			}else {
				setFootStep(CustomTile.TileAttribute.Ground);
			}
		}

		/// <summary>
		/// The timer runs on ENEMY_ATTACK delta, so footsteps slow down with hit stop and bullet
		/// time. Adding 22 rather than setting it keeps the cadence steady when a frame overshoots.
		/// </summary>
		void setFootStep (CustomTile.TileAttribute attribute) {
			footStepTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK);
			if(footStepTimer <= 0) {
				if(attribute == CustomTile.TileAttribute.Grass) {
					SEManager.Instance.RequestSE(SEManager.SEType.FootStepGrass);
				}else if(attribute == CustomTile.TileAttribute.Brick) {
					SEManager.Instance.RequestSE(SEManager.SEType.FootStepBrick);
				}else if(attribute == CustomTile.TileAttribute.Wood) {
					SEManager.Instance.RequestSE(SEManager.SEType.FootStepWood);
				}else {
					SEManager.Instance.RequestSE(SEManager.SEType.FootStepDefault);
				}
				footStepTimer += 22; //time
			}
			startFootPrint(attribute);
		}

		/// <summary>
		/// Resetting the timer to 0 makes the first step of the next run sound immediately.
		/// </summary>
		public void finishRun () {
			stopFootPrint();
			footStepTimer = 0f;
		}

		/// <summary>
		/// counter is cleared before base.Update, so it stays true only if it is set again during
		/// this frame's update.
		/// </summary>
		protected override void Update () {
			counter = false;
			pressWork.weight = characterParameter.DefaultWeight;
			base.Update();

			if(isTempStatus(CharacterTempStatus.Attack) || isTempStatusOld(CharacterTempStatus.Attack)) {
				attackTimer = 10;
			} else if(attackTimer > 0) {
				attackTimer -= this.deltaTime;
			}

			astar = GameManager.Instance.stagegenerator?.getAster(position);
			if(astar != null) {
				astar.discovered = true;

				// A Flame tile hurts at once on entry (the timer is -1) and then every 30 frames,
				// for 3% of max HP and at least 1: 200 max HP loses 6 each time. Leaving the flame
				// resets the timer so that the next entry hurts immediately.
				if(astar.getAttribute(position) == CustomTile.TileAttribute.Flame) {
					if(damageFloorTimer <= 0) {
						damageFloorTimer += 30;
						int damage = ((int)(maxHP * 0.03f)).max(1);
						hp -= damage;
						SEManager.Instance.RequestSE(0, 0);
						GameManager.Instance.setDamage(damage, cog, damageColor);

						setColor(20f, Color.red);

						if(hp <= 0) {
							setDieStatus(null);
						}
					} else {
						damageFloorTimer -= deltaTime;
					}
				}else {
					damageFloorTimer = -1;
				}

				// An explicit afterimage request takes priority. Otherwise bullet time starts the
				// effect with its own timing and fade, and it is stopped once neither applies.
				// This runs only while standing on stage tile data.
				if(reqAfterImage) {
					if(!cachedAfterImage.isPlaying) {
						cachedAfterImage.start();
					}
				}else {
					if(isBulletTime) {
						if(!cachedAfterImage.isPlaying) { //残像
							cachedAfterImage.start();
							cachedAfterImage.Timing = 12; //残像表示時間/フレーム
							cachedAfterImage.Fade = 20; //残像消滅時間/フレーム
						}
					} else {
						if(cachedAfterImage.isPlaying) {
							cachedAfterImage.stop();
						}
					}
				}
			}

			subDurability = false;
			if(isPortionUsable && input.isPortionTrigger) {
				usePortion();
			}

			// Knockback moves knockBackSpeed × delta per frame until the remaining distance is
			// used up, and the last step moves exactly the remainder: 10 units at 6.4 per frame
			// moves 6.4, then 3.6.
			if(knockBack > 0) {
				var e = knockBackSpeed * this.deltaTime;
				if(e >= knockBack) {
					move(knockBackVec.x * knockBack, knockBackVec.y * knockBack);
					knockBack = 0;
				} else {
					move(knockBackVec.x * e, knockBackVec.y * e);
					knockBack -= e;
				}
			}

			// The damage collider is requested every frame unless a state set
			// isNoDamageColliderReq during this frame; the flag is then cleared, so the
			// suppression must be renewed each frame.
			if(!isNoDamageColliderReq) {
				requestCollider(0);
			}
			isNoDamageColliderReq = false;
			if(justGuardFrame > 0) {
				justGuardFrame -= this.deltaTime;
				if(justGuardFrame <= 0) {
					justGuardDisabled = false;
				}
			}

			// The base range is 1, or 1.25 with Wide, plus the orb range bonus.
			if(hasWeaponSkill(WeaponData.Skills.Wide)) {
				attackRange = 1.25f;
			} else {
				attackRange = 1f;
			}
			attackRange += inventory.orbAttackRangeRate;

			//盾持ち時間
			if(this.isState(State.Guard)) {
				if(!GuardAnimation.isPlay) {
					GuardAnimation.play();
				}
				GuardAnimation.gameObject.transform.rotation = Quaternion.Euler(0, 0, moveDirection.deg());
			} else {

				if(GuardAnimation.isPlay) {
					GuardAnimation.stop();
				}
			}

			if(this.noDamageTimer > 0) {
				noDamageTimer -= deltaTime;
			}

			if(this.isTempStatusOld(CharacterTempStatus.Push)) {
				moveDelta(pushVector.x, pushVector.y);
			}

			// In bullet time the gauge drains 0.7 per unscaled time unit, so a full 100 lasts
			// about 143, and enemy-side time is slowed each frame it runs. Outside bullet time the
			// gauge waits out the 120-unit delay and then drains at 0.06.
			if(isBulletTime) {
				bulletTimeGauge -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ALWAYS) * 0.7f;
				if(bulletTimeGauge <= 0) {
					bulletTimeGauge = 0;
					isBulletTime = false;
				} else {
					DeltaTimeController.setDeltaTime(DeltaTimeController.Type.ENEMY_ATTACK, 0.2f, 5);
				}
			} else {
				if(bulletTimeDownTimer > 0) {
					bulletTimeDownTimer -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ALWAYS);
				} else {
					if(bulletTimeGauge > 0) {
						bulletTimeGauge -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ALWAYS) * 0.06f;
						if(bulletTimeGauge < 0) {
							bulletTimeGauge = 0;
						}
					}
				}
			}


			// When hideWeaponTimer counts down to zero, the weapon sprite is hidden.
			if(hideWeaponTimer > 0) {
				hideWeaponTimer -= deltaTime;
				if(hideWeaponTimer <= 0) {
					WeaponSprite.gameObject.SetActive(false);
				}
			}

			lockon.update(DeltaTimeController.getDeltaTime(DeltaTimeController.Type.ALWAYS));
		}

		/// <summary>
		/// Pet bonuses are consumed once per LateUpdate: a nonzero rate is reset to 0 after showing
		/// its icon, so a pet must set it again each frame to keep both the bonus and the icon.
		/// Icons are created on first use, attack on the left and defence on the right above the
		/// player.
		/// </summary>
		void lateUpdataPet () {
			if(petAttackRate != 0f) {
				petAttackRate = 0f;
				if(petAttackUpIcon == null) {
					petAttackUpIcon = UnityEngine.Object.Instantiate(PetSupportIcon, transform);
					petAttackUpIcon.index = 0;
					petAttackUpIcon.transform.localPosition = new Vector3(-5f, 40f, 0f);
				}
				petAttackUpIcon.isVisible = true;
			} else if(petAttackUpIcon != null && petAttackUpIcon.isVisible) {
				petAttackUpIcon.isVisible = false;
			}

			if(petDefenceRate != 0f) {
				petDefenceRate = 0f;
				if(petDefenceUpIcon == null) {
					petDefenceUpIcon = UnityEngine.Object.Instantiate(PetSupportIcon, transform);
					petDefenceUpIcon.index = 1;
					petDefenceUpIcon.transform.localPosition = new Vector3(5f, 40f, 0f);
				}
				petDefenceUpIcon.isVisible = true;
			} else if(petDefenceUpIcon != null && petDefenceUpIcon.isVisible) {
				petDefenceUpIcon.isVisible = false;
			}
		}

		protected override void LateUpdate () {
			base.LateUpdate();
			lateUpdataPet();
		}

		/// <summary>
		/// In the tutorial death is skipped entirely; otherwise the base death runs and then the
		/// game is flagged as over.
		/// </summary>
		protected override void onDie (GameModel owner) {
			if(isTutorial) {
				return;
			}
			base.onDie(owner);
			GameManager.Instance.isGameOver = true;
		}
	}
}
