/// <summary>
/// Marks a platform's analytics handler.
/// </summary>
public interface BaseUMAnalyticsInterface
{
}
