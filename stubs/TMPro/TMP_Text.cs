// Stand-in for TextMesh Pro's text components: TMP_Text keeps the text and colour the code sets and
// reads back (there is no renderer, so nothing is laid out or drawn); TextMeshPro is the 3D text,
// TextMeshProUGUI the UI text. TMP_Text derives from UnityEngine.UI's graphic in TextMesh Pro; here
// it is a plain MonoBehaviour, as the callers only use these members.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_Text = "";
        [SerializeField] Color m_Color = Color.white;

        public string text { get => m_Text; set => m_Text = value ?? ""; }
        public Color color { get => m_Color; set => m_Color = value; }
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshPro : TMP_Text { }

    public class TextMeshProUGUI : TMP_Text { }
}
