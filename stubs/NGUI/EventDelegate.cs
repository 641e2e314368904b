// Stand-in for NGUI's EventDelegate: a callback, or a target and method name, kept in the lists that
// buttons, tweens, inputs and progress bars run.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot;

	Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;

	public EventDelegate(Callback call) { mCallback = call; }

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public bool Execute()
	{
		if (mCallback != null) {
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo m = Engine.FindMethod(mTarget.GetType(), mMethodName, 0);
		if (m == null) return false;
		m.Invoke(mTarget, null);
		return true;
	}

	bool Same(EventDelegate other)
	{
		if (mCallback != null) return mCallback.Equals(other.mCallback);
		return other.mCallback == null && mTarget == other.mTarget && mMethodName == other.mMethodName;
	}

	// Runs every delegate of the list; one-shot delegates are dropped after running. A callback may
	// change the list while it runs.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			if (del == null) {
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			if (i >= list.Count || list[i] != del) continue;
			if (del.oneShot) list.RemoveAt(i);
			else i++;
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		return Add(list, new EventDelegate(callback), oneShot);
	}

	public static EventDelegate Add(List<EventDelegate> list, EventDelegate ev) { return Add(list, ev, ev.oneShot); }

	// A delegate already in the list is not added twice.
	public static EventDelegate Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		foreach (EventDelegate d in list)
			if (d != null && d.Same(ev)) return d;
		ev.oneShot = oneShot;
		list.Add(ev);
		return ev;
	}

	public static void Set(List<EventDelegate> list, Callback callback)
	{
		list.Clear();
		list.Add(new EventDelegate(callback));
	}
}
