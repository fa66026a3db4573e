/*
 * Drives the change-password screen: it checks the entered passwords locally, starts a
 * change-password server coroutine with this screen as its callback, and on success copies the new
 * password into the session and, when the remember-password preference is non-zero, into
 * PlayerPrefs. runningCoroutine stays non-null while a request is in flight and blocks further
 * clicks. passwordChanged blocks resubmitting after a success until ActivateScreen resets it.
 * OnStartCoroutine and OnEndCoroutine ignore any coroutine other than the one this screen started.
 */
using UnityEngine;
using UnityEngine.UI;

public class CloudSave_Screen_ChangePassword : CloudSave_Screen
{
	public TextMesh emailText;
	public MUI_InputText oldPasswordField;
	public MUI_InputText newPasswordField;
	public MUI_InputText repeatNewPasswordField;

	private CloudSave_ServerCoroutine_ChangePassword runningCoroutine;

	private bool passwordChanged;
	/// <summary>
	/// Captured at click time so the value stored on success is the one that was sent, not whatever
	/// the field holds when the reply arrives.
	/// </summary>
	private string newPassword = string.Empty;

	public override void ActivateScreen()
	{
		gameObject.SetActive(true);

		InfoMessage(string.Empty);

		newPassword = string.Empty;
		emailText.text = CloudSave_UserSession.logged_email;
		oldPasswordField.text = string.Empty;
		newPasswordField.text = string.Empty;
		repeatNewPasswordField.text = string.Empty;
		passwordChanged = false;
	}

	public override void DeactivateScreen()
	{
		if (runningCoroutine != null)
		{
			runningCoroutine.Destroy();
			// Clearing the reference matters because ActivateScreen does not reset it, and
			// OnClickChangePassword refuses to start while it is non-null.
			runningCoroutine = null;
		}

		gameObject.SetActive(false);
	}

	public override void OnStartCoroutine(CloudSave_ServerCoroutine coroutine)
	{
		if (coroutine != runningCoroutine)
		{
			Debug.LogError("coroutine != runningCoroutine");
			return;
		}

		InfoMessage(string.Empty);
	}

	public override void OnEndCoroutine(CloudSave_ServerCoroutine coroutine)
	{
		// once coroutine is terminated, try to recover result
		if (coroutine == null) { return; }

		if (coroutine != runningCoroutine)
		{
			Debug.LogError("coroutine != runningCoroutine");
			return;
		}

		// The result is read before Destroy, since the coroutine is released right after.
		passwordChanged = runningCoroutine.GetResult();
		runningCoroutine.Destroy();
		runningCoroutine = null;

		if (!passwordChanged)
		{
			return;
		}

		InfoMessage("tCloudPasswordChangedInfo");
		CloudSave_UserSession.logged_password = newPassword;

		// did user checked "remember password" checkbox?
		if (PlayerPrefs.HasKey("CloudSave_rememberpassword"))
		{
			if (PlayerPrefs.GetInt("CloudSave_rememberpassword") != 0)
			{
				PlayerPrefs.SetString("CloudSave_password", newPassword);
				PlayerPrefs.Save();
			}
		}
	}

	public void OnClickBack()
	{
		CloudSave_Controller.Instance.On_ChangePasswordScreen_Back();
	}

	public void OnClickChangePassword()
	{
		if (runningCoroutine != null) { return; }
		if (passwordChanged) { return; }

		string oldPassword = oldPasswordField.text;
		newPassword = newPasswordField.text;

		// minimum verifications	
		if (oldPassword.Length  == 0)
		{
			InfoMessage("tCloudOldPasswordEmptyMessage");
			return;
		}

		if (newPassword.Length < CloudSave_Config.minPasswordLength)
		{
			InfoMessage("tCloudPasswordTooShortMessage");
			// The message text may use either a %d or a {0} placeholder, and both forms are
			// replaced with the minimum length, e.g. with a minimum of 6 "at least %d" becomes "at
			// least 6".
			SetInfoMessageText(messageField.text.Replace("%d", CloudSave_Config.minPasswordLength.ToString()));
			SetInfoMessageText(messageField.text.Replace("{0}", CloudSave_Config.minPasswordLength.ToString()));
			return;
		}

		if (newPassword != repeatNewPasswordField.text)
		{
			 InfoMessage("tCloudEnterRepeatPasswordDiffersMessage");
			return;
		}

		runningCoroutine = CloudSave_ServerCoroutine.Instantiate(CloudSave_ServerCoroutine.CoroutineType.ChangePassword, this) as CloudSave_ServerCoroutine_ChangePassword;
		runningCoroutine.InitParams(oldPassword, newPassword);
		StartCoroutine(runningCoroutine.Run());
	}
}
