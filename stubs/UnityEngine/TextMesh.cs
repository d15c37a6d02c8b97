// Stands in for the Unity engine: TextMesh, which holds its text and draws nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }
}
