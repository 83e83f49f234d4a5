// Stand-in for UnityEngine.UI: Graphic (colour, on a RectTransform) with Text and Image, and
// Selectable (colours, automatic up/down navigation by position) with Slider (value kept within
// its range, onValueChanged) and Button. Nothing is laid out or drawn: there is no renderer.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f) };
        public bool interactable { get; set; } = true;

        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        // The nearest active, interactable selectable that lies in the direction, favouring ones
        // straight ahead: the score is the distance along the direction over the squared distance.
        Selectable FindSelectable(Vector3 dir)
        {
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0;
            foreach (var s in FindObjectsOfType<Selectable>().Where(s => s != this && s.isActiveAndEnabled && s.interactable))
            {
                var to = s.transform.position - from;
                float along = Vector3.Dot(dir, to);
                if (along <= 0) continue;
                float score = along / to.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
    }

    public class Button : Selectable { }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float m_Value, m_Min, m_Max = 1;
        bool m_WholeNumbers;

        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value); } }
        public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value); } }
        /// <summary>Clamped to minValue..maxValue and rounded with wholeNumbers; a change calls onValueChanged.</summary>
        public float value { get => m_Value; set => Set(value); }

        void Set(float v)
        {
            v = Mathf.Clamp(v, m_Min, m_Max);
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (v == m_Value) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}
