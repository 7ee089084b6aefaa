/*
 * Stages a session user's state can be in, from none to finished.
 */
namespace Master.Shared
{
   public enum EUserState
   {
      None,
      Loading,
      Racing,
      Finished
   }
}
