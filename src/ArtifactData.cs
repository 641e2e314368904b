/*
 * Holds an artifact's type, name and description, serialized under named keys. The ArtifactItem
 * property finds the player's matching item in the current game state by type the first time it is
 * read, then caches it.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Runtime.Serialization;

/// <summary>
/// Static artifact definition.
/// </summary>
[Serializable]
public class ArtifactData : ISerializable
{
    public ARTIFACT_TYPE ArtifactType;
    public string ArtifactName;
    public string Description;

    /// <summary>
    /// Not serialized, so the link is rebuilt lazily after loading.
    /// </summary>
    [NonSerialized]
    private ArtifactItem _ai;

    private ArtifactData(SerializationInfo info, StreamingContext context)
    {
        ArtifactType = (ARTIFACT_TYPE)info.GetValue("ArtifactType", typeof(ARTIFACT_TYPE));
        ArtifactName = (string) info.GetValue("ArtifactName", typeof(string));
        Description = (string) info.GetValue("Description", typeof(string));
    }

    [HideInInspector]
    public ArtifactItem ArtifactItem
    {
        get
        {
            // The search repeats on every get while the cache is null, so a missing item is
            // searched for again on each read.
            if(_ai == null)
            {
                _ai = DataController.Instance.CurrentGameState.ArtifactItems.Find(i => i.ArtifactType == ArtifactType);
            }
            return _ai;
        }
        set
        {
            // Lets a caller replace the cached item directly.
            _ai = value;
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) 
    {
        info.AddValue("ArtifactType", ArtifactType);
        info.AddValue("ArtifactName", ArtifactName);
        info.AddValue("Description", Description);
    }
}
