using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs one current state and a plan of states to come. Done leaves the current state for the
/// next planned one, or for a fresh copy of the first state when nothing is planned; Change drops
/// the plan (all but keepPlan states of it); Interrupt puts the current state back at the head of the plan, marked interrupted.
/// The callbacks may call Change, Plan, Done or Interrupt themselves; a state is left only once.
/// States of the types given as ignoreStates are never taken from Change, Plan or Interrupt.
/// </summary>
public class StateMachine<T> where T : State
{
	private Action<T> _onEnter;

	private Action<T> _onUpdate;

	private Action<T> _onLeave;

	private Func<T, T> _specify;

	private Type _firstType;

	private HashSet<Type> _ignoreTypes = new HashSet<Type>();

	private List<T> _plan = new List<T>();

	private List<T> _history = new List<T>();

	private T _leaving;

	private int _entries;

	public T current
	{
		get;
		private set;
	}

	/// <summary>
	/// The last state left, or null.
	/// </summary>
	public T previous
	{
		get
		{
			return (_history.Count <= 0) ? null : _history[0];
		}
	}

	/// <summary>
	/// The current state, then the planned ones in order.
	/// </summary>
	public IEnumerable<T> xplan
	{
		get
		{
			if (current != null)
			{
				yield return current;
			}
			foreach (T s in _plan)
			{
				yield return s;
			}
		}
	}

	/// <summary>
	/// The states left so far, the latest first.
	/// </summary>
	public IEnumerable<T> xhistory
	{
		get
		{
			return _history;
		}
	}

	public string planStr
	{
		get
		{
			return string.Join(", ", xplan.Select(s => s.ToStringShort()).ToArray());
		}
	}

	public string historyStr
	{
		get
		{
			return string.Join(", ", _history.Select(s => s.ToStringShort()).ToArray());
		}
	}

	public StateMachine(T first, Action<T> onEnter, Action<T> onUpdate, Action<T> onLeave, Func<T, T> specify = null, T[] ignoreStates = null)
	{
		_onEnter = onEnter;
		_onUpdate = onUpdate;
		_onLeave = onLeave;
		_specify = specify;
		_firstType = first.GetType();
		if (ignoreStates != null)
		{
			foreach (T s in ignoreStates)
			{
				_ignoreTypes.Add(s.GetType());
			}
		}
		Enter(first);
	}

	public void Update()
	{
		T s = current;
		if (s == null)
		{
			return;
		}
		s.time += Time.deltaTime;
		if (_onUpdate != null)
		{
			_onUpdate(s);
		}
	}

	public void Change(params T[] states)
	{
		Change(0, states);
	}

	/// <summary>
	/// Like Change, but the first keepPlan states of the old plan stay planned after the new ones.
	/// </summary>
	public void Change(int keepPlan, params T[] states)
	{
		List<T> list = states.Where(s => s != null && !IsIgnored(s)).ToList();
		if (list.Count == 0)
		{
			return;
		}
		List<T> kept = _plan.Take(keepPlan).ToList();
		_plan.Clear();
		_plan.AddRange(list.Skip(1));
		_plan.AddRange(kept);
		int entries = _entries;
		Leave();
		if (_entries != entries)
		{
			Leave();
		}
		Enter(list[0]);
	}

	/// <summary>
	/// Takes any states, as owners pass arrays of a base state class; each must be a T.
	/// </summary>
	public void Plan(params State[] states)
	{
		_plan.AddRange(states.Cast<T>().Where(s => s != null && !IsIgnored(s)));
	}

	public void Interrupt(T state)
	{
		if (state == null || IsIgnored(state))
		{
			return;
		}
		T s = current;
		int entries = _entries;
		Leave();
		if (_entries != entries)
		{
			return;
		}
		if (s != null)
		{
			s.interrupted = true;
			_plan.Insert(0, s);
		}
		Enter(state);
	}

	public void Done()
	{
		int entries = _entries;
		Leave();
		if (_entries != entries)
		{
			return;
		}
		T next;
		if (_plan.Count > 0)
		{
			next = _plan[0];
			_plan.RemoveAt(0);
		}
		else
		{
			next = (T)Activator.CreateInstance(_firstType);
		}
		Enter(next);
	}

	private bool IsIgnored(T state)
	{
		return _ignoreTypes.Contains(state.GetType());
	}

	private void Enter(T state)
	{
		if (_specify != null)
		{
			state = _specify(state);
		}
		_entries++;
		current = state;
		if (!state.interrupted)
		{
			state.startTime = Time.time;
		}
		if (_onEnter != null)
		{
			_onEnter(state);
		}
	}

	private void Leave()
	{
		T s = current;
		if (s == null || s == _leaving)
		{
			return;
		}
		_leaving = s;
		s.endTime = Time.time;
		_history.Insert(0, s);
		if (_onLeave != null)
		{
			_onLeave(s);
		}
		_leaving = null;
	}
}
