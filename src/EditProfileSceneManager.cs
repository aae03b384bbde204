/*
 * Backs the edit-profile scene. Start fills the scene controller with the current AccManager
 * profile. EditProfile builds an update request from the form values, validates the name and
 * gender, and sends it through UserHandler. On success it closes the loading canvas and returns to
 * the previous scene.
 */
using RSG;
using System;
using UnityEngine;

public class EditProfileSceneManager : Singleton<EditProfileSceneManager>
{
    EditProfileSceneController m_uiController;
    // Use this for initialization
    void Start()
    {
        // The controller is expected on the same GameObject as this manager.
        m_uiController = GetComponent<EditProfileSceneController>();
        m_uiController.Init(Singleton<AccManager>.Instance.UserProfile);
        Singleton<UMAnalyticsManager>.Instance.onScene();
    }

    public RSG.Promise EditProfile(string userName, Sprite profilePic, string password, string dob, string gender)
    {
        RSG.Promise promise = new RSG.Promise();
        EditUserProfileRequestModel model = new EditUserProfileRequestModel();
        model.name = userName;
        model.newPassword = password;
        model.gender = gender;
        model.dob = dob;
        // A date of birth equal to DateTime.MinValue, formatted with yyyy/MM/dd in the current
        // culture, counts as not given and is marked hidden.
        model.dobHidden = dob.Equals(DateTime.MinValue.ToString("yyyy/MM/dd")) ? true : false;

        string picStr = string.Empty;
        try
        {
            // A null sprite or any encoding error leaves the picture as an empty string instead of
            // aborting the edit.
            picStr = Convert.ToBase64String(profilePic.texture.EncodeToJPG());
        }
        catch (Exception ex)
        {
            picStr = string.Empty;
        }


        model.profilePic = picStr;

        // On success the promise is never resolved; completion is shown instead by closing the
        // loading canvas and leaving the scene. A validation failure or a failed update rejects it.
        if(CheckDataCorrection(model))
        {
            UserHandler.updateUserProfile(model)
            .Done((UserProfile userProfile) =>
            {
                Singleton<DialogManager>.Instance.CloseLoadingCanvas();

                // isGoBack is false only when the previous scene was Main, matching the reload
                // logic elsewhere.
                bool isGoBack = Singleton<SceneHelper>.Instance.PreviousScene.Equals(Constraint.Scene.Main) ? false : true;
                Singleton<SceneHelper>.Instance.LoadSceneAsync(Singleton<SceneHelper>.Instance.PreviousScene, true, isGoBack);
            }, promise.Reject);
        }
        else
        {
            promise.Reject(new Exception("Data Error"));
        }

        
        return promise;
    }

    public bool CheckDataCorrection(EditUserProfileRequestModel model)
    {
        string ErrorContent = string.Empty;
        // Collects every problem before reporting. An empty name and a gender of "none" yield both
        // messages separated by a newline. If only the gender is invalid, the message begins with
        // that newline.
        if (string.IsNullOrEmpty(model.name))
        {
            ErrorContent += Constraint.ErrorMsg.InvalidName;
        }

        if (model.gender.Equals(GENDER.none.ToString()))
        {
            ErrorContent += "\n" + Constraint.ErrorMsg.InvalidGender;
        }
        if (!string.IsNullOrEmpty(ErrorContent))
        {
            // The dialog is shown here, so the caller only sees the false result.
            Singleton<DialogManager>.Instance.ShowSystemDialog(Constraint.ErrorMsg.ErrorTitle, ErrorContent);
            return false;
        }
        return true;
    }

    public void Log(string msg)
    {
        Debug.LogFormat("[EditProfileSceneManager] - {0}", msg);
    }

    public void LogWarning(string msg)
    {
        Debug.LogWarningFormat("[EditProfileSceneManager] - {0}", msg);
    }

    public void LogError(string msg)
    {
        Debug.LogErrorFormat("[EditProfileSceneManager] - {0}", msg);
    }
}
