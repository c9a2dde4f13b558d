// Stand-in for TextMeshPro's text components (TMPro): a UI graphic holding its text.
using UnityEngine.UI;

namespace TMPro;

public abstract class TMP_Text : MaskableGraphic
{
    string _text = "";
    public string text { get => _text; set => _text = value ?? ""; }
}

public class TextMeshProUGUI : TMP_Text { }
