/*
 * Two handlers that swap which water object is shown and how the camera clears. testA shows WaterB
 * and stops clearing the frame. testB shows WaterA and clears to a solid colour.
 */
using UnityEngine;
using app.manager;

namespace app {
  public class TitleDebug : MonoBehaviour {
    [SerializeField]
    Camera Camera;
    [SerializeField]
    GameObject WaterA;
    [SerializeField]
    GameObject WaterB;
    
    public void testA()
    {
      WaterA.SetActive(false);
      WaterB.SetActive(true);
      Camera.clearFlags = CameraClearFlags.Nothing;
    }

    public void testB()
    {
      WaterA.SetActive(true);
      WaterB.SetActive(false);
      Camera.clearFlags = CameraClearFlags.SolidColor;
    }
  }
}
