/*
 * Makes a leaf flutter down on a Unity rigidbody. While the leaf moves, it gets upward lift at
 * four offset points, a sideways push and a clamped torque that follow its tilt, and horizontal
 * damping, with six randomly wandering TweeningForce values varying each push. Start registers the
 * leaf with a LeafHandler if one exists, takes per-renderer material instances and tints them all
 * one random pale colour. Once the leaf stops, a countdown runs, faster when the handler reports
 * its cap reached, and FadeOut then tweens alpha to zero before destroying the object and the
 * materials. Resting is cleared every physics step and set again by floor-like contact.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;


[SelectionBase]
public class LeafPhysics : MonoBehaviour {
    Rigidbody body;
    public Rigidbody Body { get { return body; } }
    LeafHandler leafHandler;
    public bool Debug;

    public float TorqueScale = 1;
    public float TorqueBounds = 5;
    public float TorqueSideScale = 1;
    public float SideRestitution = 0.5f;
    public float BaseWindForce = 10;
    public float AnglePow = 2;

    TweeningForce PlusX;
    TweeningForce MinusX;
    TweeningForce PlusZ;
    TweeningForce MinusZ;
    TweeningForce TorqueX;
    TweeningForce TorqueZ;

    List<Material> mats = new List<Material>();
    public IEnumerable<Material> Mats { get { return mats; } }
    /// <summary>
    /// deadLifeSpan is drawn from 20 to 40 seconds in Start; deadLife counts down while the leaf is
    /// still and is refilled to deadLifeSpan whenever it moves.
    /// </summary>
    float deadLifeSpan = 1;
    float deadLife = 1;
    /// <summary>
    /// Set by FadeOut; it stops a second fade from starting and keeps OnDestroy from freeing
    /// materials the fade still writes to.
    /// </summary>
    bool isFading;

    public bool Resting;
    void Start() {
        body = GetComponentInChildren<Rigidbody>();
        // Lift wobbles range 0 to 1, so each corner's multiplier 1 + Current stays between 1 and
        // 2; targets are approached at 0.5 to 2 units per second.
        PlusX = new TweeningForce(0, 1, 0.5f, 2);
        MinusX = new TweeningForce(0, 1, 0.5f, 2);
        PlusZ = new TweeningForce(0, 1, 0.5f, 2);
        MinusZ = new TweeningForce(0, 1, 0.5f, 2);
        // Torque wobbles range -1 to 1 and are halved before use.
        TorqueX = new TweeningForce(-1, 1, 0.5f, 2);
        TorqueZ = new TweeningForce(-1, 1, 0.5f, 2);

        leafHandler = FindObjectOfType<LeafHandler>();
        if (leafHandler != null)
            leafHandler.AddLeaf(this);

        deadLifeSpan = UnityEngine.Random.Range(20f, 40f);

        deadLife = deadLifeSpan;
        foreach(var mat in GetComponentsInChildren<MeshRenderer>()) {
            mats.Add(mat.material);
        }

        var color = Color.white;
        color.r = UnityEngine.Random.Range(0.6f, 1);
        color.g = UnityEngine.Random.Range(0.6f, 1);
        color.b = UnityEngine.Random.Range(0.6f, 1);
        foreach(var mat in mats) {
            mat.color = color;
        }
    }

    void OnDestroy() {
        if (leafHandler != null)
            leafHandler.RemoveLeaf(this);
        // A fading leaf still needs its material copies; the fade destroys them at its end.
        if (!isFading)
            DestroyMats();
    }

    void DestroyMats() {
        foreach(var mat in mats) {
            Destroy(mat);
        }
    }

    void FixedUpdate() {
        // Cleared before the step's collision callbacks, so Resting stays true only while
        // OnCollisionStay keeps reporting contact.
        Resting = false;
    }

    void OnCollisionStay(Collision collision) {
        // Only the first contact is checked; a normal with |y| above 0.7 means a surface within
        // roughly 46 degrees of horizontal.
        Resting = collision.contacts.Length > 0 && Mathf.Abs(collision.contacts[0].normal.y) > 0.7f;
    }

    void Update() {
        foreach (var force in new[] { PlusX, MinusX, PlusZ, MinusZ, TorqueX, TorqueZ })
            force.Update(Time.deltaTime);

        if (!body.isKinematic && body.velocity.sqrMagnitude > 0.01f) {
            deadLife = deadLifeSpan;
            // Lift grows with fall speed and with how flat the leaf lies, scaled to a 60 fps
            // frame. Example: BaseWindForce 10, flat leaf (up.y 1), AnglePow 2, falling at 2: 10 *
            // 1 * 2 = 20 per frame at 60 fps; edge-on (up.y 0) gives 0, and a rising leaf gets a
            // downward push.
            var baseForce = Mathf.Max(BaseWindForce * Mathf.Pow(Mathf.Abs(transform.up.y), AnglePow) * -body.velocity.y) * Time.deltaTime * 60;
            // The four points sit 0.4 units along world X and Z, so unequal multipliers at
            // opposite points tilt the leaf.
            body.AddForceAtPosition(Vector3.up * baseForce * (1 + PlusX.Current), transform.position + Vector3.right * 0.4f);
            body.AddForceAtPosition(Vector3.up * baseForce * (1 + MinusX.Current), transform.position - Vector3.right * 0.4f);
            body.AddForceAtPosition(Vector3.up * baseForce * (1 + PlusZ.Current), transform.position + Vector3.forward * 0.4f);
            body.AddForceAtPosition(Vector3.up * baseForce * (1 + MinusZ.Current), transform.position - Vector3.forward * 0.4f);

            var up = transform.up;
            // These are the negated horizontal parts of the world-space up vector, yet the force
            // and torque below apply them in local space.
            float sideX = -up.x;
            float sideZ = -up.z;
            // Zero while rising or still, so the sideways force and torque act only during a fall.
            var speedScale = Math.Max(0, -body.velocity.y);
            body.AddRelativeForce(new Vector3(sideX * TorqueSideScale, 0, sideZ * TorqueSideScale) * speedScale);
            // Each torque axis is clamped to plus or minus TorqueBounds before the wobble is
            // added; X is boosted by 1.2. Example: sideX -0.3 and TorqueScale 1 give -0.36, plus
            // half of TorqueX.Current.
            body.AddRelativeTorque(new Vector3(Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, sideX * TorqueScale * 1.2f)) + TorqueX.Current * 0.5f, 
                                                0, Mathf.Max(-TorqueBounds, Mathf.Min(TorqueBounds, sideZ * TorqueScale)) + TorqueZ.Current * 0.5f) * speedScale);
            body.AddForce(new Vector3(-body.velocity.x, 0, -body.velocity.z) * SideRestitution * Time.deltaTime * 60);
            
        } else {
            // Once NumLeaves reaches MaxLeaves the countdown runs three times as fast, so a 30
            // second span lasts 10 seconds.
            deadLife -= Time.deltaTime * (leafHandler != null && leafHandler.NumLeaves >= leafHandler.MaxLeaves? 3 : 1);
            if (deadLife <= 0 && !isFading) {
                FadeOut(2);
            }
        }
        // A leaf that falls below y -5 is destroyed whatever its state.
        if (transform.position.y < -5) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Destroy(this) removes only this component; its OnDestroy unregisters from the handler but
    /// leaves the materials, since isFading is already set. The game object is kept in a local
    /// because the component is gone before the tween ends, and OnFinish frees the object and then
    /// the materials.
    /// </summary>
    public void FadeOut(float time) {
        isFading = true;
        var tween = new SimpleTween();
        tween.Init((float v) => {
            foreach(var mat in mats) {
                var col = mat.color;
                col.a = v;
                mat.color = col;
            }
        }, SimpleTween.EaseLinear, 1, 0, time);
        var obj = gameObject;
        tween.OnFinish = () => {
            Destroy(obj);
            DestroyMats();
        };
        Destroy(this);
    }



    /// <summary>
    /// A value that drifts toward a random target in [min, max] at a random speed and rolls a new
    /// target and speed on arrival.
    /// </summary>
    class TweeningForce {
        float min, max;
        float minMoveSpeed, maxMoveSpeed;
        float current;
        float target;
        float speed;
        public float Current { get { return current; } }
        public TweeningForce(float min, float max, float minMoveSpeed, float maxMoveSpeed) {
            this.min = min;
            this.max = max;
            this.minMoveSpeed = minMoveSpeed;
            this.maxMoveSpeed = maxMoveSpeed;

            current = UnityEngine.Random.Range(min, max);
            UpdateTarget();
        }

        void UpdateTarget() {
            target = UnityEngine.Random.Range(min, max);
            speed = UnityEngine.Random.Range(minMoveSpeed, maxMoveSpeed);
        }

        public void Update(float timeElapsed) {
            
            var amtToMove = speed * timeElapsed;
            // If this frame's step covers the remaining gap, snap to the target and reroll.
            // Example: speed 1, dt 0.02, gap 0.5 moves only 0.02 toward the target.
            if (amtToMove >= Math.Abs(current - target)) {
                current = target;
                UpdateTarget();
            } else {
                var moveAmt = Math.Max(-amtToMove, Math.Min(amtToMove, target - current));
                current += moveAmt;
            }
        }
    }
}
