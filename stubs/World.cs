// Stand-in for the game world behind the script host's API (not the real one): only the members that src/ calls,
// keeping the state that they set so that the window can show it and tests can read it.
using System;
using System.Collections.Generic;

namespace GTA
{
    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public override string ToString() { return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z); }
    }

    public class AnimationSet
    {
        public readonly string Name;
        public AnimationSet(string name) { Name = name; }
    }

    [Flags]
    public enum AnimationFlags { Unknown09 = 1 << 9, Unknown11 = 1 << 11, Unknown12 = 1 << 12 }

    public enum Bone { RightHand }

    public static class Game
    {
        public static readonly Player Player = new Player();
        public static bool RadarShown = true, HudShown = true, FadedOut;
        public static string Text;
        public static DateTime TextUntil;

        public static void DisplayText(string text, int ms) { Text = text; TextUntil = DateTime.Now.AddMilliseconds(ms); }
        public static void FadeScreenOut(int ms) { FadedOut = true; }
        public static void FadeScreenIn(int ms) { FadedOut = false; }
    }

    public class Player
    {
        public readonly Ped Character = new Ped();
        public bool CanControlCharacter = true, IgnoredByEveryone;
    }

    public class Vehicle
    {
        public float Speed;
    }

    public class Ped
    {
        public Vector3 Position;
        /// <summary>Degrees, counter-clockwise; 0 faces +Y.</summary>
        public float Heading;
        public bool Visible = true, FreezePosition, isInAir, isDead;
        public Vehicle CurrentVehicle;
        public readonly PedTasks Task;
        public readonly PedAnimation Animation = new PedAnimation();

        public Ped() { Task = new PedTasks(Animation); }

        public bool isInVehicle() { return CurrentVehicle != null; }
        public void LeaveVehicle() { CurrentVehicle = null; }

        /// <summary>A point given relative to the character (X to its right, Y ahead, Z up), in world coordinates.</summary>
        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            double heading = Heading * Math.PI / 180;
            float cos = (float)Math.Cos(heading), sin = (float)Math.Sin(heading);
            return new Vector3(Position.X + offset.X * cos - offset.Y * sin, Position.Y + offset.X * sin + offset.Y * cos, Position.Z + offset.Z);
        }
    }

    public class PedTasks
    {
        readonly PedAnimation animation;
        internal PedTasks(PedAnimation animation) { this.animation = animation; }
        public void ClearAll() { animation.Playing = null; }
        public void ClearAllImmediately() { animation.Playing = null; }
    }

    public class PedAnimation
    {
        public string Playing;
        public void Play(AnimationSet set, string name, float speed, AnimationFlags flags) { Playing = set.Name + "/" + name; }
        /// <summary>The stand-in has no animation clock, so an animation is finished as soon as this is asked.</summary>
        public void WaitUntilFinished(AnimationSet set, string name) { }
    }

    public class Object
    {
        public readonly string Model;
        public Vector3 Position;
        public Ped AttachedTo;
        public Bone AttachedBone;

        internal Object(string model, Vector3 position) { Model = model; Position = position; }

        public void AttachToPed(Ped ped, Bone bone, Vector3 offset, Vector3 rotation)
        {
            AttachedTo = ped;
            AttachedBone = bone;
        }

        public void Delete() { lock (World.Objects) World.Objects.Remove(this); }
    }

    public static class World
    {
        public static readonly List<Object> Objects = new List<Object>();

        public static Object CreateObject(string model, Vector3 position)
        {
            var obj = new Object(model, position);
            lock (Objects) Objects.Add(obj);
            return obj;
        }
    }

    public class Camera
    {
        /// <summary>The camera the game shows, or null for the game's own view.</summary>
        public static Camera Active;
        public Vector3 Position, Target;
        public float FOV = 70;

        public void LookAt(Vector3 target) { Target = target; }
        public void Activate() { Active = this; }
        public void Deactivate() { if (Active == this) Active = null; }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        /// <summary>Runs a native by name; the stand-in knows DISPLAY_RADAR and DISPLAY_HUD (0 hides, 1 shows).</summary>
        public static void Call(string name, params object[] args)
        {
            bool shown = (int)args[0] != 0;
            if (name == "DISPLAY_RADAR") Game.RadarShown = shown;
            else if (name == "DISPLAY_HUD") Game.HudShown = shown;
            else throw new NotSupportedException(name);
        }
    }
}
