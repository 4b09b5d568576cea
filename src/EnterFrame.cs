using UnityEngine;

/// <summary>
/// Raises EnterFrameUpdate once a frame for the running tweens and timers. One is made in the
/// scene on first use, so a scene load drops the old scene's tweens and timers with it.
/// </summary>
public class EnterFrame : MonoBehaviour {
    static EnterFrame instance;
    EnterFrameUpdate onEnterFrame;

    public static void Add(EnterFrameUpdate update) {
        if (instance == null)
            instance = new GameObject("EnterFrame").AddComponent<EnterFrame>();
        instance.onEnterFrame -= update;
        instance.onEnterFrame += update;
    }

    public static void Remove(EnterFrameUpdate update) {
        if (instance != null)
            instance.onEnterFrame -= update;
    }

    void Update() {
        if (onEnterFrame != null)
            onEnterFrame(Time.deltaTime);
    }
}
