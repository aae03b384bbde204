/// <summary>
/// Reply shapes for user endpoints: the login-style reply nests a profile with access and refresh
/// tokens, while the profile reply carries the profile alone, each beside a code and message.
/// </summary>
public class BaseUserData
{
	public int code;
	public string msg;
    public UserData data;

    public class UserData
    {
		public UserProfile profile;
		public string accessToken;
		public string refreshToken;
    }
}
public class UserProfile
{
	public string _id;
	public string name;
	public string phone;
	public string gender;
	public string region;
	public string dateOfBirth;
	public bool dobHidden;
	public string profilePic;
}
public class BaseUserProfile
{
	public int code;
	public string msg;
	public UserProfile data;
}
