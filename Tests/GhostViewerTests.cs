/*
 * Runs the ghost viewer on two recorded ghosts from the game's assets and checks playback, speed,
 * focus, interpolation, the clock and trimming to a new file. Scene wires the data and network
 * handlers with point and car prefabs and a camera, then runs a frame so the recordings load. The
 * helpers act through the viewer's GUI: Meta is the text block starting with Replay Speed, Click
 * presses a button and runs frames, and GoTo types a new time over the field showing the old one
 * and presses Go. Trim sets the start and end this way, types the output folder and saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using MF1ServerOperations.Shared.Race;
using UnityEngine;
using Xunit;

public class GhostViewerTests
{
   /// <summary>
   /// CallerFilePath supplies this source file's path at compile time, so the assets are found
   /// relative to it wherever the tests run.
   /// </summary>
   static string Assets([CallerFilePath] string f = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(f), "../MicroF1/Assets"));

   GhostViewerDataHandler m_data;
   CarCamera m_camera;

   Transform Car(int i) => m_data.Ghosts[i].User.CarPointer.transform;
   static string Meta => Host.Texts.First(t => t.StartsWith("Replay Speed"));
   static void Click(string text, int frames = 1) { Host.Click(text); Host.Frames(frames); }
   static void GoTo(string from, string to) { Host.Type(from, to); Host.Frame(); Click("Go", 2); }

   void Scene()
   {
      Host.NewScene();
      // GameSession is static, so the local user's state is set back to None for each scene.
      Master.Shared.GameSession.Users.LocalUser.State = Master.Shared.EUserState.None;
      Application.dataPath = Assets();
      GameObject point = Host.Prefab("Point");
      Host.Add<MeshRenderer>(point);
      GameObject car = Host.Prefab("Car");
      Host.Add<CarLap>(car);
      GameObject go = Host.Create("GhostViewer");
      m_data = Host.Add<GhostViewerDataHandler>(go);
      Host.Set(m_data, "m_pointPrefab", point);
      GhostViewerNetworkHandler net = Host.Add<GhostViewerNetworkHandler>(go);
      Host.Set(net, "m_dataHandler", m_data);
      Host.Set(net, "m_ghostRecordings", new[] { Host.LoadAsset("Game/Race/GhostRacers/BlobData/ghost1.txt"), Host.LoadAsset("Game/Race/GhostRacers/BlobData/ghost2.txt") });
      Host.Set(net, "m_trackName", "Test Track");
      Host.Set(net, "m_carPrefab", car);
      GameObject cam = Host.Create("Camera");
      m_camera = Host.Add<CarCamera>(cam);
      Host.Activate(cam);
      Host.Activate(go);
      Host.Frame();
   }

   static List<GhostFrameData> Read(string path, out GhostMetaData meta)
   {
      using FileStream fs = File.OpenRead(path);
      // A saved recording is its meta data followed by a BinaryFormatter frame list, so the stream
      // has to be read in this order.
      meta = GhostMetaData.FromStream(fs);
      return (List<GhostFrameData>)new BinaryFormatter().Deserialize(fs);
   }

   string Trim(string folder, string shown, string start, string end)
   {
      m_data.ShowTrimmingGUI = true;
      GoTo(shown, start);
      Click("Set Trim Start");
      GoTo(start, end);
      Click("Set Trim End");
      // The output field shows the default blob folder; typing over it sends the trimmed file
      // elsewhere.
      Host.Type(Application.dataPath + "/Game/Race/GhostRacers/BlobData/", folder);
      Host.Frame();
      Click("Trim & Save");
      return folder + "trimmed.txt";
   }

   [Fact]
   public void ReplaysComparesAndTrimsTheShippedGhosts()
   {
      Scene();
      Assert.Contains("Player : GhostTwo (1002)", Meta);
      // The other ghosts' IDs appear on their own line.
      Assert.Contains("\n1001, 1003", Meta);
      Click("Play");
      Host.Frames(30);
      Assert.True(Car(0).position.z > 15 && Car(1).position.x > 4);
      Assert.Matches(@"Frame : ([6-9]|\d\d)/30", Meta);
      float z = Car(0).position.z;
      Click("Fast-Forward");
      float step = Car(0).position.z - z;
      Host.Frame();
      Assert.Contains("Replay Speed : x2", Meta);
      // The step measured on the click frame is still at speed 1, so the next frame should move
      // about twice as far, between 1.9 and 2.1 steps.
      Assert.InRange((Car(0).position.z - z - step) / step, 1.9f, 2.1f);

      Click("Next Ghost", 2);
      Assert.Contains("Player : GhostOne (1001)", Meta);
      // Only the focused ghost shows its focus indicator.
      Assert.True(m_data.Ghosts[0].FocusIndicator.enabled && !m_data.Ghosts[1].FocusIndicator.enabled);
      Assert.Equal(Car(0).position.z, m_data.Ghosts[0].FocusIndicator.transform.position.z, 3);
      // The camera follows the focused car 6 units behind it on z.
      Assert.Equal(Car(0).position.z - 6, m_camera.transform.position.z, 3);

      Click("Pause");
      GoTo("", "1000");
      Host.Frames(5);
      Assert.Equal(20f, Car(0).position.z, 3);
      // Paused at 1000 ms, the clock shows 1 s of the 3 s recording.
      Assert.Contains("Clock Time : 0m 1s 0ms/0m 3s 0ms", Meta);
      Click("Draw Positions Line", 3);
      // Only position points 4 to 18 are enabled after drawing the line.
      Assert.Equal(Enumerable.Range(4, 15), m_data.Ghosts[0].PositionPointRenderers.Select((r, i) => r.enabled ? i : -1).Where(i => i >= 0));

      string dir = Directory.CreateTempSubdirectory().FullName + "/";
      string file = Trim(dir, "1000", "250", "1250");
      Assert.Contains("Saved: " + file, Host.Texts);
      List<GhostFrameData> frames = Read(file, out GhostMetaData meta);
      List<GhostFrameData> src = m_data.Ghosts[0].GhostFrames;
      // Recorded frames are 100 ms apart, so the trim from 250 to 1250 keeps frames 3 to 12 (300
      // to 1200 ms) and adds interpolated end frames; all times shift down by 250, so 300 becomes
      // 50 and 1250 becomes 1000.
      Assert.Equal(new[] { 0, 50, 150, 250, 350, 450, 550, 650, 750, 850, 950, 1000 }, frames.Select(f => f.Time));
      // The start frame at 250 ms is halfway between recorded frames 2 and 3.
      Assert.Equal((src[2].PosZ + src[3].PosZ) / 2, frames[0].PosZ, 4);
      Assert.Equal((src[12].PosZ + src[13].PosZ) / 2, frames[11].PosZ, 4);
      Assert.Equal(src.Skip(3).Take(10).Select(f => f.PosZ), frames.Skip(1).Take(10).Select(f => f.PosZ));
      // The saved meta data is that of the ghost in focus.
      Assert.Equal(("GhostOne", 1001L, "1002,1003,1004"), (meta.GamerTag, meta.SSID, string.Join(",", meta.CompetitorSSIDs)));

      GoTo("1250", "500");
      Click("Set Trim End");
      Click("Trim & Save");
      // Moving the end to 500 leaves a span of only 250 ms, which the viewer refuses to save.
      Assert.Contains("Trimmed recording is not long enough!", Host.Texts);
      Host.Type(dir, dir + "missing/");
      Host.Frame();
      Click("Trim & Save");
      // A folder that does not exist is reported as an invalid path.
      Assert.Contains("Invalid file name / path!", Host.Texts);
   }

   [Fact]
   public void InterpolatesHalfwayBetweenTwoFrames()
   {
      Scene();
      GoTo("", "50");
      GhostFrameData a = m_data.Ghosts[1].GhostFrames[0], b = m_data.Ghosts[1].GhostFrames[1];
      Assert.Equal((a.PosX + b.PosX) / 2, Car(1).position.x, 4);
      Assert.Equal((a.PosZ + b.PosZ) / 2, Car(1).position.z, 4);
      // The expected y rotation is half the angle of frame 1's, sin(asin(y)/2), which holds when
      // frame 0 has no y rotation.
      Assert.Equal(System.MathF.Sin(System.MathF.Asin(b.RotY) / 2), Car(1).rotation.y, 4);
   }

   [Fact]
   public void ShowsTheNearestFrameWithoutInterpolation()
   {
      Scene();
      // Interpolation starts on, so this click turns it off.
      Click("Apply Interpolation");
      GoTo("", "40");
      Assert.Equal(0f, Car(0).position.z);
      GoTo("40", "50");
      // At 40 ms car 0 still shows frame 0, and at 50 ms it shows frame 1.
      Assert.Equal(m_data.Ghosts[0].GhostFrames[1].PosZ, Car(0).position.z);
   }

   [Fact]
   public void FocusWrapsBothWays()
   {
      Scene();
      Click("Previous Ghost", 2);
      Assert.Contains("Player : GhostOne", Meta);
      Click("Previous Ghost", 2);
      Assert.Contains("Player : GhostTwo", Meta);
      Click("Next Ghost", 2);
      // From GhostTwo, Previous wraps to GhostOne and back again, and Next also reaches GhostOne.
      Assert.Contains("Player : GhostOne", Meta);
   }

   [Fact]
   public void ClockStaysWithinTheRecording()
   {
      Scene();
      Click("Play");
      Host.Frames(120);
      Assert.Contains("Clock Time : 0m 3s 0ms/0m 3s 0ms", Meta);
      // Playing past the 3 s end holds the clock at the end, with car 0 at z 60.
      Assert.Equal(60f, Car(0).position.z, 3);
      Click("Forwards");
      Host.Frames(120);
      Assert.Contains("Clock Time : 0m 0s 0ms/", Meta);
      Assert.Contains("Backwards", Host.Texts);
      // Forwards switches play to backwards, which runs back to 0 ms and stops there.
      Assert.Equal(0f, Car(0).position.z, 3);
   }
}
