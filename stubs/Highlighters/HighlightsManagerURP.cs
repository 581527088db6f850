// Stand-in for Highlighters (URP): where the highlights manager draws (plain: keeps what is set).
namespace Highlighters_URP
{
    public partial class HighlightsManagerURP
    {
        public RenderEvent renderEvent { get; set; }
    }
}
