// Stand-in for TextMeshPro (TMPro): a text component holds its string and colour; nothing is drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : Behaviour
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
