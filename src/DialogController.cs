/*
 * Pooled dialog box that plays a scripted conversation line by line through a chain of alpha
 * tweens. InitWithDialog fades in the character and the blackout; when the character fade finishes
 * on page 0 the box fades in, and once the box reaches full alpha the first line appears. Each
 * line types out, then the tick button or an outside AdvanceConditionMet call moves on. Past the
 * last line, Close fades the character out, which fades out the box and blackout, and the finished
 * blackout fade runs the dialog's callback and returns the object to the pool.
 */
using UnityEngine;

public class DialogController : PooledObject {
	public UISprite CharacterSprite;
	public UIButton PageButton, SkipButton;
	public UISprite Blackout, PageButtonSprite;
	public TweenAlpha DialogBoxTweenAlpha, CharacterTweenAlpha, BlackoutTweenAlpha;
	public TweenScale AdvanceIconTweenScale;
	public UILabel DialogLabel;
	public TypewriterEffect TypewriterEffect;
	
	public GameDialog GameDialog;
	public Dialog Dialog;
	public DialogLine CurrentDialogLine;
	public bool WaitingOnConditionToBeMet;
	public Transform PanelForHighlightedGameObjects;
	
	private int page = 0;
		
	private void Awake()
	{
		DialogBoxTweenAlpha.duration = 0.15f;
		BlackoutTweenAlpha.duration = 0.3f;
	}

	protected override void ResetState()
	{
		base.ResetState();
		page = 0;
		
		PageButton.gameObject.SetActive(false);
		PageButton.isEnabled = true;
		SkipButton.isEnabled = true;
		
		TypewriterEffect.enabled = false;
		DialogLabel.gameObject.SetActive(false);
		
		WaitingOnConditionToBeMet = false;
		
		CharacterSprite.alpha = 0f;
		DialogBoxTweenAlpha.GetComponent<UISprite>().alpha = 0;
		BlackoutTweenAlpha.GetComponent<UISprite>().alpha = 0f;
		CharacterTweenAlpha.GetComponent<UISprite>().alpha = 0;
	}
	
	public void InitWithDialog(Dialog dialog)
	{
		Dialog = dialog;
		// Looks up the scripted lines for the requested sequence.
		GameDialog = Singleton<DataController>.Instance.GameData.GameDialog.Find(d => d.DialogSequence == dialog.DialogSequence);
		SkipButton.gameObject.SetActive(GameDialog.Skippable);
		CurrentDialogLine = GameDialog.DialogLines[0];
		
		SetCharacterForPage();
		
		CharacterTweenAlpha.PlayForward();
		
		// The blackout fades to a per-dialog alpha.
		BlackoutTweenAlpha.to = dialog.BlackoutAlpha;
		BlackoutTweenAlpha.PlayForward();
		
		SetPosition();
	}
	
	private void SetPosition () {
		switch(CurrentDialogLine.DialogPosition) {
			case DIALOG_POSITION.BOTTOM:
				transform.localPosition = new Vector3(0, -370f,0);
				break;
			case DIALOG_POSITION.MID:
				transform.localPosition = new Vector3(0,0,0);
				break;
			case DIALOG_POSITION.TOP:
				transform.localPosition = new Vector3(0, 300f,0);
				break;
		}
	}
	
	public void AdvanceConditionMet()
	{
		WaitingOnConditionToBeMet = false;
		// Finishing any typing first lets the PageDialog call below move to the next line instead
		// of only completing the text.
		if(TypewriterEffect.isActive)
		{
			TypewriterEffect.Finish();
		}
		PageDialog();
	}
	
	private void SetPageButtonState()
	{
		PageButton.gameObject.SetActive(false);
		AdvanceIconTweenScale.enabled = false;
		PageButtonSprite.transform.localScale = Vector3.one;
		// The tick shows only once typing has ended and no advance condition is pending; both
		// branches show the same tick.
		if(page >= GameDialog.DialogLines.Length - 1 && !TypewriterEffect.isActive && !WaitingOnConditionToBeMet)
		{//on last page
			PageButton.gameObject.SetActive(true);
			PageButtonSprite.spriteName = "Tick";
			AdvanceIconTweenScale.PlayForward();
		}
		else if(!TypewriterEffect.isActive && !WaitingOnConditionToBeMet)
		{
			PageButton.gameObject.SetActive(true);
			PageButtonSprite.spriteName = "Tick";
			AdvanceIconTweenScale.PlayForward();
		}
	}
	
	private void PageDialog()
	{
		PageButton.gameObject.SetActive(false);
		// A press while text is still typing completes it instead of turning the page.
		if(TypewriterEffect.isActive)
		{
			TypewriterEffect.Finish();
		}
		else
		{
			page++;
			// Moving past the last line closes the dialog.
			if(page == GameDialog.DialogLines.Length)
			{
				Close();
			}
			else
			{
				ShowDialogForPage();
			}
		}
	}
	
	private void ShowDialogForPage()
	{
		CurrentDialogLine = GameDialog.DialogLines[page];
		SetPosition();
		// Lines with an advance condition keep the page button hidden until AdvanceConditionMet is
		// called.
		if(CurrentDialogLine.AdvanceCondition != DIALOG_ADVANCE_CONDITION.NONE)
		{
			WaitingOnConditionToBeMet = true;
		}
		else
		{
			WaitingOnConditionToBeMet = false;
		}
		
		SetCharacterForPage();

		string dialog = SBUtils.ReplaceTokensInString(CurrentDialogLine.Dialog);
		// NGUI colour codes: the speaker, taken from the character sprite name, is green, the
		// optional Quest tag is yellow, and [-] ends each colour before the line text.
		DialogLabel.text = "[00FF00]" + (GameDialog.Quest ? "[FFE900][Quest][-] " : string.Empty ) + CharacterSprite.spriteName + ":[-] " + dialog;
		DialogLabel.gameObject.SetActive(true);
		
		TypewriterEffect.enabled = true;
		TypewriterEffect.ResetToBeginning();
		
		SetPageButtonState();
		
		Singleton<TutorialController>.Instance.DialogLineStarted(CurrentDialogLine);
	}
	
	private void SetCharacterForPage()
	{
		string previousSpriteName = CharacterSprite.spriteName;
		CharacterSprite.spriteName = SBUtils.SpriteNameForDialogCharacter(CurrentDialogLine.Character, true);
		
		// InitWithDialog already plays page 0's fade-in, so replay it only when the speaker
		// changes on a later page.
		if(CharacterSprite.spriteName != previousSpriteName && page > 0)
		{
			CharacterTweenAlpha.ResetToBeginning();
			CharacterTweenAlpha.PlayForward();
		}
	}
	
	public void Close()
	{
		// Disabled buttons stop further paging or skipping during the fade-out.
		PageButton.isEnabled = false;
		SkipButton.isEnabled = false;
		Singleton<TutorialController>.Instance.DialogCompleted();
		CharacterTweenAlpha.PlayReverse();
	}
	
	public void DialogBoxTweenAlphaCompleted()
	{
		// Only the completed fade-in shows text; the fade-out reaching 0 does nothing here.
		if(DialogBoxTweenAlpha.value == 1)
		{
			ShowDialogForPage();
		}
	}
	
	public void BlackoutTweenAlphaCompleted()
	{
		// A forward play means the fade-in ended; only the reverse fade runs the
		// callback and releases the object.
		if(BlackoutTweenAlpha.direction == AnimationOrTween.Direction.Forward)
		{
			return;
		}
		
		if(Dialog.Callback != null)
		{
			Dialog.Callback();
		}
		ReturnToPool();
	}
	
	public void CharacterTweenAlphaCompleted()
	{
		if(CharacterTweenAlpha.value == 1)
		{
			// On later pages a speaker-change fade finishes without fading the box in again.
			if(page == 0)
			{
				DialogBoxTweenAlpha.PlayForward();
			}
		}
		else
		{
			// Only Close reverses the character fade, so this continues the closing chain.
			DialogBoxTweenAlpha.PlayReverse();
			BlackoutTweenAlpha.PlayReverse();
		}
	}
	
	public void TypeWriterCompleted()
	{
		// ResetState disables the typewriter, so completions outside a shown line are ignored.
		if(TypewriterEffect.enabled == true)
		{
			SetPageButtonState();
		}
	}
	
	public void PageButtonPressed()
	{
		AudioController.PlaySelectSFX();
		PageDialog();
	}
	
	public void SkipButtonPressed()
	{
		AudioController.PlaySelectSFX();
		// Requests the DIALOG_SKIPPED sequence, then closes this dialog.
		Singleton<TutorialController>.Instance.SpawnDialog(DIALOG_SEQUENCE.DIALOG_SKIPPED);
		Close();
	}
}
