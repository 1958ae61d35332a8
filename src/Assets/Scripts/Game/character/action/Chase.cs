/*
 * Action that walks the character toward its target along X only and plays Walk. Each update moves
 * moveSpeedX × deltaTime toward the target and faces that way. It finishes when lengthX to the
 * target is within range, or at once when there is no target. A target at the same X makes it step
 * left.
 */
using UnityEngine;
using app.gamemodel;
using app.manager;

namespace app.character.action
{
    class Chase : Action
    {
        public float moveSpeedX { get; set; }
        public float range { get; set; }

        public override void start()
        {
            base.start();
            cachedAnimator.Play("Walk");
        }

        public override void update()
        {
            base.update();
            var target = cachedCharacter.target;
            if (target == null)
            {
                isFinished = true;
                return;
            }
            var targetPos = target.position;

            var pos = cachedGameModel.position;

            if (targetPos.x > pos.x)
            {
                pos.x += moveSpeedX * deltaTime;
                cachedGameModel.direction = GameModel.Direction.Right;
            }
            else
            {
                pos.x -= moveSpeedX * deltaTime;
                cachedGameModel.direction = GameModel.Direction.Left;
            }

            cachedGameModel.position = pos;

            if (pos.lengthX(targetPos) <= range)
            {
                isFinished = true;
            }
        }
    }
}
