/*
 * Fades a talk icon in and out for the ButtonInteractable found on a parent. While that component
 * reports the icon enabled, the sprite and animator are switched on once and alpha rises to 1.
 * Otherwise alpha falls, and both are switched off when it reaches 0.
 */
using UnityEngine;
using app.manager;

namespace app {
  public class TalkIconController : MonoBehaviour {
    [SerializeField]
    SpriteRenderer Sprite;
    [SerializeField]
    Animator Anime;
    ButtonInteractable inter { get; set; }
    bool initialized { get; set; }
    Color color = Color.white;
    float alpha;

    void Awake()
    {
      Sprite.enabled = false;
      Anime.enabled = false;
      inter = transform.GetComponentInParent<ButtonInteractable>();
    }

    void Update()
    {
      if (inter.isIconEnabled())
      {
        if (!initialized)
        {
          Sprite.enabled = true;
          Anime.enabled = true;
          initialized = true;
        }

        if(alpha < 1f)
        {
          // At 0.02 per unit of menu delta time, a full fade from 0 takes 50 units; min clamps
          // alpha at 1.
          alpha += DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Menu) * 0.02f;
          alpha = alpha.min(1f);
          color.a = alpha;
          Sprite.color = color;
        }
        return;
      }
      else
      {
        if(alpha > 0f)
        {
          alpha -= DeltaTimeController.getDeltaTime(DeltaTimeController.Type.Menu) * 0.02f;
          // Cleared so the next enable switches the renderer and animator back on even if the
          // fade-out was interrupted.
          initialized = false;
          if (alpha <= 0f)
          {
            alpha = 0f;
            Sprite.enabled = false;
            Anime.enabled = false;
          }
          color.a = alpha;
          Sprite.color = color;
        }
      }
    }
  }
}
