/*
 * Gathers app-wide constants in nested static classes: debug toggles, service keys, user-facing
 * error and status messages, scene names, sample media links, preference key names, and UI colors.
 * Other code reads these by name, for example scene names passed to SceneHelper and error titles
 * passed to DialogManager dialogs.
 */
using UnityEngine;

public static class Constraint
{
    /// <summary>
    /// All of these debug toggles are false.
    /// </summary>
    public static readonly bool debug_login = false;
    public static readonly bool debug_register = false;
	public static readonly bool debug_scaning_button = false;
	public static readonly bool debug_push_notification = false;
	public static readonly bool debug_analytics = false;
	public static readonly bool debug_focus_mode = false;

	/// <summary>
	/// Identifiers for the push-notification and analytics services, together with the analytics
	/// channel name.
	/// </summary>
	public static class Key
	{
		public static readonly string BaiduPushNotificationAppId = "YOUR_BAIDU_PUSH_APP_ID";
		public static readonly string UmengAnalyticsAPPKey = "YOUR_UMENG_APP_KEY";
		public static readonly string UmengAnalyticsChannelId = "umeng_chinamap";
	}

    /// <summary>
    /// Messages shown to the user. ErrorTitle is passed as the dialog title when camera or gallery
    /// access fails.
    /// </summary>
    public static class ErrorMsg
    {
		public static readonly string ErrorTitle = "错误";
        public static readonly string GeneralDataInvalidMsg = "*请输入正确数值";
		public static readonly string InvalidLoginData = "*手机号／密码错误";
		public static readonly string InvalidName = "*请输入名字";
        public static readonly string InvildPhoneNumber = "*请输入正确电话号码";
        public static readonly string InvalidPW = "*请输入密码／密码字元不足";
		public static readonly string InvalidConfirmPW = "*密码与确认密码不相符";
        public static readonly string InvalidVerifyCode = "*请输入验证码";
		public static readonly string InvalidGender= "*性别错误";
		public static readonly string InvalidAge = "*请输入年龄";
		public static readonly string InvalidZipFormat = "壓縮檔格式錯誤";
		public static readonly string InvalidInternet = "请连接网络";
        public static readonly string InvalidLogin = "请重新登入";
        public static readonly string InternetConnectionFail = "网络错误，请检查网络状态";
		public static readonly string DownloadProfilePicError = "下载用户相片失败";
		public static readonly string LoadResourcesFailure = "载入资源失败";

		/// <summary>
		/// Titles for network and service error dialogs.
		/// </summary>
		public static class Title
		{
			public static readonly string NetworkErrorTitle = "网络错误";
			public static readonly string ServiceErrorTitle = "服务错误";
		}

		/// <summary>
		/// Messages for AR cloud recognition and service failures.
		/// </summary>
		public static class Vuforia
		{
			public static readonly string CloudReco_Network = "没有网络连接导致 CloudReco 初始化失败";
			public static readonly string CloudReco_Service = "不允许使用服务导致 CloudReco 初始化失败";
			public static readonly string Network = "没有网络连接导致，请重新连接网络";
			public static readonly string Service = "请稍后再尝试";
		}
    }

    /// <summary>
    /// Status messages for updates, guess results and connection progress.
    /// </summary>
    public static class Msg
    {
		public static readonly string UpdateTitle = "更新";
		public static readonly string UpdateMsg = "发现更新版本，请立即更新";
        public static readonly string CorrectMsg = "猜对了！";
		public static readonly string IncorrectMsg = "再猜一次！";
		public static readonly string Initializing = "初始化中…";
        public static readonly string InternetConnecting = "网络连接中…";
    }

    /// <summary>
    /// These values are passed to SceneHelper.LoadSceneAsync, so each one must match a scene name
    /// in the build.
    /// </summary>
    public static class Scene
    {
		public static readonly string Loader = "Loader";
		public static readonly string Splash = "Splash";
		public static readonly string Login = "Login";
		public static readonly string LocalAR = "LocalAR";
		public static readonly string LocalARMax = "LocalARMax1";
		public static readonly string Main = "Main";
		public static readonly string Webview = "WebView";
		public static readonly string EditProfile = "EditProfile";
    }

    /// <summary>
    /// Fixed media addresses for sample image, video and audio content.
    /// </summary>
    public static class DebugAssetLink
    {
		public static readonly string Image = "http://pic.qiantucdn.com/58pic/19/08/55/06v58PICDUS_1024.jpg";
		public static readonly string Video = "http://media.example/download/demo/app_video1.mp4";
		public static readonly string Audio = "http://media.example/download/demo/27349-498.mp3";
		public static readonly string MC_Audio = "http://media.example/download/demo/audio/correct_when_5.mp3";
    }

    /// <summary>
    /// Key names for stored access token, unique id, push data and user profile data.
    /// </summary>
    public static class PrefKey
    {
        public static readonly string Authorization_accessToken = "KEY_CHINAMAP_SERVICE_ACCESS_TOKEN";
        public static readonly string Authorization_unique_id = "UNIQUE_ID";
		public static readonly string PushNotification_push_data = "PUSH_NOTIFICATION_DATA";
		public static readonly string UserProfileData = "USER_PROFILE_DATA";
    }
		
	/// <summary>
	/// Unlike the readonly constants above, these are plain static fields set once at class
	/// initialization, so assigning to one changes it for every reader.
	/// </summary>
	public class Colors
	{
		public static Color RED = Color.red;
		/// <summary>
		/// White at 50% alpha.
		/// </summary>
		public static Color APHAL_50 = new Color (1, 1, 1, 0.5f);
		public static Color WHITE = Color.white;
		public static Color NAVY_BLUE = Calculation.HexToColor ("#0F546B");
		public static Color LIGHT_BLUE = Calculation.HexToColor ("#3998AF");
		public static Color GOLD = Calculation.HexToColor ("#B18621");
		public static Color ORANGE = Calculation.HexToColor ("#F79900");
		public static Color BROWN_RED = Calculation.HexToColor ("741D00FF");
		public static Color MC_RED = Calculation.HexToColor ("#C70001");
		public static Color MC_YELLOW = Calculation.HexToColor ("#FFBC00");
		public static Color MC_BLUE = Calculation.HexToColor ("#00B2D2");
	}
}
