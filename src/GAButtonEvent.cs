/// <summary>
/// One button event value, Click, which is also the enum's default (0).
/// </summary>
public enum GAButtonEvent
{
    Click
}
