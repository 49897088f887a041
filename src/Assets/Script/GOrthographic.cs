/*
 * Sets the orthographic size of this object's camera so that a design area of targetResolution
 * world units fits the screen by the rule in fillType. It then records the visible rectangle as
 * offsets from the camera and pins each anchor target to an edge or corner of it. refreshOrtho
 * does the whole pass and ends in updateAnchor. It runs in Awake and, outside play mode, on every
 * gizmo draw; screen changes at runtime need an explicit call. getLeftBottom, getRightTop,
 * getWidth and getHeight report the extents from the last refresh.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]

public class GOrthographic : MonoBehaviour
{
    [System.Serializable]
    public class AnchorSetting
    {
        public Anchor anchor;
        public GameObject anchorTarget;
    }

    public enum FillType
    {
        FillWidth,
        FillHeight,
        FillWidthWhenLargerThanAspect,
        FillHeightWhenLargerThanAspect
    }

    public enum Anchor
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    /// <summary>
    /// Design size in world units. orthographicSize is half the visible height, hence the 0.5
    /// factors below.
    /// </summary>
    public Vector2 targetResolution;
    public FillType fillType;
    public AnchorSetting[] anchorSettings;

    private Camera targetCamera;
    private Vector2 leftBottom;
    private Vector2 rightTop;

    public void refreshOrtho()
    {
        if (targetCamera == null)
        {
            targetCamera = GetComponent<Camera>();
        }

        if (targetCamera == null)
        {
            return;
        }

        bool vertical = Screen.width > Screen.height ? false : true;
        float aspect = targetCamera.aspect;
        // A zero height gives targetAspect 0, so the two conditional fill types then always take
        // their wider-screen branch.
        float targetAspect = targetResolution.y == 0 ? 0 : targetResolution.x / targetResolution.y;
        switch (fillType)
        {
            // size = width / aspect / 2 makes the visible width exactly targetResolution.x; for
            // example, 1920 on a 16:9 screen gives size 540 and a visible height of 1080.
            case FillType.FillWidth:
                if (vertical)
                {
                    targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                }
                else
                {
                    targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                }
                break;
            // The visible height equals targetResolution.y and the width follows the screen
            // aspect.
            case FillType.FillHeight:
                if (vertical)
                {
                    targetCamera.orthographicSize = targetResolution.y * 0.5f;
                }
                else
                {
                    targetCamera.orthographicSize = targetResolution.y * 0.5f;
                }
                break;
            // A screen wider than the target fits the width and crops top and bottom; a narrower
            // one fits the height and crops the sides, so the target area always covers the
            // screen.
            case FillType.FillWidthWhenLargerThanAspect:
                if (aspect > targetAspect)
                {
                    if (vertical)
                    {
                        targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                    }
                    else
                    {
                        targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                    }
                }
                else
                {
                    if (vertical)
                    {
                        targetCamera.orthographicSize = targetResolution.y * 0.5f;
                    }
                    else
                    {
                        targetCamera.orthographicSize = targetResolution.y * 0.5f;
                    }
                }
                break;
            // The reverse choice keeps the whole target area visible. For 1920x1080 on a 4:3
            // screen (aspect 1.333 < 1.778), size = 1920 / 1.333 / 2 = 720, showing 1920x1440.
            case FillType.FillHeightWhenLargerThanAspect:
                if (aspect > targetAspect)
                {
                    if (vertical)
                    {
                        targetCamera.orthographicSize = targetResolution.y * 0.5f;
                    }
                    else
                    {
                        targetCamera.orthographicSize = targetResolution.y * 0.5f;
                    }
                }
                else
                {
                    if (vertical)
                    {
                        targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                    }
                    else
                    {
                        targetCamera.orthographicSize = targetResolution.x / aspect * 0.5f;
                    }
                }
                break;
        }

        // Extents are offsets from the camera position: half the visible width and half the
        // visible height on each side.
        leftBottom = new Vector2(-targetCamera.orthographicSize * targetCamera.aspect, -targetCamera.orthographicSize);
        rightTop = new Vector2(targetCamera.orthographicSize * targetCamera.aspect, targetCamera.orthographicSize);

        updateAnchor();
    }

    public Vector2 getLeftBottom()
    {
        return leftBottom;
    }

    public Vector2 getRightTop()
    {
        return rightTop;
    }

    public float getWidth()
    {
        return rightTop.x - leftBottom.x;
    }

    public float getHeight()
    {
        return rightTop.y - leftBottom.y;
    }

    void Awake()
    {
        refreshOrtho();
    }

    void updateAnchor()
    {
        if (anchorSettings == null)
        {
            return;
        }

        float left = leftBottom.x;
        float centerX = left + getWidth() * 0.5f;
        float right = rightTop.x;
        float bottom = leftBottom.y;
        float centerY = bottom + getHeight() * 0.5f;
        float top = rightTop.y;

        Vector2 position = Vector2.zero;
        for (int i = 0; i < anchorSettings.Length; i++)
        {
            // Entries without a target object are skipped.
            if (anchorSettings[i].anchorTarget == null)
            {
                continue;
            }

            switch (anchorSettings[i].anchor)
            {
                case Anchor.TopLeft:
                    position = new Vector2(left, top);
                    break;
                case Anchor.Top:
                    position = new Vector2(centerX, top);
                    break;
                case Anchor.TopRight:
                    position = new Vector2(right, top);
                    break;
                case Anchor.Left:
                    position = new Vector2(left, centerY);
                    break;
                case Anchor.Right:
                    position = new Vector2(right, centerY);
                    break;
                case Anchor.BottomLeft:
                    position = new Vector2(left, bottom);
                    break;
                case Anchor.Bottom:
                    position = new Vector2(centerX, bottom);
                    break;
                case Anchor.BottomRight:
                    position = new Vector2(right, bottom);
                    break;
            }

            // Adds the camera's x and y to the anchor offset and keeps the target's own z, so only
            // its on-screen position changes.
            anchorSettings[i].anchorTarget.transform.position = new Vector3(
                targetCamera.transform.position.x + position.x,
                targetCamera.transform.position.y + position.y,
                anchorSettings[i].anchorTarget.transform.position.z);
        }
    }

    /// <summary>
    /// In edit mode this reruns whenever gizmos draw, so the Scene view follows inspector changes;
    /// in play mode it is skipped.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            refreshOrtho();
        }
    }
}
