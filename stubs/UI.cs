// Stand-in for Unity's UI (Image, Slider, Button) and TextMesh Pro's TextMeshProUGUI.
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Slider : Behaviour
    {
        public float value;
    }

    public class Button : Behaviour
    {
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }
}
