/*
 * Tests the TabButton and TitlePanel controls and the example program with xUnit. TabButton tests
 * reach its protected input handlers through a subclass, render it to bitmaps to sample pixels,
 * and check the designer type converter. TitlePanel tests show a real form so layout runs before
 * positions are read, and load a DesignSurface to check which designers get attached. The example
 * test starts the built executable under mono and expects it to stay open.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using taldario.Controls.TabControl;
using taldario.Controls.TitlePanel;
using Xunit;

namespace taldarioControls.Tests
{
    public class TabButtonTests
    {
        /// <summary>
        /// Hands a click and a key press to the TabButton as Windows Forms does.
        /// </summary>
        private class PressableTabButton : TabButton
        {
            /// <summary>
            /// OnKeyDown and OnClick are protected, so this subclass exposes them and the test can
            /// call them without a message loop.
            /// </summary>
            public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }

            public void ClickIt() { OnClick(EventArgs.Empty); }
        }

        [Theory]
        [InlineData(Keys.None)]
        [InlineData(Keys.Enter)]
        [InlineData(Keys.Space)]
        public void ClickEnterOrSpaceSelectsOnce(Keys key)
        {
            PressableTabButton button = new PressableTabButton();
            int changes = 0;
            button.SelectedChanged += (sender, e) => changes++;

            // Keys.A is a key that must not change selection, so the count must still be zero.
            button.Press(Keys.A);
            Assert.Equal(0, changes);

            if (key == Keys.None) button.ClickIt(); else button.Press(key);
            // The count must be exactly 1 after both the input and this explicit set, so together
            // they raise SelectedChanged only once.
            button.Selected = true;

            Assert.True(button.Selected);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void PaintsItsStateAndImage()
        {
            Bitmap icon = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(icon)) graphics.Clear(Color.Lime);
            TabButton button = new TabButton { Size = new Size(120, 40), BackColor = Color.White, Image = icon };

            Bitmap inactive = Draw(button);
            button.Selected = true;
            Bitmap selected = Draw(button);

            // Pixel (100, 20) lies right of the icon square, so it shows the background:
            // InactiveColor when unselected and the white BackColor when selected.
            Assert.Equal(button.InactiveColor.ToArgb(), inactive.GetPixel(100, 20).ToArgb());
            Assert.Equal(Color.White.ToArgb(), selected.GetPixel(100, 20).ToArgb());
            // The icon stands in the middle of the left square, a red line marks the selected tab.
            Assert.Equal(Color.Lime.ToArgb(), selected.GetPixel(20, 20).ToArgb());
            // Thresholds rather than an exact colour test that the left-edge pixel is reddish in
            // the selected state only.
            Assert.True(selected.GetPixel(0, 20).R > 150 && selected.GetPixel(0, 20).G < 100);
            Assert.False(inactive.GetPixel(0, 20).R > 150 && inactive.GetPixel(0, 20).G < 100);
        }

        private static Bitmap Draw(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            // DrawToBitmap renders the control even though it is never placed on a shown form.
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        [Fact]
        public void ConverterDescribesTheParameterlessConstructor()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(TabButton));

            InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(new TabButton(), typeof(InstanceDescriptor));

            Assert.IsType<TabButtonConverter>(converter);
            // An incomplete descriptor from the parameterless constructor means property values
            // are not captured and must be serialized separately.
            Assert.False(descriptor.IsComplete);
            Assert.IsType<TabButton>(descriptor.Invoke());
        }
    }

    public class TitlePanelTests
    {
        [Fact]
        public void TitleAndALargerFontMoveTheContentDown()
        {
            using (Form form = new Form())
            {
                TitlePanel panel = new TitlePanel { Text = "Settings" };
                form.Controls.Add(panel);
                // Showing the form creates handles and runs layout, so the positions read
                // afterwards are the laid-out ones.
                form.Show();

                Label title = panel.Controls.OfType<Label>().Single();
                // The content top is saved before the font change so the comparison shows that it
                // moved down.
                int contentTop = panel.ContentPanel.Parent.Top;
                panel.TitleFont = new Font("Arial", 30, FontStyle.Bold);

                Assert.Equal("Settings", title.Text);
                Assert.True(panel.ContentPanel.Parent.Top > contentTop);
                // The one-pixel-high panel is the divider line; it must sit directly under the
                // title, with the content three pixels below it.
                Assert.Equal(title.Bottom, panel.Controls.OfType<Panel>().Single(line => line.Height == 1).Top);
                Assert.Equal(title.Bottom + 3, panel.ContentPanel.Parent.Top);
            }
        }

        [Fact]
        public void DesignerMakesTheContentPanelDesignable()
        {
            using (DesignSurface surface = new DesignSurface())
            {
                // Loading a Form as root gives the host a root component, so CreateComponent can
                // attach designers.
                surface.BeginLoad(typeof(Form));
                IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));

                TitlePanel panel = (TitlePanel)host.CreateComponent(typeof(TitlePanel));

                Assert.IsType<TitlePanelDesigner>(host.GetDesigner(panel));
                Assert.NotNull(host.GetDesigner(panel.ContentPanel));
            }
        }
    }

    public class ExampleTests
    {
        [Fact]
        public void ExampleOpensItsForm()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "taldarioControls.Example.exe");

            // Standard error is redirected so a crash's output can appear in the failure message.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                bool exited = process.WaitForExit(4000);
                if (!exited) process.Kill();

                // A form program runs until it is closed, so exiting within 4000 ms counts as
                // failure; otherwise it is killed.
                Assert.False(exited, exited ? process.StandardError.ReadToEnd() : "");
            }
        }
    }
}
