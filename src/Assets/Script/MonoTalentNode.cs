/*
 * A talent-tree node that tracks whether its talent is active, greys itself out with a mask, and
 * tints the wiring lines to its linked neighbours. A child can be activated when a linked
 * neighbour is active or a root. It can be deactivated only if every active neighbour can still
 * reach a root through active nodes without passing through it. Root nodes always count as active
 * and cannot be toggled. In the editor, selecting the node reassigns its NGUI draw depths.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonoTalentNode : MonoBehaviour
{
    public enum Type
    {
        Root = 0,
        Child = 1,
    }

    public enum LinkType
    {
        Short = 0,      // 短线
        Length = 1,     // 长线
    }

    [System.Serializable]
    public class TalentLink
    {
        public LinkType linkType;
        public MonoTalentNode linkNode;
        public MonoTalentWiringLine linkLine;
    }


    public string talentName;
    public int baseOrder;
    public int labelOrder;
    public Type nodeType;
    public UIButton button;
    public GameObject maskObj;
    public UILabel infoTagLabel;
    public GTouch nodeTouch;
    public TalentLink[] links;

    private bool isTalentActivate;

    /// <summary>
    /// Root nodes are left unchanged. Activating lights every link line. Deactivating keeps a line
    /// lit only where the neighbour is still active, so a line stays bright while either of its
    /// ends is active.
    /// </summary>
    public void setTalentActive(bool active)
    {
        if (nodeType == Type.Root) {
            return;
        }

        isTalentActivate = active;
        maskObj.SetActive(!active);

        for (int i = 0; i < links.Length; i++)
        {
            if (active) {
                links[i].linkLine.setLineActive(true);
            } else {
                if (links[i].linkNode.isTalentActive()) {
                    links[i].linkLine.setLineActive(true);
                } else {
                    links[i].linkLine.setLineActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Roots report active even though isTalentActivate is never set on them.
    /// </summary>
    public bool isTalentActive()
    {
        if (nodeType == Type.Root) {
            return true;
        }
        return isTalentActivate;
    }

    /// <summary>
    /// True if at least one linked neighbour is active or is a root; a child with no links returns
    /// false.
    /// </summary>
    public bool isTalentActivable()
    {
        if (nodeType == Type.Root) {
            return true;
        }
        for (int i = 0; i < links.Length; i++)
        {
            if (links[i].linkNode.isTalentActive() || links[i].linkNode.nodeType == Type.Root) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each active neighbour gets a fresh path that already holds this node, so its search cannot
    /// route back through it. Example: Root-A-B with A and B active. For A, B.isLinkRoot([A]) finds
    /// no way out, so A stays. For B, A.isLinkRoot([B]) reaches Root, so B may be deactivated.
    /// </summary>
    public bool isTalentDeactivable()
    {
        if (nodeType == Type.Root) {
            return false;
        }
        for (int i = 0; i < links.Length; i++)
        {
            List<MonoTalentNode> nodesPath = new List<MonoTalentNode>();
            nodesPath.Add(this);
            if (links[i].linkNode.isTalentActive() && !links[i].linkNode.isLinkRoot(nodesPath)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Depth-first search over active nodes. nodesPath is one shared list that each call appends
    /// to, so nodes seen on a failed branch stay excluded and cycles end.
    /// </summary>
    private bool isLinkRoot(List<MonoTalentNode> nodesPath)
    {
        if (nodeType == Type.Root) {
            return true;
        }
        nodesPath.Add(this);
        for (int i = 0; i < links.Length; i++)
        {
            if (links[i].linkNode.isTalentActive() && !nodesPath.Contains(links[i].linkNode) && links[i].linkNode.isLinkRoot(nodesPath)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the label from GameSystem's data for talentName, then adds a touch component that uses
    /// this object's collider.
    /// </summary>
    void Start ()
    {   
        if (infoTagLabel != null) {
            infoTagLabel.text = GameSystem.GetTalentData(GameSystem.TalentLinkToData(talentName)).Name;
        }

        nodeTouch = gameObject.AddComponent<GTouch>();
        nodeTouch.useCollider = true;
        nodeTouch.touchCollider = GetComponent<Collider>();
	}

    /// <summary>
    /// Widgets get consecutive depths from baseOrder in hierarchy order. UILabel derives from
    /// UIWidget, so the second loop overrides label depths from labelOrder. Example: baseOrder 10
    /// with three widgets gives 10, 11, 12.
    /// </summary>
    void resort()
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
        for (int i = 0; i < widgets.Length; i++)
        {
            widgets[i].depth = baseOrder + i;
        }
        UILabel[] labels = GetComponentsInChildren<UILabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].depth = labelOrder + i;
        }
    }

    /// <summary>
    /// Runs only in edit mode while the node is selected, so depths refresh as the tree is
    /// arranged.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (Application.isEditor && !Application.isPlaying) {
            resort();
        }
    }
}
