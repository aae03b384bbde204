/*
 * Drives the login scene's account actions (login, registration, SMS code requests and password
 * reset), each checking input, showing the loading canvas, then calling a handler that returns a
 * promise. On failure each flow shows an error dialog and closes the loading canvas only once that
 * dialog is answered. On success, registration and password reset chain into UserLogin with the
 * same phone and password, and login reloads the previous scene. Start must run first, since it
 * fills the UI controller reference that the login and register checks use to show inline errors.
 */
using System;
using RSG;
using UnityEngine;
using UnityEngine.SceneManagement;
///Transaction between LoginSceneController and UserModel
public class LoginSceneManager : Singleton<LoginSceneManager>
{

	/// <summary>
	/// Filled in Start from the controller singleton; UserLogin and CheckRegisterAccValid write
	/// their inline error text through it.
	/// </summary>
	private LoginSceneController m_uiController;



	public void Start ()
	{
		m_uiController = Singleton<LoginSceneController>.Instance;
		Singleton<UMAnalyticsManager>.Instance.onScene (string.Empty);
	}
	#region User Login/Registration Process
	/// <summary>
	/// User login.
	/// </summary>
	/// <param name="phone">Phone.</param>
	/// <param name="password">Password.</param>
	public void UserLogin (string phone, string password)
	{
		UserLoginRequestModel loginModel = new UserLoginRequestModel ();
		loginModel.phone = phone;
		loginModel.password = password;
		// Both fields must be non-empty; a null phone or password throws on Length instead of
		// reaching the else branch.
		if (phone.Length > 0 && password.Length > 0) {
			Singleton<DialogManager>.Instance.ShowLoadingCanvas ();
			// The Catch handler shows the error text and closes the loading canvas only when the
			// dialog is answered, so the canvas stays up behind the dialog.
			Singleton<AccManager>.Instance.Login (loginModel).Catch ((Exception ex) => {
				Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, ex.Message, (CustomDialogAction cda) => {
					Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
				});
			}).Done (() => {
				Debug.Log ("GeneralManager.Instance.isLoginBtnClicked = " + GeneralManager.Instance.isLoginBtnClicked);
				// Example: coming from the Main scene passes false, so the back stack is kept;
				// coming from any other scene passes true, and that same previous scene is then
				// loaded again.
				bool shouldClearBackStack = (Singleton<SceneHelper>.Instance.PreviousScene.Equals (Constraint.Scene.Main)) ? false : true;
				Singleton<SceneHelper>.Instance.LoadSceneAsync (Singleton<SceneHelper>.Instance.PreviousScene, true, shouldClearBackStack);

				Singleton<UMAnalyticsManager>.Instance.onLogIn ();

				Singleton<DialogManager>.Instance.CloseLoadingCanvas ();

			});
		} else {
			// Empty phone or password sends no request and shows the message inline, without the
			// loading canvas.
			m_uiController.ShowLoginErrorMsg (Constraint.ErrorMsg.InvalidLoginData);
		}



	}

	/// <summary>
	/// New user register.
	/// </summary>
	/// <param name="_phone">Phone.</param>
	/// <param name="_name">Name.</param>
	/// <param name="_profilePicBase64">Profile pic base64.</param>
	/// <param name="_pw">P.</param>
	/// <param name="_confrimPw">Confrim pw.</param>
	/// <param name="_dob">Dob.</param>
	/// <param name="_gender">Gender.</param>
	/// <param name="_verifyCode">Verify code.</param>
	public void NewUserRegister (string _phone, string _name, string _profilePicBase64, string _pw, string _confrimPw, string _dob, int _gender, string _verifyCode)
	{
		// Fields are copied into the model before checking, so CheckRegisterAccValid sees the
		// final gender name and password pair.
		UserRegisterRequestModel registerModel = new UserRegisterRequestModel () {
			phone = _phone,
			name = _name,
			profilePic = _profilePicBase64,
			password = _pw,
			passwordConfirm = _confrimPw,
			dob = _dob,
			dobHidden = (_dob.Equals (DateTime.MinValue.ToString ("yyyy/MM/dd"))) ? true : false,
			gender = Enum.GetName (typeof(GENDER), _gender),
			verifyCode = _verifyCode,
			region = (System.Globalization.RegionInfo.CurrentRegion == null) ? "undefined" : System.Globalization.RegionInfo.CurrentRegion.ToString ()
		};
		// A failed check shows the collected messages and returns before the loading canvas
		// appears.
		if (!CheckRegisterAccValid (registerModel)) {
			return;
		}
		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();
		UserHandler.userRegister (registerModel).Catch ((Exception ex) => {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, ex.Message, (CustomDialogAction cda) => {
				Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
			});
		}).Done (() => {
			// After a successful sign-up, logs in with the same phone and password; UserLogin
			// drives its own loading canvas and scene change.
			UserLogin (registerModel.phone, registerModel.password);
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}

	/// <summary>
	/// Sends the SM s verification code.
	/// </summary>
	/// <param name="_phone">Phone.</param>
	/// <param name="_smsVerifyType">Sms verify type.</param>
	public void SendSMSVerificationCode (string _phone, SMSVerify _smsVerifyType)
	{
		// Only a null or empty phone is rejected here; no format check is made before the request.
		if (string.IsNullOrEmpty (_phone)) {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvildPhoneNumber);
			return;
		}
		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();
		// Device id and phone go in the model; its action field is left unset, and the verify type
		// is passed separately to requestSMSVerify.
		SMSVerifyRequestModel smsVerifyModel = new SMSVerifyRequestModel () {
			deviceId = UserHandler.GetDeivceID (),
			phone = _phone
		};
		RSG.Promise smsVerifyPromise = UserHandler.requestSMSVerify (smsVerifyModel, _smsVerifyType);
		smsVerifyPromise.Catch ((Exception ex) => {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, ex.Message, (CustomDialogAction cda) => {
				Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
			});
		}).Done (() => {
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}

	/// <summary>
	/// 用户忘记密码
	/// </summary>
	/// <param name="phoneNumber">Phone number.</param>
	/// <param name="verifyCode">Verify code.</param>
	/// <param name="newPw">New pw.</param>
	/// <param name="confirmNewPw">Confirm new pw.</param>
	public void UserForgotPW (string phoneNumber, string verifyCode, string newPw, string confirmNewPw)
	{
		// Checks run in order and stop at the first failure, so one message shows at a time; for
		// example, an empty code with mismatched passwords reports only the code error.
		if (string.IsNullOrEmpty (phoneNumber)) {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvildPhoneNumber);
			return;
		}
		if (string.IsNullOrEmpty (verifyCode)) {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvalidVerifyCode);
			return;
		}
		if (string.IsNullOrEmpty (newPw)) {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvalidPW);
			return;
		}
		// The confirmation must be non-empty and match newPw exactly, using an ordinal,
		// case-sensitive comparison.
		if (string.IsNullOrEmpty (confirmNewPw) || !newPw.Equals (confirmNewPw)) {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, Constraint.ErrorMsg.InvalidConfirmPW);
			return;
		}

		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();
		RSG.Promise forgotPasswordPromise = UserHandler.forgotPassword (new UserForgotPasswordRequestModel () {
			phone = phoneNumber,
			verifyCode = verifyCode,
			password = newPw,
			passwordConfirm = confirmNewPw
		});
		forgotPasswordPromise.Catch ((Exception ex) => {
			Singleton<DialogManager>.Instance.ShowSystemDialog (Constraint.ErrorMsg.ErrorTitle, ex.Message, (CustomDialogAction cda) => {
				Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
			});
		}).Done (() => {
			// A successful reset logs straight in with the new password.
			UserLogin (phoneNumber, newPw);
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}
	#endregion
	#region Setup Profile Functions

	/// <summary>
	/// Collects every failing rule instead of stopping at the first and joins the messages with
	/// newlines; for example, an empty name and an empty code give InvalidName and
	/// InvalidVerifyCode on two lines. Returns true only when no rule failed.
	/// </summary>
	private bool CheckRegisterAccValid (UserRegisterRequestModel registerModel)
	{
		string sbCheckMsg = string.Empty;
		if (string.IsNullOrEmpty (registerModel.dob)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidAge;
		}
		if (string.IsNullOrEmpty (registerModel.name)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidName;
		}
		// Gender fails when its text equals the name of GENDER.none.
		if (registerModel.gender.Equals (Enum.GetName (typeof(GENDER), GENDER.none))) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidGender;
		}
		if (string.IsNullOrEmpty (registerModel.phone)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvildPhoneNumber;
		}
		if (string.IsNullOrEmpty (registerModel.password)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidPW;
		}
		// Ordinal comparison; two empty strings pass this rule, but the empty password already
		// failed the rule above.
		if (!registerModel.password.Equals (registerModel.passwordConfirm)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidConfirmPW;
		}
		if (string.IsNullOrEmpty (registerModel.verifyCode)) {
			if (!string.IsNullOrEmpty (sbCheckMsg)) {
				sbCheckMsg += "\n";
			}
			sbCheckMsg += Constraint.ErrorMsg.InvalidVerifyCode;
		}
		// Shows all collected messages at once in the register error area.
		if (!string.IsNullOrEmpty (sbCheckMsg)) {
			m_uiController.ShowRegisterErrorMsg (sbCheckMsg);
			return false;
		}
		return true;
	}
	#endregion
	#region Debug
	/// <summary>
	/// Prefixes the runtime type name, giving "[LoginSceneManager] - text".
	/// </summary>
	private void Log (string msg)
	{
		Debug.LogFormat ("[{0}] - {1}", GetType (), msg);
	}

	private void LogWarning (string msg)
	{
		Debug.LogWarningFormat ("[{0}] - {1}", GetType (), msg);
	}

	private void LogError (string msg)
	{
		Debug.LogErrorFormat ("[{0}] - {1}", GetType (), msg);
	}
	#endregion

}
