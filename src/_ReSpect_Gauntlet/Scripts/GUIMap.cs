/*
 * Rebuilds the minimap every time the object is enabled, reading the stage generator's rooms,
 * route and icon data. Room images, connector images and icons are kept in three lists that are
 * reused between openings: missing entries are created from the prefabs, and surplus entries are
 * disabled. Rooms are placed relative to the generator's center. A shared offset, built from the
 * discovered rooms, is then subtracted from every room, connector, player marker and icon so the
 * map is shifted as a whole. While the map is shown, Update calls cancelHandler when the map or
 * pause input is active.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.UI;
using app.manager;
using UniRx;

namespace app
{
  // MAP
  public class GUIMap : MonoBehaviour
  {
    [SerializeField] Sprite [] MapImages;
    [SerializeField] Sprite [] MapIcons;
    [SerializeField] Sprite [] MapConnectors;
    [SerializeField] Image RoomPrefab;
    [SerializeField] Image ConnectorPrefab;
    [SerializeField] Transform PlayerIcon;
    [SerializeField] Image IconCommon;
    
    /// <summary>
    /// Pool of room images, indexed the same way as the generator's roomList.
    /// </summary>
    List<Image> roomList {get;set;}
    List<Image> connectorList {get;set;}
    /// <summary>
    /// Pool of icon images, indexed the same way as the generator's iconData.
    /// </summary>
    List<Image> icons { get; set; }

    void OnEnable()
    {
      // 未初期化なら何もしない
      var sg = Singleton<GameManager>.Instance.stagegenerator;
      // If the stage generator or its room list is not set up yet, the previous layout stays as it
      // is.
      if (sg == null) return;
      if (sg.roomList == null) return;
      
      // block is reused as a scratch position for rooms and then connectors. offset collects the
      // sum of discovered room positions.
      var block = Vector3.zero;
      var offset = Vector3.zero;
      if (roomList == null) roomList = new List<Image>(sg.roomList.Count);
      // Pooled images beyond the current room count are left over from a larger stage and are
      // hidden.
      for (int i = sg.roomList.Count; i < roomList.Count; i++) roomList[i].enabled =false;
      for (int i = 0; i < sg.roomList.Count; i++)
      {
        var room = sg.roomList[i];
        Image img = null;
        if (i < roomList.Count) img = roomList[i];
        else 
        {
          img = GameObject.Instantiate<Image>(RoomPrefab,this.transform);
          roomList.Add(img);
        }
		// Undiscovered rooms are hidden and do not add to offset.
		if (!room.astar.discovered) img.enabled = false;
        else
        {
          img.enabled = true;
          float ox = 0.0f;
          float oy = 0.0f;
          // Wide and tall rooms are sized 64 instead of 32 on that axis and moved 16 along it. For
          // example, a Horizontal room whose block() values are both 0 ends up at (16,0) with size
          // 64x32.
          switch (room.roomType)
          {
            case MapchipController.RoomType.Small:img.rectTransform.sizeDelta = new Vector2(32.0f,32.0f);break;
            case MapchipController.RoomType.Horizontal:ox = 16.0f;img.rectTransform.sizeDelta = new Vector2(64.0f,32.0f);break;
            case MapchipController.RoomType.Vertical:oy = 16.0f;img.rectTransform.sizeDelta = new Vector2(32.0f,64.0f);break;
            case MapchipController.RoomType.Large:ox = 16.0f;oy = 16.0f;img.rectTransform.sizeDelta = new Vector2(64.0f,64.0f);break;
          }
          // The RoomType value is used directly as the index into MapImages, so the array order
          // must match the enum.
          img.sprite = MapImages [(int)room.roomType];
          block.x = (room.position.x - sg.center).block() + ox;
          block.y = (room.position.y - sg.center).block() + oy;
          offset += block;
          img.transform.localPosition = block;
        }
      }
	  // The sum is divided by the total room count. For example, two discovered rooms out of two
	  // at (32,0) and (0,0) give an offset of (16,0).
	  offset /= sg.roomList.Count;

      if (connectorList == null) connectorList = new List<Image>();
      // cidx counts the connector images used across all route rooms, so the pool is filled in
      // order.
      int cidx =0;
      
      for (int i = 0;i < sg.route.Count;i++)
      {
        var routePos = sg.route [i];
        var room = sg.rooms [routePos.x,routePos.y];
        if (room.connect != null)
        {
          var position = room.position;
          foreach (var c in room.connect)
          {
            // me and you resolve each end to its owner room when it has one, so parts of a
            // combined room count as that owner for discovery.
            var me  = room.owner != null ? room.owner : room;
            var you = c.room.owner != null ? c.room.owner : c.room;
            // Links between parts of the same combined room are skipped: an owner's link to its
            // own parts, or a part's link to a sibling or to its owner. Only links that leave the
            // combined room get a connector.
            if (room.owner == null) {
              if (c.room.owner == room) continue;
            }
            else if (c.room.owner == room.owner || c.room == room.owner) continue;
            Image img = null;
            if (cidx < connectorList.Count) img = connectorList [cidx];
            else
            {
              img = GameObject.Instantiate<Image>(ConnectorPrefab,this.transform);
              connectorList.Add(img);
            }
            ++cidx;
            // A connector is shown when either end has been discovered.
            if (!you.astar.discovered && !me.astar.discovered) img.enabled = false;
            else
            {
              img.enabled = true;
              block.x = (position.x - sg.center).block();
              block.y = (position.y - sg.center).block();
              var connPos = c.pos;
              // The connector sits 16 units from the room toward the linked position. Horizontal
              // links use MapConnectors[0] and vertical links use [1]. The final else also catches
              // a link at the same position.
              if (connPos.x > position.x)
              {
                block.x += 16.0f;
                img.sprite = MapConnectors [0];
              }
              else if (connPos.x < position.x)
              {
                block.x -= 16.0f;
                img.sprite = MapConnectors [0];
              }
              else if (connPos.y > position.y)
              {
                block.y += 16.0f;
                img.sprite = MapConnectors [1];
              }
              else
              {
                block.y -= 16.0f;
                img.sprite = MapConnectors [1];
              }
              img.rectTransform.sizeDelta = new Vector2(16.0f,16.0f);
              // Connectors are placed from the room position without the ox/oy size shift that
              // rooms get.
              img.transform.localPosition = block-offset;
            }
          }
        }
      }
      // Every pooled room is shifted by offset, including hidden ones. SetAsFirstSibling puts
      // rooms first among the children, so the UI draws them behind the connectors and icons.
      foreach (var img in roomList) { 
		  img.transform.localPosition-=offset;
		  img.transform.SetAsFirstSibling();
	  }
      // Connector images not used in this pass are hidden.
      for (int i = cidx; i < connectorList.Count; i++) connectorList [ i ].enabled = false;

      // プレイヤーアイコンの描画
      PlayerIcon.transform.SetParent(null);
      PlayerIcon.transform.SetParent(this.transform);
      {
        var pos = GameManager.player.position;
        // The player's position is scaled by one tenth before the map offset is applied.
        pos /= 10.0f;
        PlayerIcon.transform.localPosition = pos-offset;
      }

      // アイコン描画
      if (icons == null) icons = new List<Image>(Singleton<GameManager>.Instance.stagegenerator.iconData.Count);
      for (int i = 0;i < Singleton<GameManager>.Instance.stagegenerator.iconData.Count;i++)
      {
        var iconData = Singleton<GameManager>.Instance.stagegenerator.iconData[i];
      
        // 足りなければ生成
        if (icons.Count <= i) icons.Add(GameObject.Instantiate<Image>(IconCommon, this.transform));

        // 各アイコンに割り当てる
        switch (iconData.type)
        {
          case IconData.Type.Gate:icons [i].sprite = MapIcons [0];break;
          case IconData.Type.Key:icons [i].sprite = MapIcons [1];break;
          case IconData.Type.FOE:icons [i].sprite = MapIcons [3];break;
          case IconData.Type.Shop:icons [i].sprite = MapIcons [2];break;
          case IconData.Type.TBoxCommon:icons [i].sprite = MapIcons [4];break;
          case IconData.Type.TBoxUncommon:icons [i].sprite = MapIcons [5];break;
          case IconData.Type.TBoxRare:icons [i].sprite = MapIcons [6];break;
          case IconData.Type.Item:icons [i].sprite = MapIcons [7];break;
          case IconData.Type.Heart:icons [i].sprite = MapIcons [8];break;
        }
        // 描画
        var icon = icons [i];  
        // Icons are hidden until discovered, and again once disposed.
        if (!iconData.isDiscovered || iconData.isDisposed) icon.enabled = false;
        else
        {
          icon.enabled = true;
          
          // Re-parenting moves each visible icon to the end of the children, so it draws above the
          // rooms.
          icon.transform.SetParent(null);
          icon.transform.SetParent(this.transform);
          var pos = iconData.position;
          pos /= 10.0f;
          icon.transform.localPosition = pos-offset;
        }
      }
      // Pooled icons beyond the current icon count are hidden.
      for (int i = Singleton<GameManager>.Instance.stagegenerator.iconData.Count; i < icons.Count; i++) icons [i].enabled = false;
      
    }
    /// <summary>
    /// Set by the opener and called from Update to close the map.
    /// </summary>
    public System.Action cancelHandler { get; set; }

    void Update()
    {
      if (Singleton<AppInput>.Instance.isMap || Singleton<AppInput>.Instance.isPause)
      {
        cancelHandler ();
      }
    }

    void OnDrawGizmos()
    {
    }
  }
}
