/*
 * Drives an NGUI scroll view through a GMenuList so that a small set of visual items can stand in
 * for a longer data list. Callers set data with setItemData: it sizes a hidden drag widget to the
 * full content height so the UIScrollView scrolls the whole range. It then hands GMenuList the
 * clip area in world space, the start point, spacing and the item pool. Update then calls
 * updateMenu every frame and refreshes the panel. A blocker widget over the same area can be
 * toggled with setLockScroll to stop input.
 */
using System;
using UnityEngine;

[AddComponentMenu("GDK/OptimizeNGUIScrollView")]
public class NGUIScrollView : MonoBehaviour
{
    public ScrollItem prototypeItem;                    //勿動

    public GameObject[] defaultItemObjs;                 //static Object Array (上限)
    public UIScrollView scrollView;                     //unity scrollview Object    
    public UIWidget scrollViewAnchorWidget;             //顯示範圍的 anchor widget
    public GameObject startPositionObj;                 //scrollview 座標原點 顯示用
    public float itemSpace;                             //item list 間距
    public float additionVisual;                        //scrollview 額外顯視範圍 

    public GameObject prototypeItemObjForTest;

    private GMenuList menuList;
    private UIPanel scrollPanel;
    private GameObject scrollObj;
    private GameObject blockObj;
    private Vector3 startWorldOrigin;
    private Vector3 startLocalOrigin;

    private bool isRunOnTesting;
    private bool isLockScroll;

    private void Awake()
    {
        // The start point is captured once here, so moving startPositionObj after Awake does not
        // change where items begin.
        startWorldOrigin = startPositionObj.transform.position;
        startLocalOrigin = startPositionObj.transform.localPosition;
    }

    private void Start()
    {
        isRunOnTesting = false;
    }

    /// <summary>
    /// Before the first setItemData the blocker does not exist yet, so only the flag is stored;
    /// setItemData applies it when it creates the blocker.
    /// </summary>
    public void setLockScroll(bool isLock)
    {
        isLockScroll = isLock;
        if (blockObj != null)
        {
            blockObj.SetActive(isLockScroll);
        }
    }

    public void refreshScrollView()
    {
        if (scrollPanel == null)
        {
            scrollPanel = scrollView.GetComponent<UIPanel>();
        }

        resetAnchor();
        scrollView.ResetPosition();
        scrollView.UpdatePosition();
        scrollView.UpdateScrollbars();
    }

    /// <summary>
    /// Requires scrollPanel to be assigned already, which both callers do first. The clip region
    /// keeps its x and width, but its y centre is reset to 0 and its height to the anchor widget's
    /// height. The panel is then moved onto the anchor widget so the clip area follows the anchor.
    /// </summary>
    private void resetAnchor()
    {
        if (scrollViewAnchorWidget != null)
        {
            scrollViewAnchorWidget.ResetAnchors();
            scrollViewAnchorWidget.UpdateAnchors();

            scrollPanel.baseClipRegion = new Vector4(scrollPanel.baseClipRegion.x, 0f, scrollPanel.baseClipRegion.z, scrollViewAnchorWidget.height);
            scrollPanel.clipOffset = Vector2.zero;
            scrollPanel.transform.localPosition = scrollViewAnchorWidget.transform.localPosition;
        }
    }

    /// <summary>
    /// Without a prototype item the call returns silently and leaves any earlier list as it was.
    /// </summary>
    public void setItemData(GMenuList.IDataItem[] datas,bool usingDefaultItems = true)
    {
        if (isRunOnTesting && prototypeItem == null && prototypeItemObjForTest != null)
        {
            prototypeItem = prototypeItemObjForTest.AddComponent<ScrollItemForTest>();
        }

        if (prototypeItem == null)
        {
            return;
        }

        if (scrollPanel == null)
        {
            scrollPanel = scrollView.GetComponent<UIPanel>();
        }

        ScrollItem[] items;

        if (usingDefaultItems)
        {
            // If a default object has no ScrollItem and testing is off, its entry stays null, and
            // the height loops below would fail on it.
            items = new ScrollItem[defaultItemObjs.Length];
            for (int i = 0; i < items.Length; ++i)
            {
                items[i] = defaultItemObjs[i].GetComponent<ScrollItem>();

                if (items[i] == null && isRunOnTesting)
                {
                    items[i] = defaultItemObjs[i].AddComponent<ScrollItemForTest>();
                }
            }
        }
        else
        {
            // With the default items unused they are all hidden, and the list gets only the
            // prototype to clone from.
            items = new ScrollItem[0];
            for (int i = 0; i < defaultItemObjs.Length; ++i)
            {
                defaultItemObjs[i].SetActive(false);
            }
        }



        resetAnchor();



        // Both helper objects are built together on the first call and reused afterwards, so
        // checking scrollObj alone is enough.
        if (scrollObj == null)
        {
            scrollObj = new GameObject("_ScrollDummy");

            scrollObj.transform.parent = scrollPanel.transform;
            scrollObj.transform.localScale = Vector3.one;
            scrollObj.layer = scrollPanel.gameObject.layer;
            // The dummy widget at depth -100 sits behind the items and is what the user drags, so
            // its size defines the scrollable content.
            scrollObj.AddComponent<UIDragScrollView>();
            scrollObj.AddComponent<BoxCollider>();
            UIWidget widget = scrollObj.AddComponent<UIWidget>();
            widget.autoResizeBoxCollider = true;
            widget.depth = -100;


            blockObj = new GameObject("_ScrollBlock");

            blockObj.transform.parent = scrollPanel.transform;
            blockObj.transform.localScale = Vector3.one;
            blockObj.layer = scrollPanel.gameObject.layer;
            blockObj.AddComponent<BoxCollider>();
            UIWidget blockwidget = blockObj.AddComponent<UIWidget>();
            blockwidget.autoResizeBoxCollider = true;
            // Depth 1000 puts the blocker's collider above the items, swallowing input while it is
            // active.
            blockwidget.depth = 1000;
        }

        UIWidget thisWidget = scrollObj.GetComponent<UIWidget>();

        // Dividing the world height by lossyScale.y turns it back into local units, matching the
        // widget sizes set below.
        float item_height = prototypeItem.getItemRange().height / prototypeItem.transform.lossyScale.y;
        thisWidget.width = (int)scrollPanel.baseClipRegion.z;
        // Content height is the default items' heights, each with a trailing gap, plus the
        // remaining rows at prototype height. Example: two defaults of 100 with itemSpace 10 give
        // first_y 220. Five datas leave hide_count 3, adding 300 + 2 * 10, so the height is 540.
        if (items.Length < datas.Length)
        {
            float first_y = 0.0f;
            for (int i = 0; i < items.Length; ++i)
            {
                first_y += items[i].getItemRange().height / items[i].transform.lossyScale.y + itemSpace;
            }

            int hide_count = datas.Length - items.Length;

            // The default items' trailing gap already separates them from the first hidden row, so
            // only hide_count - 1 gaps are added here.
            thisWidget.height = (int)first_y + (int)(hide_count * item_height + (hide_count - 1) * itemSpace);
        }
        else
        {
            float first_y = 0.0f;
            for (int i = 0; i < items.Length; ++i)
            {
                first_y += items[i].getItemRange().height / items[i].transform.lossyScale.y + itemSpace;
            }
            // When the default items cover all the data, the height includes one trailing gap
            // after the last item.
            thisWidget.height = (int)first_y;
        }

        // With the widget centred on its position, this puts its top edge level with the top of
        // the first item. Example: origin y 0, item_height 100 and height 540 give y = 50 - 270 =
        // -220, so the widget spans +50 down to -490.
        scrollObj.transform.localPosition = new Vector3(scrollPanel.clipOffset.x + scrollPanel.baseClipRegion.x, scrollPanel.transform.InverseTransformPoint(startWorldOrigin).y + item_height * 0.5f - thisWidget.height * 0.5f, 0.0f);

        UIWidget blockThisWidget = blockObj.GetComponent<UIWidget>();

        blockThisWidget.transform.localPosition = thisWidget.transform.localPosition;
        blockThisWidget.width = thisWidget.width;
        blockThisWidget.height = thisWidget.height;

        blockObj.SetActive(isLockScroll);





        if (menuList == null)
        {
            menuList = new GMenuList();
        }

        // The clip centre is the panel position plus the scaled clipOffset and clip centre, and
        // width and height are scaled the same way. This gives GMenuList a world-space view rect.
        // Spacing and extra visible range are scaled by lossyScale.y for the same reason.
        menuList.setMenuRange(new Rect(
                                scrollPanel.transform.position.x + scrollPanel.transform.lossyScale.x * (scrollPanel.clipOffset.x + scrollPanel.baseClipRegion.x),
                                scrollPanel.transform.position.y + scrollPanel.transform.lossyScale.y * (scrollPanel.clipOffset.y + scrollPanel.baseClipRegion.y),
                                scrollPanel.transform.lossyScale.x * scrollPanel.baseClipRegion.z,
                                scrollPanel.transform.lossyScale.y * scrollPanel.baseClipRegion.w
                                 ))

                     .setStartPosition(new Vector2(startWorldOrigin.x, startWorldOrigin.y))
                     .setItemSpace(scrollPanel.transform.lossyScale.y * itemSpace)
                     .setAdditionVisual(scrollPanel.transform.lossyScale.y * additionVisual)
                     .setVisualItem(prototypeItem, usingDefaultItems && items.Length > 0 ? items : null, true)
                     .setDataItem(datas);

        menuList.forceBuildItem();

        // Runs after the build so the scroll view's bounds and scrollbars take in the newly sized
        // dummy widget.
        refreshScrollView();
    }

    public GameObject[] getVisualItemObjs()
    {
        if (menuList == null)
        {
            return null;
        }

        GMenuList.IVisualItem[] visual_items = menuList.getVisualItems();

        if (visual_items == null)
        {
            return null;
        }

        GameObject[] objs = new GameObject[visual_items.Length];
        for (int i = 0; i < objs.Length; ++i)
        {
            // The cast assumes every visual item in the menu is a ScrollItem; any other
            // IVisualItem would throw here.
            objs[i] = ((ScrollItem)visual_items[i]).gameObject;
        }
        return objs;
    }

    public ScrollItem[] getVisualItems()
    {

        if (menuList == null)
        {
            return null;
        }

        GMenuList.IVisualItem[] visual_items = menuList.getVisualItems();

        if (visual_items == null)
        {
            return null;
        }

        ScrollItem[] items = new ScrollItem[visual_items.Length];
        for (int i = 0; i < items.Length; ++i)
        {
            items[i] = (ScrollItem)visual_items[i];
        }
        return items;
    }

    public Vector3 getStartWorldOrigin()
    {
        return startWorldOrigin;
    }

    public Vector3 getStartLocalOrigin()
    {
        return startLocalOrigin;
    }

    /// <summary>
    /// Nothing runs until setItemData has created the menu. The panel is refreshed each frame
    /// because updateMenu may have moved or changed items.
    /// </summary>
    private void Update()
    {
        if (menuList != null)
        {
            menuList.updateMenu();

            scrollPanel.Refresh();
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (scrollView == null)
        {
            return;
        }

        if (scrollPanel == null)
        {
            scrollPanel = scrollView.GetComponent<UIPanel>();
        }

        float range_x = scrollPanel.transform.position.x + scrollPanel.transform.lossyScale.x * (scrollPanel.clipOffset.x + scrollPanel.baseClipRegion.x);
        float range_y = scrollPanel.transform.position.y + scrollPanel.transform.lossyScale.y * (scrollPanel.clipOffset.y + scrollPanel.baseClipRegion.y);
        float range_w = scrollPanel.transform.lossyScale.x * scrollPanel.baseClipRegion.z;
        // The drawn box is the clip area grown vertically by additionVisual in total, half above
        // and half below, in world units.
        float range_h = scrollPanel.transform.lossyScale.y * (scrollPanel.baseClipRegion.w + additionVisual);

        Vector3 A = new Vector3(range_x - range_w * 0.5f, range_y + range_h * 0.5f, transform.position.z);
        Vector3 B = new Vector3(range_x + range_w * 0.5f, range_y + range_h * 0.5f, transform.position.z);
        Vector3 C = new Vector3(range_x + range_w * 0.5f, range_y - range_h * 0.5f, transform.position.z);
        Vector3 D = new Vector3(range_x - range_w * 0.5f, range_y - range_h * 0.5f, transform.position.z);

        Gizmos.color = Color.red;
        Gizmos.DrawLine(A, B);
        Gizmos.DrawLine(B, C);
        Gizmos.DrawLine(C, D);
        Gizmos.DrawLine(D, A);
    }

    /// <summary>
    /// Base for pooled rows: subclasses report their world rect, place themselves in world space
    /// and bind one data item.
    /// </summary>
    public abstract class ScrollItem : MonoBehaviour, GMenuList.IVisualItem
    {
        public abstract Rect getItemRange();
        public abstract void setItemPosition(float x, float y);
        public abstract void setItemData(GMenuList.IDataItem data);

        public void setItemActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public GMenuList.IVisualItem cloneItem()
        {
            // Instantiate copies every component, so the GetComponent below returns the clone's
            // own ScrollItem. Parent, scale, position and rotation are then copied so the clone
            // starts where the source is.
            GameObject cloneObj = GameObject.Instantiate(gameObject);
            cloneObj.transform.parent = transform.parent;
            cloneObj.transform.localScale = transform.localScale;
            cloneObj.transform.localPosition = transform.localPosition;
            cloneObj.transform.localEulerAngles = transform.localEulerAngles;


            return cloneObj.GetComponent<NGUIScrollView.ScrollItem>();
        }
    }

    public class ScrollItemForTest : ScrollItem
    {
        public override Rect getItemRange()
        {
            // The item's size comes from the first BoxCollider found on it or its children, scaled
            // to world units. Without a collider the size is zero at the item's position.
            BoxCollider collider = gameObject.GetComponentInChildren<BoxCollider>();
            if (collider == null)
            {
                return new Rect(transform.position.x, transform.position.y, 0.0f, 0.0f);
            }
            return new Rect(transform.position.x, transform.position.y,
                    collider.size.x * transform.lossyScale.x,
                    collider.size.y * transform.lossyScale.y
                    );
        }

        public override void setItemPosition(float x, float y)
        {
            // Only x and y move; the item keeps its current z.
            transform.position = new Vector3(x, y, transform.position.z);
        }

        public override void setItemData(GMenuList.IDataItem data)
        {
        }
    }

    /// <summary>
    /// Empty data type used only as a placeholder element.
    /// </summary>
    public class DataItemForTest : GMenuList.IDataItem
    {

    }
}
