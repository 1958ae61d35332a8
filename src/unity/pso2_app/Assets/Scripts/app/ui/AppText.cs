/*
 * Fills the attached Text with a TextManager message chosen by category and ID, replacing each [n]
 * with the user name. It refreshes on every enable and, when CheckUpdate is set, again whenever
 * the configured language changes.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace app
{
/// <summary>
/// アプリ設定テキスト
/// </summary>
[RequireComponent(typeof(Text))]
public class AppText : MonoBehaviour
{
    /// <summary>
    /// テキストカテゴリ
    /// </summary>
    [SerializeField]
    TextManager.Category Category = TextManager.Category.System;

    /// <summary>
    /// テキスト展開ID
    /// </summary>
    [SerializeField]
    int MessageID;

    /// <summary>
    /// 更新検知
    /// </summary>
    [SerializeField]
    bool CheckUpdate;

    //========================================

    void Start()
    {
        if(CheckUpdate)
        {
            // AddTo ties the subscription to this GameObject, so it is disposed when the object is
            // destroyed.
            DisposableExtensions.AddTo(SystemManager.Instance
                .ObserveEveryValueChanged(x => x.configuration.language)
                .Subscribe(_ => updateText()), gameObject);
        }
    }

    void OnEnable()
    {
        updateText();
    }
    
    /// <summary>
    /// テキストを更新
    /// </summary>
    void updateText()
    {
        GetComponent<Text>().text = TextManager.getText(Category, MessageID)
            .Replace("[n]", SystemManager.Instance.userName);
    }

}//AppText

}//app
