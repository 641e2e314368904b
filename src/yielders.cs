/*
 * Hands out shared wait objects for coroutines, so yields reuse instances instead of allocating
 * new ones each time.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Yielders
{
    class FloatComparer : IEqualityComparer<float>
    {
        bool IEqualityComparer<float>.Equals(float x, float y)
        {
            return x == y;
        }
        int IEqualityComparer<float>.GetHashCode(float obj)
        {
            return obj.GetHashCode();
        }
    }

    static Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>(100, new FloatComparer());

    static readonly WaitForEndOfFrame _endOfFrame = new WaitForEndOfFrame();

    static readonly WaitForFixedUpdate _fixedUpdate = new WaitForFixedUpdate();

    public static WaitForEndOfFrame EndOfFrame
    {
        get { return _endOfFrame; }
    }
    public static WaitForFixedUpdate FixedUpdate
    {
        get { return _fixedUpdate; }
    }

    /// <summary>
    /// Returns the cached WaitForSeconds for this exact duration and creates it on the first
    /// request; keys compare by exact float equality, so 0.5f and 0.5000001f get separate entries,
    /// and entries are never removed.
    /// </summary>
    public static WaitForSeconds WaitFor(float seconds)
    {
        WaitForSeconds wfs;
        if (!_timeInterval.TryGetValue(seconds, out wfs))
            _timeInterval.Add(seconds, wfs = new WaitForSeconds(seconds));
        return wfs;
    }
}
