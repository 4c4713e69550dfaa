// Stand-in for the engine's coroutine types. A Coroutine steps its IEnumerator and waits on what it
// yields; EngineHost.cs resumes it in the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			FixedUpdate,
			EndOfFrame,
			Other,
			Done
		}

		internal readonly MonoBehaviour m_Owner;

		internal readonly IEnumerator m_Routine;

		internal readonly string m_MethodName;

		internal Wait m_Wait;

		internal int m_ResumeFrame;

		internal float m_ResumeTime;

		// A Coroutine, WWW or AsyncOperation this one waits for.
		internal object m_WaitingOn;

		private readonly List<Coroutine> m_Waiters = new List<Coroutine>();

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_Owner = owner;
			m_Routine = routine;
			m_MethodName = methodName;
		}

		internal bool IsDone
		{
			get { return m_Wait == Wait.Done; }
		}

		internal void Stop()
		{
			if (m_Wait != Wait.Done)
			{
				m_Wait = Wait.Done;
				EngineHost.RemoveCoroutine(this);
			}
		}

		// Runs the routine up to its next yield and records what it waits for.
		internal void Step()
		{
			if (m_Wait == Wait.Done)
			{
				return;
			}
			bool moved;
			try
			{
				moved = m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				moved = false;
			}
			if (m_Wait == Wait.Done)
			{
				return;
			}
			if (!moved)
			{
				Finish();
				return;
			}
			object y = m_Routine.Current;
			m_WaitingOn = null;
			m_Wait = Wait.NextFrame;
			m_ResumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds)
			{
				m_Wait = Wait.Seconds;
				m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForFixedUpdate)
			{
				m_Wait = Wait.FixedUpdate;
			}
			else if (y is WaitForEndOfFrame)
			{
				m_Wait = Wait.EndOfFrame;
			}
			else if (y is IEnumerator)
			{
				Coroutine child = EngineHost.StartCoroutine(m_Owner, (IEnumerator)y, null);
				WaitOn(child);
			}
			else if (y is Coroutine)
			{
				WaitOn((Coroutine)y);
			}
			else if (y is AsyncOperation || y is WWW)
			{
				m_Wait = Wait.Other;
				m_WaitingOn = y;
			}
		}

		private void WaitOn(Coroutine other)
		{
			if (other != null && !other.IsDone)
			{
				m_Wait = Wait.Other;
				m_WaitingOn = other;
				other.m_Waiters.Add(this);
			}
		}

		private void Finish()
		{
			m_Wait = Wait.Done;
			EngineHost.RemoveCoroutine(this);
			foreach (Coroutine w in m_Waiters.ToArray())
			{
				if (w.m_WaitingOn == this)
				{
					w.m_WaitingOn = null;
					w.Step();
				}
			}
			m_Waiters.Clear();
		}

		// True when a routine waiting on a WWW or AsyncOperation may go on.
		internal bool OtherIsDone()
		{
			AsyncOperation op = m_WaitingOn as AsyncOperation;
			if (op != null)
			{
				return op.isDone;
			}
			WWW www = m_WaitingOn as WWW;
			if (www != null)
			{
				return www.isDone;
			}
			return false;
		}
	}
}
