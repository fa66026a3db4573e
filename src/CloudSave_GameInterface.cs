/*
 * Provides one game-side bridge that the cloud-save code reaches through the static instance. The
 * first copy to wake keeps itself across scene loads, and any later copy destroys its own
 * GameObject. Every hook here only logs an error and returns a neutral value. These hooks cover
 * texts, game identity, save export and import, comparison, preview, screens and old-cloud import,
 * so a subclass must override each one the game uses. Other cloud-save classes call instance
 * directly, so it must be set before they use it.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Xml.Serialization;

public class CloudSave_GameInterface : MonoBehaviour {

	public enum SoundType {
		ClickButton
	}

	public enum CompareSaveResult {
		Equal, Better, Worse, Conflict
	}

	/// <summary>
	/// This is set by the first Awake and cleared only when that same object is destroyed.
	/// </summary>
	public static CloudSave_GameInterface instance = null;

	// used for destroying this if we have already instance

	protected bool destroyingUnwantedThis = false;

	void Awake() {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
		} else {
			// Marks this copy as a duplicate being removed, while instance stays on the first
			// copy.
			destroyingUnwantedThis = true;
			Destroy(gameObject);
		}
	}

	// Use this for resetting it

	public virtual void OnDestroy() {
		// Without this check, destroying a duplicate would clear the live instance.
		if (instance == this) {
			instance = null; 
		}
	}

	public virtual string GetTextsLanguageID() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	public virtual string TranslateText(string trl) {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	// game variables

	public virtual string GetGameID() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}
	public virtual string GetGameVersion() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	// game functions

	public virtual void BackToMainMenuScene() {
		Debug.LogError("must be implemented");
	}

	public virtual uint GetSaveCloudUserId() {
		Debug.LogError("must be implemented");
		return 0;
	}

	public virtual string GetSaveName() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	public virtual string ExportGameSave() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	public virtual void ImportGameSave(string cloudSave) {
		Debug.LogError("must be implemented");
	}

	public virtual void DeleteLocalSaveOnRegister() {
		Debug.LogError("must be implemented");
	}

	public virtual string GetSavePreviewLabels() {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	public virtual string GetSavePreview(string save) {
		Debug.LogError("must be implemented");
		return string.Empty;
	}

	/// <summary>
	/// Unless this is overridden, every pair of saves compares as Equal.
	/// </summary>
	public virtual CompareSaveResult CompareSave(string save1, string save2) {
		Debug.LogError("must be implemented");
		return CompareSaveResult.Equal;
	}

	/// <summary>
	/// The base version returns true, so sending a changed local save is allowed unless a subclass
	/// says otherwise.
	/// </summary>
	public virtual bool CanSendChangedLocalSaveInCurrentLevel() {
		Debug.LogError("must be implemented");
		return true;
	}

	// Cloud Saves Screen Creation

	public virtual GameObject GetCloudStatusLineObject() {
		Debug.LogError("must be implemented");
		return null;
	}

	/// <summary>
	/// The base version shows nothing and reports false.
	/// </summary>
	public virtual bool ShowCloudSavesConflictMessageBox() {
		Debug.LogError("must be implemented");
		return false;
	}

	public virtual void PlaySound(SoundType sndType) {
		Debug.LogError("must be implemented");
	}

	public virtual void OnShowCloudScreens() {
		Debug.LogError("must be implemented");
	}

	// Old Cloud Support

	public virtual bool IsShowImportFromOldCloudButton() {
		Debug.LogError("must be implemented");
		return false;
	}

	public virtual void OnImportFromOldCloud() {
		Debug.LogError("must be implemented");
	}
		
	public virtual bool IsShowFirstTimeLoginImportOldCloudMessage() {
		Debug.LogError("must be implemented");
		return false;
	}


}
