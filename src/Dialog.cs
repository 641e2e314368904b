/*
 * Bundles a dialog sequence with a blackout alpha and a completion callback; the one-argument
 * constructor defaults alpha to 0.5 and leaves the callback null.
 */
using System;
using UnityEngine;

#region Dialog

public struct Dialog {
    public DIALOG_SEQUENCE DialogSequence;
    public float BlackoutAlpha;
    public Action Callback;

    public Dialog(DIALOG_SEQUENCE sequence)
        : this(sequence, 0.5f, null) {
    }

    public Dialog(DIALOG_SEQUENCE sequence, float alpha, Action callback) {
        this.DialogSequence = sequence;
        this.BlackoutAlpha = alpha;
        this.Callback = callback;
    }
}

#endregion // Dialog
