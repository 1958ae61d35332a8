/*
 * Supports item-grid selection in the GUI. GuiItem is a slot button that shows an item's icon,
 * texts, rarity, price, lock and equip marks, and its own cursor image. GUICursorControl keeps the
 * currently grabbed GuiItem; its setter moves the cursor between slots and reports the newly
 * selected item data. GuiCursor moves a cursor Image onto a target transform and back to its home
 * parent. GUIPadHelper holds pad navigation state: a fallback selection, the last selected object,
 * selection callbacks, and scroll views whose content it can shift to keep a selection visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace app.gui
{
    /// <summary>
    /// Wraps one cursor Image. parent is its home transform, where dispose returns it hidden.
    /// </summary>
    public class GuiCursor
    {
        private Image image { get; set; }
        private Transform parent { get; set; }

        public GUICursorControl owner { get; set; }

        public GuiCursor( Image image, Transform parent, GUICursorControl owner )
        {
            this.image  = image;
            this.parent = parent;
            this.owner  = owner;
        }
        /// <summary>
        /// Shows the cursor tinted with color, reparents it under owner at the origin and matches
        /// its size to the owner's RectTransform, which the owner must have. This Transform
        /// parameter is separate from the owner property.
        /// </summary>
        public void setup( Color color, Transform owner )
        {
            image.enabled = true;
            image.color   = color;
            image.transform.SetParent( owner );
            image.transform.localPosition = Vector3.zero;
            image.transform.localScale = Vector3.one;
            image.rectTransform.sizeDelta = owner.gameObject.GetComponent<RectTransform>().sizeDelta;
        }

        /// <summary>
        /// Moves the cursor to another owner without changing its color or size.
        /// </summary>
        public void changeOwner( Transform owner )
        {
            image.transform.SetParent( owner );
            image.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Destroys the Image component itself, not its GameObject.
        /// </summary>
        public void destroy()
        {
            GameObject.Destroy( image );
        }

        public void dispose()
        {
            image.enabled = false;
            image.transform.SetParent( parent );
        }
    }

    /// <summary>
    /// A slot button for one item, or an empty slot when data is null.
    /// </summary>
    public class GuiItem : GUIButtonBase
    {
        [SerializeField]
        protected Image BackGround = default;

        [SerializeField]
        public Image Icon = default;

        [SerializeField]
        private GameObject Equipment = default;

        [SerializeField]
        private Image Cursor = default;

        [SerializeField]
        private Image Rarity = default;

        [SerializeField]
        private Text WepTextA = default;

        [SerializeField]
        private Text WepTextB = default;

        [SerializeField]
        public Text PriceText = default;

        /// <summary>
        /// Index into resource.EmptyIcon that picks the empty-slot sprite for this slot.
        /// </summary>
        [SerializeField]
        private int IconType = default;

        [SerializeField]
        private GameObject LockIcon = default;

        public ItemData data { get; private set; }

        private System.Action<GuiItem> onClickedEvent { get; set; }

        /// <summary>
        /// Gives the cursor the first cursor color at startup, when one is assigned.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if( Cursor != null )
            {
                Cursor.color = Singleton<SystemManager>.Instance.Color.CursorColors[0];
            }
        }

        /// <summary>
        /// Shows the lock mark only for locked items. An empty slot hides it, and a slot without a
        /// lock icon is left alone.
        /// </summary>
        public void updateLockIcon()
        {
            if( LockIcon == null )
            {
                return;
            }
            if( data != null )
            {
                LockIcon.gameObject.SetActive( data.isLocked );
            }
            else
            {
                LockIcon.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Resets the colors, then fills the slot from data; with null data it shows the empty
        /// icon, clears the texts and hides the rarity. A null onClickedEvent keeps the previous
        /// handler rather than clearing it. It ends by hiding the cursor and refreshing the lock
        /// mark.
        /// </summary>
        public void initialize( InventoryResource resource, ItemData data, System.Action<GuiItem> onClickedEvent )
        {
            BackGround.color    = Color.white;
            Icon.color          = Color.white;
            this.color          = Singleton<SystemManager>.Instance.Color.ButtonColors;

            this.data = data;
            if( onClickedEvent != null )
            {
                this.onClickedEvent = onClickedEvent;
            }
            if( data == null )
            {
                Icon.sprite    = resource.EmptyIcon[ IconType ];
                WepTextA.text = string.Empty;
                WepTextB.text = string.Empty;
                Rarity.gameObject.SetActive( false );
            }
            else
            {
                Icon.sprite    = data.sprite;
                WepTextA.text  = data.textA;
                WepTextB.text  = data.textB;
                // The rarity sprite is picked by using the item's rarityIcon value as an index.
                Rarity.sprite  = Singleton<InventoryManager>.Instance.Resource.Rarity[ (int)data.rarityIcon ];
                Rarity.gameObject.SetActive( true );
            }

            if( PriceText != null )
            {
                // The price is blank for an empty slot; PriceText is optional.
                PriceText.text  = data != null ? data.price.ToString() : string.Empty;
                PriceText.color = Color.white;
            }

            setCursor( false, 0 );
            updateLockIcon();
        }

        public void onClicked()
        {
            this.onClickedEvent?.Invoke( this );
        }

        public void setEquip( bool flag )
        {
            this.Equipment.gameObject.SetActive( flag );
        }

        /// <summary>
        /// cursorType indexes the shared CursorColors array, and the cursor is recolored even when
        /// it is hidden.
        /// </summary>
        public void setCursor( bool flag, int cursorType = 0 )
        {
            this.Cursor.gameObject.SetActive( flag );
            this.Cursor.color = Singleton<SystemManager>.Instance.Color.CursorColors[cursorType];
        }

        public void setPrice( uint price )
        {
            this.PriceText.text = price.ToString();
        }

        public void disposeCursor()
        {
            this.Cursor.gameObject.SetActive( false );
        }

        /// <summary>
        /// Hides the cursor and equip mark before the base dispose, whose result is returned.
        /// </summary>
        public override bool dispose()
        {
            disposeCursor();
            this.Equipment.gameObject.SetActive( false );

            return base.dispose();
        }
    }

    /// <summary>
    /// Tracks which GuiItem holds the selection cursor. reset and destroy both clear it through the
    /// setter, which hides the old cursor and reports null.
    /// </summary>
    public class GUICursorControl
    {
        public void reset()
        {
            this.grabItem = null;
        }

        public void destroy()
        {
            this.grabItem = null;
        }

        public System.Action<ItemData> onSelectItemChanged { get; set; }

        GuiItem grabItemI { get; set; }
        /// <summary>
        /// On a change, the setter shows the new item's cursor and hides the old one; null just
        /// hides the old one. It then passes the new item's data, or null, to onSelectItemChanged.
        /// Assigning the same item only stores it again.
        /// </summary>
        public GuiItem grabItem
        {
            get => this.grabItemI;
            set
            {
                if( grabItemI != value )
                {
                    if( value == null )
                    {
                        if( grabItemI != null )
                        {
                            grabItemI?.disposeCursor();
                        }
                    }
                    else
                    {
                        if( grabItemI != null )
                        {
                            value.setCursor( true, 0 );
                            grabItemI.setCursor( false, 0 );
                        }
                        else
                        {
                            value.setCursor( true, 0 );
                        }
                    }
                }

                // This check runs before grabItemI is updated, so it still compares against the
                // previous item.
                if( value != grabItemI )
                {
                    this.onSelectItemChanged?.Invoke( value != null ? value.data : null );
                }

                grabItemI = value;
            }
        }
    }

    /// <summary>
    /// ゲームパッド時の強制ナビゲーション実装
    /// </summary>
    class GUIPadHelper
    {
        /// <summary>前回の選択</summary>
        GameObject oldSelected { get; set; }

        /// <summary>スクロールビューの選択</summary>
        class ScrollViewWork
        {
            public Transform       scrollViewContent { get; set; }
            public RectTransform   scrollView        { get; set; }

            public ScrollViewWork( Transform content, RectTransform rect )
            {
                this.scrollViewContent = content;
                this.scrollView = rect;
            }
        }

        /// <summary>
        /// Scroll views whose content updateRect may shift; reset clears them.
        /// </summary>
        List<ScrollViewWork> scrollViewList { get; set; } = new List<ScrollViewWork>();

        /// <summary>スクロールビューをセットする</summary>
        public void addScrollView( Transform scrollViewContent, RectTransform scrollView )
        {
            this.scrollViewList.Add( new ScrollViewWork( scrollViewContent, scrollView ) );
        }

        /// <summary>リセットする</summary>
        public void reset()
        {
            // Clears all state, including callbacks and registered scroll views, so nothing from
            // an earlier setup remains.
            this.oldSelected = null;
            this.onDeselect  = null;
            this.onSelect    = null;
            this.scrollViewList.Clear();
            this.insurance = null;
            this.lastSelected = null;
        }

        /// <summary>非選択状態イベント</summary>
        public System.Action onDeselect { get; set; }

        /// <summary>選択状態変更イベント</summary>
        public System.Action<GameObject> onSelect { get; set; }

        /// <summary>保険選択</summary>
        public GameObject insurance { get; private set; }

        /// <summary>最後に選択したもの</summary>
        public GameObject lastSelected { get; set; }

        /// <summary>
        /// Stores the fallback object as insurance.
        /// </summary>
        public void setDefault( GameObject defaultSelect )
        {
            this.insurance = defaultSelect;
        }

        public void setSelect( GameObject select )
        {

        }

        /// <summary>
        /// Picks the sibling right after target, or the one right before it if there is none. For
        /// siblings A, B, target, C it picks C; for A, B, target it picks B. A target with no
        /// siblings gives null. The result goes to setSelect, and target must have a parent.
        /// </summary>
        public void selectNearest( GameObject target )
        {
            var parent = target.transform.parent;

            GameObject nearestN = null;
            GameObject nearestB = null;

            bool found = false;
            for( var i = 0; i < parent.childCount; ++i )
            {
                var child = parent.GetChild( i );
                if( child == null ) continue;
                if( child.gameObject == target )
                {
                    found = true;
                    continue;
                }

                if( found )
                {
                    nearestN = child.gameObject;
                    break;
                }
                else
                {
                    nearestB = child.gameObject;
                }
            }

            setSelect( nearestN != null ? nearestN : nearestB );    
        }

        public void update()
        {
        }


        /// <summary>
        /// Scrolls the content so the previously selected element stays inside the view, but only
        /// when that element is a direct child of this content. GetWorldCorners fills bottom-left,
        /// top-left, top-right, bottom-right, so index 0 gives the bottom edge and index 1 the top
        /// edge.
        /// </summary>
        private void updateRect( ScrollViewWork work )
        {
            if( oldSelected == null ) return;
            if( oldSelected.transform.parent != work.scrollViewContent ) return;

            var svCorners = new Vector3[4];
            work.scrollView.GetWorldCorners( svCorners );

            var selectRect = oldSelected.GetComponent<RectTransform>();
            var selectRectCorners = new Vector3[4];
            selectRect.GetWorldCorners( selectRectCorners );

            // If the element is below the view's bottom, the content moves up by the overhang plus
            // 8 local units. If it is above the top, the content moves down the same way.
            if( selectRectCorners[0].y < svCorners[0].y )
            {
                var pos = work.scrollViewContent.position;
                pos.y += ( svCorners[0].y - selectRectCorners[0].y );
                work.scrollViewContent.position = pos;
    
                var lpos = work.scrollViewContent.localPosition;
                lpos.y += 8;
                work.scrollViewContent.localPosition = lpos;
            }
            else if( selectRectCorners[1].y > svCorners[1].y )
            {
                var pos = work.scrollViewContent.position;
                pos.y -= ( selectRectCorners[1].y - svCorners[1].y );
                work.scrollViewContent.position = pos;
    
                var lpos = work.scrollViewContent.localPosition;
                lpos.y -= 8;
                work.scrollViewContent.localPosition = lpos;
            }
        }
    }
}
