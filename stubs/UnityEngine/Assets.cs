// Part of a stand-in for the Unity engine (UnityEngine): the asset types the scripts hold in
// serialized fields. They carry a name (and TextAsset its text); a blank one is missing art.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }

    public sealed class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset() : this("") { }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
        }

        public string text
        {
            get { return m_Text; }
        }
    }

    public sealed class AnimationClip : Object
    {
        float m_Length;

        public float length
        {
            get { return m_Length; }
            internal set { m_Length = value; }
        }
    }
}
