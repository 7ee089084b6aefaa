/*
 * Places the camera behind and above whichever car its data provider names, after each frame's
 * movement. DefaultDataProvider supplies a CarLap's transform, and with no provider the camera
 * stays where it is.
 */
using UnityEngine;

/// <summary>
/// Follows the car its data provider gives, from behind and above.
/// </summary>
public class CarCamera : MonoBehaviour
{
   private static readonly Vector3 sm_offset = new Vector3(0.0f, 3.0f, -6.0f);

   public interface IDataProvider
   {
      Transform CarTransform { get; }
   }

   public IDataProvider DataProvider { get; set; }

   private void LateUpdate()
   {
      if (DataProvider != null)
      {
         Transform car = DataProvider.CarTransform;
         // The offset is turned by the car's rotation. With no rotation, a car at (10, 0, 0) puts
         // the camera at (10, 3, -6).
         transform.position = car.position + car.rotation * sm_offset;
         transform.rotation = car.rotation;
      }
   }

   public class DefaultDataProvider : IDataProvider
   {
      private CarLap m_lap;

      public DefaultDataProvider(CarLap lap)
      {
         m_lap = lap;
      }

      public Transform CarTransform
      {
         get
         {
            return m_lap.transform;
         }
      }
   }
}
