/*
 * Moves a wall-running enemy tile by tile around walls. update steps toward the world position of
 * the next tile at moveSpeed per update. On arrival it snaps there and picks the following tile
 * through updateNext. updateNext reads the current tile's direction bits from the enemy's
 * AStarController and tests turns relative to the current heading. A set bit blocks that
 * direction. rotRight decides which side of the wall is hugged and flips at certain dead ends.
 * Until an astar exists, reserve stays true and the lookup is retried on each update.
 */
using System;
using UnityEngine;
using app.manager;
using app.enemy.action;

namespace app.wallrunner.action
{
    /// <summary>
    /// クラス「壁沿いの周回」
    /// </summary>
    public class Loop : app.enemy.action.Action
	{
        /// <summary>
        /// World position of the tile currently being walked to.
        /// </summary>
        Vector3 next;
        float vx;
        float vy;
        
        /// <summary>
        /// True while no next tile has been chosen because astar was missing.
        /// </summary>
        bool reserve;
        /// <summary>
        /// Direction bits of the tile where the last direction was chosen. Corner detection needs
        /// them, and because they start at 0 the first corner test cannot pass.
        /// </summary>
        int oldBit;
        GameModel.Direction dir = GameModel.Direction.Right;
        /// <summary>
        /// rotRight picks which neighbour counts as the turn toward the wall. setupNext swaps first
        /// and third when it is false.
        /// </summary>
        bool rotRight = true;

        /** 開始処理 */
        public override void start()
        {
            base.start();
            reserve = true;
            rotRight = true;
        }

        void updateNext()
        {
            var astar = cachedEnemy.astar;
            if (astar != null)
            {
                reserve = false;
                var pos = astar.getBaseTilePosition(cachedGameModel.position);
                var bit = astar.getDirectionBit(pos);

                // Arguments per heading are first = clockwise turn, second = reverse, third =
                // counter-clockwise turn and last = straight on. For example, heading Right gives
                // Down, Left, Up, Right.
                switch (dir)
                {
                    case GameModel.Direction.Right:
                        setupNext(GameModel.Direction.Down, GameModel.Direction.Left, GameModel.Direction.Up, GameModel.Direction.Right, bit, pos, astar);
                        break;
                    case GameModel.Direction.Down:
                        setupNext(GameModel.Direction.Left, GameModel.Direction.Up, GameModel.Direction.Right, GameModel.Direction.Down, bit, pos, astar);
                        break;
                    case GameModel.Direction.Left:
                        setupNext(GameModel.Direction.Up, GameModel.Direction.Right, GameModel.Direction.Down, GameModel.Direction.Left, bit, pos, astar);
                        break;
                    case GameModel.Direction.Up:
                        setupNext(GameModel.Direction.Right, GameModel.Direction.Down, GameModel.Direction.Left, GameModel.Direction.Up, bit, pos, astar);
                        break;
                }
            }
            else
            {
                reserve = true;
            }
        }

        void setupNext(GameModel.Direction first, GameModel.Direction second, GameModel.Direction third, GameModel.Direction last, int bit, Vector3Int pos, AStarController astar)
        {
            if (!rotRight)
            {
                var tmp = third;
                third = first;
                first = tmp;
            }

            // Turning toward the wall side happens only when the previous tile had a wall there
            // and this tile does not, which wraps around an outside corner. For example, heading
            // Right with a wall below the previous tile and none below this one turns Down.
            if (!checkDir(first, bit, pos, astar, true))
            {
                // When straight ahead is open the runner keeps its heading.
                if (checkBit(last, bit))
                {
                    // When straight is blocked it tries turning away from the wall, without the
                    // previous-tile check.
                    if (!checkDir(third, bit, pos, astar, false))
                    {
                        if (checkBit(first, bit))
                        {
                            // Straight, the away turn and the wall-side turn are all blocked, so
                            // the runner reverses.
                            setDirection(pos, second, bit, astar);
                        }
                        else
                        {
                            // The wall-side turn is open but was not a corner wrap, so the hugged
                            // side flips and the runner takes that turn.
                            rotRight = !rotRight;
                            setDirection(pos, first, bit, astar);
                        }
                    }
                }
                else
                {
                    setDirection(pos, last, bit, astar);
                }
            }
        }

        bool checkBit(GameModel.Direction dir, int bit)
        {
            // Each direction maps to bit 1 << (int)dir of the tile's mask.
            return (bit & (1 << (int)dir)) != 0;
        }

        bool checkDir(GameModel.Direction dir, int bit, Vector3Int pos, AStarController astar, bool checkOld)
        {
            if (checkOld)
            {
                if (!checkBit(dir, oldBit))
                {
                    return false;
                }
            }
            // An open direction is committed immediately, and true tells setupNext a choice was
            // made.
            if (!checkBit(dir, bit))
            {
                setDirection(pos, dir, bit, astar);
                return true;
            }
            return false;
        }

        void setDirection(Vector3Int pos, GameModel.Direction dir, int bit, AStarController astar)
        {
            // One tile step from pos: Up raises y and Down lowers it.
            var toVec = new Vector2Int(pos.x, pos.y);
            switch (dir)
            {
                case GameModel.Direction.Right:
                    toVec.x += 1;
                    break;
                case GameModel.Direction.Left:
                    toVec.x -= 1;
                    break;
                case GameModel.Direction.Up:
                    toVec.y += 1;
                    break;
                case GameModel.Direction.Down:
                    toVec.y -= 1;
                    break;
            }

            next = astar.tileToWorld(toVec);
            this.dir = dir;
            // Records this tile's bits for the next corner check.
            oldBit = bit;
        }

        /** 更新処理 */
        public override void update()
        {
            base.update();
            if (reserve)
            {
                updateNext();
            }

            var speed = cachedEnemy.moveSpeed;
            // Squared distances are compared so that if the target is within one step of speed the
            // enemy snaps onto it instead of overshooting. speed is a distance per update and is
            // not scaled by deltaTime.
            if (Vector3Extensions.lengthXYSq(next, cachedEnemy.position) <= FloatExtensions.sq(speed))
            {
                cachedEnemy.position = next;
                updateNext();
            }
            else
            {
                var vec = (next - cachedEnemy.position).normalized * speed;
                cachedEnemy.moveDelta(vec.x, vec.y);
            }

            // Debug marker at the current target tile.
            DebugManager.Instance.drawSphere(next, 8.0f, 0.0f, Color.red);
        }
    }
}
