namespace CarGame
{
	public static class Achievements
	{
		public static void ReportAchievement1()
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_1";
			
			쩇.PlayGamesService.UnlockAchievement(achievementId, OnAchievement1Reported);
		}
		
		public static void ReportAchievement2()
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_2";
			
			쩇.PlayGamesService.UnlockAchievement(achievementId, OnAchievement2Reported);
		}
		
		public static void ReportAchievement3()
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_3";
			
			쩇.PlayGamesService.UnlockAchievement(achievementId, OnAchievement3Reported);
		}
		
		public static void ReportAchievement4()
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_4";
			
			쩇.PlayGamesService.UnlockAchievement(achievementId, OnAchievement4Reported);
		}
		
		public static void ReportAchievement5()
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_5";
			
			쩇.PlayGamesService.UnlockAchievement(achievementId, OnAchievement5Reported);
		}
		
		public static void ReportScore1(long score)
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			쩇.PlayGamesService.ReportScore("", score);
		}
		
		public static void ReportScore2(long score)
		{
			if (!쩇.PlayGamesService.IsSignedIn())
			{
				return;
			}
			
			쩇.PlayGamesService.ReportScore("", score);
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
