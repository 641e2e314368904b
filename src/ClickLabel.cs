/*
 * Drives a pooled floating value label that fades out over 1.25 seconds while travelling along a
 * three-point curve. Awake picks random waypoint offsets and creates one empty waypoint object per
 * point under the click spawn holder. InitLabel sets the text and icon and moves those waypoints
 * relative to the label's world position, and Update advances the path fraction each frame.
 * ResetState rewinds scale, position, fade and progress when the label is reused.
 */
using System;
using UnityEngine;

public class ClickLabel : PooledObject
{
    public TweenAlpha LabelAlphaTween;
    public UILabel Label;
    public UISprite Sprite;

    Vector3[] initialWaypointArray;
    Vector3[] waypointArray;

    Transform[] transformArray;

    float pathCompletionPerSecond;
    float currentPathPercent;

    void Awake()
    {
        SetWayPoints();
        LabelAlphaTween.duration = 1.25f;
        // At 1.25 seconds this is 0.8 per second, so the path fraction reaches 1 just as the fade
        // finishes.
        pathCompletionPerSecond = 1 / LabelAlphaTween.duration;
    }

    protected override void ResetState()
    {
        base.ResetState();
        transform.localScale = Vector3.one;
        transform.localPosition = Vector3.zero;
        LabelAlphaTween.ResetToBeginning();
        currentPathPercent = 0;
        LabelAlphaTween.PlayForward();
    }

    public void InitLabel(double value, string spriteName, int fontSize)
    {
        Label.text = NumberFormatting.MegaFormat(value, true);
        Label.fontSize = fontSize;
        Sprite.spriteName = spriteName;
        Sprite.ResetAndUpdateAnchors();
        UpdateWaypoints();
        // Calling Update here places the label on its path right away instead of waiting for the
        // next frame.
        Update();
    }

    void UpdateWaypoints()
    {
        for (int i = 0; i < waypointArray.Length; i++)
        {
            // Each pass restarts from the stored offset, so a reused label does not pile up
            // earlier shifts; z keeps the offset's 0.
            waypointArray[i] = initialWaypointArray[i];
            waypointArray[i].x += transform.position.x;
            waypointArray[i].y += transform.position.y;
            transformArray[i].position = waypointArray[i];
        }
    }
    
    void Update()
    {
        currentPathPercent += pathCompletionPerSecond * Time.deltaTime;
        iTween.PutOnPath(gameObject, transformArray, currentPathPercent);
    }

    public void SetWayPoints()
    {
        initialWaypointArray = new[] 
        {
            new Vector3(
                UnityEngine.Random.Range(0.0f, 0.2f), 
                UnityEngine.Random.Range(-0.1f, 0.1f),
                0), 
            new Vector3(
                UnityEngine.Random.Range(0.35f, 0.45f), 
                UnityEngine.Random.Range(0.2f, 0.3f),
                0),
            new Vector3(
                UnityEngine.Random.Range(0.55f, 0.65f), 
                UnityEngine.Random.Range(-0.65f, -0.85f),
                0)    
        };

        waypointArray = new Vector3[3];
        initialWaypointArray.CopyTo(waypointArray, 0);

        transformArray = new Transform[waypointArray.Length];
        
        for (int i = 0; i < waypointArray.Length; i++) 
        {
            GameObject waypoint = new GameObject("waypoint" + i);
            transformArray[i] = waypoint.transform;
            waypoint.transform.parent = ProductionScreenController.Instance.ClickSpawnHolder;
        }

        iTween.PutOnPath(gameObject, transformArray, currentPathPercent);
    }

    public void LabelAlphaTweenComplete()
    {
        // Returns to the pool only when the fade has ended fully transparent.
        if (LabelAlphaTween.value == 0) ReturnToPool();
    }
}
