/*
 * Squid boss actions. The base class caches the enemy as EnemySquid in start, so subclasses call
 * base.start first. Stinger and AttackTentacle each pass one request to the squid and finish in
 * start, while Bubble spawns bubbles on a timer until it reaches maxCount.
 */
namespace app.squid.action 
{
    /// <summary>
    /// イカ用アクションのベースクラス
    /// </summary>
    public class Action : enemy.action.Action 
    {
        protected EnemySquid cachedSquid
        { get; set; }

        public override void start()
        {
            base.start();
            // An enemy that is not an EnemySquid throws InvalidCastException here.
            cachedSquid = (EnemySquid)cachedEnemy;
        }       
    }

    /// <summary>
    /// スティンガーを作成.
    /// </summary>
    public class Stinger : Action
    {
        int index{ get; set; }

        public Stinger(int index)
        {
            this.index = index;
        }

        public override void start()
        {
            base.start();

            // index is handed to createStinger unchanged.
            cachedSquid.createStinger(index);
            isFinished = true;
        }
    }

    /// <summary>
    /// 触手攻撃処理.
    /// </summary>
    public class AttackTentacle : Action
    {
        bool isLeft { get; set; }

        public AttackTentacle(bool isLeft)
        {
            this.isLeft = isLeft;
        }

        public override void start()
        {
            base.start();
            // isLeft chooses the side passed to setTentacleAttack.
            cachedSquid.setTentacleAttack(isLeft);
            isFinished = true;
        }
    }

    /// <summary>
    /// 泡を作成.
    /// </summary>
    public class Bubble :Action
    {
        int maxCount { get; set; }
        int count { get; set; }

        /// <summary>
        /// 泡を作成する時間.
        /// </summary>
        float timing { get; set; }

        /// <summary>
        /// 泡作成用タイマー.
        /// </summary>
        float timer { get; set; }

        public Bubble(int maxCount, float timing)
        {
            this.maxCount = maxCount;
            this.timing = timing;
        }

        public override void start()
        {
            base.start();
            timer = 0f;
            count = 0;
        }

        public override void update()
        {
            base.update();
            timer += deltaTime;
            // Subtracting timing keeps overshoot; with maxCount 3 and timing 20, bubbles appear as
            // the timer passes 20, 40 and 60, and the third finishes the action.
            if(timer >= timing)
            {
                timer -= timing;
				//次を作る
                cachedSquid.createBubble();
                ++count;

				//最大になったら処理終了
                if(count >= maxCount)
                {
                    isFinished = true;
                }
            }
        }
    }

}
