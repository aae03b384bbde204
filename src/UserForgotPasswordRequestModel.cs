/// <summary>
/// Request body for resetting a password with phone, verify code and a repeated new password.
/// </summary>
public class UserForgotPasswordRequestModel
{
    public string phone;
    public string password;
    public string verifyCode;
    public string passwordConfirm;
}
