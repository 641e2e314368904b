/*
 * Rotates its object every frame around one local axis at spinSpeed degrees per second, and
 * reverses the direction when backwards is set.
 */
using UnityEngine;

public class SimpleSpin : MonoBehaviour
{
    public enum DIRECTION
    {
        X,
        Y,
        Z
    }
    ;
    public DIRECTION spinDirection;
    public bool backwards;


    public float spinSpeed = 50.0f;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{


        switch(spinDirection)
        {
            case DIRECTION.X:
                // Quaternion.Euler(...).eulerAngles wraps negatives into 0 to 360, so a backward
                // step of -0.8 becomes 359.2 degrees, which turns the same way.
                transform.Rotate(Quaternion.Euler(Time.deltaTime * spinSpeed * (!backwards ? 1 :-1) , 0, 0).eulerAngles);
                break;
            case DIRECTION.Y:
                transform.Rotate(Quaternion.Euler(0,  Time.deltaTime * spinSpeed * (!backwards ? 1 :-1) , 0).eulerAngles);
                break;
            case DIRECTION.Z:
                transform.Rotate(Quaternion.Euler(0, 0,  Time.deltaTime * spinSpeed * (!backwards ? 1 :-1) ).eulerAngles);
                break;
        }
	}
}
