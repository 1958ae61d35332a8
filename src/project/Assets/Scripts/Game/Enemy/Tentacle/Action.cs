/*
 * Tentacle thrust. start records the base position and direction, and update then moves through
 * three stages in rno: slide the tip out along moveDirection up to maxLength, hold for 30 time
 * units, and slide back to the base and finish. Each step goes through setPosition, which also
 * spreads the intermediate parts evenly behind the tip. timing falls from 4 toward 0 while
 * extending and climbs toward 10 on the way back, and it is passed to setPartsPosition for each
 * part.
 */
using UnityEngine;
using app.tentacle.action;

namespace app.tentacle.action
{
  /// <summary>
  /// 攻撃
  /// </summary>
  class Attack:Action
  {
    /// <summary>
    /// 最大レングス
    /// </summary>
    float maxLength{ get; set; } = Extentions.block(4.5f);
    Vector3 dir;

    /// <summary>
    /// とんがりの基点位置
    /// </summary>
    Vector3 original { get; set; }

    /// <summary>
    /// とんがり回転軸地点から先端までの距離(下のスライド幅)
    /// </summary>
    float distance { get; set; }

    /// <summary>
    /// 現在の処理段階
    /// </summary>
    int rno { get; set; }

    /// <summary>
    /// 待ち時間用タイマー
    /// </summary>
    float timer { get; set; }
    float timing { get; set; }

    /// <summary>
    /// とんがりの動くスピード
    /// </summary>
    float speed { get; set; } = 10f;

    /// <summary>
    /// 初回処理
    /// </summary>
    public override void start()
    {
      base.start();
      original = cachedTentacle.BasePos;
      dir.x = cachedTentacle.moveDirection.cos();
      dir.y = cachedTentacle.moveDirection.sin();
      distance = 0f;
      timer = 0f;
      rno = 0;
      timing = 4f;
    }

    /// <summary>
    /// 更新
    /// </summary>
    public override void update()
    {
      base.update();
      switch(rno)
      {
      //上スライド
      case 0:
      {
		//移動
        distance += speed * deltaTime;
        // Clamped so the tip never goes past maxLength before the hold stage.
        if(distance >= maxLength)
        {
          distance = maxLength;
          ++rno;
        }
		//移動先決定
        setPosition(original + dir * distance);

        //逃げるパーツの移動方向設定
        timing -= deltaTime;
        timing = timing.max(0f);
        cachedTentacle.requestCollider(3);
      }
      break;
      //待ち
      case 1:
      {
        timer += deltaTime;
        //移動先を計算して位置に設定
        setPosition(original + dir * distance);
        // The hold counts from the first update after the tip is fully out.
        if(timer >= 30f) ++rno;   
      }
      break;
      //下へスライド
      case 2:
      {
        distance -= speed * deltaTime;;
        if(distance <= 0f)
        { 
          distance = 0f;
          // The position is still set on this step, so the tip ends exactly at original.
          isFinished = true;
        }
        setPosition(original + dir * distance);

        //逃げるパーツの移動方向設定
        timing += deltaTime;
        timing = timing.min(10f);
      }
      break;
      }
    }

    //位置を設定する関数
    void setPosition(Vector3 pos)
    {
      cachedEnemy.position = pos;
      // The anchor is the second-to-last child part; with 6 parts, parts 0 to 3 are placed 1/4,
      // 2/4, 3/4 and 4/4 of the way from the tip to it, so the last sits on the anchor's position.
      Vector3 diffPos = cachedTentacle.ChildParts[cachedTentacle.ChildParts.Length -2].position - pos;
      diffPos /= cachedTentacle.ChildParts.Length - 2;
      for(int i = 0;i < cachedTentacle.ChildParts.Length - 2;++i)
      {
        cachedTentacle.setPartsPosition(pos + diffPos * (i + 1),i,timing);
      }
    }
  }
}
