using UnityEngine;
//MopubSuppressionData.cs
//Suppressing mopub occurance logic

public class MopubSuppresionData :BaseData
{
    /// <summary>
    /// Gap in minutes, with a separate value used during the tutorial.
    /// </summary>
    public float timeGapInMinutes;
    public float tutorialtimeGapInMinutes;
    public int launchCount;
}
