// Stand-in for the game's .NET script host (not the real one): the script base class and its events,
// only the members that src/ calls. Each script ticks on a thread of its own.
using System;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void GraphicsEventHandler(object sender, GraphicsEventArgs e);

    public class KeyEventArgs : EventArgs
    {
        public readonly Keys Key;
        public KeyEventArgs(Keys key) { Key = key; }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public readonly Graphics Graphics;
        public GraphicsEventArgs(Graphics graphics) { Graphics = graphics; }
    }

    /// <summary>Draws on the frame being painted.</summary>
    public class Graphics
    {
        readonly System.Drawing.Graphics frame;
        public Graphics(System.Drawing.Graphics frame) { this.frame = frame; }

        /// <summary>Fills a rectangle centred on (x, y).</summary>
        public void DrawRectangle(float x, float y, float width, float height, System.Drawing.Color color)
        {
            using (var brush = new System.Drawing.SolidBrush(color))
                frame.FillRectangle(brush, x - width / 2, y - height / 2, width, height);
        }
    }

    public class Script
    {
        public int Interval;
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event GraphicsEventHandler PerFrameDrawing;

        public Player Player { get { return Game.Player; } }

        /// <summary>Pauses only the calling script: each script runs its ticks on its own thread.</summary>
        public void Wait(int ms) { Thread.Sleep(ms); }

        public bool Exists(Object obj) { lock (World.Objects) return World.Objects.Contains(obj); }

        internal void Start()
        {
            new Thread(() => { while (true) { Tick?.Invoke(this, EventArgs.Empty); Thread.Sleep(Interval); } }) { IsBackground = true }.Start();
        }

        internal void Key(Keys key, bool down) { (down ? KeyDown : KeyUp)?.Invoke(this, new KeyEventArgs(key)); }

        internal void Draw(Graphics graphics) { PerFrameDrawing?.Invoke(this, new GraphicsEventArgs(graphics)); }
    }
}
