/// <summary>
/// Request body for phone-and-password login.
/// </summary>
public class UserLoginRequestModel
{
    public string phone;
    public string password;
}
