/*
 * Holds the widgets of one buff row and the buff key, source spell key and data it shows.
 */
using UnityEngine;

public class MonoBuffItem : MonoBehaviour
{
    public UIWidget buffWidget;
    public UIWidget positiveWidget;
    public UIWidget negativeWidget;
    public UILabel buffLabel;

    [HideInInspector]
    public string buffKey;
    [HideInInspector]
    public string fromSpellKey;
    [HideInInspector]
    public BuffProperty buff;
}
