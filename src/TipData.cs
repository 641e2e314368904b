/*
 * One tip string, with flags for mobile and desktop that both default to true.
 */
using System;
using UnityEngine;

[Serializable]
public class TipData {
	public string Tip;
	public bool Mobile = true;
	public bool Desktop = true;
}
