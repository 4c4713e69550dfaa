/*
 * Runs cut-scene commands one at a time as a queue. Begin starts the first command. Each Next
 * advances the current one, and once that command's own Next returns false it is ended, removed,
 * and the following one is begun. Begin reads the first element, so IsValid must be true before
 * calling it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class CutSceneTrack : MonoBehaviourExt
{
    private readonly List<CutSceneCommand> m_Commands = new List<CutSceneCommand>();

    public bool waitToFinish = true;	
	public void AddCommand(CutSceneCommand command)
	{
		this.m_Commands.Add(command);
	}

	private static int SortByName(CutSceneCommand o1, CutSceneCommand o2)
	{
		// Transform names must parse as integers or int.Parse throws; the numeric compare puts
		// "10" after "9".
		int num = int.Parse(o1.transform.name);
		int num2 = int.Parse(o2.transform.name);
		if (num < num2)
		{
			return -1;
		}
		if (num > num2)
		{
			return 1;
		}
		return 0;
	}

	public void SortCommandListWithSerial()
	{
		this.m_Commands.Sort(CutSceneTrack.SortByName);
	}

	public bool IsValid
	{
		get
		{
			return this.m_Commands.Count > 0;
		}
	}

	public void Begin()
	{
		this.m_Commands[0].Begin();
	}

	public bool Next()
	{
		if (!this.m_Commands[0].Next())
		{
			this.m_Commands[0].End();
			this.m_Commands.RemoveAt(0);
			if (this.IsValid)
			{
				this.m_Commands[0].Begin();
			}
		}
		return this.IsValid;
	}

	private void OnTaskPostCompleted()
	{
		if (this.IsValid)
		{
			this.m_Commands[0].End();
		}
	}

}
