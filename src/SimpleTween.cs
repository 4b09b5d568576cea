/// <summary>
/// Eases a value from start to end over time, passing it to update once a frame. On reaching the
/// end it gives the end value, stops and then calls OnFinish, so an Init inside OnFinish starts
/// the next stage; a repeating tween starts over instead.
/// </summary>
public class SimpleTween {
    public enum TweenType { EaseLinear, QuadEaseInOut, QuadEaseOut }
    public const TweenType EaseLinear = TweenType.EaseLinear;
    public const TweenType QuadEaseInOut = TweenType.QuadEaseInOut;
    public const TweenType QuadEaseOut = TweenType.QuadEaseOut;

    public SimpleTweenFinish OnFinish;
    SimpleTweenUpdate update;
    TweenType ease;
    float start, end, time, elapsed;
    bool repeat;

    public SimpleTween() { }

    public SimpleTween(SimpleTweenUpdate update, TweenType ease, float start, float end, float time) {
        Init(update, ease, start, end, time);
    }

    /// <summary>
    /// Starts at once; a time of zero or less ends on the first frame.
    /// </summary>
    public void Init(SimpleTweenUpdate update, TweenType ease, float start, float end, float time, bool repeat = false) {
        this.update = update;
        this.ease = ease;
        this.start = start;
        this.end = end;
        this.time = time;
        this.repeat = repeat;
        elapsed = 0;
        EnterFrame.Add(Tick);
    }

    void Tick(float timeElapsed) {
        elapsed += timeElapsed;
        if (elapsed < time) {
            update(Ease(elapsed / time));
            return;
        }
        update(end);
        if (repeat) {
            elapsed = 0;
            return;
        }
        EnterFrame.Remove(Tick);
        if (OnFinish != null)
            OnFinish();
    }

    float Ease(float t) {
        switch (ease) {
            case TweenType.QuadEaseInOut:
                t = t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                break;
            case TweenType.QuadEaseOut:
                t = 1 - (1 - t) * (1 - t);
                break;
        }
        return start + (end - start) * t;
    }
}
