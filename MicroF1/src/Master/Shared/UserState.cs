using UnityEngine;

namespace Master.Shared
{
   /// <summary>
   /// A user in the session: what they are doing and the car they drive.
   /// </summary>
   public class UserState
   {
      public EUserState State { get; set; }

      public GameObject CarPointer { get; set; }
   }
}
