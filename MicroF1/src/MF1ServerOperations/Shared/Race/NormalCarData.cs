namespace MF1ServerOperations.Shared.Race
{
   /// <summary>
   /// One car's state as the race sends it: position, rotation, velocity, send time and progress.
   /// </summary>
   public class NormalCarData
   {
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
      public int Timestamp;
      public float NormalisedTrackPosition;
   }
}
