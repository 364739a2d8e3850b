// Stands in for TextMesh Pro (TMPro): text components that keep their text and colour, the input
// field with its edit events, and the old TextContainer. src/TMPro holds the package's enums and
// interfaces.
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";

        public void SetText(string format, float arg0) => SetText(format, arg0, 0f);

        /// <summary>Puts the numbers in for {0} and {1}; {0:2} gives two decimals, plain {0} none.</summary>
        public void SetText(string format, float arg0, float arg1)
        {
            text = Regex.Replace(format, @"\{([01])(?::(\d))?\}", m =>
                (m.Groups[1].Value == "0" ? arg0 : arg1).ToString("F" + (m.Groups[2].Success ? m.Groups[2].Value : "0"), CultureInfo.InvariantCulture));
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TextContainer : MonoBehaviour
    {
        public bool hasChanged;
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text = "";
        public UnityEvent<string> onStartEdit = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        /// <summary>For the host: the user starts editing, raising onStartEdit.</summary>
        public void StartEdit()
        {
            onStartEdit.Invoke(text);
        }

        /// <summary>For the host: ends the edit of what was typed into text, raising onEndEdit.</summary>
        public void EndEdit()
        {
            onEndEdit.Invoke(text);
        }
    }
}
