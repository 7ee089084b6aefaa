using System;

namespace MF1ServerOperations.Shared.Race
{
   /// <summary>
   /// One recorded frame of a ghost lap; Time is in ms.
   /// </summary>
   [Serializable]
   public class GhostFrameData
   {
      public int ActorNr;
      public int Time;
      public float NormalisedTrackPosition;
      public float PosX;
      public float PosY;
      public float PosZ;
      public float RotX;
      public float RotY;
      public float RotZ;
      public float RotW;
      public float VelX;
      public float VelY;
      public float VelZ;
   }
}
