using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Accounts through the Player's scenes: login, register, forgotten password, profile picture,
/// edit profile, session restore and expired token, then the field checks and error paths.</summary>
[Collection("app")]
public class AccountTests : IDisposable
{
    /// <summary>
    /// Read from Constraint so the test follows whatever key the app stores the access token under.
    /// </summary>
    static readonly string TokenKey = Constraint.PrefKey.Authorization_accessToken;
    /// <summary>
    /// A fresh folder per run, so pictures written by Picture never meet files from another run.
    /// </summary>
    static readonly string PictureDir = Path.Combine(Path.GetTempPath(), "account-tests-" + Guid.NewGuid().ToString("N"));
    readonly CmsServer.CmsServer m_server;
    Player.Host m_host;

    public AccountTests(CmsFixture fixture)
    {
        m_server = fixture.Server;
    }

    /// <summary>
    /// The fixture's server is shared by the whole collection, so a shortened token lifetime must
    /// not leak into the next test.
    /// </summary>
    public void Dispose()
    {
        m_server.TokenLifetimeSeconds = null;
    }

    #region Helpers

    /// <summary>
    /// Gives back the joined output of every command, so a "show" placed last can be asserted on.
    /// </summary>
    string Run(params string[] commands)
    {
        string output = string.Empty;
        foreach (var command in commands) output += m_host.Run(command);
        return output;
    }

    string Screen()
    {
        return m_host.Run("show");
    }

    /// <summary>
    /// The line a dialog prints on screen; tests look for it with Contains.
    /// </summary>
    static string Dialog(string message)
    {
        return "Content: \"" + message + "\"";
    }

    /// <summary>
    /// The side length is what later tells pictures apart: the tests check the uploaded texture
    /// width (8 or 16).
    /// </summary>
    static string Picture(string name, int size)
    {
        Directory.CreateDirectory(PictureDir);
        string path = Path.Combine(PictureDir, name + ".png");
        File.WriteAllBytes(path, new Texture2D(size, size).EncodeToPNG());
        return path;
    }

    static AccManager Acc { get { return Singleton<AccManager>.Instance; } }

    /// <summary>A fresh start, a pack opened, a target seen and 开始 clicked while logged out: the Login scene.</summary>
    void StartAtLogin()
    {
        m_host = CmsFixture.StartApp();
        Run("wait 4", "click 动物", "wait 3", "see animals_cat", "wait 2.5", "click 开始", "wait 3");
        Assert.StartsWith("== Login ==", Screen());
    }

    string RequestCode(string page, string phone, string action)
    {
        // Reads the code the server recorded for this phone and action; an empty one fails here,
        // not in a later step.
        Run("type " + page + "/Phone " + phone, "click " + page + "/RequestVerifyCodeButton", "wait 1");
        string code = m_server.LastCode(phone, action);
        Assert.False(string.IsNullOrEmpty(code));
        return code;
    }

    /// <summary>Fills the register page; the age picker is only opened and finished when pickAge.</summary>
    void FillRegister(string name, int gender, string phone, string password, string confirm, string code, bool pickAge)
    {
        Run("type Name " + name, "choose Gender " + gender, "type RegisterPage/Phone " + phone,
            "type RegisterPage/Password " + password, "type ConfirmPassword " + confirm, "type VerifyCode " + code);
        // Without this the age stays unset, and register then refuses with InvalidAge (see
        // RegisterChecks).
        if (pickAge) Run("click PickerField", "wait 1", "click FinishButton", "wait 1");
    }

    /// <summary>Registers through the register page (age kept secret) and so logs in: back on LocalAR.</summary>
    void Register(string phone, string password)
    {
        StartAtLogin();
        Run("click RegisterButton", "wait 1.5");
        string code = RequestCode("RegisterPage", phone, "register");
        FillRegister("Alice", 2, phone, password, password, code, true);
        Run("click ConfirmButton", "wait 3");
        Assert.StartsWith("== LocalAR ==", Screen());
    }

    void Logout()
    {
        Run("click MenuButton", "wait 1", "click LogoutButton", "wait 3");
        Assert.StartsWith("== Login ==", Screen());
    }

    void OpenEditProfile()
    {
        Run("click MenuButton", "wait 1", "click SettingButton", "wait 3");
        Assert.StartsWith("== EditProfile ==", Screen());
    }

    #endregion

    #region Account flows

    [Fact]
    public void LoginStoresTokenAndProfileAndReturnsToLocalAR()
    {
        Register("13700000001", "pw-login");
        Logout();
        Assert.False(Acc.isLogin);

        Run("type LoginPage/Phone 13700000001", "type LoginPage/Password pw-login", "click LoginPage/LoginButton", "wait 3");

        Assert.StartsWith("== LocalAR ==", Screen());
        Assert.False(string.IsNullOrEmpty(PlayerPrefs.GetString(TokenKey)));
        Assert.Equal("13700000001", Acc.UserProfile.phone);
        Assert.Contains("UserName: \"Alice\"", Run("click MenuButton", "wait 1", "show"));
    }

    [Fact]
    public void RegisterWithSmsCodeAndAgePickerCreatesAccountAndLogsIn()
    {
        StartAtLogin();
        Run("click RegisterButton", "wait 1.5");
        string code = RequestCode("RegisterPage", "13700000002", "register");
        // Picks a code that can't be the real one ("111111" only when the real code is "000000"),
        // so the first confirm must be refused.
        FillRegister("Bella", 1, "13700000002", "pw-reg", "pw-reg", code == "000000" ? "111111" : "000000", false);

        // Year, month and day columns; with the asserts below, 10 on the year gives nine years
        // back and 3 and 5 give March 5, as 20, 1, 1 give nineteen years back, January 1 in the
        // edit test.
        Run("click PickerField", "wait 1", "scroll Age#1 10", "scroll Age#2 3", "scroll Age#3 5");
        Assert.Contains("[row \"5\"]", Screen());
        Run("click FinishButton", "wait 1");
        var dob = new DateTime(DateTime.Today.Year - 9, 3, 5);
        // The picker shows whatever Calculation.GetYearPass makes of the chosen date.
        Assert.Contains("PickerText: \"" + Calculation.GetYearPass(DateTime.Now, dob) + "\"", Screen());

        Run("click ConfirmButton", "wait 3");
        Assert.Contains(Dialog(CmsServer.CmsServer.MsgBadCode), Screen());
        Assert.False(Acc.isLogin);

        // PrimaryButton closes the error dialog; the rest of the form is kept, so only the code is
        // typed again.
        Run("click PrimaryButton", "type VerifyCode " + code, "click ConfirmButton", "wait 3");
        Assert.StartsWith("== LocalAR ==", Screen());
        Assert.Equal("Bella", Acc.UserProfile.name);
        // Gender choice 1 is stored as "male" (and shows as "男" in
        // EditedProfileIsSavedAndShownAfterRestart).
        Assert.Equal("male", Acc.UserProfile.gender);
        Assert.Equal(dob.ToString("yyyy-MM-dd"), Acc.UserProfile.dateOfBirth);
        Assert.False(Acc.UserProfile.dobHidden);
    }

    [Fact]
    public void ForgottenPasswordIsResetWithSmsCodeAndLogsIn()
    {
        Register("13700000003", "pw-old");
        Logout();
        Run("click ForgotPWButton", "wait 1.5");
        string code = RequestCode("ForgotPwPage", "13700000003", "forgetpassword");
        Run("type ForgotPwPage/VerifyCode " + code, "type NewPassword pw-new", "type ConfirmNewPassword pw-new",
            "click ForgotPwPage/ConfirmButton", "wait 3");

        Assert.StartsWith("== LocalAR ==", Screen());
        Assert.True(Acc.isLogin);

        Logout();
        Run("type LoginPage/Phone 13700000003", "type LoginPage/Password pw-new", "click LoginPage/LoginButton", "wait 3");
        Assert.StartsWith("== LocalAR ==", Screen());
    }

    [Fact]
    public void ProfilePictureFromGalleryOrCameraIsShownAndUploaded()
    {
        StartAtLogin();
        Run("click RegisterButton", "wait 1.5");
        Run("click UserIconButton", "click GalleryButton", "pick " + Picture("gallery", 8), "wait 1");
        Assert.Contains("UserIcon: <image gallery>", Screen());

        // Cancelling the camera must keep the gallery picture and still close the choice panel.
        Run("click UserIconButton", "click CameraButton", "cancel", "wait 1");
        var screen = Screen();
        Assert.Contains("UserIcon: <image gallery>", screen);
        Assert.DoesNotContain("CameraButton", screen);

        Run("click UserIconButton", "click CameraButton", "pick " + Picture("photo", 16), "wait 1");
        // A camera picture is named camera_… rather than after the picked file.
        Assert.Contains("UserIcon: <image camera_", Screen());

        string code = RequestCode("RegisterPage", "13700000004", "register");
        FillRegister("Cathy", 2, "13700000004", "pw-pic", "pw-pic", code, true);
        Run("click ConfirmButton", "wait 3");

        Assert.StartsWith("== LocalAR ==", Screen());
        // 16 is the camera picture, so the last choice, not the first, was uploaded.
        Assert.Equal(16, Acc.UserIcon.texture.width);
    }

    [Fact]
    public void EditedProfileIsSavedAndShownAfterRestart()
    {
        Register("13700000005", "pw-edit");
        OpenEditProfile();
        Run("type Name Dora", "choose Gender 1", "click PickerField", "wait 1",
            "scroll Age#1 20", "scroll Age#2 1", "scroll Age#3 1", "click FinishButton", "wait 1",
            "click UserIconButton", "click GalleryButton", "pick " + Picture("edited", 8), "wait 1",
            "click ConfirmButton", "wait 3");
        Assert.StartsWith("== LocalAR ==", Screen());

        // restart keeps the data folder, so the token and profile stored above are read again.
        m_host = CmsFixture.StartApp(restart: true);
        Run("wait 4", "click 动物", "wait 3");
        OpenEditProfile();

        var dob = new DateTime(DateTime.Today.Year - 19, 1, 1);
        var screen = Screen();
        Assert.Contains("Name: [input \"Dora\"]", screen);
        Assert.Contains("Gender: [dropdown 1 \"男\"]", screen);
        Assert.Contains("PickerText: \"" + Calculation.GetYearPass(DateTime.Now, dob) + "\"", screen);
        Assert.Equal(dob.ToString("yyyy-MM-dd"), Acc.UserProfile.dateOfBirth);
        // 8 is the "edited" picture, so the new icon came back after the restart.
        Assert.Equal(8, Acc.UserIcon.texture.width);
    }

    [Fact]
    public void SecondStartRestoresTheSession()
    {
        Register("13700000006", "pw-restore");
        string token = PlayerPrefs.GetString(TokenKey);

        m_host = CmsFixture.StartApp(restart: true);
        Run("wait 4");

        Assert.True(Acc.isLogin);
        Assert.Equal("13700000006", Acc.UserProfile.phone);
        Assert.Equal(token, PlayerPrefs.GetString(TokenKey));
    }

    [Fact]
    public void ExpiredTokenLogsOutAndShowsInvalidLoginThenSplash()
    {
        // With a 2 s lifetime, the 2100 ms sleep below leaves the token expired before the next
        // request.
        m_server.TokenLifetimeSeconds = 2;
        Register("13700000007", "pw-expire");
        OpenEditProfile();
        Thread.Sleep(2100);

        Run("type Name Eve", "click ConfirmButton", "wait 2");
        Assert.Contains(Dialog(Constraint.ErrorMsg.InvalidLogin), Screen());
        Assert.False(Acc.isLogin);
        // An expired token also removes the stored one, not just the login flag.
        Assert.False(PlayerPrefs.HasKey(TokenKey));

        Run("click PrimaryButton", "wait 3");
        Assert.StartsWith("== Splash ==", Screen());
    }

    #endregion

    #region Field checks and error paths

    [Theory]
    [InlineData("", "pw")]
    [InlineData("13700000010", "")]
    [InlineData("", "")]
    public void LoginWithAnEmptyFieldShowsInvalidLoginDataInline(string phone, string password)
    {
        StartAtLogin();
        Run("type LoginPage/Phone " + phone, "type LoginPage/Password " + password, "click LoginPage/LoginButton", "wait 2");

        var screen = Screen();
        Assert.Contains("InvalidInfo: \"" + Constraint.ErrorMsg.InvalidLoginData + "\"", screen);
        // Empty fields are refused inline, without a dialog and without asking the server.
        Assert.DoesNotContain("Content:", screen);
        // GetString falls back to "", so this proves no token was stored.
        Assert.Equal(string.Empty, PlayerPrefs.GetString(TokenKey));
    }

    [Fact]
    public void LoginWithAWrongPasswordShowsTheServerMessage()
    {
        Register("13700000011", "pw-right");
        Logout();
        Run("type LoginPage/Phone 13700000011", "type LoginPage/Password pw-wrong", "click LoginPage/LoginButton", "wait 2");

        var screen = Screen();
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains(Dialog(CmsServer.CmsServer.MsgBadLogin), screen);
        Assert.False(Acc.isLogin);
    }

    [Fact]
    public void LoginWhoseProfileFetchFailsShowsTheServerMessage()
    {
        StartAtLogin();
        CmsFixture.SignIn("13700000018", login: false);
        // A lifetime of 0 makes the token the login returns already expired, so the profile fetch
        // that follows is refused.
        m_server.TokenLifetimeSeconds = 0;
        Run("type LoginPage/Phone 13700000018", "type LoginPage/Password pw1234", "click LoginPage/LoginButton", "wait 2");

        var screen = Screen();
        Assert.StartsWith("== Login ==", screen);
        Assert.Contains(Dialog(CmsServer.CmsServer.MsgInvalidToken), screen);
    }

    /// <summary>
    /// Unlike forgot password, register lists every failed rule, one per line, in the order of the
    /// last row.
    /// </summary>
    public static TheoryData<string, int, string, string, string, string, bool, string> RegisterChecks =
        new TheoryData<string, int, string, string, string, string, bool, string>
        {
            { "Fay", 2, "13700000012", "pw", "pw", "123456", false, Constraint.ErrorMsg.InvalidAge },
            { "", 2, "13700000012", "pw", "pw", "123456", true, Constraint.ErrorMsg.InvalidName },
            { "Fay", 0, "13700000012", "pw", "pw", "123456", true, Constraint.ErrorMsg.InvalidGender },
            { "Fay", 2, "", "pw", "pw", "123456", true, Constraint.ErrorMsg.InvildPhoneNumber },
            { "Fay", 2, "13700000012", "", "", "123456", true, Constraint.ErrorMsg.InvalidPW },
            { "Fay", 2, "13700000012", "pw", "pw2", "123456", true, Constraint.ErrorMsg.InvalidConfirmPW },
            { "Fay", 2, "13700000012", "pw", "pw", "", true, Constraint.ErrorMsg.InvalidVerifyCode },
            { "", 0, "", "", "x", "", false, string.Join("\n", Constraint.ErrorMsg.InvalidAge, Constraint.ErrorMsg.InvalidName,
                Constraint.ErrorMsg.InvalidGender, Constraint.ErrorMsg.InvildPhoneNumber, Constraint.ErrorMsg.InvalidPW,
                Constraint.ErrorMsg.InvalidConfirmPW, Constraint.ErrorMsg.InvalidVerifyCode) },
        };

    [Theory]
    [MemberData(nameof(RegisterChecks))]
    public void RegisterFieldChecksShowEveryFailedRule(string name, int gender, string phone, string password, string confirm,
        string code, bool pickAge, string message)
    {
        StartAtLogin();
        Run("click RegisterButton", "wait 1.5");
        FillRegister(name, gender, phone, password, confirm, code, pickAge);
        Run("click ConfirmButton", "wait 2");

        Assert.Contains(Dialog(message), Screen());
        Assert.False(Acc.isLogin);
    }

    [Fact]
    public void RequestingACodeWithoutAPhoneShowsInvalidPhoneNumber()
    {
        StartAtLogin();
        Run("click RegisterButton", "wait 1.5", "click RegisterPage/RequestVerifyCodeButton", "wait 1");
        Assert.Contains(Dialog(Constraint.ErrorMsg.InvildPhoneNumber), Screen());
    }

    /// <summary>
    /// Only the first failed rule is shown; "pw" against "Pw" shows the confirm check is
    /// case-sensitive.
    /// </summary>
    public static TheoryData<string, string, string, string, string> ForgotChecks =
        new TheoryData<string, string, string, string, string>
        {
            { "", "123456", "pw", "pw", Constraint.ErrorMsg.InvildPhoneNumber },
            { "13700000013", "", "pw", "pw", Constraint.ErrorMsg.InvalidVerifyCode },
            { "13700000013", "123456", "", "", Constraint.ErrorMsg.InvalidPW },
            { "13700000013", "123456", "pw", "", Constraint.ErrorMsg.InvalidConfirmPW },
            { "13700000013", "123456", "pw", "Pw", Constraint.ErrorMsg.InvalidConfirmPW },
        };

    [Theory]
    [MemberData(nameof(ForgotChecks))]
    public void ForgotPasswordFieldChecksShowTheFirstFailedRule(string phone, string code, string password, string confirm, string message)
    {
        StartAtLogin();
        Run("click ForgotPWButton", "wait 1.5", "type ForgotPwPage/Phone " + phone, "type ForgotPwPage/VerifyCode " + code,
            "type NewPassword " + password, "type ConfirmNewPassword " + confirm, "click ForgotPwPage/ConfirmButton", "wait 2");

        Assert.Contains(Dialog(message), Screen());
    }

    [Fact]
    public void ForgotPasswordWithAWrongCodeIsRefused()
    {
        Register("13700000014", "pw-keep");
        Logout();
        Run("click ForgotPWButton", "wait 1.5");
        string code = RequestCode("ForgotPwPage", "13700000014", "forgetpassword");
        // Same trick as in the register test: a code that differs from the real one.
        Run("type ForgotPwPage/VerifyCode " + (code == "000000" ? "111111" : "000000"), "type NewPassword pw-lost",
            "type ConfirmNewPassword pw-lost", "click ForgotPwPage/ConfirmButton", "wait 2");

        Assert.Contains(Dialog(CmsServer.CmsServer.MsgBadCode), Screen());
        Assert.False(Acc.isLogin);
    }

    [Fact]
    public void APictureThePickerCannotLoadShowsAnErrorAndKeepsTheIcon()
    {
        StartAtLogin();
        // missing.png is never written, so the picker can't load it.
        Run("click RegisterButton", "wait 1.5", "click UserIconButton", "click GalleryButton",
            "pick " + Path.Combine(PictureDir, "missing.png"), "wait 1");

        var screen = Screen();
        Assert.Contains("Title: \"" + Constraint.ErrorMsg.ErrorTitle + "\"", screen);
        Assert.Contains("UserIcon: <image default_icon>", screen);
        Assert.DoesNotContain("GalleryButton", screen);
    }

    [Theory]
    [InlineData("", 1)]
    [InlineData("Gina", 0)]
    public void EditProfileChecksNameAndGender(string name, int gender)
    {
        // When only gender fails, the expected message starts with "\n": an empty line stands
        // where the name error would be.
        string message = name == "" ? Constraint.ErrorMsg.InvalidName : "\n" + Constraint.ErrorMsg.InvalidGender;
        // Separate phones, since accounts stay on the shared server between cases.
        Register(gender == 0 ? "13700000015" : "13700000016", "pw-check");
        OpenEditProfile();
        Run("type Name " + name, "choose Gender " + gender, "click ConfirmButton", "wait 2");

        var screen = Screen();
        Assert.StartsWith("== EditProfile ==", screen);
        Assert.Contains(Dialog(message), screen);
    }

    [Fact]
    public void AProfileUpdateTheServerRefusesRejects()
    {
        m_server.TokenLifetimeSeconds = 2;
        Register("13700000017", "pw-refused");
        OpenEditProfile();
        Thread.Sleep(2100);

        // Called directly so the refusal comes back as the operation's error rather than through a
        // dialog.
        var edit = Singleton<EditProfileSceneManager>.Instance.EditProfile("Eve", null, "", "2010/01/02", "female");
        Assert.Equal(CmsServer.CmsServer.MsgInvalidToken, Pump.Error(edit).Message);
    }

    #endregion
}
