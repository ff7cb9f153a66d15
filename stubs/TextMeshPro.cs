// Stand-in for TextMeshPro: a text component with a colour.
namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Color color;
        public string text;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
