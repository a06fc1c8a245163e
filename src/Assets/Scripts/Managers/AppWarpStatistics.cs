/// <summary>
/// Empty marker interface that Statistics implements next to IPropertyConverter.
/// </summary>
public interface AppWarpStatistics
{
}
