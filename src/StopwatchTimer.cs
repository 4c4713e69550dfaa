/*
 * Measures elapsed time across pauses against a chosen clock: Time.time by default and for
 * UnityTime, or a TimeControl clock or any supplied function.
 */
using System;
using UnityEngine;

public class StopwatchTimer
{
    private float _accumulatedTime;
    private float _startTime;
    private Func<float> _timeFunc = new Func<float>( () => Time.time );

    public StopwatchTimer()
    {
        isRunning = false;
    }

    public StopwatchTimer( Func<float> timeFunc ) : this()
    {
        _timeFunc = timeFunc;
    }

    public StopwatchTimer( TimeType timeType ) : this()
    {
        switch ( timeType )
        {
            case TimeType.GameTime: _timeFunc = () => TimeControl.gameTime; break;
            case TimeType.RealTime: _timeFunc = () => TimeControl.realTime; break;
        }
    }

    public enum TimeType { UnityTime, GameTime, RealTime }

    public bool isRunning { get; private set; }

    public float time
    {
        // Accumulated time plus the current run. For example, start at 10 and pause at 13 to bank
        // 3, then resume at 20 and read at 22 to get 5.
        get { return isRunning ? _timeFunc() - _startTime + _accumulatedTime : _accumulatedTime; }
    }

    /// <summary>
    /// Clears any banked time, so Start always begins from zero.
    /// </summary>
    public void Start()
    {
        _startTime = _timeFunc();
        isRunning = true;
        _accumulatedTime = 0;
    }

    /// <summary>
    /// Repeated calls in the same direction are ignored, so pausing twice does not bank time twice.
    /// </summary>
    public void Pause( bool pause )
    {
        if ( pause && isRunning )
        {
            _accumulatedTime = time;
            isRunning = false;
        }
        else if ( !pause && !isRunning )
        {
            _startTime = _timeFunc();
            isRunning = true;
        }
    }

    /// <summary>
    /// Only pauses; the total stays readable until the next Start.
    /// </summary>
    public void Stop()
    {
        Pause( true );
    }
}
