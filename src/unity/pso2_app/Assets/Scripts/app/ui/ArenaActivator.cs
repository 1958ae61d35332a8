/*
 * Loads the arena prefab named after the current difficulty from Resources and instantiates it
 * under this object. It then hands the serialized gimmicks and the two Text fields to the
 * ArenaWaveController found inside it. OnDestroy destroys the instance and unloads unused assets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace app
{
/// <summary>
/// アリーナアクティベーター
/// </summary>
public class ArenaActivator : MonoBehaviour
{

    /// <summary>
    /// ギミック情報
    /// </summary>
    [SerializeField]
    List<Gimmick> Gimmicks;

    /// <summary>
    /// プレイ時間表示テキスト
    /// </summary>
    [SerializeField]
    Text PlayTime;

    /// <summary>
    /// カウントダウン表示テキスト
    /// </summary>
    [SerializeField]
    Text CountDown;

    //==================

    /// <summary>
    /// アセット
    /// </summary>
    GameObject asset { get; set; }

    /// <summary>
    /// データ
    /// </summary>
    GameObject data { get; set; }

    void Start()
    {
        //------------------------------
        // WAVEコントローラをセットアップする
        //------------------------------
        {
            asset = Resources.Load("Arena/" + SystemManager.Instance.setting.difficulty.ToString()) as GameObject;
            data = Instantiate(asset, transform);
            ArenaWaveController c = data.GetComponentInChildren<ArenaWaveController>();
            foreach(var i in Gimmicks)
            {
                // The gimmicks are added right after Instantiate, before the new controller's own
                // Start runs, so its level adjustment sees every gimmick.
                c.gimmicks.Add(i);
            }
            c.playTime = PlayTime;
            c.countDown = CountDown;
        }
    }

    void OnDestroy()
    {
        if(data != null)
        {
            Destroy(data);
        }
        if(asset != null)
        {
            asset = null;
            Resources.UnloadUnusedAssets();
        }
    }

}//ArenaActivator

}//app
