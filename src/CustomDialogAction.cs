/// <summary>
/// Which dialog button closed it.
/// </summary>
public enum CustomDialogAction
{
    CLOSE_PRIMARY_BTN,
    CLOSE_SECONDARY_BTN
}
