/*
 * Login panel that passes the username and password to PlayFabController and shows a status
 * message in place of its inputs. SetCloudLoginStatus reports the outcome: success closes the
 * panel after two seconds, and failure plays an error sound and restores the inputs after two
 * seconds. Sign-up opens the cloud save setup panel with the typed credentials copied over and
 * closes this one.
 */
using UnityEngine;

public class CloudLoginController : CloseablePanel {
	public CloudSaveSetupController CloudSaveSetupControllerPrefab;
	public UIInput UsernameInput, PasswordInput, EmailInput;
	public UIButton LoginButton, SignUpButton, AccountRecoveryButton;
	public GameObject HideableUI; 
	public UILabel StatusLabel;
	
	protected override void ResetState() {
		base.ResetState();
		StatusLabel.gameObject.SetActive(false);
		HideableUI.SetActive(true);
		PasswordInput.value = string.Empty;
		UsernameInput.value = string.Empty;
	}
	
	public void LoginButtonPressed() {
		string username = UsernameInput.value;
		string password = PasswordInput.value;
		Singleton<PlayFabController>.Instance.LoginWithUsernameAndPassword(username, password);
		SetStatusLabel("Logging in ...", 80);
	}
	
	public void AccountRecoveryButtonPressed() {
		string email = EmailInput.value;
		// No status message is shown for recovery requests.
		Singleton<PlayFabController>.Instance.RecoverAccountWithEmail(email);
	}
	
	public void SignUpButonPressed() {
		CloudSaveSetupController csc = CloudSaveSetupControllerPrefab.GetPooledInstance<CloudSaveSetupController>(Singleton<GlobalUIController>.Instance.GlobalOverlayUI);
		csc.UsernameInput.value = UsernameInput.value;
		csc.PasswordInput.value = PasswordInput.value;
		CloseButtonPressed();
	}
	
	private void SetStatusLabel(string status, int size) {
		HideableUI.SetActive(false);
		StatusLabel.fontSize = size;
		StatusLabel.text = status;
		StatusLabel.gameObject.SetActive(true);
	}
	
	public void SetCloudLoginStatus(string status, bool success) {
		if(success) {
			SetStatusLabel(status, 80);
			// Invoke looks methods up by name, so renaming CloseButtonPressed or RestoreUI
			// silently breaks these delayed calls.
			Invoke("CloseButtonPressed", 2f);
		}
		else {
			AudioController.PlayErrorSFX();
			SetStatusLabel(status, 80);
			Invoke("RestoreUI", 2f);
		}	
	}
	
	private void RestoreUI() {
		HideableUI.SetActive(true);
		StatusLabel.gameObject.SetActive(false);
	}
}
