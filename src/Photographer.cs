/*
 * Holds the photo mode's shared state in static fields, fills it from numpad input, and draws the
 * viewfinder overlay. Finder reads this state on every loop pass and resets it. NumPad1 starts a
 * session when the character is neither airborne nor dead. During a session, keys 8, 2, 6, 4, 7
 * and 9 act as held flags, 5 requests the shutter and 0 cancels. A translucent crosshair with edge
 * marks is drawn each frame while FinderView is set.
 */
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Native;

namespace PhotographerCS
{
    public class Photographer : Script
    {
        /// <summary>
        /// Set by NumPad1 and cleared by NumPad0 or by Finder when a session ends; Finder polls it
        /// to start and to cancel.
        /// </summary>
        public static bool finding = false;
        /// <summary>
        /// Set by NumPad5 to end Finder's aiming loop; Finder clears it after saving.
        /// </summary>
        public static bool shutter = false;
        /// <summary>
        /// Aim offset in the character's local frame. These initial values are replaced by NumPad1
        /// before any session uses them.
        /// </summary>
        public static float LookAtX = 30f;
        public static float LookAtY = 0f;
        public static float LookAtZ = 0f;
        /// <summary>
        /// Held-key flags: true from key down to key up, read by Finder on every 5 ms pass.
        /// </summary>
        public static bool Key8Pressed = false;
        public static bool Key2Pressed = false;
        public static bool Key6Pressed = false;
        public static bool Key4Pressed = false;
        public static bool Key7Pressed = false;
        public static bool Key9Pressed = false;
        /// <summary>
        /// While true, the per-frame handler draws the overlay.
        /// </summary>
        public static bool FinderView = false;

        public Photographer()
        {
            Interval = 1000;
            KeyDown += new GTA.KeyEventHandler(Photographer_KeyDown);
            KeyUp += new GTA.KeyEventHandler(Photographer_KeyUp);
            PerFrameDrawing += new GraphicsEventHandler(CameraScope_PerFrameDrawing);
        }

        private void Photographer_KeyDown(object sender, GTA.KeyEventArgs e)
        {
            if (e.Key == Keys.NumPad1)
            {
                if (!Player.Character.isInAir && !Player.Character.isDead)
                {
                    // The reset happens only when no session is running, so NumPad1 during a
                    // session does not recentre the aim.
                    if (!finding)
                    {
                        LookAtX = 0f;
                        LookAtY = 10f;
                        LookAtZ = 0.55f;
                        Key8Pressed = false;
                        Key2Pressed = false;
                        Key6Pressed = false;
                        Key4Pressed = false;
                        Key7Pressed = false;
                        Key9Pressed = false;
                        finding = true;
                    }
                }
            }
            // Aiming and shutter keys are ignored unless a session is running.
            if (finding)
            {
                if (e.Key == Keys.NumPad8)
                {
                    Key8Pressed = true;
                }
                if (e.Key == Keys.NumPad2)
                {
                    Key2Pressed = true;
                }
                if (e.Key == Keys.NumPad6)
                {
                    Key6Pressed = true;
                }
                if (e.Key == Keys.NumPad4)
                {
                    Key4Pressed = true;
                }
                if (e.Key == Keys.NumPad7)
                {
                    Key7Pressed = true;
                }
                if (e.Key == Keys.NumPad9)
                {
                    Key9Pressed = true;
                }
                if (e.Key == Keys.NumPad5)
                {
                    if (finding)
                    {
                        // Hides the overlay at once; Finder's loop then sees shutter and leaves.
                        FinderView = false;
                        shutter = true;
                    }
                }
                if (e.Key == Keys.NumPad0)
                {
                    finding = false;
                }
            }
        }
        private void Photographer_KeyUp(object sender, GTA.KeyEventArgs e)
        {
            // Releases are only recorded during a session. A flag still set after a cancel is
            // cleared by NumPad1 at the next start.
            if (finding)
            {
                if (e.Key == Keys.NumPad8)
                {
                    Key8Pressed = false;
                }
                if (e.Key == Keys.NumPad2)
                {
                    Key2Pressed = false;
                }
                if (e.Key == Keys.NumPad6)
                {
                    Key6Pressed = false;
                }
                if (e.Key == Keys.NumPad4)
                {
                    Key4Pressed = false;
                }
                if (e.Key == Keys.NumPad7)
                {
                    Key7Pressed = false;
                }
                if (e.Key == Keys.NumPad9)
                {
                    Key9Pressed = false;
                }
            }
        }

        /// <summary>
        /// Sizes scale with the screen. On a 1920x1080 screen, for example, the centre bars are 54
        /// px long at (960, 540), the side marks 108 px long at x = 320 and 1600, and the top and
        /// bottom marks at y = 180 and 900. An alpha of 100 out of 255 keeps them translucent.
        /// </summary>
        private void CameraScope_PerFrameDrawing(object sender, GraphicsEventArgs e)
        {
            if (FinderView)
            {
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2, 2, Screen.PrimaryScreen.Bounds.Height / 20, Color.FromArgb(100, Color.White));
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2, Screen.PrimaryScreen.Bounds.Height / 20, 2, Color.FromArgb(100, Color.White));
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 6, Screen.PrimaryScreen.Bounds.Height / 2, Screen.PrimaryScreen.Bounds.Height / 10, 2, Color.FromArgb(100, Color.White));
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 6 * 5, Screen.PrimaryScreen.Bounds.Height / 2, Screen.PrimaryScreen.Bounds.Height / 10, 2,Color.FromArgb(100, Color.White));
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 6, 2, Screen.PrimaryScreen.Bounds.Height / 10, Color.FromArgb(100, Color.White));
                e.Graphics.DrawRectangle(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 6 * 5, 2, Screen.PrimaryScreen.Bounds.Height / 10, Color.FromArgb(100, Color.White));
            }
        }
    }
}
