// Stand-in for Unity UI (UnityEngine.UI widgets), written for this project from its callers. Nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public partial class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public partial class MaskableGraphic : Graphic
    {
    }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public partial class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }
}
