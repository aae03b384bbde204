/// <summary>
/// Two kinds of dialog message: GENERAL, the default value 0, or ERROR.
/// </summary>
public enum DialogMessageType
{
    GENERAL,
    ERROR
}
