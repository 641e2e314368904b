/*
 * Holds the player's state for one artifact, starting as UNKNOWN, and saves only its type and
 * state under named keys. The ArtifactData property looks up the matching definition in the game
 * data the first time it is read, then caches it.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

[Serializable]
public class ArtifactItem : ISerializable
{
    public ARTIFACT_TYPE ArtifactType;
    public ARTIFACT_STATE ArtifactState;

    [NonSerialized]
    private ArtifactData _ad;

    public ArtifactItem(ARTIFACT_TYPE type)
    {
        ArtifactType = type;
        ArtifactState = ARTIFACT_STATE.UNKNOWN;
    }

    private ArtifactItem(SerializationInfo info, StreamingContext context)
    {
        ArtifactType = (ARTIFACT_TYPE)info.GetValue("ArtifactType", typeof(ARTIFACT_TYPE));
        ArtifactState = (ARTIFACT_STATE)info.GetValue("ArtifactState", typeof(ARTIFACT_STATE));
    }

    [HideInInspector]
    public ArtifactData ArtifactData
    {
        get
        {
            if(_ad == null)
            {
                _ad = DataController.Instance.GameData.Artifacts.Find(i => i.ArtifactType == ArtifactType);
            }
            return _ad;
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        // The keys are written in a different order than the constructor reads them, which is
        // harmless because lookup is by name.
        info.AddValue("ArtifactState", ArtifactState);
        info.AddValue("ArtifactType", ArtifactType);
    }
}
