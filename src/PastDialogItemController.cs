/*
 * Pooled cell for one dialog line, with the speaker's sprite on the chosen side, text aligned to
 * match, and tokens replaced.
 */
using UnityEngine;

public class PastDialogItemController : PooledObject
{
    public UISprite LeftGodSprite;
    public UISprite RightGodSprite;

    public UISprite CellBGSprite;
    public UISprite CellShadowSprite;

    public UILabel DialogLineText;

    public void InitWithDialogLine(DialogLine dl, bool useLeftSide)
    {
        if (useLeftSide)
        {
            LeftGodSprite.spriteName = SBUtils.SpriteNameForDialogCharacter(dl.Character, false);
            RightGodSprite.spriteName = string.Empty;
            DialogLineText.alignment = NGUIText.Alignment.Left;
        }
        else
        {
            LeftGodSprite.spriteName = string.Empty;
            RightGodSprite.spriteName = SBUtils.SpriteNameForDialogCharacter(dl.Character, false);
            DialogLineText.alignment = NGUIText.Alignment.Right;
        }

        DialogLineText.text = SBUtils.ReplaceTokensInString(dl.Dialog);
        // The bottom offset is tried at -18, then -44, then -86, re-anchoring each time, until the
        // background is at least 162 high.
        CellBGSprite.bottomAnchor.absolute = -18;
        CellBGSprite.ResetAndUpdateAnchors();

        if (CellBGSprite.height < 162)
        {
            CellBGSprite.bottomAnchor.absolute = -44;
            CellBGSprite.ResetAndUpdateAnchors();
        }

        if (CellBGSprite.height < 162)
        {
            CellBGSprite.bottomAnchor.absolute = -86;
            CellBGSprite.ResetAndUpdateAnchors();
        }

        // The shadow is re-anchored last, so it follows the final background size.
        CellShadowSprite.ResetAndUpdateAnchors();
    }
}
