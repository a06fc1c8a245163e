// Stands in for GameAnalytics' progression status (GameAnalyticsSDK.GA_Progression is a namespace here, as the game names it).
namespace GameAnalyticsSDK.GA_Progression
{
    public enum GA_ProgressionStatus
    {
        GAProgressionStatusStart,
        GAProgressionStatusComplete,
        GAProgressionStatusFail
    }
}
