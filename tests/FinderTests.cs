/*
 * Drives the Photographer and Finder scripts through the stub host, using the same GameWindow.Key
 * and GameWindow.DrawFrame calls the window makes. All tests share one static world, character and
 * set of script tick threads, so the constructor resets the character and Dispose cancels aiming.
 * Scripts react on their own threads, so checks poll with WaitFor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;
using ScriptHost;
using Xunit;

namespace PhotographerCS.Tests
{
    /// <summary>
    /// Drives Photographer and Finder as the game stand-in runs them: loaded from scripts/ in this folder, handed keys
    /// and drawn through the same calls as its window. Finder's sequence takes seconds, so each step waits on a condition.
    /// </summary>
    public class FinderTests : IDisposable
    {
        /// <summary>
        /// Always the same Ped, since Game.Player and its Character are readonly in the stub.
        /// </summary>
        static readonly Ped Character = Game.Player.Character;

        static FinderTests()
        {
            // LoadScripts searches the relative folder scripts, so this must come first.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Runs once per class, because every LoadScripts call adds and starts another copy of
            // each script.
            GameWindow.LoadScripts();
        }

        /// <summary>
        /// Runs before each test and clears the heading, fall, death and vehicle state left by
        /// earlier tests.
        /// </summary>
        public FinderTests()
        {
            Character.Heading = 0;
            Character.isInAir = Character.isDead = false;
            Character.CurrentVehicle = null;
        }

        public void Dispose()
        {
            // Pressed even if nothing is aimed: the wait then ends at once, or else gives the
            // script time to put the camera and prop away.
            Press(Keys.NumPad0);
            WaitFor(() => Camera.Active == null && World.Objects.Count == 0);
        }

        static bool Finding
        {
            // Single throws unless exactly one Photographer was loaded, and GetValue(null) only
            // reads a static field.
            get { return (bool)GameWindow.Scripts.Single(s => s.GetType().Name == "Photographer").GetType().GetField("finding").GetValue(null); }
        }

        static void Press(Keys key)
        {
            GameWindow.Key(key, true);
            GameWindow.Key(key, false);
        }

        static void Hold(Func<bool> until, params Keys[] keys)
        {
            // Keys stay down until the condition holds, so the result lands just past the
            // threshold rather than at a fixed amount.
            foreach (Keys key in keys) GameWindow.Key(key, true);
            WaitFor(until);
            foreach (Keys key in keys) GameWindow.Key(key, false);
        }

        static void WaitFor(Func<bool> condition)
        {
            // Rechecks every 10 ms and fails with "timed out" after 15 seconds.
            DateTime limit = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.Now < limit, "timed out");
                Thread.Sleep(10);
            }
        }

        static Camera Raise()
        {
            Press(Keys.NumPad1);
            // Also waits for the hidden character, so callers see a finished raise rather than
            // just the camera switch.
            WaitFor(() => Camera.Active != null && !Character.Visible);
            return Camera.Active;
        }

        static bool GuideDrawn()
        {
            Size screen = Screen.PrimaryScreen.Bounds.Size;
            using (var frame = new Bitmap(screen.Width, screen.Height))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(frame)) GameWindow.DrawFrame(graphics);
                // The frame is cleared to black and the stub's text sits at the top-left, so red
                // at the centre means something was drawn there.
                return frame.GetPixel(screen.Width / 2, screen.Height / 2).R > 0;
            }
        }

        static void AssertRestored(Camera camera)
        {
            Assert.Null(Camera.Active);
            Assert.Equal(70, camera.FOV);
            Assert.True(Game.RadarShown && Game.HudShown && Game.Player.CanControlCharacter && Character.Visible && !Game.FadedOut);
        }

        [Fact]
        public void LoadingTheScriptsFolderStartsBothScripts()
        {
            // Sorting removes any dependence on load order, and the exact array rules out a third
            // script.
            Assert.Equal(new[] { "Finder", "Photographer" }, GameWindow.Scripts.Select(s => s.GetType().Name).OrderBy(n => n));
        }

        [Fact]
        public void NumPad1RaisesTheCamera()
        {
            Camera camera = Raise();
            // The position is never set and the heading is 0, where GetOffsetPosition returns the
            // offset unchanged. Offsets relative to the character therefore appear as world
            // points.
            Assert.Equal(new Vector3(0, 0.1f, 0.55f), camera.Position);
            Assert.Equal(new Vector3(0, 10, 0.55f), camera.Target);
            Assert.False(Game.RadarShown || Game.HudShown || Game.Player.CanControlCharacter);
            GTA.Object prop = World.Objects.Single();
            Assert.Same(Character, prop.AttachedTo);
            Assert.Equal(Bone.RightHand, prop.AttachedBone);
        }

        [Fact]
        public void NumPad8And2TiltAndNumPad6And4SweepTheView()
        {
            Camera camera = Raise();
            Hold(() => camera.Target.Z > 2, Keys.NumPad8);
            Hold(() => camera.Target.Z < 0, Keys.NumPad2);
            Hold(() => camera.Target.X < -2, Keys.NumPad4);
            Hold(() => camera.Target.X > 2, Keys.NumPad6);
            // For example, with X at 2.1, Y must lie between 7.4 and 8.4.
            Assert.InRange(camera.Target.X + camera.Target.Y, 9.5, 10.5);
            Hold(() => camera.Target.X < -2, Keys.NumPad4);
            Assert.InRange(camera.Target.Y - camera.Target.X, 9.5, 10.5);
        }

        [Fact]
        public void NumPad9NarrowsAndNumPad7WidensTheView()
        {
            Camera camera = Raise();
            Hold(() => camera.FOV < 60, Keys.NumPad9);
            Hold(() => camera.FOV > 65, Keys.NumPad7);
        }

        [Fact]
        public void TheGuideIsDrawnOnlyWhileAiming()
        {
            Assert.False(GuideDrawn());
            Raise();
            WaitFor(GuideDrawn);
            Press(Keys.NumPad0);
            WaitFor(() => Camera.Active == null);
            Assert.False(GuideDrawn());
        }

        [Fact]
        public void NumPad5SavesTheScreenAsAJpegAndRestores()
        {
            Directory.CreateDirectory("scripts/Photo");
            string[] before = Directory.GetFiles("scripts/Photo");
            Camera camera = Raise();
            // Both view and zoom are changed, so AssertRestored proves both were undone.
            Hold(() => camera.Target.X > 2, Keys.NumPad6, Keys.NumPad9);
            Press(Keys.NumPad5);
            WaitFor(() => World.Objects.Count == 0);
            // Comparing with the earlier listing isolates the new file, so older photos don't
            // matter.
            string photo = Directory.GetFiles("scripts/Photo").Except(before).Single();
            Assert.Equal(".jpg", Path.GetExtension(photo));
            Assert.InRange(DateTime.ParseExact(Path.GetFileNameWithoutExtension(photo), "yyMMddHHmmss", null), DateTime.Now.AddMinutes(-1), DateTime.Now);
            using (Image image = Image.FromFile(photo))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(Screen.PrimaryScreen.Bounds.Size, image.Size);
            }
            AssertRestored(camera);
            // For example, a target ending at X 2.5 requires a heading of −22.5, to 3 decimals.
            Assert.Equal(-camera.Target.X * 9, Character.Heading, 3);
        }

        [Fact]
        public void NumPad0CancelsAndRestoresWithoutAPhoto()
        {
            Directory.CreateDirectory("scripts/Photo");
            int photos = Directory.GetFiles("scripts/Photo").Length;
            Camera camera = Raise();
            Hold(() => camera.FOV < 60, Keys.NumPad9);
            Press(Keys.NumPad0);
            WaitFor(() => World.Objects.Count == 0);
            AssertRestored(camera);
            Assert.Equal(photos, Directory.GetFiles("scripts/Photo").Length);
        }

        [Fact]
        public void NumPad1IsIgnoredWhileFallingOrDead()
        {
            Character.isInAir = true;
            Press(Keys.NumPad1);
            // Read straight after the press with no wait.
            Assert.False(Finding);
            Character.isInAir = false;
            Character.isDead = true;
            Press(Keys.NumPad1);
            Assert.False(Finding);
        }

        [Fact]
        public void RaisingFromAVehicleSlowsAndLeavesItFirst()
        {
            var vehicle = new Vehicle { Speed = 30 };
            Character.CurrentVehicle = vehicle;
            Raise();
            Assert.False(Character.isInVehicle());
            Assert.Equal(1, vehicle.Speed);
        }

        [Fact]
        public void FallingOrDyingWhileAimingCancels()
        {
            Raise();
            // Set while aiming, so the script's ticks must notice it. The second half repeats this
            // with death.
            Character.isInAir = true;
            WaitFor(() => Camera.Active == null && !Finding);
            Character.isInAir = false;
            Raise();
            Character.isDead = true;
            WaitFor(() => Camera.Active == null && !Finding);
        }

        [Fact]
        public void TheViewStopsAtItsLimits()
        {
            Camera camera = Raise();
            // NumPad9 drives the FOV down to its floor of 1.
            Hold(() => camera.Target.Z > 20, Keys.NumPad8, Keys.NumPad9);
            Assert.Equal(1, camera.FOV);
            Hold(() => camera.FOV >= 71, Keys.NumPad8, Keys.NumPad7, Keys.NumPad6);
            // NumPad8 was held the whole time, so Z stops near 20.
            Assert.InRange(camera.Target.Z, 19.9, 20.21);
            Hold(() => camera.Target.Z < 10, Keys.NumPad2, Keys.NumPad7, Keys.NumPad6);
            Assert.Equal(71, camera.FOV);
            // The target ends near (10, 0), a quarter turn right, with the FOV at its ceiling of
            // 71.
            Assert.InRange(camera.Target.Y, -0.21, 0.01);
            Assert.InRange(camera.Target.X, 9.7, 10.3);
        }

        [Fact]
        public void WithoutThePhotoFolderTheMessageIsShownAndTheViewRestored()
        {
            if (Directory.Exists("scripts/Photo")) Directory.Delete("scripts/Photo", true);
            Camera camera = Raise();
            Press(Keys.NumPad5);
            WaitFor(() => World.Objects.Count == 0);
            Assert.Equal("Failed saving image.make sure exists 'Photo' folder.", Game.Text);
            Assert.True(Game.TextUntil > DateTime.Now);
            AssertRestored(camera);
            Assert.False(Directory.Exists("scripts/Photo"));
            // No jpg may appear anywhere under the current folder.
            Assert.Empty(Directory.GetFiles(".", "*.jpg", SearchOption.AllDirectories));
        }
    }
}
