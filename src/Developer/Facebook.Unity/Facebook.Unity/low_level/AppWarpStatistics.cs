public interface AppWarpStatistics
{
}
