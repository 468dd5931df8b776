// Part of a stand-in for the Unity engine (UnityEngine): Camera, Canvas, CanvasGroup, Renderer and
// SpriteRenderer as plain state. Nothing is drawn.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_OrthographicSize = 5f;

        /// <summary>The first active Camera in the scene; when there is none, a "Main Camera"
        /// object is made on demand (the scenes' camera holds no data the scripts read).</summary>
        public static Camera main
        {
            get
            {
                Camera c = Object.FindObjectOfType<Camera>();
                if (c != null) return c;
                var go = new GameObject("Main Camera");
                go.tag = "MainCamera";
                return go.AddComponent<Camera>();
            }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;
        bool m_Interactable = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }
}
