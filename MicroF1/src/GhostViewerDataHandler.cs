/*
 * Replays recorded ghost cars against a shared replay clock. AddGhostData rebases each recording
 * so its first frame is at 0 ms, gives it the next actor number and makes it the focussed ghost.
 * While the local user is racing, Update samples every ghost at the clock time through
 * GetNormalPacket and passes the results to the network handler as fake position updates. OnGUI
 * draws playback, metadata, focus-switching and trimming controls. Trimming samples the focussed
 * ghost at the trim bounds, cuts its frame list, rebases it to 0 ms and writes the metadata
 * followed by the binary-serialized frames to one file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Master.Operations;
using Master.Shared;
using MF1ServerOperations.Shared.Race;
using UnityEngine;
using IO = System.IO;

public class GhostViewerDataHandler : MonoBehaviour
{
   /// <summary>
   /// Replay clock. Each Update passes it the latest normalised frame time across all ghosts, and
   /// its CurrentTime, in milliseconds, is the time at which every ghost is sampled.
   /// </summary>
   private GhostViewerClock m_clock = new GhostViewerClock();
   /// <summary>
   /// Ghosts in the order they were added. Next/Previous focus cycles through this order. Because
   /// actor numbers start at 1 and increase by one per add, the ghost at index i has actor number i
   /// + 1.
   /// </summary>
   private List<Ghost> m_ghosts = new List<Ghost>();

   private GhostViewerNetworkHandler m_networkHandler;
   /// <summary>
   /// The ghost that the GUI, trimming, focus indicator and positions line act on. It is set to the
   /// most recently added ghost, and OnGUI dereferences it without a check, so a ghost must be
   /// added before the GUI draws.
   /// </summary>
   private Ghost m_focussedGhost;
   private CarCamera m_carCamera;
   /// <summary>
   /// Set only by SceneLoaded. Until then, OnGUI draws nothing.
   /// </summary>
   private bool m_sceneLoaded;

   [SerializeField]
   private GameObject m_pointPrefab;

   private string m_trackName = string.Empty;
   /// <summary>
   /// Largest normalised frame time over all added ghosts. It starts at int.MinValue, so the first
   /// frame of the first ghost (time 0) already replaces it.
   /// </summary>
   private int m_lastTimestamp = int.MinValue;
   private string m_lastTimestampFormatted = string.Empty;
   private bool m_applyInterpolation = true;
   /// <summary>
   /// Actor number given to the next added ghost. It is incremented after each add, so numbers
   /// never repeat.
   /// </summary>
   private int m_highestActorNum = 1;

   /// <summary>
   /// Slider position in ms. While the clock runs it follows the clock; otherwise it keeps the last
   /// value the user dragged to.
   /// </summary>
   private int m_trimLastSliderTime = 0;
   /// <summary>
   /// Trim bounds in normalised ms of the focussed ghost. Set Trim Start and Set Trim End keep
   /// start below end, and SetGhostFocus resets them to the new ghost's full length.
   /// </summary>
   private int m_trimStart = 0;
   private int m_trimEnd = 0;
   private string m_trimSaveMsg = string.Empty;
   private string m_trimSaveFolderPath = string.Empty;
   private string m_trimFilename = "trimmed.txt";
   private bool m_showTrimmingGUI = false;
   private bool m_drawMetadataGUI = true;
   private bool m_drawPositionsLine = false;
   private string m_goToTimeMSText = string.Empty;

   public bool ShowTrimmingGUI
   {
      get
      {
         return m_showTrimmingGUI;
      }
      set
      {
         m_showTrimmingGUI = value;
      }
   }

   public GhostViewerNetworkHandler NetworkHandler
   {
      get
      {
         return m_networkHandler;
      }
      set
      {
         m_networkHandler = value;
      }
   }

   public List<Ghost> Ghosts
   {
      get
      {
         return m_ghosts;
      }
   }

   public void Update()
   {
      // The clock advances before any ghost is sampled, so the packets sent this frame use this
      // frame's time.
      m_clock.Update(m_lastTimestamp);

      // Send fake data if we're in a race
      if (GameSession.Users.LocalUser.State == EUserState.Racing)
      {
         // Creates the indicator only once per ghost. It relies on Ghost.User, which this class
         // never assigns, so User must be set before racing begins.
         CreateFocusIndicator();

         Hashtable recData = new Hashtable();
         foreach (Ghost ghost in m_ghosts)
         {
            // GetNormalPacket rescans the ghost's frames and updates ghost.CurrentFrame as a side
            // effect. A null hashtable leaves that ghost out of this update. Entries are keyed by
            // actor number.
            Hashtable ghostData = ghost.Packet.ToHashtable(GetNormalPacket(ghost, m_clock.CurrentTime));
            if (ghostData != null)
            {
               recData.Add(ghost.ActorNumber, ghostData);
            }
         }

         m_networkHandler.SendFakePositionUpdateData(recData);
      }

      // Draw line if opted in
      if (m_drawPositionsLine == true && m_focussedGhost != null)
      {
         // Cache points if they're not already cached, disable points otherwise
         if (m_focussedGhost.PositionPointRenderers == null)
         {
            CachePositionPointsForLine();
         }
         else
         {        
            // Every point is hidden and then only the window around the current frame is
            // re-enabled. This runs on each Update, so the window moves with playback.
            m_focussedGhost.PositionPointRenderers.ForEach((MeshRenderer r) =>
            {
               r.enabled = false;
            });

            const int START_OFFSET = 5;
            const int END_OFFSET = 10;
            // Window of 5 frames behind and 10 ahead, clamped to the list. For example,
            // CurrentFrame 3 gives frames 0 to 12, and CurrentFrame 20 with 25 points gives frames
            // 15 to 24.
            int minFrame = m_focussedGhost.CurrentFrame - START_OFFSET < 0 ? 0 : m_focussedGhost.CurrentFrame - START_OFFSET;
            int maxFrame = m_focussedGhost.CurrentFrame + END_OFFSET > m_focussedGhost.PositionPointRenderers.Count ? m_focussedGhost.PositionPointRenderers.Count : m_focussedGhost.CurrentFrame + END_OFFSET;

            for (int i = minFrame; i < maxFrame; i++)
            {
               m_focussedGhost.PositionPointRenderers[i].enabled = true;
            }
        }
      }
   }

   public void SetMetadata(string trackName)
   {
      m_trackName = trackName;
   }

   /// <summary>
   /// Requires a non-empty frame list because frame 0 is read directly. The frame objects are
   /// edited in place, so the caller's list sees the new times and actor numbers.
   /// </summary>
   public void AddGhostData(List<GhostFrameData> ghostFrames, GhostMetaData metaData)
   {
      // Create our ghost data structure
      Ghost ghost = new Ghost(m_highestActorNum, ghostFrames, metaData);

      // Make this the focussed ghost by default
      m_focussedGhost = ghost;

      // Normalise our frame timers to start at 0
      int startingTimeOffset = ghost.GhostFrames[0].Time;
      // For example, frame times 5000, 5016 and 5033 become 0, 16 and 33. The flag records whether
      // this ghost pushed the overall end time further, which is the only case that needs the
      // formatted text rebuilt.
      bool isLastestTimeStamp = false;
      foreach (GhostFrameData frame in ghost.GhostFrames)
      {
         // Keep track of which ghost this data is for
         frame.ActorNr = m_highestActorNum;

         // Normalise frame start time
         frame.Time = frame.Time - startingTimeOffset;

         // Keep track of the timestamp when the last frame has arrived
         if (m_lastTimestamp < frame.Time)
         {
            isLastestTimeStamp = true;

            m_lastTimestamp = frame.Time;
            // m_trimEnd follows the overall latest time, not this ghost's own end. OnGUI therefore
            // checks the end against the focussed ghost before saving.
            m_trimEnd = m_lastTimestamp;
         }
      }
      m_ghosts.Add(ghost);

      // Update formatted timestamp
      if (isLastestTimeStamp)
      {
         TimeSpan ts = TimeSpan.FromMilliseconds(m_lastTimestamp);
         // Uses the TimeSpan components, so 83456 ms shows as "1m 23s 456ms". Hours are not shown.
         m_lastTimestampFormatted = string.Format("{0}m {1}s {2}ms", ts.Minutes, ts.Seconds, ts.Milliseconds);
      }

      ++m_highestActorNum;
   }

   /// <summary>
   /// Returns 0 for an empty list. Otherwise it takes the last element's time, which relies on
   /// frames being stored in time order.
   /// </summary>
   public int GetLastFrameTime(List<GhostFrameData> ghostFrames)
   {
      int lastFrameTime = 0;
      if (ghostFrames.Count > 0)
      {
         lastFrameTime = ghostFrames[ghostFrames.Count - 1].Time;
      }
      return lastFrameTime;
   }

   public void SceneLoaded()
   {
      m_sceneLoaded = true;
      // The filename is appended to this path with no separator, so the folder text must keep its
      // trailing slash.
      m_trimSaveFolderPath = Application.dataPath + "/Game/Race/GhostRacers/BlobData/";
   }

   /// <summary>
   /// Returns the sampled state at clockTime. On the interpolated path the result is ghost.CarData,
   /// a single object reused on every call for that ghost. The nearest-frame and final-frame paths
   /// return a fresh object with zero velocity. recordedVelocity ignores the clock's speed and
   /// pause state.
   /// </summary>
   private NormalCarData GetNormalPacket(Ghost ghost, int clockTime, bool recordedVelocity = false)
   {
      List<GhostFrameData> ghostFrames = ghost.GhostFrames;
      ghost.Packet.InvalidatePacket();

      // Find the next available frame, need to count from the start because referring to a frame's time isn't guarenteed
      ghost.CurrentFrame = 0;
      // Leaves CurrentFrame on the last frame whose successor is not earlier than clockTime. For
      // frames 0, 16 and 33 at clock 20, frame 1 (16 ms) is current and frame 2 (33 ms) is next.
      // At exactly 16 ms, frame 0 stays current with t = 1.
      while (ghostFrames.Count > ghost.CurrentFrame + 1 && ghostFrames[ghost.CurrentFrame + 1].Time < clockTime)
      {
         ++ghost.CurrentFrame;
      }

      GhostFrameData currentFrame = ghostFrames[ghost.CurrentFrame];
      GhostFrameData nextFrame = ghostFrames.Count > ghost.CurrentFrame + 1 ? ghostFrames[ghost.CurrentFrame + 1] : null;

      // Apply interpolation if there's an upcoming frame, otherwise lock it at the final frame
      if (nextFrame != null)
      {
         if (m_applyInterpolation == true)
         {
            // With the example above, t = (20 - 16) / (33 - 16), which is about 0.235 of the way
            // from frame 1 to frame 2.
            float t = (float)(clockTime - currentFrame.Time) / (float)(nextFrame.Time - currentFrame.Time);

            ghost.CarData.PosX = Lerp(currentFrame.PosX, nextFrame.PosX, t);
            ghost.CarData.PosY = Lerp(currentFrame.PosY, nextFrame.PosY, t);
            ghost.CarData.PosZ = Lerp(currentFrame.PosZ, nextFrame.PosZ, t);

            float rx, ry, rz, rw;
            QuatSlerp(currentFrame.RotX, currentFrame.RotY, currentFrame.RotZ, currentFrame.RotW, nextFrame.RotX, nextFrame.RotY, nextFrame.RotZ, nextFrame.RotW, t, out rx, out ry, out rz, out rw);
            ghost.CarData.RotX = rx;
            ghost.CarData.RotY = ry;
            ghost.CarData.RotZ = rz;
            ghost.CarData.RotW = rw;

            // Velocity is scaled by the replay speed so anything that extrapolates from it moves
            // at the playback rate. A negative factor reverses the velocity, and a paused clock
            // sends zero so nothing drifts. A trim being saved keeps the recorded velocity.
            if (m_clock.IsRunning == true || recordedVelocity)
            {
               float factor = recordedVelocity ? 1.0f : m_clock.ClockFactor;
               ghost.CarData.VelX = Lerp(currentFrame.VelX, nextFrame.VelX, t) * factor;
               ghost.CarData.VelY = Lerp(currentFrame.VelY, nextFrame.VelY, t) * factor;
               ghost.CarData.VelZ = Lerp(currentFrame.VelZ, nextFrame.VelZ, t) * factor;
            }
            else
            {
               ghost.CarData.VelX = 0.0f;
               ghost.CarData.VelY = 0.0f;
               ghost.CarData.VelZ = 0.0f;
            }

            // Environment.TickCount is milliseconds since system start, so the timestamp records
            // when the sample was made, not the replay time.
            ghost.CarData.Timestamp = Environment.TickCount;
            ghost.CarData.NormalisedTrackPosition = currentFrame.NormalisedTrackPosition;
         }
         else
         {
            // Without interpolation, the nearer frame wins and a tie goes to the next frame. At
            // clock 24 between 16 and 33, the gap is 8 against 9, so frame 16 is used.
            if (clockTime - currentFrame.Time < nextFrame.Time - clockTime)
            {
               return GetStaticForGivenFrame(ghost, currentFrame);
            }
            else
            {
               return GetStaticForGivenFrame(ghost, nextFrame);
            }
         }
      }
      else
      {
         return GetStaticForGivenFrame(ghost, currentFrame);
      }

      return ghost.CarData;
   }

   /// <summary>
   /// Copies a single frame's position and rotation, with velocity forced to zero so nothing
   /// extrapolates away from a held pose.
   /// </summary>
   private NormalCarData GetStaticForGivenFrame(Ghost ghost, GhostFrameData frameData)
   {
      ghost.Packet.InvalidatePacket();

      // No second frame so no interpolation
      return new NormalCarData()
      {
         PosX = frameData.PosX,
         PosY = frameData.PosY,
         PosZ = frameData.PosZ,
         RotX = frameData.RotX,
         RotY = frameData.RotY,
         RotZ = frameData.RotZ,
         RotW = frameData.RotW,
         VelX = 0.0f,
         VelY = 0.0f,
         VelZ = 0.0f,
         Timestamp = Environment.TickCount,
         NormalisedTrackPosition = frameData.NormalisedTrackPosition
      };
   }

   /// <summary>
   /// Copies every value out at once. This matters because interpolated packets are the ghost's
   /// shared CarData and would otherwise change on the next sample.
   /// </summary>
   private GhostFrameData CreateFrameFromNormalData(Ghost ghost, NormalCarData data, int time)
   {
      return new GhostFrameData()
      {
         ActorNr = ghost.ActorNumber,
         NormalisedTrackPosition = data.NormalisedTrackPosition,
         PosX = data.PosX,
         PosY = data.PosY,
         PosZ = data.PosZ,
         RotX = data.RotX,
         RotY = data.RotY,
         RotZ = data.RotZ,
         RotW = data.RotW,
         VelX = data.VelX,
         VelY = data.VelY,
         VelZ = data.VelZ,
         Time = time
      };
   }

   /// <summary>
   /// Writes the span between m_trimStart and m_trimEnd of the focussed ghost to Filename. Both
   /// ends are resampled with interpolation and recorded velocity, and the in-between frames are
   /// copied unchanged.
   /// </summary>
   private void SaveTrimmedGhostData(string Filename)
   {
      // Find the frame at the start of the trim
      NormalCarData startPacket = GetNormalPacket(m_focussedGhost, m_trimStart, true);
      // The start frame is copied before the end is sampled. An interpolated end sample overwrites
      // the same CarData object that startPacket refers to.
      GhostFrameData startFrame = CreateFrameFromNormalData(m_focussedGhost, startPacket, m_trimStart);
      int ghostIndexStart = 0;
      for (int i = 0; i < m_focussedGhost.GhostFrames.Count - 1; i++)
      {
         // Finds i with frames[i].Time ≤ trimStart < frames[i + 1].Time. The index stays 0 if no
         // pair matches. For frames 0, 16, 33 and 50 with a start of 20, the index is 1.
         if (m_trimStart >= m_focussedGhost.GhostFrames[i].Time && m_trimStart < m_focussedGhost.GhostFrames[i + 1].Time)
         {
            ghostIndexStart = i;
            break;
         }
      }

      // Find frame at end of trim
      NormalCarData endPacket = GetNormalPacket(m_focussedGhost, m_trimEnd, true);
      GhostFrameData endFrame = CreateFrameFromNormalData(m_focussedGhost, endPacket, m_trimEnd);
      int ghostIndexEnd = 0;
      for (int i = 0; i < m_focussedGhost.GhostFrames.Count - 1; i++)
      {
         // Finds the first frame at or after trimEnd, with the earlier frame strictly before it.
         // For the same frames with an end of 40, the index is 3 (33 < 40 ≤ 50).
         if (m_trimEnd > m_focussedGhost.GhostFrames[i].Time && m_trimEnd <= m_focussedGhost.GhostFrames[i + 1].Time)
         {
            ghostIndexEnd = i + 1;
            break;
         }
      }

      // The count includes the end frame index itself, so the bracketing frame at the end index
      // is copied and is the slot overwritten with the sampled end frame.
      List<GhostFrameData> trimmedFrames = m_focussedGhost.GhostFrames.GetRange(ghostIndexStart, ghostIndexEnd - ghostIndexStart + 1);
      // Continuing the example, the range holds 16, 33 and 50. The ends are replaced by samples at
      // 20 and 40, giving 20, 33 and 40, which rebase below to 0, 13 and 20.
      trimmedFrames[0] = startFrame;
      trimmedFrames[trimmedFrames.Count - 1] = endFrame;

      int timeOffset = trimmedFrames[0].Time;
      for (int i = 0; i < trimmedFrames.Count; i++)
      {
         GhostFrameData ghostFrame = trimmedFrames[i];
         // New objects are built instead of editing times in place, because GetRange copies
         // references. Editing them would shift the loaded ghost's own frames.
         GhostFrameData newFrame = new GhostFrameData()
         {
            ActorNr = ghostFrame.ActorNr,
            NormalisedTrackPosition = ghostFrame.NormalisedTrackPosition,
            PosX = ghostFrame.PosX,
            PosY = ghostFrame.PosY,
            PosZ = ghostFrame.PosZ,
            RotX = ghostFrame.RotX,
            RotY = ghostFrame.RotY,
            RotZ = ghostFrame.RotZ,
            RotW = ghostFrame.RotW,
            VelX = ghostFrame.VelX,
            VelY = ghostFrame.VelY,
            VelZ = ghostFrame.VelZ,
            Time = ghostFrame.Time - timeOffset
         };
         trimmedFrames[i] = newFrame;
      }

      try
      {
         using IO.StreamWriter writer = new IO.StreamWriter(Filename);
         // File layout is metadata first, then the serialized frame list on the same underlying
         // stream. A reader must consume them in that order.
         m_focussedGhost.GhostMetaData.ToStream(writer.BaseStream);

         BinaryFormatter formatter = new BinaryFormatter();
         formatter.Serialize(writer.BaseStream, trimmedFrames);
         writer.Close();

         // The message is built from the same folder and name fields that OnGUI joins to form
         // Filename.
         m_trimSaveMsg = "Saved: " + m_trimSaveFolderPath + m_trimFilename;
      }
      catch (IO.IOException e)
      {
         m_trimSaveMsg = e.Message;
      }
      catch (Exception e)
      {
         m_trimSaveMsg = e.Message;
      }
   }

   /// <summary>
   /// Immediate-mode GUI, so it runs once per GUI event. Each button returns true only on the event
   /// in which it was clicked.
   /// </summary>
   private void OnGUI()
   {
      if (m_sceneLoaded == true)
      {
         GUILayout.BeginVertical("box");
         // Clock Controls
         GUILayout.BeginHorizontal();
         {
            if (GUILayout.Button("Play"))
            {
               m_clock.Start();
            }

            string playText = (m_clock.IsRunning == true) ? "Pause" : "Unpause";
            if (GUILayout.Button(playText))
            {
               m_clock.TogglePause();
            }

            if (GUILayout.Button("Stop"))
            {
               m_clock.Stop();
            }

            if (GUILayout.Button("Reset"))
            {
               m_clock.Reset();
            }

            string playDirectionText = (m_clock.ClockFactor > 0.0f) ? "Forwards" : "Backwards";
            if (GUILayout.Button(playDirectionText))
            {
               // Flips direction and keeps the speed. The label shows the current direction, not
               // the one the button switches to.
               m_clock.ClockFactor *= -1.0f;
            }

            if (GUILayout.Button("Slo-Mo"))
            {
               // Speed changes compound. Two Slo-Mo presses give x0.25, and Fast-Forward after
               // that gives x0.5, keeping the sign.
               m_clock.ClockFactor *= 0.5f;
            }

            if (GUILayout.Button("Fast-Forward"))
            {
               m_clock.ClockFactor *= 2.0f;
            }
         }
         GUILayout.EndHorizontal();

         GUILayout.BeginHorizontal();
         {
            GUILayout.Label("Go To: ");
            m_goToTimeMSText = GUILayout.TextField(m_goToTimeMSText, 6);
            GUILayout.Label("ms");
            int parsedInt;
            // Input is limited to 6 characters, so at most 999999 ms can be entered. Text that
            // does not parse is ignored. The && order means parsing happens only when Go is
            // clicked.
            if (GUILayout.Button("Go") && int.TryParse(m_goToTimeMSText, out parsedInt) == true)
            {
               m_clock.GoTo(parsedInt);
            }
         }
         GUILayout.EndHorizontal();

         CreateGUIForMetaData(m_focussedGhost.GhostMetaData);

         // Overriding "draw metadata" so that it doesn't obscure the screen
         {
            GUILayout.BeginHorizontal();
            m_drawMetadataGUI = GUILayout.Toggle(m_drawMetadataGUI, m_drawMetadataGUI ? "Hide Metadata" : "Show Metadata");
            m_applyInterpolation = GUILayout.Toggle(m_applyInterpolation, "Apply Interpolation");

            // Draw positions
            bool newDrawPositionsLine = GUILayout.Toggle(m_drawPositionsLine, "Draw Positions Line");
            // Acts only on a change. Turning the line off hides every cached point here, because
            // Update stops touching the points once the toggle is off.
            if (newDrawPositionsLine != m_drawPositionsLine)
            {
               m_drawPositionsLine = newDrawPositionsLine;
               if (m_focussedGhost.PositionPointRenderers != null)
               {
                  foreach (MeshRenderer renderer in m_focussedGhost.PositionPointRenderers)
                  {
                     renderer.enabled = m_drawPositionsLine;
                  }
               }
            }
            GUILayout.EndHorizontal();
         }

         GUILayout.BeginHorizontal();
         if (GUILayout.Button("Previous Ghost"))
         {
            FocusPrevGhost();
         }
         if (GUILayout.Button("Next Ghost"))
         {
            FocusNextGhost();
         }
         GUILayout.EndHorizontal();

         // Trimming GUI
         if (ShowTrimmingGUI == true)
         {
            GUILayout.Space(40);

            // Trim heading
            GUILayout.BeginHorizontal();
            {
               GUILayout.FlexibleSpace();
               GUILayout.Label("Trimming Controls");
               GUILayout.FlexibleSpace();
            }
            GUILayout.EndHorizontal();

            int lastFrameTime = GetLastFrameTime(m_focussedGhost.GhostFrames);

            // Time slider
            GUILayout.BeginHorizontal();
            {
               if (m_clock.IsRunning == true)
               {
                  m_trimLastSliderTime = m_clock.CurrentTime;
               }
               // The slider spans the focussed ghost's length. Dragging it pauses playback and
               // seeks, so the chosen time stays put while trim points are set.
               int sliderVal = (int)GUILayout.HorizontalSlider(m_trimLastSliderTime, 0, lastFrameTime);
               if (sliderVal != m_trimLastSliderTime)
               {
                  m_trimLastSliderTime = sliderVal;

                  if (m_clock.IsRunning == true)
                  {
                     m_clock.TogglePause();
                  }

                  m_clock.GoTo(m_trimLastSliderTime);
               }
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            {
               int currentTime = 0;
               bool updateCurTime = false;
               if (GUILayout.Button("<< 10ms"))
               {
                  currentTime = m_clock.CurrentTime - 10;
                  updateCurTime = true;
               }
               if (GUILayout.Button("< 5ms"))
               {
                  currentTime = m_clock.CurrentTime - 5;
                  updateCurTime = true;
               }
               if (GUILayout.Button("5ms >"))
               {
                  currentTime = m_clock.CurrentTime + 5;
                  updateCurTime = true;
               }
               if (GUILayout.Button("10ms >>"))
               {
                  currentTime = m_clock.CurrentTime + 10;
                  updateCurTime = true;
               }

               if (updateCurTime == true)
               {
                  if (m_clock.IsRunning == true)
                  {
                     m_clock.TogglePause();
                  }

                  // Stepping is clamped to 0 through the ghost's last frame time. For example, "<<
                  // 10ms" at 4 ms goes to 0.
                  currentTime = currentTime < 0 ? 0 : currentTime;
                  currentTime = currentTime > lastFrameTime ? lastFrameTime : currentTime;

                  m_clock.GoTo(currentTime);
               }
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            {
               if (GUILayout.Button("Set Trim Start"))
               {
                  // Rejected silently unless it stays before the end, so start < end always holds
                  // after these buttons.
                  if (m_clock.CurrentTime < m_trimEnd)
                  {
                     m_trimStart = m_clock.CurrentTime;
                  }
               }
               GUILayout.FlexibleSpace();
               GUILayout.Label(m_trimStart.ToString() + "ms");
               GUILayout.FlexibleSpace();
               GUILayout.Label(" to ");
               GUILayout.FlexibleSpace();
               GUILayout.Label(m_trimEnd.ToString() + "ms");
               GUILayout.FlexibleSpace();
               if (GUILayout.Button("Set Trim End"))
               {
                  if (m_clock.CurrentTime > m_trimStart)
                  {
                     m_trimEnd = m_clock.CurrentTime;
                  }
               }
            }
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Save directory:");
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal(GUILayout.ExpandWidth(false));
            m_trimSaveFolderPath = GUILayout.TextArea(m_trimSaveFolderPath, GUILayout.MaxWidth(400.0f));
            GUILayout.EndHorizontal();

            GUILayout.BeginHorizontal();
            GUILayout.Label("Trimmed Filename: ");
            m_trimFilename = GUILayout.TextField(m_trimFilename, 32);
            if (GUILayout.Button("Trim & Save"))
            {
               if (m_trimSaveFolderPath != string.Empty && IO.Directory.Exists(m_trimSaveFolderPath) &&
                       m_trimFilename != string.Empty && m_trimFilename.EndsWith(".txt"))
               {
                  // Both a length above 500 ms and an end within this ghost are required.
                  // m_trimEnd can hold a longer ghost's end time from AddGhostData.
                  if (m_trimEnd - m_trimStart > 500)
                  {
                     if (m_trimEnd <= lastFrameTime)
                     {
                        // Joined without a separator, so the folder text must end with one.
                        string filename = m_trimSaveFolderPath + m_trimFilename;
                        SaveTrimmedGhostData(filename);
                     }
                     else
                     {
                        m_trimSaveMsg = "Trim end time has to be less than or equal to this ghost's end time!";
                     }
                  }
                  else
                  {
                     m_trimSaveMsg = "Trimmed recording is not long enough!";
                  }
               }
               else
               {
                  m_trimSaveMsg = "Invalid file name / path!";
               }
            }
            GUILayout.EndHorizontal();

            // The last save result or error stays on screen until another save attempt replaces
            // it.
            if (m_trimSaveMsg != string.Empty)
            {
               GUILayout.BeginHorizontal(GUILayout.ExpandWidth(false));
               {
                  GUILayout.FlexibleSpace();
                  GUILayout.TextArea(m_trimSaveMsg, GUILayout.MaxWidth(400.0f));
                  GUILayout.FlexibleSpace();
               }
               GUILayout.EndHorizontal();
            }
         }
         GUILayout.EndVertical();
      }
   }

   private void CreateGUIForMetaData(GhostMetaData meta)
   {
      // The previous tint is saved and restored at the end, so only the metadata area is drawn
      // green.
      Color col = GUI.color;
      GUI.color = Color.green;

      if (m_drawMetadataGUI == true)
      {
         string metadata = string.Format("Replay Speed : x{0}", m_clock.ClockFactor);

         TimeSpan ts = TimeSpan.FromMilliseconds(m_clock.CurrentTime);
         string timestampString = string.Format("{0}m {1}s {2}ms", ts.Minutes, ts.Seconds, ts.Milliseconds);
         metadata += string.Format("\nClock Time : {0}/{1}", timestampString, m_lastTimestampFormatted);

         // Shows the current frame index against the last index, not against the frame count.
         metadata += string.Format("\nFrame : {0}/{1}", m_focussedGhost.CurrentFrame, m_focussedGhost.GhostFrames.Count - 1);

         metadata += string.Format("\nMetadata Version : {0}", meta.Version);

         // Version 0 shows only the version line, and the race details below are skipped.
         if (meta.Version > 0)
         {
            metadata += string.Format("\nRace GUID : {0}", meta.RaceGUID);
            metadata += string.Format("\nRace Timestamp : {0}", meta.RaceDateTime);
            metadata += string.Format("\nTrack : {0} ({1})", m_trackName, meta.TrackID);
            metadata += string.Format("\nPlayer : {0} ({1})", meta.GamerTag, meta.SSID);

            if (meta.CompetitorSSIDs != null)
            {
               metadata += "\nCompetitor SSIDs:";
               GUILayout.BeginHorizontal();
               {
                  GUILayout.BeginVertical();
                  // SSIDs are taken two at a time. The second one is appended after a ", "
                  // separator.
                  for (int i = 0; i < meta.CompetitorSSIDs.Length; i += 2)
                  {
                     GUILayout.BeginHorizontal();

                     // Two SSIDs per line. With five SSIDs, the lines read "a, b", "c, d" and "e".
                     metadata += string.Format("\n{0}", meta.CompetitorSSIDs[i].ToString());
                     if (i + 1 < meta.CompetitorSSIDs.Length)
                     {
                        metadata += ", " + meta.CompetitorSSIDs[i + 1].ToString();
                     }

                     GUILayout.EndHorizontal();
                  }
                  GUILayout.EndVertical();
               }
               GUILayout.EndHorizontal();
            }
         }

         GUILayout.TextArea(metadata);
      }

      GUI.color = col;
   }

   private void CreateFocusIndicator()
   {
      if (m_focussedGhost.FocusIndicator == null)
      {
         // The indicator is parented to the car pointer one unit above it, so it moves with that
         // car.
         GameObject indicatorGO = Instantiate(m_pointPrefab);
         indicatorGO.transform.parent = m_focussedGhost.User.CarPointer.transform;
         indicatorGO.transform.localPosition = new Vector3(0.0f, 1.0f, 0.0f);
         m_focussedGhost.FocusIndicator = indicatorGO.GetComponent<MeshRenderer>();
      }
   }

   private void CachePositionPointsForLine()
   {
      // A non-null list marks the points as cached for this ghost. Each ghost keeps its own points
      // after focus moves away.
      m_focussedGhost.PositionPointRenderers = new List<MeshRenderer>();
      GameObject lineObject = new GameObject(string.Format("Positions ({0})", m_focussedGhost.GhostMetaData.GamerTag));
      for (int i = 0; i < m_focussedGhost.GhostFrames.Count; i++)
      {
         GhostFrameData frame = m_focussedGhost.GhostFrames[i];
         // One point per recorded frame, lifted 0.5 units. All start hidden until Update shows the
         // window around the current frame.
         GameObject indicatorGO = Instantiate(m_pointPrefab);
         indicatorGO.transform.parent = lineObject.transform;
         indicatorGO.transform.position = new Vector3(frame.PosX, frame.PosY + 0.5f, frame.PosZ);

         MeshRenderer renderer = indicatorGO.GetComponent<MeshRenderer>();
         renderer.enabled = false;
         m_focussedGhost.PositionPointRenderers.Add(renderer);
      }
   }

   private void FocusNextGhost()
   {
      for (int i = 0; i < m_ghosts.Count; i++)
      {
         if (m_ghosts[i] == m_focussedGhost)
         {
            // Wraps around. With three ghosts, Next from index 2 goes to index 0. Nothing happens
            // if the focussed ghost is not in the list.
            int nextIndex = i + 1 < m_ghosts.Count ? i + 1 : 0;
            SetGhostFocus(m_ghosts[nextIndex]);
            return;
         }
      }
   }

   private void FocusPrevGhost()
   {
      for (int i = 0; i < m_ghosts.Count; i++)
      {
         if (m_ghosts[i] == m_focussedGhost)
         {
            // Wraps the other way, so Previous from index 0 goes to the last ghost.
            int prevIndex = i - 1 >= 0 ? i - 1 : m_ghosts.Count - 1;
            SetGhostFocus(m_ghosts[prevIndex]);
            return;
         }
      }
   }

   private void SetGhostFocus(Ghost g)
   {
      // CarCamera is searched for only once and then cached in the field.
      m_carCamera = m_carCamera ?? FindObjectOfType(typeof(CarCamera)) as CarCamera;
      // Points the camera at the new ghost's car. The old ghost's line and indicator are then
      // hidden before the new ghost's indicator is shown.
      m_carCamera.DataProvider = new CarCamera.DefaultDataProvider(g.User.CarPointer.GetComponent<CarLap>());

      if (m_focussedGhost.PositionPointRenderers != null)
      {
         m_focussedGhost.PositionPointRenderers.ForEach((MeshRenderer r) =>
         {
            r.enabled = false;
         });
      }

      if (m_focussedGhost.FocusIndicator != null)
      {
         m_focussedGhost.FocusIndicator.enabled = false;
      }

      if (g.FocusIndicator != null)
      {
         g.FocusIndicator.enabled = true;
      }

      m_focussedGhost = g;
      m_trimStart = 0;
      // Trim bounds reset to the new ghost's full length, so bounds from a longer ghost cannot
      // carry over.
      m_trimEnd = GetLastFrameTime(m_focussedGhost.GhostFrames);
   }

   private static void QuatSlerp(
   float px, float py, float pz, float pw,
   float qx, float qy, float qz, float qw,
   float t,
   out float rx, out float ry, out float rz, out float rw)
   {
      // The 4D dot product of two unit quaternions is the cosine of the angle between them. For
      // identical rotations it is 1, which takes the linear branch and returns p at t = 0.
      float cosTheta = px * qx + py * qy + pz * qz + pw * qw;
      // q and -q are the same rotation, so a negative dot product flips q to take the short way.
      if (cosTheta < 0)
      {
         cosTheta = -cosTheta;
         qx = -qx;
         qy = -qy;
         qz = -qz;
         qw = -qw;
      }
      if (1 + cosTheta > 0.00001f)
      {
         float k0, k1;
         // Near-equal rotations make sin(theta) close to zero, so straight linear weights replace
         // the sine weights to avoid dividing by it.
         if (1 - cosTheta > 0.00001f)
         {
            float theta = Mathf.Acos(cosTheta);
            float coeff = 1 / Mathf.Sin(theta);
            k0 = Mathf.Sin((1 - t) * theta) * coeff;
            k1 = Mathf.Sin(t * theta) * coeff;
         }
         else
         {
            k0 = 1 - t;
            k1 = t;
         }

         rx = k0 * px + k1 * qx;
         ry = k0 * py + k1 * qy;
         rz = k0 * pz + k1 * qz;
         rw = k0 * pw + k1 * qw;
      }
      else
      {
         // For opposite quaternions, the code rotates towards a perpendicular quaternion built
         // from p, so the result stays well defined.
         float k0 = Mathf.Sin((1 - t) * Mathf.PI * 0.5f);
         float k1 = Mathf.Sin(t * Mathf.PI * 0.5f);

         rx = k0 * px - k1 * py;
         ry = k0 * py + k1 * px;
         rz = k0 * pz - k1 * pw;
         rw = k0 * pw + k1 * pz;
      }
   }

   /// <summary>
   /// t is not clamped. From 10 to 20, t = 0.25 gives 12.5, and values outside 0 to 1 extrapolate.
   /// </summary>
   private static float Lerp(float from, float to, float t)
   {
      return from + (to - from) * t;
   }

   /// <summary>
   /// Holds one loaded recording and the per-ghost scene and sampling state that the handler reuses
   /// between frames.
   /// </summary>
   public class Ghost
   {
      public Ghost(int actorNr, List<GhostFrameData> ghostFrames, GhostMetaData meta)
      {
         ActorNumber = actorNr;
         GhostFrames = ghostFrames;
         GhostMetaData = meta;
         // Packet and CarData are created once and reused on every sample, so returned CarData
         // values change on the next GetNormalPacket call.
         Packet = new NormalCarPacket();
         CarData = new NormalCarData();
         CurrentFrame = 0;
         PositionPointRenderers = null;
      }

      public int ActorNumber { get; private set; }

      public List<GhostFrameData> GhostFrames { get; private set; }

      public GhostMetaData GhostMetaData { get; private set; }

      public NormalCarPacket Packet { get; private set; }

      public NormalCarData CarData { get; private set; }

      public UserState User { get; set; }

      /// <summary>
      /// Rewritten by every GetNormalPacket call, including the samples taken while saving a trim.
      /// </summary>
      public int CurrentFrame { get; set; }

      public MeshRenderer FocusIndicator { get; set; }

      /// <summary>
      /// Null until CachePositionPointsForLine runs for this ghost. Callers check for null before
      /// using it.
      /// </summary>
      public List<MeshRenderer> PositionPointRenderers { get; set; }
   }
}
