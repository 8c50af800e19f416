/*
 * Static helpers that report achievements and scores through PlayGamesService. Every Report method
 * first checks that a player is signed in and returns without doing anything when no one is, so
 * callers can call them at any time. The five achievement methods differ only in the id they
 * unlock and the callback they pass. The two score methods send the given value through
 * ReportScore.
 */
namespace CarGame
{
	public static class Achievements
	{
		public static void ReportAchievement1()
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_1";
			
			// The unlock runs through the service and reports its outcome to the matching
			// OnAchievementNReported callback.
			PlayGamesService.UnlockAchievement(achievementId, OnAchievement1Reported);
		}
		
		public static void ReportAchievement2()
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_2";
			
			PlayGamesService.UnlockAchievement(achievementId, OnAchievement2Reported);
		}
		
		public static void ReportAchievement3()
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_3";
			
			PlayGamesService.UnlockAchievement(achievementId, OnAchievement3Reported);
		}
		
		public static void ReportAchievement4()
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_4";
			
			PlayGamesService.UnlockAchievement(achievementId, OnAchievement4Reported);
		}
		
		public static void ReportAchievement5()
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_5";
			
			PlayGamesService.UnlockAchievement(achievementId, OnAchievement5Reported);
		}
		
		public static void ReportScore1(long score)
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			// The score is passed on as a long without any change or range check.
			PlayGamesService.ReportScore("", score);
		}
		
		public static void ReportScore2(long score)
		{
			if (!PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			PlayGamesService.ReportScore("", score);
		}
		
		private static void OnAchievement1Reported(bool success)
		{
		}
		
		private static void OnAchievement2Reported(bool success)
		{
		}
		
		private static void OnAchievement3Reported(bool success)
		{
		}
		
		private static void OnAchievement4Reported(bool success)
		{
		}
		
		private static void OnAchievement5Reported(bool success)
		{
		}
	}	
}
