using UnityEngine;

/// <summary>
/// Optimized delegate that updates a simple tween without needing a unique listener.
/// </summary>
/// <param name="cVal"></param>
public delegate void SimpleTweenUpdate(float cVal);

/// <summary>
/// Optimized delegate that finishes a simple tween without needing a unique listener.
/// </summary>
public delegate void SimpleTweenFinish();

/// <summary>
/// A delegate to simplify managing a GameObject timer.
/// </summary>
public delegate void SimpleTimerTick();

/// <summary>
/// A delegate to make it easier to add routine functions to the start of the frame.
/// </summary>
public delegate void EnterFrameUpdate(float timeElapsed);
