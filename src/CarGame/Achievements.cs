namespace CarGame
{
	public static class Achievements
	{
		public static void ReportAchievement1()
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_1";
			
			SocialService.ReportProgress(achievementId, OnAchievement1Reported);
		}
		
		public static void ReportAchievement2()
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_2";
			
			SocialService.ReportProgress(achievementId, OnAchievement2Reported);
		}
		
		public static void ReportAchievement3()
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_3";
			
			SocialService.ReportProgress(achievementId, OnAchievement3Reported);
		}
		
		public static void ReportAchievement4()
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_4";
			
			SocialService.ReportProgress(achievementId, OnAchievement4Reported);
		}
		
		public static void ReportAchievement5()
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			string achievementId = "YOUR_ACHIEVEMENT_ID_5";
			
			SocialService.ReportProgress(achievementId, OnAchievement5Reported);
		}
		
		public static void ReportScore1(long score)
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			SocialService.ReportScore("", score);
		}
		
		public static void ReportScore2(long score)
		{
			if (!SocialService.IsAuthenticated())
			{
				return;
			}
			
			SocialService.ReportScore("", score);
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
