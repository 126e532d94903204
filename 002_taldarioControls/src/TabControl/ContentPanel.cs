using System.Windows.Forms;

namespace taldario.Controls.TabControl
{
    /// <summary>
    /// The panel under a TitlePanel's title that holds its content.
    /// </summary>
    public class ContentPanel : Panel
    {
    }
}
