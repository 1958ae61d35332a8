/*
 * Each frame, asks the purchaser for product info and, when present, logs its receipt flag,
 * localized price and description.
 */
using UnityEngine;
using UnityEngine.Purchasing;

// アプリ内課金の処理
namespace app
{
  public class GUIPurchase : MonoBehaviour
  {
    [SerializeField] CompleteProject.Purchaser Purchaser; // 課金モジュール
    void Update()
    {
      // 表示用 このような感じで使用可能
      var prod = Purchaser.GetProductInfo();
      if (prod != null) Debug.Log(">>"+prod.hasReceipt.ToString()+"|"+prod.metadata.localizedPriceString+"|"+prod.metadata.localizedDescription);
    }
  }
}
