public class EditUserProfileRequestModel
{
    public string name;
    public string newPassword;
    /// <summary>
    /// Sent as a string even though the values are numeric codes.
    /// </summary>
    public string gender; //Male: 1;Female: 2;NotKnown: 0
    public string dob; //Format “YYYY-MM-DD”
    public bool dobHidden;
    public string profilePic;
}
