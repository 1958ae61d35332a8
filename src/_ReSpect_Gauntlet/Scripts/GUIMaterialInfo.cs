/*
 * Pooled UI object exposing the Text component that displays a description string.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using app.manager;

namespace app
{
  // 説明文表示
  public class GUIMaterialInfo : PooledObject
  {
    [SerializeField] public UnityEngine.UI.Text Information; //説明文
  }
}
