using UnityEngine;

/// <summary>
/// With ExecuteInEditMode, Start also runs in the editor, so the component removes itself there
/// too.
/// </summary>
[ExecuteInEditMode]
public class ButtonColorSetter : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Destroy(this);
	}
	
}
