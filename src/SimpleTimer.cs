/// <summary>
/// Calls tick once after time, or every time seconds when it repeats. Start may be called again
/// inside tick.
/// </summary>
public class SimpleTimer {
    SimpleTimerTick tick;
    float time, elapsed;
    bool repeat;

    public void Start(float time, SimpleTimerTick tick, bool repeat = false) {
        this.time = time;
        this.tick = tick;
        this.repeat = repeat;
        elapsed = 0;
        EnterFrame.Add(Tick);
    }

    void Tick(float timeElapsed) {
        elapsed += timeElapsed;
        if (elapsed < time)
            return;
        if (repeat)
            elapsed -= time;
        else
            EnterFrame.Remove(Tick);
        tick();
    }
}
