/*
 * Stores a reusable set of Unity AudioSource settings that can be captured from one source and
 * applied to another.
 */
using UnityEngine;
using System.Xml.Serialization;

public class AudioSourcePresetData : BaseData
{
    public int priority = 0;
    public string sound = string.Empty;
    
    public float dopplerLevel = 1f;
    
    public AudioRolloffMode rolloff = AudioRolloffMode.Logarithmic;
    
    public float minDistance = 5f;
    
    public float maxDistance = 25f;
    
    public float pitch = 1f;
    
    public float panLevel = 1f;
    
    /// <summary>
    /// Copies seven settings from the source; sound is neither read nor written by Capture or
    /// Apply.
    /// </summary>
    public void Capture(AudioSource src)
    {
        dopplerLevel = src.dopplerLevel;
        rolloff = src.rolloffMode;
        minDistance = src.minDistance;
        maxDistance = src.maxDistance;
        pitch = src.pitch;
        panLevel = src.panLevel;
        priority = src.priority;
    }

    /// <summary>
    /// Writes the same seven fields back, so Apply after Capture reproduces the captured source's
    /// settings.
    /// </summary>
    public void Apply(AudioSource dest)
    {
        dest.dopplerLevel = dopplerLevel;
        dest.rolloffMode = rolloff;
        dest.minDistance = minDistance;
        dest.maxDistance = maxDistance;
        dest.pitch = pitch;
        dest.panLevel = panLevel;
        dest.priority = priority;
    }
}
