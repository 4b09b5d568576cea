/*
 * Raises a leaf pile out of the ground by tweening its mesh's scale value. A value given to
 * InitialPop before Start is stored and replayed once Start creates the tween; later values pop at
 * once.
 */
using UnityEngine;

public class Pile : MonoBehaviour {
    public int NumLeaves;
    public GameObject Mesh;
    public float Height;
    float currentScale;

    float? initialPop = null;
    internal float InitialPop {
        set {
            if (tween == null) {
                initialPop = value;
            } else {
                Pop(value);
            }
        }
    }

    SimpleTween tween;

    void Start() {
        tween = new SimpleTween();
        SetPileScale(0);
        if (initialPop != null)
            Pop(initialPop.Value);
    }

    void SetPileScale(float scale) {
        currentScale = scale;
        var pos = Mesh.transform.position;
        // Scale 0 puts the mesh Height below zero at half size; scale 1 puts it at zero at full
        // size.
        pos.y = -Height * (1 - scale);
        Mesh.transform.position = pos;
        var localPower = scale * 0.5f + 0.5f;
        Mesh.transform.localScale = new Vector3(localPower, localPower, localPower);
    }

    void Update() { }

    public void Pop(float pileScale) {
        initialPop = null;
        tween.Init(SetPileScale, SimpleTween.QuadEaseOut, currentScale, pileScale, (pileScale - currentScale) * 0.8f);
    }
}
