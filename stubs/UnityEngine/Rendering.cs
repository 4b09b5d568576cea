// Stand-in for the Unity engine's camera, meshes and materials. Nothing is drawn: the camera
// converts between world and viewport, meshes and materials keep what the game sets on them.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Camera maps between world and viewport through its rotation and a view 2 × orthographicSize
    /// high and aspect times as wide; the other classes keep what is set on them.
    /// </summary>
    public enum TransparencySortMode { Default, Orthographic }

    /// <summary>An orthographic camera.</summary>
    public class Camera : Component {
        public float orthographicSize = 5;
        public float aspect = 16f / 9;
        public TransparencySortMode transparencySortMode;

        /// <summary>x and y 0 to 1 across the view, z the distance along forward.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position) {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(local.x / (2 * orthographicSize * aspect) + 0.5f, local.y / (2 * orthographicSize) + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) {
            var local = new Vector3((position.x - 0.5f) * 2 * orthographicSize * aspect, (position.y - 0.5f) * 2 * orthographicSize, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Bounds bounds;

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// Every channel writes uv, unlike Unity, which fills the UV set that the channel names.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { uv = uvs.ToArray(); }
        /// <summary>
        /// submesh is ignored; Unity replaces only that submesh's triangles.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) { triangles = inTriangles; }
        /// <summary>Nothing is lit, so there are no normals to compute.</summary>
        public void RecalculateNormals() { }

        public void RecalculateBounds() {
            if (vertices.Length == 0)
                return;
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices) {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            bounds = new Bounds { center = (min + max) / 2, extents = (max - min) / 2 };
        }
    }

    public class Texture2D : Object {
        public int width, height;

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object {
        public Color color = Color.white;
        readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        public Material() { }

        public Material(Material source) {
            color = source.color;
            textures = new Dictionary<string, Texture2D>(source.textures);
        }

        public void SetTexture(string propertyName, Texture2D texture) { textures[propertyName] = texture; }
        public Texture2D GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out var t) ? t : null; }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component {
        public Material sharedMaterial = new Material();
        bool ownMaterial;

        /// <summary>The first read makes this renderer its own copy.</summary>
        public Material material {
            get {
                if (!ownMaterial) {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
        }
    }
}
