/*
 * Holds inspector references for one menu entry's widget, label, button and new-item marker.
 */
using UnityEngine;

public class MonoMenuItem : MonoBehaviour{

    public UIWidget itemWidget;
    public UILabel nameLabel;
    public UIButton itemButton;
    public GameObject newTextObj;
    public CCTask newTextTask;

    [HideInInspector]
    public string nameKey;
}
