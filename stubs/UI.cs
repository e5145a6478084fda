// Stand-in for Unity's UI: texts, images, outlines and canvas groups keep what the game sets; nothing is drawn.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Outline : Behaviour { }
}

namespace UnityEngine
{
    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}
