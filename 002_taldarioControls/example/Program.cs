using System;
using System.Drawing;
using System.Windows.Forms;
using taldario.Controls.TabControl;
using taldario.Controls.TitlePanel;

namespace taldarioControls.Example
{
    /// <summary>
    /// Example: a form with a TitlePanel that holds three TabButtons, of which one is selected.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            Form form = new Form { Text = "taldarioControls example", ClientSize = new Size(320, 260) };

            TitlePanel titlePanel = new TitlePanel { Text = "Settings", Dock = DockStyle.Fill };

            string[] captions = { "General", "Pages", "Export" };

            // Docked to the top in reverse order, so the first caption stands at the top.
            for (int i = captions.Length - 1; i >= 0; i--)
            {
                TabButton tabButton = new TabButton { Text2 = captions[i], Height = 50, Dock = DockStyle.Top, BackColor = Color.White };

                if (i == 0)
                {
                    tabButton.Image = SystemIcons.Information.ToBitmap();
                    tabButton.Selected = true;
                }

                // The host unselects the other buttons when one is selected.
                tabButton.SelectedChanged += delegate(object sender, EventArgs e)
                {
                    if (!((TabButton)sender).Selected) return;

                    foreach (Control control in titlePanel.ContentPanel.Controls)
                    {
                        if (control != sender) ((TabButton)control).Selected = false;
                    }
                };

                titlePanel.ContentPanel.Controls.Add(tabButton);
            }

            form.Controls.Add(titlePanel);

            Application.Run(form);
        }
    }
}
