using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZEROShared
{
    /// <summary>
    /// The notification window of Zero.Notify: a picture and a text that close by themselves when
    /// Clock ticks, Clock's Interval being the timeout.
    /// </summary>
    public class Alert : Form
    {
        public readonly int SND_ASYNC = 0x0001;

        public Label TextLabel = new Label();
        public Timer Clock = new Timer();
        public PictureBox IconPB = new PictureBox();
        public ImageList Icons = new ImageList();

        [DllImport("winmm.dll")]
        private static extern bool PlaySound(string pszSound, IntPtr hmod, int fdwSound);

        public Alert()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(320, 110);
            Icons.ImageSize = new Size(48, 48);
            // Blank placeholders in the order of Zero.PictureIndex.
            foreach (var key in new[] { "ok", "error", "warning", "help", "newversion", "user" })
            {
                Icons.Images.Add(key, new Bitmap(48, 48));
            }
            IconPB.SetBounds(8, 8, 48, 48);
            TextLabel.SetBounds(64, 8, 240, 64);
            Controls.Add(IconPB);
            Controls.Add(TextLabel);
            Shown += (sender, e) => Clock.Start();
            Clock.Tick += (sender, e) => Close();
        }

        public bool Play(string file, int flags)
        {
            return PlaySound(file, IntPtr.Zero, flags);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Clock.Dispose();
                Icons.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
