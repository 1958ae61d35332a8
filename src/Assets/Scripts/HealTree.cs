/*
 * A character in the enemy category that works as a heal point: when a damaging hit lands it
 * spawns five HP heal drops at its own position, plays the hit effect and destroys itself, and
 * every frame after the base update it requests collider 0 again.
 */
using System;
using UnityEngine;
using UnityEngine.Experimental.PlayerLoop;

/***
 * 回復地点となる木のビヘイビア
 */
namespace app
{
    public class HealTree : Character
    {
        [SerializeField] CharacterParameterResource Resource;
        protected override CharacterParameterResource characterParameter { get { return Resource; } }

        protected override void Awake()
        {
            base.Awake();

            localCategory = GameModel.Category.Enemy;
        }


        protected override void onDamageHit(CollisionContoller.DamageData data, GameModel owner, int partsID)
        {
            for (var i=0; i!=5; i+=1)
            {
                Singleton<manager.GameManager>.Instance.setHeal(this.position, DropHeal.Type.HP);
            }

            // The flag is added before setDamageEffect runs, so the effect is built from data that
            // already carries it.
            data.addFlag(CollisionContoller.DamageData.DamageFlag.NoDamageValue);
            setDamageEffect(data);

            Destroy(gameObject);
        }

        protected override void Update()
        {
            base.Update();

            requestCollider(0, null);
        }

    }

}
