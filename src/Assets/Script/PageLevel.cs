/*
 * A GLevel used as a switchable menu page, with static helpers for setting up pages, playing
 * staggered item slide animations and changing pages. InitPage initializes all pages, shows only
 * the first and makes it the current level. ChangePage raises the menu touch mask and plays the
 * current page's out-animation. It then swaps which object is visible, plays the new page's
 * in-animation, lowers the mask and replaces the current level. The default animate hooks call
 * back immediately, so a page without animation switches at once.
 */
using UnityEngine;

public class PageLevel : GLevel {

    public UIWidget rootWidget;

    /// <summary>
    /// Every page is initialized, including hidden ones. first must be a valid index into pages.
    /// </summary>
    public static void InitPage(PageLevel[] pages, int first)
    {
        for (int i = 0; i < pages.Length; i++) {
            pages[i].onPageInitialize();
            pages[i].gameObject.SetActive(i == first);
        }
        GLevel.Next(pages[first]);
    }

    /// <summary>
    /// Each item starts 300 units left and transparent. After a delay of 0.02s per index, it fades
    /// in and eases back to its stored position over 0.2s; index 4 starts at 0.08s. Only the last
    /// item carries the callback, and with the longest delay it finishes last. An empty array fires
    /// no callback. Each item needs a UIWidget.
    /// </summary>
    public static void ItemEnterInAnimation(MonoBehaviour[] items, GameObject listener, string callback)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Vector3 backPos = items[i].transform.localPosition;
            items[i].transform.localPosition = backPos - new Vector3(300, 0, 0);
            UIWidget widget = items[i].GetComponent<UIWidget>();
            widget.alpha = 0;
            CCActionInterval action =
                CCSequence.Create(
                    CCDelayTime.Create(0.02f * i),
                    CCSpawn.Create(
                        CCNGUIAlphaTo.Create(0.2f, widget, 0, 1),
                        CCEaseOut.Create(
                            CCMoveTo.Create(items[i].gameObject, 0.2f, backPos, CCCoordinate.Local), 2
                        )
                    )
                );
            if (i == items.Length - 1)
            {
                action = CCSequence.Create(action, CCCallFunc.Create(listener, callback, null));
            }
            CocosAction.RunAction(items[i].gameObject, action);
        }
    }

    /// <summary>
    /// Items fade out while moving 300 units right, then snap back to their original position,
    /// still transparent.
    /// </summary>
    public static void ItemEnterOutAnimation(MonoBehaviour[] items, GameObject listener, string callback)
    {
        for (int i = 0; i < items.Length; i++)
        {
            Vector3 backPos = items[i].transform.localPosition;
            UIWidget widget = items[i].GetComponent<UIWidget>();
            CCActionInterval action =
                CCSequence.Create(
                    CCDelayTime.Create(0.02f * i),
                    CCSpawn.Create(
                        CCNGUIAlphaTo.Create(0.2f, widget, 1, 0),
                        CCEaseOut.Create(
                            CCMoveBy.Create(items[i].gameObject, 0.2f, new Vector3(300, 0, 0), CCCoordinate.Local), 2
                        )
                    ),
                    CCSetPosition.Create(items[i].gameObject, backPos, CCCoordinate.Local)
                );
            if (i == items.Length - 1) {
                action = CCSequence.Create(action, CCCallFunc.Create(listener, callback, null));
            }
            CocosAction.RunAction(items[i].gameObject, action);
        }
    }

    public static void ChangePage(PageLevel newPage)
    {
        newPage.changePage();
    }

    /// <summary>
    /// The mask blocks touches during the transition. If this page is already current, only its
    /// in-animation replays. The cast expects the current level to be a PageLevel.
    /// </summary>
    private void changePage()
    {
        MonoMenu.Menu().touchMaskObj.SetActive(true);
        PageLevel oldPage = (PageLevel)GLevel.Current();
        if (oldPage == this) {
            onPageAnimateIn(onChangeNewPageEnd, oldPage);
        } else {
            oldPage.onPageAnimateOut(onChangeNewPage, oldPage);
        }
    }

    /// <summary>
    /// Runs after the old page's out-animation: hides the old page and shows this one before
    /// animating it in.
    /// </summary>
    private void onChangeNewPage(object oldPage)
    {
        ((PageLevel)oldPage).gameObject.SetActive(false);
        gameObject.SetActive(true);
        onPageAnimateIn(onChangeNewPageEnd, oldPage);
    }

    /// <summary>
    /// The check avoids replacing the level with itself when the same page was re-entered.
    /// </summary>
    private void onChangeNewPageEnd(object oldPage)
    {
        MonoMenu.Menu().touchMaskObj.SetActive(false);
        if (GLevel.Current() != this) {
            GLevel.Replace(this);
        }
    }

    /// <summary>
    /// Forwards the per-frame level update to the page hook.
    /// </summary>
    protected override void onLevelUpdate()
    {
        onPageUpdate();
    }

    protected virtual void onPageInitialize() { }

    protected virtual void onPageUpdate() { }

    /// <summary>
    /// By default there is no animation, and the callback runs synchronously with the given param.
    /// </summary>
    protected virtual void onPageAnimateIn(CCCallFunc.CallbackWithParam callback, object param)
    {
        callback(param);
    }

    protected virtual void onPageAnimateOut(CCCallFunc.CallbackWithParam callback, object param)
    {
        callback(param);
    }

    /// <summary>
    /// By default a page never reports that it is animating.
    /// </summary>
    public virtual bool isPageAnimating()
    {
        return false;
    }
}
