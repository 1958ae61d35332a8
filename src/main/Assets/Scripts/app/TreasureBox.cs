/*
 * A treasure box that behaves as an enemy with one hit point. When its die trigger fires, it
 * builds a drop list, shows an open sprite, and then releases the items one at a time before
 * fading away. setType picks the closed icon and, for some types, a tinted particle effect. Start
 * calls setType only for inspector types from Common to Rare. Update runs the opening step once,
 * guarded by routineDie, and from then on passes each frame to updateDie. updateDie is a
 * three-step state machine kept in rno, and it shares timer, items and dropIndex with Update.
 * Until the box opens, it requests collider 0 every frame.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using p = app.player;
using m = app.manager;
using UnityEngine;

namespace app
{
    public class TreasureBox : Character
    {
        public enum TreasureType
        {
            Common,
            Uncommon,
            Rare,
            Special,
            BossUncommon, //ボス撃破のRandoms
            /// <summary>
            /// Default for CustomTreasureType. Start skips setType for it, so type keeps the enum
            /// default, Common, unless other code sets it.
            /// </summary>
            Undef,
        }

        [SerializeField]
        private SpriteRenderer Sprite;

        [SerializeField]
        private CharacterParameterResource Resource;

        [SerializeField]
        private TreasureType CustomTreasureType = TreasureType.Undef;

        public TreasureType type { get; set; }

        /// <summary>
        /// Material.Max means there is no unique drop. Any other value is added to the drop list
        /// when checkUniqueDrop succeeds.
        /// </summary>
        public Inventory.Material uniqueDrop { get; set; } = Inventory.Material.Max;

        protected override CharacterParameterResource characterParameter => Resource;

        private float timer { get; set; }

        /// <summary>
        /// Step of updateDie: 0 waits, 1 drops items, 2 fades out and destroys.
        /// </summary>
        private int rno { get; set; }

        private bool routineDie { get; set; }

        private int itemCount { get; set; }

        private List<DropData> items { get; set; }

        private int dropIndex { get; set; }

        protected override void Awake()
        {
            base.Awake();
            localCategory = GameModel.Category.Enemy;
            maxHP = hp = 1;
        }

        public void setType(TreasureType t)
        {
            this.type = t;
            // BossUncommon stays stored in type, but it borrows the Uncommon icon and effect.
            if (t == TreasureType.BossUncommon)
            { 
                t = TreasureType.Uncommon;
            }
            // The icon array is indexed by the enum's integer value, so its order must match
            // TreasureType from Common onward.
            Sprite.sprite = InventoryManager.Instance.Resource.TreasureBoxIcon[(int)t];
            if (t == TreasureType.Rare)
            {
                // Rare and Uncommon (which includes BossUncommon) start particle effect 0 and tint
                // it. Common and Special get no effect.
                requestEffect(0, 0.0f, false, true);

                var m = ParticleObject[0].main;
                m.startColor = Color.yellow;
            }
            else
                if (t == TreasureType.Uncommon)
            {
                requestEffect(0, 0.0f, false, true);
                var m = ParticleObject[0].main;
                m.startColor = Color.grey;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Special, BossUncommon and Undef set in the inspector are not applied here and leave
            // type for other code to set.
            if (CustomTreasureType >= TreasureType.Common && CustomTreasureType <= TreasureType.Rare)
            {
                setType(CustomTreasureType);
            }
        }

        private void updateDie()
        {
            switch (rno)
            {
                // Waits 20 time units after opening before the first drop.
                case 0:
                    timer += deltaTime;
                    if (timer >= 20.0f)
                    {
                        timer = 0.0f;
                        ++rno;
                    }
                    break;
                // Drops one item every 8 units. Subtracting 8 instead of resetting keeps leftover
                // time, so a timer of 8.5 leaves 0.5 toward the next drop. The index is read
                // before the count check, so this step needs at least one item.
                case 1:
                    timer += deltaTime;
                    if (timer >= 8.0f)
                    {
                        timer -= 8.0f;
                        items[dropIndex++].drop(cog, DropItem.PickupMode.None);
                        if (dropIndex >= items.Count)
                        {
                            rno = 2;
                            timer = 0.0f;
                        }
                    }
                    break;
                // Fades alpha linearly over 60 units, so a timer of 15 gives alpha 0.75, and then
                // destroys the object.
                case 2:
                    {
                        timer += deltaTime;
                        if (timer >= 60.0f)
                        {
                            Destroy(this.gameObject);
                            break;
                        }
                        var seq = Sprite.color;
                        seq.a = 1.0f - (timer / 60.0f);
                        Sprite.color = seq;
                    }
                    break;
            }
        }

        protected override void Update()
        {
            base.Update();
            if (!routineDie)
            {
                // routineDie makes this opening block run only on the first frame the status is
                // seen.
                if (isTempStatusOld(CharacterTempStatus.DieTriggered))
                {
                    routineDie = true;

                    items = new List<DropData>();
                    var level = m.GameManager.Instance.baseLevel;
                    // Fills items from the table using the base level, type, this object's seed,
                    // the drop level and the orb drop rate.
                    m.GameManager.table.generateTreasure(items, level, type, randomSeed, m.GameManager.Instance.dropLevel, InventoryManager.inventory.orbDropRate);
                    if (uniqueDrop != Inventory.Material.Max && m.GameManager.table.checkUniqueDrop(randomSeed, type, InventoryManager.inventory.orbDropRate))
                    {
                        items.Add(new DropMaterialData {
                            material = uniqueDrop,
                            });
                    }
                    var t = type;
                    if (t == TreasureType.BossUncommon)
                    {
                        t = TreasureType.Uncommon;
                    }
                    // Open icons use the same enum-indexed layout as the closed ones, so
                    // BossUncommon is mapped again here.
                    Sprite.sprite = InventoryManager.Instance.Resource.TreasureBoxIconOpen[(int)t];
                    m.SEManager.Instance.RequestSE(m.SEManager.SEType.TreasureBoxOpen);
                }
            }

            if (routineDie)
            {
                this.updateDie();
            }
            else
            {
                // The collider is only requested while closed, so an opened box stops requesting
                // it.
                this.requestCollider(0);
            }
        }
    }
}
