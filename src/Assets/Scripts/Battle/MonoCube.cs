/*
 * Displays one battle cube as one of several element widgets and plays its link, select, error and
 * element-change animations as CocosAction tweens. The cubeSerial setter chooses which element is
 * shown, and the other methods act on the element at that index. prepare must run before
 * changeElement, because changeElement reads the copies that prepare builds. setMarked sets the
 * selected flag, and resetNormal or errorAndResetNormal clear it.
 */
using UnityEngine;

public class MonoCube : MonoBehaviour
{
    public const int MARK_LINK = 0;
    public const int MARK_SELECT = 1;

    public UIWidget rootWidget;
    public UIWidget[] elements;
    public UIWidget selectedWidget;
    public UIWidget errorWidget;
    public UIWidget lineWidget;
    [Space]
    public GTouch cubeTouch;

    int _cubeSerial;
    public int cubeSerial
    {
        get
        {
            return _cubeSerial;
        }
        set
        {
            // Tweens on the outgoing element are stopped first, so a half-run alpha fade does not
            // continue on an object that is about to be hidden.
            CocosAction.StopAllActions(elements[_cubeSerial].gameObject);
            _cubeSerial = value;
            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].gameObject.SetActive(_cubeSerial == i);
            }
        }
    }

    bool _selected;
    public bool isSelected
    {
        get
        {
            return _selected;
        }
    }

    /// <summary>
    /// Holds one duplicate per element, drawn one depth above its original. changeElement uses it
    /// as a fading ghost of the old element.
    /// </summary>
    UIWidget[] elementCopys;

    public void prepare()
    {
        elementCopys = new UIWidget[elements.Length];
        for (int i = 0; i < elementCopys.Length; i++)
        {
            GameObject obj = GameObject.Instantiate(elements[i].gameObject);
            obj.transform.SetParent(elements[i].transform.parent);
            obj.transform.localScale = elements[i].transform.localScale;
            obj.transform.localPosition = elements[i].transform.localPosition;
            elementCopys[i] = obj.GetComponent<UIWidget>();
            elementCopys[i].depth = elements[i].depth + 1;
            elementCopys[i].gameObject.SetActive(false);
        }
    }

    public void changeElement(int element)
    {
        resetNormal();
        // The copy is read before cubeSerial changes, so the ghost shows the previous element
        // while the new one appears beneath it. The ghost then grows to 2x scale and fades out
        // over 0.2s.
        UIWidget widget = elementCopys[cubeSerial];
        widget.gameObject.SetActive(true);
        widget.alpha = 1f;
        widget.transform.localScale = Vector3.one;
        cubeSerial = element;
        CocosAction.RunAction(widget.gameObject, CCSequence.Create(
            CCSpawn.Create(
                CCScaleTo.Create(widget.gameObject, 0.2f, new Vector3(2f, 2f, 1f)),
                CCNGUIAlphaTo.Create(0.2f, widget, 1f, 0f)
            ),
            CCSetActive.Create(widget.gameObject, false)
        ));
    }

    public void setMarked(int mark, MonoCube previous = null)
    {
        _selected = true;
        switch (mark)
        {
            case MARK_LINK:
                CocosAction.RunAction(elements[cubeSerial].gameObject, CCNGUIAlphaTo.Create(0.1f, elements[cubeSerial], 1f, 0.5f));
                if (previous != null)
                {
                    lineWidget.gameObject.SetActive(true);
                    // dir points from this cube toward previous, and the z part is dropped when it
                    // is used as a Vector2. The angle from the right vector is 0 to 180, and its
                    // sign is flipped when dir points downward. For example, dir (0,-10) gives 90,
                    // and the angle to up is 180, so the rotation is -90.
                    Vector3 dir = previous.transform.localPosition - transform.localPosition;
                    float angle = Vector2.Angle(dir, Vector2.right);
                    if (Vector2.Angle(dir, Vector2.up) > 90f)
                    {
                        angle = -angle;
                    }
                    lineWidget.transform.localEulerAngles = new Vector3(0f, 0f, angle);
                    // For example, a distance of 100.6 and a height of 20 give a width of 100 + 10
                    // = 110.
                    lineWidget.width = (int)dir.magnitude + (int)(lineWidget.height * 0.5f);
                }
                break;

            case MARK_SELECT:
                selectedWidget.gameObject.SetActive(true);
                selectedWidget.alpha = 0f;
                // Runs on the element's object, so StopAllActions on that element also stops the
                // selectedWidget fade.
                CocosAction.RunAction(elements[cubeSerial].gameObject, CCSpawn.Create(
                    CCNGUIAlphaTo.Create(0.1f, selectedWidget, 0f, 1f),
                    CCNGUIAlphaTo.Create(0.1f, elements[cubeSerial], 1f, 0.5f)
                ));
                break;
        }
    }

    public void resetNormal()
    {
        CocosAction.StopAllActions(elements[cubeSerial].gameObject);
        _selected = false;
        elements[cubeSerial].alpha = 1f;
        selectedWidget.gameObject.SetActive(false);
        errorWidget.gameObject.SetActive(false);
        lineWidget.gameObject.SetActive(false);
    }

    public void errorAndResetNormal()
    {
        CocosAction.StopAllActions(elements[cubeSerial].gameObject);
        _selected = false;
        elements[cubeSerial].alpha = 0.5f;
        selectedWidget.gameObject.SetActive(false);
        errorWidget.gameObject.SetActive(true);
        lineWidget.gameObject.SetActive(false);
        // After 0.2s the element's alpha returns to 1 and the error widget is hidden. Because the
        // sequence runs on the element, a later resetNormal or serial change cancels it.
        CocosAction.RunAction(elements[cubeSerial].gameObject, CCSequence.Create(
            CCDelayTime.Create(0.2f),
            CCNGUISetAlpha.Create(elements[cubeSerial], 1f),
            CCSetActive.Create(errorWidget.gameObject, false)
        ));
    }
}
