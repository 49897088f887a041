/*
 * Holds the Inspector-set widgets of one menu entry and has no behaviour itself.
 */
using UnityEngine;

public class MenuFunctionItem : MonoBehaviour {
	public UIWidget rootWidget;
	public GTouch itemTouch;
	public GameObject itemFocusObj;
	public GameObject itemMaskObj;
	public UILabel itemLabel;
	public GameObject countObj;
	public UILabel countLabel;
}
