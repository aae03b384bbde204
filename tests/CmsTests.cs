/*
 * Drives the app's own handlers for users, start-up, AR images and push against the in-process CMS
 * server. It checks what the handlers return and also what they leave behind in PlayerPrefs,
 * AccManager and the server's state folder. The constructor starts each test on a fresh app with a
 * cleared data folder. The helpers ask the app for a verification code, read the issued code back
 * from the server, and register or log in, pumping each promise until it settles. The single
 * server is shared by the whole run, so each test uses its own phone numbers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

[Collection("app")]
public class CmsTests
{
    /// <summary>
    /// PlayerPrefs key under which the app keeps its access token; tests read it to see login,
    /// logout and token rotation.
    /// </summary>
    static readonly string TokenKey = Constraint.PrefKey.Authorization_accessToken;
    readonly CmsServer.CmsServer m_server;

    /// <summary>
    /// xUnit builds a new instance per test, so every test restarts the app on a cleared app data
    /// folder, while the server and its data stay as earlier tests left them.
    /// </summary>
    public CmsTests(CmsFixture fixture)
    {
        m_server = fixture.Server;
        CmsFixture.StartApp();
    }

    /// <summary>
    /// Checks that the handler wrote the expected action name into the model (SMSVerify.REGISTER
    /// gives "register"), then fetches the code the server issued for that phone and action; an
    /// empty code fails here rather than later at registration.
    /// </summary>
    string SendCode(string phone, SMSVerify type, string action)
    {
        var model = new SMSVerifyRequestModel { phone = phone, deviceId = "test-device" };
        Pump.Ok(UserHandler.requestSMSVerify(model, type));
        Assert.Equal(action, model.action);
        string code = m_server.LastCode(phone, action);
        Assert.False(string.IsNullOrEmpty(code));
        return code;
    }

    /// <summary>
    /// The tests later assert on the name, gender and birth date fixed here.
    /// </summary>
    static UserRegisterRequestModel Registration(string phone, string password, string code)
    {
        return new UserRegisterRequestModel
        {
            phone = phone, name = "Alice", password = password, passwordConfirm = password,
            dob = "2010-01-02", dobHidden = false, gender = "male", verifyCode = code, region = "cn",
        };
    }

    void Register(string phone, string password)
    {
        string code = SendCode(phone, SMSVerify.REGISTER, "register");
        Pump.Ok(UserHandler.userRegister(Registration(phone, password, code)));
    }

    static void Login(string phone, string password)
    {
        Pump.Ok(UserHandler.login(new UserLoginRequestModel { phone = phone, password = password }));
    }

    /// <summary>
    /// One account end to end: the profile held by AccManager after login, the fetched and edited
    /// profile, a password reset, then a second login.
    /// </summary>
    [Fact]
    public void AccountLifecycleThroughUserHandler()
    {
        const string phone = "13800000001";
        Register(phone, "secret1");

        Login(phone, "secret1");
        string firstToken = PlayerPrefs.GetString(TokenKey);
        Assert.False(string.IsNullOrEmpty(firstToken));
        var held = Singleton<AccManager>.Instance.UserProfile;
        Assert.Equal(phone, held.phone);
        Assert.Equal("Alice", held.name);
        Assert.True(Singleton<AccManager>.Instance.isLogin);

        var fetched = Pump.Value(UserHandler.getUserProfile());
        Assert.Equal(phone, fetched.phone);
        Assert.Equal("male", fetched.gender);
        Assert.Equal("2010-01-02", fetched.dateOfBirth);

        // Only the name is sent; gender coming back unchanged shows unspecified fields are kept,
        // and AccManager's copy must follow the reply.
        var updated = Pump.Value(UserHandler.updateUserProfile(new EditUserProfileRequestModel { name = "Bob" }));
        Assert.Equal("Bob", updated.name);
        Assert.Equal("male", updated.gender);
        Assert.Equal("Bob", Singleton<AccManager>.Instance.UserProfile.name);

        Assert.True(Pump.Value(UserHandler.checkLogined()));

        string resetCode = SendCode(phone, SMSVerify.FORGET_PW, "forgetpassword");
        Pump.Ok(UserHandler.forgotPassword(new UserForgotPasswordRequestModel
        {
            phone = phone, password = "secret2", passwordConfirm = "secret2", verifyCode = resetCode,
        }));

        Login(phone, "secret2");
        string secondToken = PlayerPrefs.GetString(TokenKey);
        Assert.False(string.IsNullOrEmpty(secondToken));
        // A new login must store a new token, and the name edited before the reset survives it.
        Assert.NotEqual(firstToken, secondToken);
        Assert.Equal("Bob", Singleton<AccManager>.Instance.UserProfile.name);
    }

    [Fact]
    public void ContentEndpointsThroughHandlers()
    {
        Pump.Value(StartUpHandler.startUp());
        var bundles = Singleton<GeneralManager>.Instance.startUpData.bundles;
        // Exactly these two packs in this order, each url ending in its own zip under
        // static/packs.
        Assert.Equal(new[] { "animals", "world" }, bundles.Select(b => b.category).ToArray());
        Assert.All(bundles, b => Assert.EndsWith("static/packs/" + b.category + ".zip", b.url));

        Pump.Ok(StartUpHandler.checkZipVersion());
        var animals = StartUpHandler.ZipVersions.Single(z => z._id == "animals");
        Assert.True(animals.zipVersion > 0);
        // A local version of 0 is behind the server's, so the zip link comes back; once the
        // versions match the result is an empty string.
        Assert.Equal(animals.zipLink, StartUpHandler.CheckBundleUpdate("animals", 0));
        Assert.EndsWith("static/packs/animals.zip", animals.zipLink);
        Assert.Equal(string.Empty, StartUpHandler.CheckBundleUpdate("animals", animals.zipVersion));

        var metas = Pump.Value(ARImageHandler.getMetadata(new[] { "animals_cat", "world_china" }));
        Assert.Equal(new[] { "animals_cat", "world_china" }, metas.Select(m => m.id).ToArray());
        Assert.NotEmpty(metas[0].sequence);

        // The push registration is not awaited, so frames are pumped until no request is in flight
        // and the server has written push.json, up to Pump.MaxFrames.
        Singleton<PushNotificationHandlerAOS>.Instance.firstRequestPushNotificationRequest("unused-token", "1");
        string pushFile = Path.Combine(m_server.StateDir, "push.json");
        Pump.Until(() => ServerConnector.requestCount == 0 && File.Exists(pushFile));
        // IncludeFields lets System.Text.Json fill public fields, which it skips by default.
        var records = JsonSerializer.Deserialize<List<CmsServer.PushRecord>>(File.ReadAllText(pushFile),
            new JsonSerializerOptions { IncludeFields = true });
        var record = records.Single(r => r.deviceToken == SystemInfo.deviceUniqueIdentifier);
        Assert.Equal("1", record.option);
    }

    [Fact]
    public void CheckBundleUpdateGivesNoUpdateForAPackTheServerDoesNotList()
    {
        Pump.Ok(StartUpHandler.checkZipVersion());
        // A pack the server does not list yields the same empty string as an up-to-date one.
        Assert.Equal(string.Empty, StartUpHandler.CheckBundleUpdate("oceans", 0));
    }

    [Fact]
    public void ServerErrorsRejectOrLogOut()
    {
        const string phone = "13800000002";
        Register(phone, "right-pw");

        var badLogin = Pump.Error(UserHandler.login(new UserLoginRequestModel { phone = phone, password = "wrong-pw" }));
        Assert.Equal(CmsServer.CmsServer.MsgBadLogin, badLogin.Message);

        Login(phone, "right-pw");
        Assert.True(Singleton<AccManager>.Instance.isLogin);
        // A forged token makes checkLogined resolve false rather than reject, and the app drops
        // both the stored token and its login flag.
        PlayerPrefs.SetString(TokenKey, "not-a-real-token");
        Assert.False(Pump.Value(UserHandler.checkLogined()));
        Assert.False(PlayerPrefs.HasKey(TokenKey));
        Assert.False(Singleton<AccManager>.Instance.isLogin);

        const string newPhone = "13800000003";
        string code = SendCode(newPhone, SMSVerify.REGISTER, "register");
        // Picks a code that surely differs from the issued one.
        string wrong = code == "000000" ? "111111" : "000000";
        var badCode = Pump.Error(UserHandler.userRegister(Registration(newPhone, "pw", wrong)));
        Assert.Equal(CmsServer.CmsServer.MsgBadCode, badCode.Message);
    }
}
