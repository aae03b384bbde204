/// <summary>
/// What an SMS verification is for: REGISTER (value 0) or FORGET_PW (value 1).
/// </summary>
public enum SMSVerify
{
    REGISTER,
    FORGET_PW
}
