// Host stand-in (the Unity runtime's part): each scene of the app, built by name as the GameObjects and
// components its scripts expect, with their serialized fields set. Art is blank placeholders.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Vatio.UI;
using Vuforia;

namespace Player
{
    static class Scenes
    {
        public static void Register()
        {
            SceneManager.Register(Constraint.Scene.Loader, Loader);
            SceneManager.Register(Constraint.Scene.Splash, Splash);
            SceneManager.Register(Constraint.Scene.Login, Login);
            SceneManager.Register(Constraint.Scene.LocalAR, LocalAR);
            SceneManager.Register(Constraint.Scene.Main, MainScene);
            SceneManager.Register(Constraint.Scene.Webview, WebView);
            SceneManager.Register(Constraint.Scene.EditProfile, EditProfile);
        }

        /// <summary>The app-wide managers sit under GeneralManager, which keeps itself across scene loads.</summary>
        static void Loader()
        {
            var root = B.Go("GeneralManager");
            B.Add<GeneralManager>(root);
            B.Add<SceneHelper>(B.Go("SceneHelper", root), "m_prefabLoadingSceneCanvas", Prefabs.LoadingSceneCanvas);
            B.Add<DialogManager>(B.Go("DialogManager", root), "m_prefabLoadingCanvas", Prefabs.LoadingCanvas,
                "m_prefabSystemMsgDialog", Prefabs.SystemDialog);
            B.Add<SystemManager>(B.Go("SystemManager", root), "m_sleepTimeout", -1);
            B.Add<PushNotificationManager>(B.Go("PushNotificationManager", root));
            B.Add<GalleryManager>(B.Go("GalleryManager", root));
            B.Add<UMAnalyticsManager>(B.Go("UMAnalyticsManager", root));
            B.Add<AccManager>(B.Go("AccManager", root));
            B.Add<ServerConnector>(B.Go("ServerConnector", root));
            B.Add<ARLibrary>(B.Go("ARLibrary", root));
            B.Add<OperationsHelper>(B.Go("OperationsHelper", root));
            B.Add<LoaderSceneController>(B.Go("LoaderSceneController"));
        }

        static void Splash()
        {
            var canvas = B.Go("Canvas");
            B.Add<PlayAnimation>(B.Text(canvas, "Title", "AR 绘本").gameObject, "m_animationType", PlayAnimation.AnimationType.Fade,
                "m_loopMode", PlayAnimation.LoopMode.PingPong, "m_easeType", LeanTweenType.linear, "m_fTime", 1f, "m_fValue", 0.5f);
            var buttons = B.Go("StartButtons", canvas);
            var init = B.Go("InitializeProgress", canvas, false);
            var bar = B.Go("ProgressBar", canvas, false);
            var unzip = B.Go("UnzipProgress", canvas, false);
            B.Text(unzip, "Text", "解压中…");
            var controller = B.Add<SplashSceneController>(B.Go("SplashSceneController"),
                "m_stratBtn", buttons, "m_prefStartBtn", Prefabs.SplashStartBtn,
                "m_initializeProgress", init, "m_initializeProgressText", B.Text(init, "Text"),
                "m_progressBarContainer", bar, "m_loadingProgressText", B.Text(bar, "Percent"),
                "m_netspeedText", B.Text(bar, "NetSpeed"), "m_progressBar", B.Image(bar, "Bar"),
                "m_filesNumberText", B.Text(canvas, "FilesNumber", "", false), "m_unzipProgressContainer", unzip);
            B.Set(controller, "m_blocker", B.Go("Blocker", canvas, false));
        }

        static SideMenu SideMenu(GameObject canvas)
        {
            var go = B.Go("SideMenu", canvas);
            var menu = B.Add<SideMenu>(go);
            B.Button(canvas, "MenuButton", menu, "Toggle", true);
            var panel = B.Go("Panel", go, false);
            B.Set(menu, "m_panel", panel.transform);
            var hud = B.Add<SideMenuHUD>(go, "m_userName", B.Text(panel, "UserName"), "m_userImage", B.Image(panel, "UserImage"),
                "m_userDefaultIcon", Prefabs.DefaultIcon);
            B.Set(hud, "m_accLoginBtn", B.Button(panel, "LoginButton", hud, "OnLoninBtnClicked"));
            B.Set(hud, "m_accSettingBtn", B.Button(panel, "SettingButton", hud, "OnAccSettingBtnClicked"));
            B.Set(hud, "m_accLogoutBtn", B.Button(panel, "LogoutButton", hud, "OnLogoutBtnClicked"));
            B.Button(panel, "ShopButton", hud, "OnShopBtnClicked");
            B.Button(panel, "ContactUsButton", hud, "OnContactUsBtnClicked");
            var contact = B.Go("ContactUsDialog", canvas, false);
            B.Text(contact, "Text", "联系我们");
            B.Button(contact, "CloseButton", hud, "OnContactUsCloseBtnClicked");
            B.Set(hud, "m_contactUsDialog", contact);
            var onClick = new UnityEngine.Events.UnityEvent();
            onClick.AddPersistentListener(menu, "SlideOut", true);
            B.Set(hud, "m_OnClick", onClick);
            return menu;
        }

        static void LocalAR()
        {
            var camera = B.Go("ARCamera");
            B.Add<Camera>(camera);
            B.Add<VuforiaBehaviour>(camera);
            B.Add<DynamicDataSetLoader>(B.Go("DynamicDataSetLoader"), "m_arCamera", camera);
            B.Add<LocalARSceneManager>(B.Go("LocalARSceneManager"));
            var canvas = B.Go("Canvas");
            var names = B.Go("NameContainer", canvas, false);
            var video = B.Go("Video", canvas, false);
            var controller = B.Add<LocalARSceneController>(B.Go("LocalARSceneController", canvas),
                "m_nameContainer", names, "m_nameCn", B.Text(names, "NameCn"), "m_nameEn", B.Text(names, "NameEn"),
                "m_focusMode", B.Add<FocusMode>(B.Go("FocusMode", canvas)),
                "m_mediaPlayerCtrl", B.Add<MediaPlayerCtrl>(video), "m_audioPlayer", B.Add<AudioSource>(B.Go("Audio", canvas)),
                "m_arCodeLink", B.Text(canvas, "ARCodeLink"));
            var start = B.Button(canvas, "StartButton", controller, "OnStartBtnClicked", null, false);
            B.Text(start.gameObject, "Text", "开始");
            B.Set(controller, "m_startBtn", start.gameObject);
            B.Button(canvas, "BackButton", controller, "OnBackBtnClicked");
            B.Set(controller, "m_sideMenu", SideMenu(canvas));
        }

        static void MainScene()
        {
            var canvas = B.Go("Canvas");
            var menu = SideMenu(canvas);
            B.Add<MainSceneManager>(B.Go("MainSceneManager"), "m_sideMenu", menu);
            var c = B.Add<MainSceneController>(B.Go("MainSceneController"), "m_sideMenu", menu,
                "m_videoPauseImage", Prefabs.PauseIcon, "m_videoPlayImage", Prefabs.PlayIcon);
            var names = B.Go("NameContainer", canvas, false);
            B.Set(c, "m_nameContainer", names);
            B.Set(c, "m_nameCn", B.Text(names, "NameCn"));
            B.Set(c, "m_nameEn", B.Text(names, "NameEn"));
            B.Set(c, "m_image", B.Image(canvas, "Image", null, false));
            var textBG = B.Go("ContentTextBG", canvas, false);
            B.Set(c, "m_contentTextBG", textBG);
            B.Set(c, "m_contentText", B.Text(textBG, "ContentText"));
            B.Set(c, "m_audioSource", B.Add<AudioSource>(B.Go("Audio", canvas, false)));
            var audioControls = B.Go("AudioControls", canvas);
            var audioPause = B.Button(audioControls, "AudioPauseButton", c, "OnAudioPauseBtnClicked");
            B.Set(c, "m_audioPauseBtn", B.Add<Image>(audioPause.gameObject));
            B.Set(c, "m_audioPauseBtnText", B.Text(audioPause.gameObject, "Text"));
            B.Button(audioControls, "AudioReplayButton", c, "OnAudioReplayBtnClicked");
            var videoManager = B.Go("VideoManager", canvas, false);
            var player = B.Add<MediaPlayerCtrl>(B.Go("VideoPlayer", videoManager));
            var sphere = B.Go("VideoSphere", videoManager);
            B.Add<MeshFilter>(sphere).mesh.uv = new[] { new Vector2(0, 0), new Vector2(0.25f, 1), new Vector2(1, 0.5f) };
            B.Add<MeshRenderer>(sphere);
            B.Add<SphereMirror>(sphere);
            B.Add<VideoCopyTexture>(sphere, "m_srcVideo", player);
            B.Set(c, "m_videoManager", videoManager);
            var videoPause = B.Button(videoManager, "VideoPauseButton", c, "OnVideoPauseBtnClicked");
            B.Set(c, "m_videoPauseButton", B.Add<Image>(videoPause.gameObject));
            B.Set(c, "m_videoPlayBtnText", B.Text(videoPause.gameObject, "Text"));
            B.Button(videoManager, "VideoReplayButton", c, "OnVideoReplayBtnClicked");
            var pass = B.Go("PassMessage", canvas);
            B.Text(pass, "Text");
            B.Set(c, "m_passObj", pass);
            var mcText = B.Go("MC_Text", canvas, false);
            B.Set(c, "m_mcTextContainer", B.Add<MC_TextController>(mcText, "m_question", B.Text(mcText, "Question"),
                "m_choicesContainer", B.Go("Choices", mcText).transform, "m_choicesPref", Prefabs.MCTextChoice));
            var mcImage = B.Go("MC_Image", canvas, false);
            B.Set(c, "m_mcImageContainer", B.Add<MC_ImageController>(mcImage, "m_question", B.Text(mcImage, "Question"),
                "m_choicesContainer", B.Go("Choices", mcImage).transform, "m_choicesPref", Prefabs.MCImageChoice));
            B.Set(c, "m_correctAS", B.Add<AudioSource>(B.Go("CorrectSound", canvas), "clip", B.Clip("correct", 1f)));
            B.Set(c, "m_incorrectAS", B.Add<AudioSource>(B.Go("IncorrectSound", canvas), "clip", B.Clip("incorrect", 1f)));
            B.Set(c, "m_mcAudio", B.Add<AudioSource>(B.Go("MCAudio", canvas)));
            B.Set(c, "m_replayAudioBtn", B.Button(canvas, "ReplayButton", c, "OnReplayAudioBtnClicked", null, false));
            var finish = B.Go("FinishButtons", canvas, false);
            B.Button(canvas, "RestartButton", c, "OnRestartBtnClicked");
            B.Button(finish, "FinishBackButton", c, "OnBackBtnClicked");
            B.Set(c, "m_finishBtnContainer", finish);
            B.Button(canvas, "BackButton", c, "OnBackBtnClicked");
        }

        /// <summary>The age picker: a field that opens a sliding panel of rows, whose finish button reports the choice.</summary>
        static Picker AgePicker(GameObject parent, string name, Object finishTarget)
        {
            var go = B.Go(name, parent);
            var picker = B.Add<Picker>(go);
            var field = B.Button(go, "PickerField", picker, "Toggle");
            var blocker = B.Go("PickerBlocker", go, false);
            var panel = B.Go("PickerPanel", go);
            var rows = B.Go("Rows", panel);
            ((RectTransform)rows.transform).sizeDelta = new Vector2(900, 500);
            var finish = B.Button(panel, "FinishButton", picker, "OnFinishBtnClicked");
            finish.onClick.AddPersistentListener(picker, "Close");
            B.Text(finish.gameObject, "Text", "完成");
            var onFinish = new PickerEvent();
            onFinish.AddPersistentListener(finishTarget, "OnAgePickerFinish");
            B.Add<Picker>(go, "m_blocker", blocker, "pickerText", B.Text(field.gameObject, "PickerText", "", false),
                "placeHolder", B.Text(field.gameObject, "PlaceHolder", "年龄"), "m_picker", panel.transform,
                "m_prefRow", Prefabs.PickerRow, "m_rowsContainer", rows.transform, "m_font", Prefabs.Font, "m_onFinish", onFinish);
            return picker;
        }

        /// <summary>The photo source choice shared by Login and EditProfile.</summary>
        static GameObject IconPicker(GameObject canvas, Object controller)
        {
            var picker = B.Go("UserIconPicker", canvas, false);
            B.Button(picker, "CameraButton", controller, "OnCameraBtnClicked");
            B.Button(picker, "GalleryButton", controller, "OnGalleryBtnClicked");
            B.Button(picker, "CloseButton", controller, "OnUserIconPickerCloseBtnClicked");
            return picker;
        }

        static void Login()
        {
            var canvas = B.Go("Canvas");
            B.Add<LoginSceneManager>(B.Go("LoginSceneManager"));
            var c = B.Add<LoginSceneController>(B.Go("LoginSceneController"), "m_canvas", B.Add<CanvasScaler>(canvas),
                "m_defaultIcon", Prefabs.DefaultIcon);
            var login = B.Go("LoginPage", canvas);
            B.Set(c, "m_phoneNumber", B.Input(login, "Phone"));
            B.Set(c, "m_password", B.Input(login, "Password"));
            B.Set(c, "InvalidInfoText", B.Text(login, "InvalidInfo", "", false));
            B.Button(login, "LoginButton", c, "OnLoginBtnClicked");
            B.Button(login, "RegisterButton", c, "OnRegisterBtnClicked");
            B.Button(login, "ForgotPWButton", c, "OnForgotPWBtnClicked");
            B.Button(login, "BackButton", c, "OnBackBtnClicked");

            var register = B.Go("RegisterPage", canvas, true, 1000);
            B.Set(c, "m_registerPage", register);
            B.Set(c, "m_userIcon", B.Image(register, "UserIcon", Prefabs.DefaultIcon));
            B.Button(register, "UserIconButton", c, "OnUserIconBtnClicked");
            B.Set(c, "m_registerName", B.Input(register, "Name"));
            B.Set(c, "m_registerGender", B.Dropdown(register, "Gender", "性别", "男", "女"));
            B.Set(c, "m_registerPhone", B.Input(register, "Phone"));
            B.Button(register, "RequestVerifyCodeButton", c, "OnRequestVerifyCodeBtnClicked");
            B.Set(c, "m_VerifyCode", B.Input(register, "VerifyCode"));
            B.Set(c, "m_registerPasswork", B.Input(register, "Password"));
            B.Set(c, "m_confirmRegisterPasswork", B.Input(register, "ConfirmPassword"));
            B.Set(c, "m_registerErrorMsg", B.Text(register, "ErrorMsg", "", false));
            B.Button(register, "ConfirmButton", c, "OnConfirmRegisterBtnClicked");
            B.Button(register, "ReturnButton", c, "OnReturnBtnClicked");
            B.Set(c, "m_registerAge", AgePicker(register, "Age", c));

            var forgot = B.Go("ForgotPwPage", canvas, true, -1000);
            B.Set(c, "m_forgotPwPage", forgot);
            B.Set(c, "m_forgotPwPhoneNumber", B.Input(forgot, "Phone"));
            B.Button(forgot, "RequestVerifyCodeButton", c, "OnForgotPWRequestVerifyCodeBtnClicked");
            B.Set(c, "m_forgotPwVerifyCode", B.Input(forgot, "VerifyCode"));
            B.Set(c, "m_forgotPwNewPw", B.Input(forgot, "NewPassword"));
            B.Set(c, "m_forgotPwConfirmNewPw", B.Input(forgot, "ConfirmNewPassword"));
            B.Button(forgot, "ConfirmButton", c, "OnForgotPWConfirmBtnClicked");
            B.Button(forgot, "BackButton", c, "OnForgotPWBackBtnClicked");

            B.Set(c, "m_userIconPicker", IconPicker(canvas, c));
            B.Set(c, "m_blocker", B.Go("Blocker", canvas, false));
        }

        static void EditProfile()
        {
            var canvas = B.Go("Canvas");
            var go = B.Go("EditProfile");
            var c = B.Add<EditProfileSceneController>(go, "m_userDefaultIcon", Prefabs.DefaultIcon);
            B.Add<EditProfileSceneManager>(go);
            B.Set(c, "m_userIcon", B.Image(canvas, "UserIcon"));
            B.Button(canvas, "UserIconButton", c, "OnUserIconBtnClicked");
            B.Set(c, "m_userName", B.Text(canvas, "UserName"));
            B.Set(c, "m_name", B.Input(canvas, "Name"));
            B.Set(c, "m_phoneNumber", B.Text(canvas, "PhoneNumber"));
            B.Set(c, "m_gender", B.Dropdown(canvas, "Gender", "性别", "男", "女"));
            B.Set(c, "m_password", B.Input(canvas, "Password"));
            B.Button(canvas, "ConfirmButton", c, "OnEditConfirmBtnClicked");
            B.Button(canvas, "BackButton", c, "OnBackBtnClicked");
            B.Set(c, "m_age", AgePicker(canvas, "Age", c));
            B.Set(c, "m_userIconPicker", IconPicker(canvas, c));
        }

        static void WebView()
        {
            var canvas = B.Go("Canvas");
            var web = B.Add<SimpleWebView>(B.Go("WebView", canvas), "m_webviewMargins", new WebViewMargins { top = 10 });
            B.Set(web, "m_previousPageBtn", B.Button(canvas, "PreviousPageButton", web, "OnPreviousPageBtnClicked"));
            B.Set(web, "m_nextPageBtn", B.Button(canvas, "NextPageButton", web, "OnNextPageBtnClicked"));
            var c = B.Add<WebviewSceneController>(B.Go("WebviewSceneController"), "m_simpleWebView", web);
            B.Button(canvas, "BackButton", c, "OnBackBtnClicked");
        }
    }
}
