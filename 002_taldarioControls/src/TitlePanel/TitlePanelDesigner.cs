using System.ComponentModel;
using System.Windows.Forms.Design;

namespace taldario.Controls.TitlePanel
{
    /// <summary>
    /// Makes a TitlePanel's ContentPanel designable, so controls can be dropped into it at design
    /// time.
    /// </summary>
    public class TitlePanelDesigner : ParentControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            EnableDesignMode(((TitlePanel)component).ContentPanel, "ContentPanel");
        }
    }
}
