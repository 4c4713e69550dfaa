/*
 * Serves loading-screen tips, giving unseen tips in index order and then random ones. Awake reads
 * the last saved tip index and stacks every tip with a higher index. GetTip pops that stack,
 * saving each popped index so a later launch resumes after it, and falls back to random picks once
 * the stack is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadingTipsManager : MonoBehaviour
{
    public const string LastQueuedTipPrefsKey = "LastQueuedTip";

    private Stack<LoadingTipData> _tipsQueue;
    private List<LoadingTipData> _allTips;

    private void Awake()
    {
        int lastQueuedTip = PlayerPrefs.GetInt(LastQueuedTipPrefsKey, 0);

        var loadingTipsDictionary = Main.Instance.Data.loadingTips;
        _allTips = new List<LoadingTipData>(loadingTipsDictionary.Count);

        // First the queue is formed from missing tips.
        _tipsQueue = new Stack<LoadingTipData>();
        List<LoadingTipData> missingTips = new List<LoadingTipData>();
        foreach (LoadingTipData tipData in loadingTipsDictionary.Values)
        {
            // With 3 saved and tips 2, 4, 5 and 7, only 4, 5 and 7 are queued.
            if (tipData.tipIndex > lastQueuedTip)
            {
                missingTips.Add(tipData);
            }
            _allTips.Add(tipData);
        }

        missingTips.Sort((LoadingTipData a, LoadingTipData b) => { return b.tipIndex.CompareTo(a.tipIndex); });

        // Sorted in descending order, so the lowest tip index ends up on top of the stack.
        for (int i = 0; i < missingTips.Count; i++)
        {
            _tipsQueue.Push(missingTips[i]);
        }
    }

    public LoadingTipData GetTip()
    {
        if (_tipsQueue.Count > 0)
        {
            LoadingTipData result = _tipsQueue.Pop();
            // Awake compares against this saved index, so on the next launch this tip and any
            // lower index are not queued again.
            PlayerPrefs.SetInt(LastQueuedTipPrefsKey, result.tipIndex);

            return result;
        }
        else
        {
            // The int overload of Random.Range excludes its upper bound, so every tip in the list
            // can be picked.
            return _allTips[UnityEngine.Random.Range(0, _allTips.Count)];
        }
    }
}
