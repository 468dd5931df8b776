// Part of a stand-in for the Unity engine (UnityEngine.UI): the UI components the scripts use, as
// plain state with no drawing, layout or input. The host presses a Button by invoking its onClick
// and ends an edit by invoking InputField.onEndEdit.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = Color.white;
        bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Text : Graphic
    {
        string m_Text = "";
        TextAnchor m_Alignment;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }

    public class Image : Graphic
    {
        Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        Image m_Image;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        /// <summary>The target graphic as an Image; by default the Image on the same object, as a
        /// Button made in the editor has.</summary>
        public Image image
        {
            get { return m_Image != null ? m_Image : GetComponent<Image>(); }
            set { m_Image = value; }
        }

        /// <summary>False when the component or any CanvasGroup above it is not interactable.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                // Every enabled group up to the root is checked. Unity stops climbing at a group
                // that has ignoreParentGroups set.
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public enum ContentType
        {
            EmailAddress = 6,
        }

        string m_Text = "";
        ContentType m_ContentType;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Setting a different text sends onValueChanged, as Unity does.</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                m_OnValueChanged.Invoke(v);
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }
    }

    public class Slider : Selectable
    {
        RectTransform m_FillRect;
        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;

        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; m_Value = Clamp(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; m_Value = Clamp(m_Value); }
        }

        /// <summary>Kept between minValue and maxValue, as Unity does.</summary>
        public float value
        {
            get { return m_Value; }
            // No onValueChanged event is sent, unlike Unity's Slider, which sends one whenever the
            // clamped value changes.
            set { m_Value = Clamp(value); }
        }

        float Clamp(float v)
        {
            float lo = m_MinValue < m_MaxValue ? m_MinValue : m_MaxValue;
            float hi = m_MinValue < m_MaxValue ? m_MaxValue : m_MinValue;
            return v < lo ? lo : (v > hi ? hi : v);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        float m_VerticalNormalizedPosition = 1f;

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            // The number is only stored. Unity's ScrollRect also moves its content to that
            // position.
            set { m_VerticalNormalizedPosition = value; }
        }
    }

    public class GridLayoutGroup : UIBehaviour
    {
        Vector2 m_CellSize = new Vector2(100f, 100f);

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        bool m_IgnoreLayout;

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }
}
