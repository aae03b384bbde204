/*
 * Runs the login scene UI. It holds a login form, a register page and a forgot-password page that
 * slide in and out horizontally, a date-of-birth picker, and a user icon picker fed by the camera
 * or the gallery. Start moves the forgot-password page to local x -1000 and the register page to x
 * 1000. The buttons tween each page to 0 to show it and back to hide it, with m_blocker active
 * during every slide. Field text is passed as entered to LoginSceneManager for login,
 * registration, SMS codes and password reset. m_dateOfBirth is filled by the age picker and sent
 * with registration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoginSceneController : Singleton< LoginSceneController > {

    #region Inspector
    /// <summary>
    /// Active from the start of each page slide until its tween completes.
    /// </summary>
    [SerializeField] GameObject m_blocker;
    [SerializeField] CanvasScaler m_canvas;

    [Header( "Login" )]
    [SerializeField] InputField m_phoneNumber;
    [SerializeField] InputField m_password;
    [SerializeField] Text InvalidInfoText;
    
    
    [Header( "Register" )]
    [SerializeField] Sprite m_defaultIcon;
    [SerializeField] GameObject m_registerPage;
    [SerializeField] Image m_userIcon;
    [SerializeField] InputField m_registerName;
    [SerializeField] Picker m_registerAge;
    /// <summary>
    /// Birth date formatted with "yyyy/MM/dd", where "/" becomes the current culture's date
    /// separator. It stays empty until the picker finishes, and holds DateTime.MinValue, year 0001,
    /// for the "保密" choice.
    /// </summary>
    string m_dateOfBirth;
    [SerializeField] Dropdown m_registerGender;
    [SerializeField] InputField m_registerPhone;
    [SerializeField] InputField m_VerifyCode;
    [SerializeField] InputField m_registerPasswork;
    [SerializeField] InputField m_confirmRegisterPasswork;
    [SerializeField] Text m_registerErrorMsg;

    [SerializeField] GameObject m_userIconPicker;
    
    
    [Header( "Forgot PW" )]
    [SerializeField] GameObject m_forgotPwPage;
    [SerializeField] InputField m_forgotPwPhoneNumber;
    [SerializeField] InputField m_forgotPwVerifyCode;
    [SerializeField] InputField m_forgotPwNewPw;
    [SerializeField] InputField m_forgotPwConfirmNewPw;

    #endregion

    #region Public method

    /// <summary>
    /// Unity calls Start once before the first frame. The pages are tweened to their hidden
    /// positions over one second rather than placed instantly.
    /// </summary>
    public void Start() {

        m_dateOfBirth = string.Empty;

        AgePickerInit();
        LeanTween.moveLocalX( m_forgotPwPage, -1000 , 1 );
        LeanTween.moveLocalX( m_registerPage, 1000 , 1 );
    }

    public void ShowLoginErrorMsg( string _msg ) {
        InvalidInfoText.text = _msg;
        InvalidInfoText.gameObject.SetActive( true );
    }
    
    public void ShowRegisterErrorMsg( string _msg ) {
        DialogManager.Instance.ShowSystemDialog( Constraint.ErrorMsg.ErrorTitle , _msg , null );
    }

    /// <summary>
    /// Success callback for both the camera and the gallery. A null sprite keeps the current icon,
    /// but the picker and the loading canvas still close.
    /// </summary>
    public void SetUserIcon( Sprite spr ) {

        if( spr != null ) {
            m_userIcon.sprite = spr;
        }
        
        Log( "SetUserIcon" );
        m_userIconPicker.SetActive( false );
        DialogManager.Instance.CloseLoadingCanvas();
    }

    #endregion

    #region Page Method

    #region Age

    void AgePickerInit() {

        // Every row begins with "保密", so index 0 of each row is that choice and the values follow
        // it.
        m_registerAge.AddRow( "年" , GetYearPickerOptions() );
        m_registerAge.AddRow( "月" , GetMonthPickerOptions() );
        m_registerAge.AddRow( "日" , GetDayPickerOptions() );
        m_registerAge.Init();
    }

    /// <summary>
    /// A current year Y gives Y, Y-1, down to Y-150: 151 years after "保密".
    /// </summary>
    List< string > GetYearPickerOptions() {
        List< string > options = new List < string >();
        int today_year = Calculation.GetTodayYear();

        options.Add( "保密" );
        for( int i =0 ;i <= 150; i ++ ) {
            options.Add( ( today_year - i ).ToString() );
        }
        return options;
    }

    List< string > GetMonthPickerOptions() {
        List< string > options = new List < string >();

        options.Add( "保密" );
        for( int i = 1 ;i <= 12; i ++ ) {
            options.Add( ( i ).ToString() );
        }
        return options;
    }

    /// <summary>
    /// Offers 1 to 31 for every month. The chosen combination is only turned into a date later, by
    /// Calculation.StringToDataTime.
    /// </summary>
    List< string > GetDayPickerOptions() {
        List< string > options = new List < string >();

        options.Add( "保密" );
        for( int i =1 ;i <= 31; i ++ ) {
            options.Add( ( i ).ToString() );
        }
        return options;
    }

    /// <summary>
    /// Expects three strings in year, month, day order, matching the rows added in AgePickerInit.
    /// </summary>
    public void OnAgePickerFinish( List< string > _text ) {
        
        DateTime dateOfBirth;
        string ageText;

        // Any row counts. A picked year with month "保密" is still treated as undisclosed.
        if( _text.Contains( "保密" ) ) {
            dateOfBirth = DateTime.MinValue;
            ageText = "保密";
        } else {

            // Use the date that had selected, not current date.
            dateOfBirth = Calculation.StringToDataTime( _text[ 0 ] , _text[ 1 ] , _text[ 2 ] );
            // The text shown on the picker is Calculation.GetYearPass of now and the chosen date,
            // not the date itself.
            ageText = Calculation.GetYearPass( DateTime.Now , dateOfBirth ).ToString();
        }

        m_dateOfBirth = dateOfBirth.ToString( "yyyy/MM/dd" );
        m_registerAge.SetPickerText( ageText );
    }
    #endregion

    #endregion

    #region Button method

    #region Login
    public void OnLoginBtnClicked() {
        Log( "OnLoginBtnClicked" );
        // Sends the raw field text; failures are displayed through ShowLoginErrorMsg.
        LoginSceneManager.Instance.UserLogin( m_phoneNumber.text , m_password.text );
    }

    /// <summary>
    /// Slides the register page from x 1000 to 0 with bounce easing over one second.
    /// </summary>
    public void OnRegisterBtnClicked() {
        Log( "OnRegisterBtnClicked" );
        m_blocker.SetActive( true );
        LeanTween.moveLocalX( m_registerPage , 0 , 1 ).setEaseOutBounce().setOnComplete( () => {
            m_blocker.SetActive( false );
        } );
    }
    #endregion

    #region Register
    /// <summary>
    /// Hides any earlier error, then sends the shown icon as a Base64 JPEG with every register
    /// field. The password and its confirmation are both passed on.
    /// </summary>
    public void OnConfirmRegisterBtnClicked() {
        m_registerErrorMsg.gameObject.SetActive( false );
        string iconString = string.Empty;

        // The default icon is sent while the image still shows it, that is until a photo is picked.
        if( m_userIcon.sprite == m_defaultIcon ) {
            // EncodeToJPG encodes the whole texture behind the sprite, not only the sprite's rect.
            iconString = Convert.ToBase64String( m_defaultIcon.texture.EncodeToJPG() );
        } else {
            iconString = Convert.ToBase64String( m_userIcon.sprite.texture.EncodeToJPG() );
        }

        LoginSceneManager.Instance.NewUserRegister( m_registerPhone.text ,
                                                    m_registerName.text ,
                                                    iconString ,
                                                    m_registerPasswork.text ,
                                                    m_confirmRegisterPasswork.text ,
                                                    m_dateOfBirth ,
                                                    m_registerGender.value ,
                                                    m_VerifyCode.text );
    }

    /// <summary>
    /// Reverses OnRegisterBtnClicked, sliding the page back to x 1000 with sine-in easing.
    /// </summary>
    public void OnReturnBtnClicked() {
        Log( "OnReturnBtnClicked" );
        m_blocker.SetActive( true );
        LeanTween.moveLocalX( m_registerPage , 1000 , 1 ).setEaseInSine().setOnComplete( () => {
            m_blocker.SetActive( false );
        } );
    }

    public void OnRequestVerifyCodeBtnClicked() {
        Log( "OnRequestVerifyCodeBtnClicked" );
        // The SMSVerify value tells the manager that this code is for registration and not for a
        // password reset.
        LoginSceneManager.Instance.SendSMSVerificationCode( m_registerPhone.text , SMSVerify.REGISTER );
    }
    #endregion

    #region Forgot Password

    /// <summary>
    /// This page enters from x -1000, the side opposite the register page.
    /// </summary>
    public void OnForgotPWBtnClicked () {
        Log( "OnForgotPWBtnClicked" );
        m_blocker.SetActive( true );
        LeanTween.moveLocalX( m_forgotPwPage , 0 , 1 ).setEaseOutBounce().setOnComplete( () => {
            m_blocker.SetActive( false );
        } );
    }

    public void OnForgotPWRequestVerifyCodeBtnClicked() {
        Log( "OnForgotPWRequestVerifyCodeBtnClicked" );
        LoginSceneManager.Instance.SendSMSVerificationCode( m_forgotPwPhoneNumber.text , SMSVerify.FORGET_PW );
    }

    /// <summary>
    /// Returns the page to -1000, where Start placed it.
    /// </summary>
    public void OnForgotPWBackBtnClicked() {
        m_blocker.SetActive( true );
        LeanTween.moveLocalX( m_forgotPwPage , -1000 , 1 ).setEaseInSine().setOnComplete( () => {
            m_blocker.SetActive( false );
        } );
    }

    /// <summary>
    /// Both new-password fields are passed as entered, together with the phone number and the code.
    /// </summary>
    public void OnForgotPWConfirmBtnClicked() {
        Log( "OnForgotPWConfirmBtnClicked" );
        LoginSceneManager.Instance.UserForgotPW( m_forgotPwPhoneNumber.text , 
                                                 m_forgotPwVerifyCode.text ,
                                                 m_forgotPwNewPw.text,
                                                 m_forgotPwConfirmNewPw.text );
    }
    #endregion

    #region Common
    public void OnUserIconBtnClicked() {
        Log( "OnUserIconBtnClicked" );
        m_userIconPicker.SetActive( true );
    }

    public void OnBackBtnClicked() {
        Log( "OnBackBtnClicked" );
        // PreviousScene is compared once with the main scene name, and the result drives both
        // branches.
        bool isPreviousSceneMainScene = SceneHelper.Instance.PreviousScene.Equals( Constraint.Scene.Main );

        // if user login from local ar scene , go back to local ar scene
        if( !AccManager.Instance.isLogin && isPreviousSceneMainScene ) {
            SceneHelper.Instance.LoadSceneAsync( Constraint.Scene.LocalAR , true , true );
        }else {
            // check if previous is main scene , need reload main scene
            bool needReload = isPreviousSceneMainScene ? false : true;
            // Coming back to main while logged in gives needReload false. Coming back to any other
            // scene gives true.
            SceneHelper.Instance.LoadSceneAsync( SceneHelper.Instance.PreviousScene , true , needReload );
        }
    }
    #endregion

    #region User Icon Picker

    /// <summary>
    /// The loading canvas stays up until SetUserIcon or the error handler closes it; both paths
    /// also hide the picker.
    /// </summary>
    public void OnCameraBtnClicked() {
        Log( "OnCameraBtnClicked" );

        DialogManager.Instance.ShowLoadingCanvas();

        // On failure the exception message is shown in a system dialog and no icon is changed.
        GalleryManager.Instance.OpenCamera( SetUserIcon , ( ex ) => {
            DialogManager.Instance.ShowSystemDialog( Constraint.ErrorMsg.ErrorTitle , ex.Message , null );
            m_userIconPicker.SetActive( false );
            DialogManager.Instance.CloseLoadingCanvas();
        } );
    }

    public void OnGalleryBtnClicked() {
        Log( "OnGalleryBtnClicked" );
        DialogManager.Instance.ShowLoadingCanvas();
        
        GalleryManager.Instance.OpenGallery( SetUserIcon , ( ex ) => {
            DialogManager.Instance.ShowSystemDialog( Constraint.ErrorMsg.ErrorTitle , ex.Message , null );
            m_userIconPicker.SetActive( false );
            DialogManager.Instance.CloseLoadingCanvas();
        } );
    }

    /// <summary>
    /// Only hides the picker; the loading canvas is left as it is.
    /// </summary>
    public void OnUserIconPickerCloseBtnClicked() {
        Log( "OnUserIconPickerCloseBtnClicked" );
        m_userIconPicker.SetActive( false );
    }
    #endregion



    #endregion

    #region Logging
    public void Log( string msg ) {
        // Messages read "[LoginSceneController] - msg".
        Debug.LogFormat( "[LoginSceneController] - {0}" , msg );
    }
    public void LogWarning( string msg ) {
        Debug.LogWarningFormat( "[LoginSceneController] - {0}" , msg );
    }

    public void LogError( string msg ) {
        Debug.LogErrorFormat( "[LoginSceneController] - {0}" , msg );
    }
    #endregion
}
