/*
 * Holds the player's current challenge list and team as static state shared across the game. The
 * list sums its challenges' stars or bonus stars, and an empty list gives 0.
 */
using System.Collections.Generic;

/// <summary>
/// The challenges and team the player is on now.
/// </summary>
public static class ChallengeContext
{
	public class Challenge
	{
		public int Stars;
		public int BonusStars;
	}

	public class ChallengeList : List<Challenge>
	{
		public int QueryBonusStars()
		{
			int total = 0;
			foreach (Challenge challenge in this)
			{
				total += challenge.BonusStars;
			}
			return total;
		}

		public int QuerryAllStars()
		{
			int total = 0;
			foreach (Challenge challenge in this)
			{
				total += challenge.Stars;
			}
			return total;
		}
	}

	public class Team
	{
		public string FriendlyName;
	}

	public static ChallengeList CurrentListOfChallenges = new ChallengeList();
	public static Team CurrentTeam = new Team();
}
