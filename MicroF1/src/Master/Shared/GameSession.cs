/*
 * Keeps one static user set for the session, holding the local player's UserState.
 */
namespace Master.Shared
{
   public static class GameSession
   {
      public static readonly SessionUsers Users = new SessionUsers();

      public class SessionUsers
      {
         public readonly UserState LocalUser = new UserState();
      }
   }
}
