// Stand-in for UnityEngine's built-in components: camera, screen, 2D physics point test,
// renderers, animator, canvas, and the plain assets (Sprite, Texture2D).
using System.Linq;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 8;
        public static Camera main => GameObject.all.Where(g => g != null && g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        float UnitsPerPixel => orthographicSize * 2 / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) =>
            new Vector3(transform.position.x + (p.x - Screen.width / 2f) * UnitsPerPixel,
                transform.position.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z + transform.position.z);

        public Vector3 WorldToScreenPoint(Vector3 p) =>
            new Vector3((p.x - transform.position.x) / UnitsPerPixel + Screen.width / 2f,
                (p.y - transform.position.y) / UnitsPerPixel + Screen.height / 2f, p.z - transform.position.z);
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset;

        internal override bool OverlapPoint(Vector2 point)
        {
            var scale = transform.lossyScale;
            var center = transform.position + Vector3.Scale(offset, scale);
            return System.Math.Abs(point.x - center.x) <= System.Math.Abs(size.x * scale.x) / 2 &&
                   System.Math.Abs(point.y - center.y) <= System.Math.Abs(size.y * scale.y) / 2;
        }
    }

    public class Collision { }
    public class Collision2D { }
    public class Collider : Component { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>A point test: the latest-created enabled collider on an active object under the origin.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) =>
            new RaycastHit2D { collider = RaycastAll(origin, direction).Select(h => h.collider).FirstOrDefault() };

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) =>
            GameObject.all.Where(g => g != null && g.activeInHierarchy).Reverse()
                .SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled && c.OverlapPoint(origin))
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
    }

    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        public void SetBool(string name, bool value) { }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class AssetBundle : Object { }

    public struct Hash128 { }
}
