/*
 * Turns a texture into one textured quad on this object's MeshFilter, sized in world units to the
 * texture's pixel size or to customWidth/customHeight, and placed so the object's origin sits at
 * the corner, edge midpoint or centre chosen by adjust. setImage stores the texture and rebuilds
 * through updateMesh, which gets the renderer and filter lazily from render() and filter(). Start
 * runs this once at play start, and OnDrawGizmosSelected runs it on request in the editor.
 * imageWidth and imageHeight are set only by a rebuild with a non-null image, so getWidth and
 * getHeight report 0 for the natural size until then.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]

public class GImage : MonoBehaviour
{
    public enum Adjust
    {
        LeftTop,
        CenterTop,
        RightTop,
        LeftMiddle,
        CenterMiddle,
        RightMiddle,
        LeftBottom,
        CenterBottom,
        RightBottom
    }

    /// <summary>
    /// Editor toggle: setting it makes the next gizmo pass, while the object is selected, rebuild
    /// the mesh once and then clear itself.
    /// </summary>
    public bool updateOnceInEditor;
    public Adjust adjust = Adjust.CenterMiddle;
    public Texture2D image;
    public bool customSize;
    public float customWidth;
    public float customHeight;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private float imageWidth;
    private float imageHeight;

    public void Start()
    {
        setImage(image);
    }

    public void setImage(Texture2D image)
    {
        this.image = image;
        updateMesh();
    }

    public Texture2D getImage()
    {
        return image;
    }

    public float getWidth()
    {
        return customSize == true ? customWidth : imageWidth;
    }

    public float getHeight()
    {
        return customSize == true ? customHeight : imageHeight;
    }

    /// <summary>
    /// Unity calls this only while the object is selected in the editor, so the flag gives a
    /// one-shot rebuild without play mode; resetting it stops a rebuild on every repaint.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (updateOnceInEditor)
        {
            setImage(image);
            updateOnceInEditor = false;
        }
    }

    private void updateMesh()
    {
        // With no texture the existing mesh, material and cached size are left as they were.
        if (image == null)
        {
            return;
        }

        render().material.mainTexture = image;
        // The size is read back from the texture just assigned, one world unit per pixel: a
        // 256x128 texture gives imageWidth 256 and imageHeight 128.
        imageWidth = render().material.mainTexture.width;
        imageHeight = render().material.mainTexture.height;
        float width = customSize == true ? customWidth : imageWidth;
        float height = customSize == true ? customHeight : imageHeight;

        // Vertex order is the same in every adjust case: 0 top-left, 1 bottom-left, 2
        // bottom-right, 3 top-right. The triangles (0,3,1) and (3,2,1) and the uvs below rely on
        // it.
        Vector3[] vertices = new Vector3[4];
        Vector2[] uvs = new Vector2[4];
        Color[] colors = new Color[4];
        int[] tri = new int[6];
        tri[0] = 0;
        tri[1] = 3;
        tri[2] = 1;
        tri[3] = 3;
        tri[4] = 2;
        tri[5] = 1;

        // Each case shifts the same width x height rectangle so the chosen anchor lands on the
        // local origin. With 200x100, CenterMiddle spans x -100..100 and y -50..50, while LeftTop
        // spans x 0..200 and y -100..0.
        switch (adjust)
        {
            case Adjust.LeftTop:
                vertices[0] = new Vector3(-width * 0, height * 0, 0);
                vertices[1] = new Vector3(-width * 0, -height * 1, 0);
                vertices[2] = new Vector3(width * 1, -height * 1, 0);
                vertices[3] = new Vector3(width * 1, height * 0, 0);
                break;
            case Adjust.CenterTop:
                vertices[0] = new Vector3(-width * 0.5f, height * 0, 0);
                vertices[1] = new Vector3(-width * 0.5f, -height * 1, 0);
                vertices[2] = new Vector3(width * 0.5f, -height * 1, 0);
                vertices[3] = new Vector3(width * 0.5f, height * 0, 0);
                break;
            case Adjust.RightTop:
                vertices[0] = new Vector3(-width * 1, height * 0, 0);
                vertices[1] = new Vector3(-width * 1, -height * 1, 0);
                vertices[2] = new Vector3(width * 0, -height * 1, 0);
                vertices[3] = new Vector3(width * 0, height * 0, 0);
                break;
            case Adjust.LeftMiddle:
                vertices[0] = new Vector3(-width * 0, height * 0.5f, 0);
                vertices[1] = new Vector3(-width * 0, -height * 0.5f, 0);
                vertices[2] = new Vector3(width * 1, -height * 0.5f, 0);
                vertices[3] = new Vector3(width * 1, height * 0.5f, 0);
                break;
            case Adjust.CenterMiddle:
                vertices[0] = new Vector3(-width * 0.5f, height * 0.5f, 0);
                vertices[1] = new Vector3(-width * 0.5f, -height * 0.5f, 0);
                vertices[2] = new Vector3(width * 0.5f, -height * 0.5f, 0);
                vertices[3] = new Vector3(width * 0.5f, height * 0.5f, 0);
                break;
            case Adjust.RightMiddle:
                vertices[0] = new Vector3(-width * 1, height * 0.5f, 0);
                vertices[1] = new Vector3(-width * 1, -height * 0.5f, 0);
                vertices[2] = new Vector3(width * 0, -height * 0.5f, 0);
                vertices[3] = new Vector3(width * 0, height * 0.5f, 0);
                break;
            case Adjust.LeftBottom:
                vertices[0] = new Vector3(-width * 0, height * 1, 0);
                vertices[1] = new Vector3(-width * 0, -height * 0, 0);
                vertices[2] = new Vector3(width * 1, -height * 0, 0);
                vertices[3] = new Vector3(width * 1, height * 1, 0);
                break;
            case Adjust.CenterBottom:
                vertices[0] = new Vector3(-width * 0.5f, height * 1, 0);
                vertices[1] = new Vector3(-width * 0.5f, -height * 0, 0);
                vertices[2] = new Vector3(width * 0.5f, -height * 0, 0);
                vertices[3] = new Vector3(width * 0.5f, height * 1, 0);
                break;
            case Adjust.RightBottom:
                vertices[0] = new Vector3(-width * 1, height * 1, 0);
                vertices[1] = new Vector3(-width * 1, -height * 0, 0);
                vertices[2] = new Vector3(width * 0, -height * 0, 0);
                vertices[3] = new Vector3(width * 0, height * 1, 0);
                break;
        }

        // Each uv matches its vertex's corner, so the texture shows upright and unflipped whatever
        // the anchor.
        uvs[0] = new Vector2(0, 1);
        uvs[1] = new Vector2(0, 0);
        uvs[2] = new Vector2(1, 0);
        uvs[3] = new Vector2(1, 1);

        colors[0] = Color.white;
        colors[1] = Color.white;
        colors[2] = Color.white;
        colors[3] = Color.white;

        Mesh mesh = filter().mesh;
        // Triangles are assigned after vertices because Unity checks their indices against the
        // current vertex array.
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.colors = colors;
        mesh.triangles = tri;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
    }

    /// <summary>
    /// Lazily caches the required MeshFilter and, on first access, gives it a new Mesh, so rebuilds
    /// write into a mesh created here rather than one set in the editor.
    /// </summary>
    private MeshFilter filter()
    {
        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
            meshFilter.mesh = new Mesh();
        }
        return meshFilter;
    }

    /// <summary>
    /// Lazily caches the MeshRenderer and, on first access, replaces its material with a new one
    /// that uses the alpha-blended particle shader found by name; any material set in the inspector
    /// is dropped.
    /// </summary>
    private MeshRenderer render()
    {
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.material = new Material(Shader.Find("Mobile/Particles/Alpha Blended"));
        }
        return meshRenderer;
    }
}
