/*
 * Fills the profile edit screen from a UserProfile and collects edits. The birthday picker has
 * year, month and day rows, each starting with a sentinel option that means the birthday is
 * hidden. Picker results are stored in m_birthday as yyyy/MM/dd, and DateTime.MinValue's
 * formatting marks a hidden birthday. Confirming sends name, icon, password, birthday and gender
 * to EditProfileSceneManager. The camera and gallery buttons show a loading canvas, which
 * SetUserIcon or the error handler closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using RSG;
using System.Collections.Generic;

public class EditProfileSceneController : Singleton<EditProfileSceneController>
{
	[SerializeField]
	Image m_userIcon;
	[SerializeField]
	Text m_userName;
	[SerializeField]
	InputField m_name;
	[SerializeField]
	Text m_phoneNumber;
	[SerializeField]
	Picker m_age;
	[SerializeField]
	Dropdown m_gender;
	[SerializeField]
	InputField m_password;
	[SerializeField]
	GameObject m_userIconPicker;
	[SerializeField]
	Sprite m_userDefaultIcon;

	/// <summary>
	/// Formatted as yyyy/MM/dd. A hidden birthday is stored as DateTime.MinValue formatted the same
	/// way, "0001/01/01".
	/// </summary>
	string m_birthday;

	public Promise Init(UserProfile userProfile)
	{
		Promise promise = new Promise ();

		m_userName.text = userProfile.name;
		m_name.text = userProfile.name;
		m_phoneNumber.text = userProfile.phone;

		// If no icon is held by AccManager, the default sprite is used.
		if (Singleton<AccManager>.Instance.UserIcon == null) {
			m_userIcon.sprite = m_userDefaultIcon;
		} else {
			m_userIcon.sprite = Singleton<AccManager>.Instance.UserIcon;
		}
			
		AgePickerInit ();

		// The gender string is parsed by name into GENDER and used as the dropdown index. The
		// dropdown options must therefore follow the enum's order, because OnEditConfirmBtnClicked
		// casts the index back. Enum.Parse throws for an unknown name.
		var g = (int)Enum.Parse (typeof(GENDER), userProfile.gender);
		m_gender.value = g;

		// If the birthday is visible, the age shown is the number of years from the parsed date to
		// now. If it is hidden, the sentinel text is shown instead of an age.
		if (userProfile.dobHidden == false) {
			DateTime dob;
			DateTime.TryParse (userProfile.dateOfBirth, out dob);
			m_birthday = dob.ToString ("yyyy/MM/dd");
			m_age.SetPickerText (Calculation.GetYearPass (DateTime.Now, dob).ToString ());
		} else {
			m_birthday = DateTime.MinValue.ToString ("yyyy/MM/dd");
			m_age.SetPickerText ("保密");
		}

		promise.Resolve ();

		return promise;
	}

	public void SetUserIcon(Sprite spr)
	{
		if (spr != null) {
			m_userIcon.sprite = spr;
		}
		Log ("SetUserIcon");
		m_userIconPicker.SetActive (false);
		Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
	}

	/// <summary>
	/// Rows are added as year, month, day, and OnAgePickerFinish relies on that order through
	/// _text[0], [1] and [2].
	/// </summary>
	private void AgePickerInit()
	{
		m_age.AddRow ("年", GetYearPickerOptions ());
		m_age.AddRow ("月", GetMonthPickerOptions ());
		m_age.AddRow ("日", GetDayPickerOptions ());
		m_age.Init ();
	}

	/// <summary>
	/// The sentinel comes first, followed by 151 years counting down from the current year. For
	/// current year Y that is Y down to Y−150, 152 entries in all.
	/// </summary>
	private List<string> GetYearPickerOptions()
	{
		var options = new List<string> ();

		int todayYear = Calculation.GetTodayYear ();

		options.Add ("保密");

		for (int i = 0; i <= 150; i++)
		{
			options.Add ((todayYear - i).ToString ());
		}
		return options;
	}

	private List<string> GetMonthPickerOptions()
	{
		var options = new List<string> ();
		options.Add("保密");
		for (int i = 1; i <= 12; i++) 
		{
			options.Add (i.ToString ());
		}
		return options;
	}

	/// <summary>
	/// Every month offers days 1–31. The chosen combination goes to Calculation.StringToDataTime
	/// unchanged.
	/// </summary>
	private List<string> GetDayPickerOptions()
	{
		var options = new List<string> ();
		options.Add ("保密");
		for (int i = 1; i <= 31; i++) 
		{
			options.Add (i.ToString ());
		}
		return options;
	}
		

	public void OnAgePickerFinish(List<string> _text)
	{
		DateTime dob;
		string ageText;

		// If any row is on the sentinel, the whole birthday is treated as hidden.
		if (_text.Contains ("保密")) {
			dob = DateTime.MinValue;
			ageText = "保密";
		} else {
			dob = Calculation.StringToDataTime (_text [0], _text [1], _text [2]);	
			ageText = Calculation.GetYearPass (DateTime.Now, dob).ToString ();
		}

		m_birthday = dob.ToString ("yyyy/MM/dd");
		m_age.SetPickerText (ageText);
	}
		
	/// <summary>
	/// The loading canvas opened here is closed in this method only on the failure path.
	/// </summary>
	public void OnEditConfirmBtnClicked()
	{
		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();

		GENDER _gender = (GENDER)m_gender.value;

		EditProfileSceneManager.Instance.EditProfile (
			m_name.text, 
			m_userIcon.sprite,
			m_password.text,
			m_birthday,
			_gender.ToString ()).Catch ((Exception ex)=>{
			LogError(ex.Message);
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}

	public void OnUserIconBtnClicked()
	{
		Log ("OnUserIconBtnClicked");

		m_userIconPicker.SetActive (true);
	}

	public void OnBackBtnClicked()
	{
		Log ("OnBackBtnClicked");

		// Going back to Main passes false as the last argument, and any other previous scene
		// passes true.
		bool _refreshPreviousScene = Singleton<SceneHelper>.Instance.PreviousScene.Equals (Constraint.Scene.Main) ? false : true;
		Singleton<SceneHelper>.Instance.LoadSceneAsync (Singleton<SceneHelper>.Instance.PreviousScene, false, _refreshPreviousScene);
	}

	public void OnCameraBtnClicked()
	{
		Log ("OnCameraBtnClicked");

		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();

		// On success SetUserIcon receives the sprite and closes the picker and loading canvas. A
		// null sprite keeps the current icon.
		GalleryManager.Instance.OpenCamera (SetUserIcon, (Exception ex) => 
		{
			Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, ex.Message, null);
			m_userIconPicker.SetActive (false);
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}

	public void OnGalleryBtnClicked()
	{
		Log ("OnGalleryBtnClicked");

		Singleton<DialogManager>.Instance.ShowLoadingCanvas ();

		GalleryManager.Instance.OpenGallery (SetUserIcon, (Exception ex) => 
		{
			Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, ex.Message, null);
			m_userIconPicker.SetActive (false);
			Singleton<DialogManager>.Instance.CloseLoadingCanvas ();
		});
	}

	public void OnUserIconPickerCloseBtnClicked()
	{
		Log ("OnUserIconPickerCloseBtnClicked");

		m_userIconPicker.SetActive (false);
	}

	public void Log(string msg)
	{
		Debug.LogFormat ("[EditProfileSceneController] - {0}", msg);
	}

	public void LogWarning(string msg)
	{
		Debug.LogWarningFormat ("[EditProfileSceneController] - {0}", msg);
	}

	public void LogError(string msg)
	{
		Debug.LogErrorFormat ("[EditProfileSceneController] - {0}", msg);
	}
}
