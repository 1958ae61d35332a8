/*
 * Pooled reinforcement entry that shows an accessory and forwards its clicks to a listener.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.UI;
using app.manager;

namespace app
{
  public class GuiReinforcement : PooledObject
  {
    [SerializeField] public Button ReinforcementButton;
    [SerializeField] public Image RarityImage;
    [SerializeField] public Image Icon;
    [SerializeField] public Text PriceText;
    [SerializeField] public Text PowerText;
    [SerializeField] public GameObject SelectCursor;
    AccessoryData accessoryRaw;
    /// <summary>
    /// Setting a non-null accessory copies its textA into PowerText. Setting null leaves the
    /// previous text showing.
    /// </summary>
    public AccessoryData accessory { get { return this.accessoryRaw; } set { this.accessoryRaw=value; if (accessoryRaw != null) this.PowerText.text=accessoryRaw.textA;} }

    public System.Action<GuiReinforcement> notifyClicked { get; set; }

    public void onClicked()
    {
      // Passes this entry to the listener so a shared handler can tell which entry was clicked.
      // Nothing happens if no listener is set.
      if (notifyClicked != null) notifyClicked(this);
    }

    // 選択カーソルの出現を設定する
    public void setSelect(bool flag)
    {
      SelectCursor.SetActive(flag);
    }
  }
}
