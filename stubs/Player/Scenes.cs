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
            var root = Builder.Go("GeneralManager");
            Builder.Add<GeneralManager>(root);
            Builder.Add<SceneHelper>(Builder.Go("SceneHelper", root), "m_prefabLoadingSceneCanvas", Prefabs.LoadingSceneCanvas);
            Builder.Add<DialogManager>(Builder.Go("DialogManager", root), "m_prefabLoadingCanvas", Prefabs.LoadingCanvas,
                "m_prefabSystemMsgDialog", Prefabs.SystemDialog);
            Builder.Add<SystemManager>(Builder.Go("SystemManager", root), "m_sleepTimeout", SleepTimeout.NeverSleep);
            Builder.Add<PushNotificationManager>(Builder.Go("PushNotificationManager", root));
            Builder.Add<GalleryManager>(Builder.Go("GalleryManager", root));
            Builder.Add<UMAnalyticsManager>(Builder.Go("UMAnalyticsManager", root));
            Builder.Add<AccManager>(Builder.Go("AccManager", root));
            Builder.Add<ServerConnector>(Builder.Go("ServerConnector", root));
            Builder.Add<ARLibrary>(Builder.Go("ARLibrary", root));
            Builder.Add<OperationsHelper>(Builder.Go("OperationsHelper", root));
            Builder.Add<LoaderSceneController>(Builder.Go("LoaderSceneController"));
        }

        static void Splash()
        {
            var canvas = Builder.Go("Canvas");
            Builder.Add<PlayAnimation>(Builder.Text(canvas, "Title", "AR 绘本").gameObject, "m_animationType", PlayAnimation.AnimationType.Fade,
                "m_loopMode", PlayAnimation.LoopMode.PingPong, "m_easeType", LeanTweenType.linear, "m_fTime", 1f, "m_fValue", 0.5f);
            var buttons = Builder.Go("StartButtons", canvas);
            var init = Builder.Go("InitializeProgress", canvas, false);
            var bar = Builder.Go("ProgressBar", canvas, false);
            var unzip = Builder.Go("UnzipProgress", canvas, false);
            Builder.Text(unzip, "Text", "解压中…");
            var controller = Builder.Add<SplashSceneController>(Builder.Go("SplashSceneController"),
                "m_stratBtn", buttons, "m_prefStartBtn", Prefabs.SplashStartBtn,
                "m_initializeProgress", init, "m_initializeProgressText", Builder.Text(init, "Text"),
                "m_progressBarContainer", bar, "m_loadingProgressText", Builder.Text(bar, "Percent"),
                "m_netspeedText", Builder.Text(bar, "NetSpeed"), "m_progressBar", Builder.Image(bar, "Bar"),
                "m_filesNumberText", Builder.Text(canvas, "FilesNumber", "", false), "m_unzipProgressContainer", unzip);
            Builder.Set(controller, "m_blocker", Builder.Go("Blocker", canvas, false));
        }

        static SideMenu SideMenu(GameObject canvas)
        {
            var go = Builder.Go("SideMenu", canvas);
            var menu = Builder.Add<SideMenu>(go);
            Builder.Button(canvas, "MenuButton", menu, "Toggle", true);
            var panel = Builder.Go("Panel", go, false);
            Builder.Set(menu, "m_panel", panel.transform);
            var hud = Builder.Add<SideMenuHUD>(go, "m_userName", Builder.Text(panel, "UserName"), "m_userImage", Builder.Image(panel, "UserImage"),
                "m_userDefaultIcon", Prefabs.DefaultIcon);
            Builder.Set(hud, "m_accLoginBtn", Builder.Button(panel, "LoginButton", hud, "OnLoninBtnClicked"));
            Builder.Set(hud, "m_accSettingBtn", Builder.Button(panel, "SettingButton", hud, "OnAccSettingBtnClicked"));
            Builder.Set(hud, "m_accLogoutBtn", Builder.Button(panel, "LogoutButton", hud, "OnLogoutBtnClicked"));
            Builder.Button(panel, "ShopButton", hud, "OnShopBtnClicked");
            Builder.Button(panel, "ContactUsButton", hud, "OnContactUsBtnClicked");
            var contact = Builder.Go("ContactUsDialog", canvas, false);
            Builder.Text(contact, "Text", "联系我们");
            Builder.Button(contact, "CloseButton", hud, "OnContactUsCloseBtnClicked");
            Builder.Set(hud, "m_contactUsDialog", contact);
            var onClick = new UnityEngine.Events.UnityEvent();
            onClick.AddPersistentListener(menu, "SlideOut", true);
            Builder.Set(hud, "m_OnClick", onClick);
            return menu;
        }

        static void LocalAR()
        {
            var camera = Builder.Go("ARCamera");
            Builder.Add<Camera>(camera);
            Builder.Add<VuforiaBehaviour>(camera);
            Builder.Add<DynamicDataSetLoader>(Builder.Go("DynamicDataSetLoader"), "m_arCamera", camera);
            Builder.Add<LocalARSceneManager>(Builder.Go("LocalARSceneManager"));
            var canvas = Builder.Go("Canvas");
            var names = Builder.Go("NameContainer", canvas, false);
            var video = Builder.Go("Video", canvas, false);
            var controller = Builder.Add<LocalARSceneController>(Builder.Go("LocalARSceneController", canvas),
                "m_nameContainer", names, "m_nameCn", Builder.Text(names, "NameCn"), "m_nameEn", Builder.Text(names, "NameEn"),
                "m_focusMode", Builder.Add<FocusMode>(Builder.Go("FocusMode", canvas)),
                "m_mediaPlayerCtrl", Builder.Add<MediaPlayerCtrl>(video), "m_audioPlayer", Builder.Add<AudioSource>(Builder.Go("Audio", canvas)),
                "m_arCodeLink", Builder.Text(canvas, "ARCodeLink"));
            var start = Builder.Button(canvas, "StartButton", controller, "OnStartBtnClicked", null, false);
            Builder.Text(start.gameObject, "Text", "开始");
            Builder.Set(controller, "m_startBtn", start.gameObject);
            Builder.Button(canvas, "BackButton", controller, "OnBackBtnClicked");
            Builder.Set(controller, "m_sideMenu", SideMenu(canvas));
        }

        static void MainScene()
        {
            var canvas = Builder.Go("Canvas");
            var menu = SideMenu(canvas);
            Builder.Add<MainSceneManager>(Builder.Go("MainSceneManager"), "m_sideMenu", menu);
            var c = Builder.Add<MainSceneController>(Builder.Go("MainSceneController"), "m_sideMenu", menu,
                "m_videoPauseImage", Prefabs.PauseIcon, "m_videoPlayImage", Prefabs.PlayIcon);
            var names = Builder.Go("NameContainer", canvas, false);
            Builder.Set(c, "m_nameContainer", names);
            Builder.Set(c, "m_nameCn", Builder.Text(names, "NameCn"));
            Builder.Set(c, "m_nameEn", Builder.Text(names, "NameEn"));
            Builder.Set(c, "m_image", Builder.Image(canvas, "Image", null, false));
            var textBG = Builder.Go("ContentTextBG", canvas, false);
            Builder.Set(c, "m_contentTextBG", textBG);
            Builder.Set(c, "m_contentText", Builder.Text(textBG, "ContentText"));
            Builder.Set(c, "m_audioSource", Builder.Add<AudioSource>(Builder.Go("Audio", canvas, false)));
            var audioControls = Builder.Go("AudioControls", canvas);
            var audioPause = Builder.Button(audioControls, "AudioPauseButton", c, "OnAudioPauseBtnClicked");
            Builder.Set(c, "m_audioPauseBtn", Builder.Add<Image>(audioPause.gameObject));
            Builder.Set(c, "m_audioPauseBtnText", Builder.Text(audioPause.gameObject, "Text"));
            Builder.Button(audioControls, "AudioReplayButton", c, "OnAudioReplayBtnClicked");
            var videoManager = Builder.Go("VideoManager", canvas, false);
            var player = Builder.Add<MediaPlayerCtrl>(Builder.Go("VideoPlayer", videoManager));
            var sphere = Builder.Go("VideoSphere", videoManager);
            Builder.Add<MeshFilter>(sphere).mesh.uv = new[] { new Vector2(0, 0), new Vector2(0.25f, 1), new Vector2(1, 0.5f) };
            Builder.Add<MeshRenderer>(sphere);
            Builder.Add<SphereMirror>(sphere);
            Builder.Add<VideoCopyTexture>(sphere, "m_srcVideo", player);
            Builder.Set(c, "m_videoManager", videoManager);
            var videoPause = Builder.Button(videoManager, "VideoPauseButton", c, "OnVideoPauseBtnClicked");
            Builder.Set(c, "m_videoPauseButton", Builder.Add<Image>(videoPause.gameObject));
            Builder.Set(c, "m_videoPlayBtnText", Builder.Text(videoPause.gameObject, "Text"));
            Builder.Button(videoManager, "VideoReplayButton", c, "OnVideoReplayBtnClicked");
            var pass = Builder.Go("PassMessage", canvas);
            Builder.Text(pass, "Text");
            Builder.Set(c, "m_passObj", pass);
            var mcText = Builder.Go("MC_Text", canvas, false);
            Builder.Set(c, "m_mcTextContainer", Builder.Add<MC_TextController>(mcText, "m_question", Builder.Text(mcText, "Question"),
                "m_choicesContainer", Builder.Go("Choices", mcText).transform, "m_choicesPref", Prefabs.MCTextChoice));
            var mcImage = Builder.Go("MC_Image", canvas, false);
            Builder.Set(c, "m_mcImageContainer", Builder.Add<MC_ImageController>(mcImage, "m_question", Builder.Text(mcImage, "Question"),
                "m_choicesContainer", Builder.Go("Choices", mcImage).transform, "m_choicesPref", Prefabs.MCImageChoice));
            Builder.Set(c, "m_correctAS", Builder.Add<AudioSource>(Builder.Go("CorrectSound", canvas), "clip", Builder.Clip("correct", 1f)));
            Builder.Set(c, "m_incorrectAS", Builder.Add<AudioSource>(Builder.Go("IncorrectSound", canvas), "clip", Builder.Clip("incorrect", 1f)));
            Builder.Set(c, "m_mcAudio", Builder.Add<AudioSource>(Builder.Go("MCAudio", canvas)));
            Builder.Set(c, "m_replayAudioBtn", Builder.Button(canvas, "ReplayButton", c, "OnReplayAudioBtnClicked", null, false));
            var finish = Builder.Go("FinishButtons", canvas, false);
            Builder.Button(canvas, "RestartButton", c, "OnRestartBtnClicked");
            Builder.Button(finish, "FinishBackButton", c, "OnBackBtnClicked");
            Builder.Set(c, "m_finishBtnContainer", finish);
            Builder.Button(canvas, "BackButton", c, "OnBackBtnClicked");
        }

        /// <summary>The age picker: a field that opens a sliding panel of rows, whose finish button reports the choice.</summary>
        static Picker AgePicker(GameObject parent, string name, Object finishTarget)
        {
            var go = Builder.Go(name, parent);
            var picker = Builder.Add<Picker>(go);
            var field = Builder.Button(go, "PickerField", picker, "Toggle");
            var blocker = Builder.Go("PickerBlocker", go, false);
            var panel = Builder.Go("PickerPanel", go);
            var rows = Builder.Go("Rows", panel);
            ((RectTransform)rows.transform).sizeDelta = new Vector2(900, 500);
            var finish = Builder.Button(panel, "FinishButton", picker, "OnFinishBtnClicked");
            finish.onClick.AddPersistentListener(picker, "Close");
            Builder.Text(finish.gameObject, "Text", "完成");
            var onFinish = new PickerEvent();
            onFinish.AddPersistentListener(finishTarget, "OnAgePickerFinish");
            Builder.Add<Picker>(go, "m_blocker", blocker, "pickerText", Builder.Text(field.gameObject, "PickerText", "", false),
                "placeHolder", Builder.Text(field.gameObject, "PlaceHolder", "年龄"), "m_picker", panel.transform,
                "m_prefRow", Prefabs.PickerRow, "m_rowsContainer", rows.transform, "m_font", Prefabs.Font, "m_onFinish", onFinish);
            return picker;
        }

        /// <summary>The photo source choice shared by Login and EditProfile.</summary>
        static GameObject IconPicker(GameObject canvas, Object controller)
        {
            var picker = Builder.Go("UserIconPicker", canvas, false);
            Builder.Button(picker, "CameraButton", controller, "OnCameraBtnClicked");
            Builder.Button(picker, "GalleryButton", controller, "OnGalleryBtnClicked");
            Builder.Button(picker, "CloseButton", controller, "OnUserIconPickerCloseBtnClicked");
            return picker;
        }

        static void Login()
        {
            var canvas = Builder.Go("Canvas");
            Builder.Add<LoginSceneManager>(Builder.Go("LoginSceneManager"));
            var c = Builder.Add<LoginSceneController>(Builder.Go("LoginSceneController"), "m_canvas", Builder.Add<CanvasScaler>(canvas),
                "m_defaultIcon", Prefabs.DefaultIcon);
            var login = Builder.Go("LoginPage", canvas);
            Builder.Set(c, "m_phoneNumber", Builder.Input(login, "Phone"));
            Builder.Set(c, "m_password", Builder.Input(login, "Password"));
            Builder.Set(c, "InvalidInfoText", Builder.Text(login, "InvalidInfo", "", false));
            Builder.Button(login, "LoginButton", c, "OnLoginBtnClicked");
            Builder.Button(login, "RegisterButton", c, "OnRegisterBtnClicked");
            Builder.Button(login, "ForgotPWButton", c, "OnForgotPWBtnClicked");
            Builder.Button(login, "BackButton", c, "OnBackBtnClicked");

            var register = Builder.Go("RegisterPage", canvas, true, 1000);
            Builder.Set(c, "m_registerPage", register);
            Builder.Set(c, "m_userIcon", Builder.Image(register, "UserIcon", Prefabs.DefaultIcon));
            Builder.Button(register, "UserIconButton", c, "OnUserIconBtnClicked");
            Builder.Set(c, "m_registerName", Builder.Input(register, "Name"));
            Builder.Set(c, "m_registerGender", Builder.Dropdown(register, "Gender", "性别", "男", "女"));
            Builder.Set(c, "m_registerPhone", Builder.Input(register, "Phone"));
            Builder.Button(register, "RequestVerifyCodeButton", c, "OnRequestVerifyCodeBtnClicked");
            Builder.Set(c, "m_VerifyCode", Builder.Input(register, "VerifyCode"));
            Builder.Set(c, "m_registerPasswork", Builder.Input(register, "Password"));
            Builder.Set(c, "m_confirmRegisterPasswork", Builder.Input(register, "ConfirmPassword"));
            Builder.Set(c, "m_registerErrorMsg", Builder.Text(register, "ErrorMsg", "", false));
            Builder.Button(register, "ConfirmButton", c, "OnConfirmRegisterBtnClicked");
            Builder.Button(register, "ReturnButton", c, "OnReturnBtnClicked");
            Builder.Set(c, "m_registerAge", AgePicker(register, "Age", c));

            var forgot = Builder.Go("ForgotPwPage", canvas, true, -1000);
            Builder.Set(c, "m_forgotPwPage", forgot);
            Builder.Set(c, "m_forgotPwPhoneNumber", Builder.Input(forgot, "Phone"));
            Builder.Button(forgot, "RequestVerifyCodeButton", c, "OnForgotPWRequestVerifyCodeBtnClicked");
            Builder.Set(c, "m_forgotPwVerifyCode", Builder.Input(forgot, "VerifyCode"));
            Builder.Set(c, "m_forgotPwNewPw", Builder.Input(forgot, "NewPassword"));
            Builder.Set(c, "m_forgotPwConfirmNewPw", Builder.Input(forgot, "ConfirmNewPassword"));
            Builder.Button(forgot, "ConfirmButton", c, "OnForgotPWConfirmBtnClicked");
            Builder.Button(forgot, "BackButton", c, "OnForgotPWBackBtnClicked");

            Builder.Set(c, "m_userIconPicker", IconPicker(canvas, c));
            Builder.Set(c, "m_blocker", Builder.Go("Blocker", canvas, false));
        }

        static void EditProfile()
        {
            var canvas = Builder.Go("Canvas");
            var go = Builder.Go("EditProfile");
            var c = Builder.Add<EditProfileSceneController>(go, "m_userDefaultIcon", Prefabs.DefaultIcon);
            Builder.Add<EditProfileSceneManager>(go);
            Builder.Set(c, "m_userIcon", Builder.Image(canvas, "UserIcon"));
            Builder.Button(canvas, "UserIconButton", c, "OnUserIconBtnClicked");
            Builder.Set(c, "m_userName", Builder.Text(canvas, "UserName"));
            Builder.Set(c, "m_name", Builder.Input(canvas, "Name"));
            Builder.Set(c, "m_phoneNumber", Builder.Text(canvas, "PhoneNumber"));
            Builder.Set(c, "m_gender", Builder.Dropdown(canvas, "Gender", "性别", "男", "女"));
            Builder.Set(c, "m_password", Builder.Input(canvas, "Password"));
            Builder.Button(canvas, "ConfirmButton", c, "OnEditConfirmBtnClicked");
            Builder.Button(canvas, "BackButton", c, "OnBackBtnClicked");
            Builder.Set(c, "m_age", AgePicker(canvas, "Age", c));
            Builder.Set(c, "m_userIconPicker", IconPicker(canvas, c));
        }

        static void WebView()
        {
            var canvas = Builder.Go("Canvas");
            var web = Builder.Add<SimpleWebView>(Builder.Go("WebView", canvas), "m_webviewMargins", new WebViewMargins { top = 10 });
            Builder.Set(web, "m_previousPageBtn", Builder.Button(canvas, "PreviousPageButton", web, "OnPreviousPageBtnClicked"));
            Builder.Set(web, "m_nextPageBtn", Builder.Button(canvas, "NextPageButton", web, "OnNextPageBtnClicked"));
            var c = Builder.Add<WebviewSceneController>(Builder.Go("WebviewSceneController"), "m_simpleWebView", web);
            Builder.Button(canvas, "BackButton", c, "OnBackBtnClicked");
        }
    }
}
