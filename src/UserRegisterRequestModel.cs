/*
 * Request body for sign-up; NewUserRegister fills gender with an enum member name and region with
 * the current region or "undefined".
 */
using UnityEngine;

public class UserRegisterRequestModel
{
    public string phone;
    public string name;
    public string profilePic;
    public string password;
    public string passwordConfirm;
    public string dob;
    public bool dobHidden;
    public string gender;
    public string verifyCode;
    public string region;
}
