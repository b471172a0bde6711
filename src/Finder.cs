/*
 * Runs a blocking viewfinder session whenever Photographer.finding is set, checking about once a
 * second. It takes the character out of any vehicle, attaches a camera prop, plays the photo
 * animation, hides radar and HUD, and switches to a scripted camera aimed at an offset in the
 * character's local frame. A loop then steers that offset and the field of view from the key flags
 * Photographer keeps up to date, until Photographer.shutter is set or the session is cancelled. On
 * shutter it saves the primary screen as a JPEG under scripts/Photo, then restores camera, HUD,
 * control and the shared flags. Because of the Wait calls, one tick handles the whole session.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Drawing.Imaging;
using GTA;
using GTA.Native;

namespace PhotographerCS
{
    public class Finder : Script
    {
        /// <summary>
        /// Created at the start of each session and deleted on both exit paths; it is a field so
        /// each path can reach it.
        /// </summary>
        GTA.Object cameraProp = null;
        AnimationSet anims = new AnimationSet("amb@tourist_camera");
        AnimationFlags animflags = AnimationFlags.Unknown12 | AnimationFlags.Unknown11 | AnimationFlags.Unknown09;

        /// <summary>
        /// One camera is reused for every session, which is why both exit paths set FOV back to 70.
        /// </summary>
        Camera scope = new Camera();
        public Finder()
        {
            // With a one-second interval, a session can start up to about a second after NumPad1
            // sets the flag.
            Interval = 1000;
            Tick += new EventHandler(FinderControl);
        }
            private void FinderControl(object sender, EventArgs e)
            {
                if(Photographer.finding)
                {
                    if (Player.Character.isInVehicle())
                    {
                        Player.Character.CurrentVehicle.Speed = 1;
                        Player.Character.LeaveVehicle();
                        Wait(3000);
                    }
                    Player.Character.Task.ClearAllImmediately();
                    Player.CanControlCharacter = false;
                    Player.IgnoredByEveryone = false;
                    // Retries creation with no pause until an existing object comes back.
                    while (!Exists(cameraProp))
                    {
                        cameraProp = World.CreateObject("CJ_CAMERA", Player.Character.Position);
                    }
                    cameraProp.AttachToPed(Player.Character, Bone.RightHand, new Vector3(0.01f,-0.01f,0), new Vector3(0, 0 ,0));
                    Player.Character.Animation.Play(anims, "take_pictures", 4f, animflags);
                    Wait(1700);
                    Player.Character.FreezePosition = false;
                    
                    Function.Call("DISPLAY_RADAR" , 0);
                    Function.Call("DISPLAY_HUD" ,  0);
                    // Both the camera position and its aim point are offsets in the character's
                    // frame: the camera sits 0.1 forward and 0.55 up. With NumPad1's start values
                    // (0, 10, 0.55), the aim point is 10 units straight ahead at the same height.
                    scope.Position = Player.Character.GetOffsetPosition(new Vector3(0, 0.1f, 0.55f));
                    scope.LookAt(Player.Character.GetOffsetPosition(new Vector3(Photographer.LookAtX, Photographer.LookAtY, Photographer.LookAtZ)));
                    scope.Activate();
                    // The character stays hidden until one of the two exit paths makes it visible
                    // again.
                    Player.Character.Visible = false;
                    Player.Character.Task.ClearAllImmediately();
                    Wait(100);
                    Photographer.FinderView = true;
                    // Each pass reads the held-key flags and then waits 5 ms, so holding a key
                    // moves the aim by 0.2 every pass.
                    while (!Photographer.shutter)
                    {
                        if (Photographer.Key8Pressed)
                        {
                            // Raising is allowed while Z is at most 20, so Z can pass 20 by one
                            // step (20.0 becomes 20.2); the next press clamps it back to 20.
                            if (Photographer.LookAtZ <= 20)
                            {
                                Photographer.LookAtZ += 0.2f;
                                scope.LookAt(Player.Character.GetOffsetPosition(new Vector3(Photographer.LookAtX, Photographer.LookAtY, Photographer.LookAtZ)));
                            }
                            else
                            {
                                Photographer.LookAtZ = 20f;
                            }
                        }

                        if (Photographer.Key2Pressed)
                        {
                            // Lowering uses the same upper check, so Z has no lower bound here.
                            if (Photographer.LookAtZ <= 20)
                            {
                                Photographer.LookAtZ -= 0.2f;
                                scope.LookAt(Player.Character.GetOffsetPosition(new Vector3(Photographer.LookAtX, Photographer.LookAtY, Photographer.LookAtZ)));
                            }
                            else
                            {
                                Photographer.LookAtZ = 20f;
                            }
                        }

                        // Moves X by +0.2 and shifts Y so the aim point sweeps round the
                        // character. From (0, 10), X is not below 0, so Y drops to 9.8 and X
                        // becomes 0.2; about 50 presses reach roughly (10, 0). When Y falls below
                        // 0, Y is pinned to 0 and X steps back, which halts the sweep at the side.
                        if (Photographer.Key6Pressed)
                        {
                            if (Photographer.LookAtY >= 0)
                            {
                                if (Photographer.LookAtX < 0)
                                {
                                    Photographer.LookAtY += 0.2f;
                                }
                                else
                                {
                                    Photographer.LookAtY -= 0.2f;
                                }
                                Photographer.LookAtX += 0.2f;
                                scope.LookAt(Player.Character.GetOffsetPosition(new Vector3(Photographer.LookAtX, Photographer.LookAtY, Photographer.LookAtZ)));
                            }
                            else
                            {
                                Photographer.LookAtY = 0;
                                Photographer.LookAtX -= 0.2f;
                            }
                        }


                        // Mirror of NumPad6: X goes down by 0.2, and Y drops as X moves below 0
                        // and rises while X returns from the positive side.
                        if (Photographer.Key4Pressed)
                        {

                            if (Photographer.LookAtY >= 0)
                            {
                                if (Photographer.LookAtX > 0)
                                {
                                    Photographer.LookAtY += 0.2f;
                                }
                                else
                                {
                                    Photographer.LookAtY -= 0.2f;
                                }
                                Photographer.LookAtX -= 0.2f;
                                scope.LookAt(Player.Character.GetOffsetPosition(new Vector3(Photographer.LookAtX, Photographer.LookAtY, Photographer.LookAtZ)));
                            }
                            else
                            {
                                Photographer.LookAtY = 0;
                                Photographer.LookAtX += 0.2f;
                            }
                        }

                        if (Photographer.Key7Pressed)
                        {
                            // Widening stops once FOV passes 70, so the widest is 71; narrowing
                            // below stops at 1.
                            if (scope.FOV <= 70)
                            {
                                scope.FOV += 1;
                            }
                        }
                        if (Photographer.Key9Pressed)
                        {
                            if (scope.FOV >= 2)
                            {
                                scope.FOV -= 1;
                            }
                        }
                        // Cancel path, taken on NumPad0 or when the character is airborne or dead.
                        // No photo is saved, and shutter is left as it is.
                        if (!Photographer.finding || Player.Character.isInAir || Player.Character.isDead)
                        {
                            Player.Character.Visible = true;
                            // These reset values differ from NumPad1's start values, but NumPad1
                            // overwrites them before the next session.
                            Photographer.LookAtX = 0f;
                            Photographer.LookAtY = 10f;
                            Photographer.LookAtZ = 1f;
                            Photographer.finding = false;
                            Photographer.FinderView = false;
                            scope.Deactivate();
                            scope.FOV = 70;
                            Function.Call("DISPLAY_RADAR",  1);
                            Function.Call("DISPLAY_HUD" ,  1);
                            Player.CanControlCharacter = true;
                            Player.Character.FreezePosition = false;
                            if (Exists(cameraProp))
                            {
                                cameraProp.Delete();
                            }
                            return;
                        }
                            // Set again on every pass so the overlay is drawn for the whole time
                            // the loop runs.
                            Photographer.FinderView = true;
                        Wait(5);
                    }

                    // Turns off the overlay, and the 200 ms wait lets frames render without it
                    // before the screen is copied into the photo.
                    Photographer.FinderView = false;
                    Wait(200);
                    try
                    {
                        // The capture is the size of the primary screen, copied from its top-left
                        // corner.
                        using (Bitmap image = new Bitmap(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height))
                        {
                            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(image);
                            g.CopyFromScreen(new Point(0, 0), new Point(0, 0), image.Size);
                            g.Dispose();
                            ImageCodecInfo jpegEncoder = null;
                            // Looks for the installed JPEG encoder so that quality 95 can be
                            // applied; if none is found, Save falls back to the default JPEG
                            // settings.
                            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                            for (int i = 0; i < encoders.Length; i++)
                            {
                                ImageCodecInfo ici = encoders[i];
                                if (ici.FormatID == ImageFormat.Jpeg.Guid)
                                {
                                    jpegEncoder = ici;
                                    break;
                                }
                            }
                            EncoderParameter parameter = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 95L);
                            EncoderParameters parameters = new EncoderParameters(1);
                            parameters.Param[0] = parameter;
                            if(jpegEncoder == null)
                            {
                                // The file name has one-second resolution, so two shots in the
                                // same second write to the same file.
                                image.Save(@"scripts/Photo/" + DateTime.Now.ToString("yyMMddHHmmss") + ".jpg", ImageFormat.Jpeg);
                            }
                            else
                            {
                                image.Save(@"scripts/Photo/" + DateTime.Now.ToString("yyMMddHHmmss") + ".jpg", jpegEncoder, parameters);
                            }
                        }
                    }
                    catch
                    {
                        // Save throws when the scripts/Photo folder does not exist; the message
                        // tells the player to create it.
                        Game.DisplayText("Failed saving image.make sure exists 'Photo' folder.", 10000);
                    }
                    // Turns the character by nine times LookAtX; for example, X = 5 gives a
                    // 45-unit heading change.
                    Game.FadeScreenOut(1000);
                    Player.Character.Heading -= Photographer.LookAtX * 9f;
                    Player.Character.Animation.Play(anims, "take_pictures", 8f, animflags);
                    Wait(1400);
                    Player.Character.Visible = true;
                    Game.FadeScreenIn(5);
                    Photographer.LookAtX = 0f;
                    Photographer.LookAtY = 10f;
                    Photographer.LookAtZ = 1f;
                    scope.Deactivate();
                    scope.FOV = 70;
                        Function.Call("DISPLAY_RADAR",  1); 
                        Function.Call("DISPLAY_HUD" ,  1); 
                    Player.CanControlCharacter = true;
                    Wait(2500);
                    // After control returns, the character's tasks are cleared a further 2.5 s
                    // later.
                    Player.Character.Task.ClearAll();
                    Wait(1000);
                    // Both flags are cleared only after the waits. Until then, the next tick sees
                    // no new session, and numpad keys still update the flags.
                    Photographer.finding = false;
                    Photographer.shutter = false;
                    // The prop is deleted only after the photo animation has finished.
                    Player.Character.Animation.WaitUntilFinished(anims, "take_pictures");
                    if(Exists(cameraProp))
                    {
                        cameraProp.Delete();
                    }
                    
                }
            }
        }
    }
