using UnityEngine;

/// <summary>
/// Builds the plain meshes of the level by hand (the unit box the buildings and pillars are cloned
/// from, the quadrilateral of a ray of light) and sets their materials and texture tiling.
/// </summary>
public static class gl_mesh
{
    // The six faces of the unit box: the outward normal of each face and the direction that is
    // "up" on its texture. Front (-z, towards the camera), back, left, right, top, bottom.
    static readonly Vector3[] m_box_face_normals = { Vector3.back, Vector3.forward, Vector3.left, Vector3.right, Vector3.up, Vector3.down };
    static readonly Vector3[] m_box_face_ups = { Vector3.up, Vector3.up, Vector3.up, Vector3.up, Vector3.forward, Vector3.back };

    /// <summary>
    /// A 1 x 1 x 1 box centred on its pivot, like Unity's cube: the callers scale it to a size and
    /// then move it by -bounds.min so its lower corner lands where they want it, and the pillar
    /// scale assumes it is as wide as it is tall. Each face has its own 4 vertices with uv 0..1, so
    /// a mainTextureScale of (width / tile, height / tile) repeats the texture once a tile.
    /// </summary>
    public static GameObject create_unit_box(string name, Material material)
    {
        Vector3[] vertices = new Vector3[6 * 4];
        Vector2[] uv = new Vector2[6 * 4];
        int[] triangles = new int[6 * 6];

        for (int face = 0; face < 6; face++)
        {
            Vector3 normal = m_box_face_normals[face];
            Vector3 up = m_box_face_ups[face];
            // Seen from outside the face (looking along -normal), right is up x forward.
            Vector3 right = Vector3.Cross(up, -normal);
            Vector3 centre = normal * 0.5f;

            int v = face * 4;
            vertices[v + 0] = centre - right * 0.5f - up * 0.5f;   // bottom-left
            vertices[v + 1] = centre - right * 0.5f + up * 0.5f;   // top-left
            vertices[v + 2] = centre + right * 0.5f + up * 0.5f;   // top-right
            vertices[v + 3] = centre + right * 0.5f - up * 0.5f;   // bottom-right
            uv[v + 0] = new Vector2(0, 0);
            uv[v + 1] = new Vector2(0, 1);
            uv[v + 2] = new Vector2(1, 1);
            uv[v + 3] = new Vector2(1, 0);

            // clockwise seen from outside, as Unity draws front faces
            int t = face * 6;
            triangles[t + 0] = v + 0;
            triangles[t + 1] = v + 1;
            triangles[t + 2] = v + 2;
            triangles[t + 3] = v + 0;
            triangles[t + 4] = v + 2;
            triangles[t + 5] = v + 3;
        }

        return create_mesh_gameObject(name, material, vertices, uv, triangles);
    }

    /// <summary>
    /// A flat four-cornered shape from its corners in world space, in the order bottom-left,
    /// top-left, top-right, bottom-right as seen from the front. The object stays at the origin, so
    /// the caller can later move the corners by setting the mesh vertices again.
    /// </summary>
    public static GameObject create_quadrilateral(string name, Material material, Vector3[] vertices)
    {
        Vector2[] uv = { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
        int[] triangles = { 0, 1, 2, 0, 2, 3 };
        return create_mesh_gameObject(name, material, vertices, uv, triangles);
    }

    /// <summary>
    /// Sets the texture tiling of the object's own material, e.g. (0.5, 0.5) shows half a texture
    /// tile on a face. The renderer's material is the object's own instance, so clones of the same
    /// master can tile differently.
    /// </summary>
    public static void set_gameObject_mainTextureScale(GameObject gobj, float x_scale, float y_scale)
    {
        if (gobj == null) return;

        Renderer renderer = gobj.GetComponent<Renderer>();
        if (renderer == null || renderer.material == null) return;

        renderer.material.mainTextureScale = new Vector2(x_scale, y_scale);
    }

    /// <summary>
    /// Gives the object and every object below it the material. only_names_containing (null: every
    /// name) picks the objects that change; an object below the first whose name contains
    /// skip_names_containing keeps its own material, and so does everything under it. When
    /// width_for_one_texture_tile is above zero each changed object is tiled from its world size,
    /// one texture repeat every width_for_one_texture_tile, as the buildings and pillars are tiled
    /// when they are made.
    /// </summary>
    public static void set_material_recursive(GameObject gobj, Material material, string only_names_containing, string skip_names_containing, float width_for_one_texture_tile)
    {
        if (gobj == null || material == null) return;

        if (string.IsNullOrEmpty(only_names_containing) || gobj.name.Contains(only_names_containing))
        {
            Renderer renderer = gobj.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.material = material;
                if (width_for_one_texture_tile > 0)
                {
                    Vector3 size = renderer.bounds.size;
                    renderer.material.mainTextureScale = new Vector2(size.x / width_for_one_texture_tile, size.y / width_for_one_texture_tile);
                }
            }
        }

        foreach (Transform child in gobj.transform)
        {
            if (!string.IsNullOrEmpty(skip_names_containing) && child.name.Contains(skip_names_containing))
                continue;

            set_material_recursive(child.gameObject, material, only_names_containing, skip_names_containing, width_for_one_texture_tile);
        }
    }

    private static GameObject create_mesh_gameObject(string name, Material material, Vector3[] vertices, Vector2[] uv, int[] triangles)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        // vertices first: Unity checks the triangle indices against them
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        GameObject gobj = new GameObject(name);
        gobj.AddComponent<MeshFilter>().mesh = mesh;
        MeshRenderer renderer = gobj.AddComponent<MeshRenderer>();
        renderer.material = material;
        return gobj;
    }
}
