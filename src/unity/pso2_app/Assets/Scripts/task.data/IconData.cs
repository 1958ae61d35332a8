using System;
using UnityEngine;

namespace app {
/// <summary>
/// アイコンデータ
/// </summary>
public class IconData {

    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="target"></param>
    /// <param name="astar"></param>
    /// <param name="type"></param>
    public IconData(GameObject target, AStarController astar, Type type)
    {
        this.target = target;
        this.astar = astar;
        this.type = type;
    }

    /// <summary>
    /// 参照オブジェクト
    /// </summary>
    GameObject target { get; set; }

    /// <summary>
    /// A*
    /// </summary>
    AStarController astar { get; set; }

    /// <summary>
    /// アイコンの種類
    /// </summary>
    public Type type { get; private set; }

    /// <summary>
    /// 座標
    /// </summary>
    public Vector3 position
    {
        get
        {
            // This throws once target is destroyed, so check isDisposed first.
            return target.transform.position;
        }
    }

    /// <summary>
    /// 探索完了
    /// </summary>
    public bool isDiscovered
    {
        get
        {
            // astar must not be null. It is never checked here.
            return astar.discovered;
        }
    }

    /// <summary>
    /// 廃棄状態
    /// </summary>
    public bool isDisposed
    {
        get
        {
            // Unity's null check also catches destroyed objects. An inactive object counts as
            // disposed too, so an icon disappears while its target is hidden.
            return target == null || !target.gameObject.activeSelf;
        }
    }

    //========================================

    /// <summary>
    /// アイコンの種類
    /// </summary>
    public enum Type
    {
        None,
        Gate,         //移動点
        Key,          //キーアイテム
        FOE,          //スタッフ
        Shop,         //ショップ
        TBoxCommon,   //宝箱
        TBoxUncommon, //宝箱
        TBoxRare,     //宝箱
        Item,         //アイテム
        Heart,        //APハート
    }
}

}//app
