/*
 * Lays out a vertical list of reusable visual items and recycles them as they scroll past a
 * visible band, so a long data array needs only a few items. Each setter returns this for chaining
 * and marks the layout dirty. updateMenu then rebuilds through forceBuildItem if needed, and moves
 * items that have left the band at one end to the other end with the neighbouring data entry.
 * Optional default items stay at the front of itemList, and the data slots start after them at
 * dataStartIndex. Item ranges are treated as centred: an item's top is range.y plus half its
 * height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class GMenuList
{
    public interface IVisualItem
    {
        Rect getItemRange();
        void setItemPosition(float x, float y);
        void setItemData(IDataItem data);
        void setItemActive(bool active);
        IVisualItem cloneItem();
    }

    private IVisualItem itemPrototype;
    private List<IVisualItem> itemList;
    private IVisualItem[] defaultItems;
    private IDataItem[] datas;
    private Vector2 startPosition;
    private float itemSpace;
    private float additionVisual;
    private Rect menuRange;
    /// <summary>
    /// Data index shown by the item at list slot dataStartIndex; slot k holds
    /// datas[firstItemDataIndex + k - dataStartIndex].
    /// </summary>
    private int firstItemDataIndex;
    private bool itemBuildFlag;

    public GMenuList setMenuRange(Rect menuRange)
    {
        this.menuRange = menuRange;
        itemBuildFlag = true;
        return this;
    }

    public GMenuList setStartPosition(Vector2 startPosition)
    {
        this.startPosition = startPosition;
        itemBuildFlag = true;
        return this;
    }

    public GMenuList setItemSpace(float space)
    {
        itemSpace = space;
        itemBuildFlag = true;
        return this;
    }

    public GMenuList setAdditionVisual(float additionRange)
    {
        additionVisual = additionRange;
        itemBuildFlag = true;
        return this;
    }

    /// <summary>
    /// Unless keepList is set, a new list is made. The old defaults are removed, the new ones are
    /// inserted at the front in their given order, and the prototype itself joins the pool if
    /// absent.
    /// </summary>
    public GMenuList setVisualItem(IVisualItem prototype, IVisualItem[] defaultItems = null, bool keepList = false)
    {
        itemPrototype = prototype;
        if (itemList == null || !keepList)
        {
            itemList = new List<IVisualItem>();
        }
        if (this.defaultItems != null && itemList != null)
        {
            for (int i = 0; i < this.defaultItems.Length; i++)
            {
                itemList.Remove(this.defaultItems[i]);
            }
        }
        this.defaultItems = defaultItems;
        if (defaultItems != null)
        {
            for (int i = defaultItems.Length - 1; i >= 0; i--)
            {
                itemList.Insert(0, defaultItems[i]);
            }
        }
        if (!itemList.Contains(prototype))
        {
            itemList.Add(prototype);
        }
        itemBuildFlag = true;
        return this;
    }

    public GMenuList setDataItem(IDataItem[] datas)
    {
        this.datas = datas;
        itemBuildFlag = true;
        return this;
    }

    public void forceBuildItem()
    {
        if (itemList == null || datas == null || itemPrototype == null)
        {
            return;
        }

        float offset = 0;
        int itemIndex = 0;
        // Fills the band plus two extra rows. With menu height 200, no addition, item height 40
        // and space 10, the limit is 300 and the offsets run 20, 70 … 320. That gives 7 items,
        // with centres 50 apart, starting at startPosition.y.
        while (offset < menuRange.height + additionVisual +
            (itemPrototype.getItemRange().height + itemSpace) * 2)
        {
            IVisualItem item;
            if (itemIndex < itemList.Count)
            {
                item = itemList[itemIndex];
            }
            else
            {
                item = itemPrototype.cloneItem();
                itemList.Add(item);
            }

            // Items past the end of datas stay in the pool but are hidden.
            if (itemIndex < datas.Length)
            {
                item.setItemActive(true);
                item.setItemData(datas[itemIndex]);
            }
            else
            {
                item.setItemActive(false);
            }

            if (itemIndex > 0)
            {
                offset += itemSpace + item.getItemRange().height * 0.5f;
            }
            item.setItemPosition(startPosition.x, startPosition.y - offset);
            offset += item.getItemRange().height * 0.5f;

            itemIndex++;
        }

        // After a rebuild each slot shows the data at its own index.
        firstItemDataIndex = defaultItems == null ? 0 : defaultItems.Length;

        itemBuildFlag = false;
    }

    public IVisualItem[] getVisualItems()
    {
        if (itemList == null)
        {
            return null;
        }
        return itemList.ToArray();
    }

    /// <summary>
    /// Only recycles items and never shifts them, so scrolling must move the items before this is
    /// called.
    /// </summary>
    public void updateMenu()
    {
        if (itemList == null || datas == null || itemPrototype == null)
        {
            return;
        }

        // 檢查整體item顯示狀況
        if (itemBuildFlag)
        {
            forceBuildItem();
        }

        // 項目為空
        if (itemList.Count == 0)
        {
            return;
        }

        int dataStartIndex = defaultItems == null ? 0 : defaultItems.Length;
        if (dataStartIndex >= itemList.Count)
        {
            return;
        }

        // menuRange.y is taken as the band's centre; additionVisual widens the band by half its
        // value at each edge.
        float topBound = menuRange.y + (menuRange.height + additionVisual) * 0.5f;
        // While the first data item's top is at or below topBound, a gap is open above it. The
        // last item moves up into slot dataStartIndex, itemSpace above it, with the previous data
        // entry. This stops once firstItemDataIndex reaches dataStartIndex.
        while (itemList[dataStartIndex].getItemRange().y +
            itemList[dataStartIndex].getItemRange().height * 0.5f <= topBound)
        {
            if (firstItemDataIndex <= dataStartIndex)
            {
                break;
            }

            IVisualItem item = itemList[itemList.Count - 1]; // last item
            float y = itemList[dataStartIndex].getItemRange().y +
                itemList[dataStartIndex].getItemRange().height * 0.5f +
                itemSpace;

            itemList.Remove(item);
            itemList.Insert(dataStartIndex, item);
            firstItemDataIndex--;

            item.setItemData(datas[firstItemDataIndex]);
            item.setItemPosition(startPosition.x, y + item.getItemRange().height * 0.5f);
        }

        float bottomBound = menuRange.y - (menuRange.height + additionVisual) * 0.5f;
        // Mirror case: while the last item's bottom is at or above bottomBound, the first data
        // item moves to the end with the next entry, until the last slot shows the final element
        // of datas.
        while (itemList[itemList.Count - 1].getItemRange().y -
            itemList[itemList.Count - 1].getItemRange().height * 0.5f >= bottomBound)
        {
            int dataIndex = firstItemDataIndex + itemList.Count - 1 - dataStartIndex;
            if (dataIndex >= datas.Length - 1)
            {
                break;
            }

            IVisualItem item = itemList[dataStartIndex]; // first item after defaults
            float y = itemList[itemList.Count - 1].getItemRange().y -
                itemList[itemList.Count - 1].getItemRange().height * 0.5f -
                itemSpace;

            itemList.Remove(item);
            itemList.Add(item);
            dataIndex++;
            firstItemDataIndex++;

            item.setItemData(datas[dataIndex]);
            item.setItemPosition(startPosition.x, y - item.getItemRange().height * 0.5f);
        }
    }
}
