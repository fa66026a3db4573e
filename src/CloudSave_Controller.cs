/*
 * Routes button presses from the change-password and old-cloud import screens, and each handler
 * closes its screen. The import "yes" handler first tells the game to import. Awake publishes the
 * most recently woken instance in Instance.
 */
using UnityEngine;

public class CloudSave_Controller : MonoBehaviour {

	public static CloudSave_Controller Instance { get; private set; }

	public CloudSave_Screen_ChangePassword changePasswordScreen;
	public CloudSave_Screen_ImportOldCloudMessage importOldCloudMessageScreen;

	void Awake() {
		Instance = this;
	}

	public void On_ChangePasswordScreen_Back() {
		changePasswordScreen.DeactivateScreen();
	}

	public void On_ImportOldCloudMessage_Yes() {
		CloudSave_GameInterface.instance.OnImportFromOldCloud();
		importOldCloudMessageScreen.DeactivateScreen();
	}

	public void On_ImportOldCloudMessage_No() {
		importOldCloudMessageScreen.DeactivateScreen();
	}
}
