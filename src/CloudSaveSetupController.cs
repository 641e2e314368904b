/*
 * Sign-up panel that sends the username, password and email to PlayFabController and swaps the
 * input grid for a status message. While the message shows, the link button stays disabled so the
 * request can't be sent twice. SetCloudSetupStatus then either closes the panel or brings the grid
 * and button back after two seconds.
 */
using UnityEngine;

public class CloudSaveSetupController : CloseablePanel {
	public UIInput UsernameInput, PasswordInput, EmailInput;
	public UIButton LinkButton;
	public GameObject InputGrid;
	public UILabel StatusLabel;
	
	protected override void ResetState() {
		base.ResetState();
		StatusLabel.gameObject.SetActive(false);
		InputGrid.SetActive(true);
		LinkButton.isEnabled = true;
		EmailInput.value = string.Empty;
		PasswordInput.value = string.Empty;
		UsernameInput.value = string.Empty;
	}
	
	public void LinkButtonPressed() {
		string username = UsernameInput.value;
		string password = PasswordInput.value;
		string email = EmailInput.value;
		Singleton<PlayFabController>.Instance.SignUp(username, password, email);
		SetStatusLabel("Connecting ...", 80);
	}
	
	private void SetStatusLabel(string status, int size) {
		LinkButton.isEnabled = false;
		InputGrid.SetActive(false);
		StatusLabel.fontSize = size;
		StatusLabel.text = status;
		StatusLabel.gameObject.SetActive(true);
	}
	
	public void SetCloudSetupStatus(string status, bool success) {
		if(success) {
			SetStatusLabel(status, 80);
			Invoke("CloseButtonPressed", 2f);
		}
		else {
			AudioController.PlayErrorSFX();
			SetStatusLabel(status, 80);
			// RestoreGrid keeps the typed values, so the player can correct them and try again.
			Invoke("RestoreGrid", 2f);
		}		
	}
	
	private void RestoreGrid() {
		InputGrid.SetActive(true);
		StatusLabel.gameObject.SetActive(false);
		LinkButton.isEnabled = true;
	}
}
