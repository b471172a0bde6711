// Stand-in for the game (not the real one): a borderless window over the primary screen that loads
// scripts/*.net.dll from the current folder, starts each Script in them, hands them its keys and
// paints a plain view of the world's state every frame, then lets the scripts draw on it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA;

namespace ScriptHost
{
    public class GameWindow : Form
    {
        public static readonly List<Script> Scripts = new List<Script>();

        [STAThread]
        static void Main()
        {
            LoadScripts();
            Application.Run(new GameWindow());
        }

        GameWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            DoubleBuffered = true;
            var frames = new Timer { Interval = 30 };
            frames.Tick += (sender, e) => Invalidate();
            frames.Start();
        }

        public static void LoadScripts()
        {
            foreach (string file in Directory.GetFiles("scripts", "*.net.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
                {
                    var script = (Script)Activator.CreateInstance(type);
                    Scripts.Add(script);
                    script.Start();
                }
        }

        public static void Key(Keys key, bool down)
        {
            foreach (Script script in Scripts) script.Key(key, down);
        }

        /// <summary>
        /// Paints only a black frame with the world's state as plain text in place of a rendered
        /// scene, and skips even that text while faded out. Scripts' PerFrameDrawing handlers run
        /// on every frame, whether faded out or not.
        /// </summary>
        public static void DrawFrame(System.Drawing.Graphics frame)
        {
            frame.Clear(Color.Black);
            if (!Game.FadedOut)
            {
                Ped ped = Game.Player.Character;
                Camera camera = Camera.Active;
                var lines = new List<string>
                {
                    camera == null ? "Camera: game view" : "Camera at " + camera.Position + " looking at " + camera.Target + ", FOV " + camera.FOV,
                    "Radar " + (Game.RadarShown ? "shown" : "hidden") + ", HUD " + (Game.HudShown ? "shown" : "hidden"),
                    "Character at " + ped.Position + ", heading " + ped.Heading + (ped.Visible ? ", visible" : ", hidden")
                        + (Game.Player.CanControlCharacter ? ", under control" : ", no control") + (ped.isInVehicle() ? ", in a vehicle" : ", on foot"),
                    "Animation: " + (ped.Animation.Playing ?? "none"),
                };
                lock (World.Objects)
                    lines.AddRange(World.Objects.Select(o => "Prop " + o.Model + (o.AttachedTo == null ? " at " + o.Position : " in the " + o.AttachedBone)));
                if (DateTime.Now < Game.TextUntil) lines.Add(Game.Text);
                frame.DrawString(string.Join("\n", lines), SystemFonts.DefaultFont, Brushes.White, 10, 10);
            }
            var graphics = new GTA.Graphics(frame);
            foreach (Script script in Scripts) script.Draw(graphics);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e) { Key(e.KeyCode, true); }
        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e) { Key(e.KeyCode, false); }
        protected override void OnPaint(PaintEventArgs e) { DrawFrame(e.Graphics); }
    }
}
