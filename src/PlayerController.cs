/*
 * Drives one player character through three states. In Walking, stick input moves a
 * CharacterController under gravity, picks one of four diagonal animation directions and run
 * frames, and shoves nearby leaf bodies; a quick rake-stick flick enters Raking and the pile
 * button enters MakingPile. Raking waits 0.15 s, then Rake slides the player back and drags,
 * flings or leaves the leaves ahead, and the slide's end returns to Walking. MakingPile counts
 * leaves ahead after 0.35 s and may spawn a Pile by the LeafsForPile thresholds. Input comes only
 * through SetInput; without it the character just falls and stands.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using PlayerInput;

[SelectionBase]
public class PlayerController : MonoBehaviour {
    State state = State.Walking;
    /// <summary>
    /// A bit mask from GetMask, passed as the layer mask of every OverlapSphere.
    /// </summary>
    int leafLayer;
    CharacterController charC;
    AnimationHandler anim;
    public float Speed = 5;
    float velY;
    public float Gravity = 7;
    public float RunCycleTime = 0.8f;
    public float RunFrameTime = 0.3f;
    public float RunFrameSpeedBoost = 1.4f;
    /// <summary>
    /// Time into the current run cycle, wrapped at RunCycleTime and reset to 0 when the stick is
    /// idle.
    /// </summary>
    float runCycle;

    public float PushRadius = 0.6f;
    public float PushForce = 300;
    public float PushPower = 2;

    public float TimeToPushRake = 0.3f;
    /// <summary>
    /// rakeDir is the direction Rake and MakePile work along; playerDir is the last facing, set by
    /// movement or by a rake.
    /// </summary>
    Vector3 rakeDir = new Vector3();
    Vector3 oldPos = new Vector3();
    Vector3 playerDir = new Vector3();
    AnimationHandler.Direction rakeAnimDir = AnimationHandler.Direction.UpRight;
    /// <summary>
    /// Seconds the rake stick has been held out of its dead zone; -1 locks raking until the stick
    /// drops below 0.2.
    /// </summary>
    float rakeTime;
    SimpleTimer rakeTimer;

    public float RakeBackDist = 0.8f;
    public float RakeBackTime = 0.2f;
    Vector3 rakeBackStart = new Vector3();
    Vector3 rakeBackEnd = new Vector3();
    SimpleTween rakeBackTween;
    public float RakeReachDist = 0.6f;
    public float RakeReachRadius = 0.6f;
    public float RakeFlyForce = 100;
    public float PileSearchRadius = 0.7f;
    
    /// <summary>
    /// Read from the last entry down, so with ascending counts the largest threshold reached
    /// decides the pile.
    /// </summary>
    public int[] LeafsForPile;

    public Pile PilePrefab;

    public enum State {
        Walking, Raking, MakingPile
    }

    void Start() {
        charC = GetComponent<CharacterController>();
        anim = GetComponent<AnimationHandler>();
        rakeTimer = new SimpleTimer();
        rakeBackTween = new SimpleTween();
        oldPos = transform.position;
        leafLayer = LayerMask.GetMask("leaf");
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.F5)) {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        var move = new Vector3();
        // Horizontal input is read only when grounded and walking; otherwise move stays zero and
        // only gravity acts.
        if (input != null && charC.isGrounded && state == State.Walking) {
            move.x = input.Axis(InputSource<PlayerController>.InputAxis.MoveX);
            move.z = input.Axis(InputSource<PlayerController>.InputAxis.MoveY);
            // 0.3 is the stick dead zone; normalising makes speed independent of how far the stick
            // is pushed.
            if (move.magnitude > 0.3f) {
                move.Normalize();
                playerDir.x = move.x;
                playerDir.z = move.z;
                var speed = Speed;
                // The first RunFrameTime of each cycle is faster, e.g. 0.3 s of every 0.8 s at 1.4
                // times Speed.
                if (runCycle < RunFrameTime)
                    speed *= RunFrameSpeedBoost;
                move *= speed;
                // The angle is mapped to [0, 2π) and split into quadrants: stick (1, 1) gives π/4,
                // UpRight; (-1, -0.1) gives just over π, DownLeft.
                float angle = Mathf.Atan2(move.z, move.x);
                if (angle < 0)
                    angle += Mathf.PI * 2.0f;

                if (angle < Mathf.PI / 2.0)
                    anim.SetDir(AnimationHandler.Direction.UpRight);
                if (angle < Mathf.PI && angle >= Mathf.PI / 2.0)
                    anim.SetDir(AnimationHandler.Direction.UpLeft);
                if (angle < Mathf.PI * 1.5 && angle >= Mathf.PI)
                    anim.SetDir(AnimationHandler.Direction.DownLeft);
                if (angle >= Mathf.PI * 1.5)
                    anim.SetDir(AnimationHandler.Direction.DownRight);

                runCycle += Time.deltaTime;
                while (runCycle >= RunCycleTime) {
                    runCycle -= RunCycleTime;
                }

                // Four equal slices, shifted by one so the cycle starts on frame 1; frame 0 is the
                // standing pose. Example: runCycle 0.7 of 0.8 gives floor(3.5) = 3, plus 1, mod 4
                // = 0.
                var cycleIndex = ((int)Mathf.Floor(runCycle / RunCycleTime * 4) + 1) % 4;
                anim.SetFrame(cycleIndex);


            } else {
                move.x = 0;
                move.z = 0;
                anim.SetFrame(0);
                runCycle = 0;
            }
        }
        if (state == State.Walking) {
            // The move uses velY before this frame's gravity; landing resets it to 0 after the
            // move.
            move.y = velY;
            velY -= Gravity * Time.deltaTime;

            // Only for the Move call does the object sit on the no-collide layer, so that layer's
            // collision settings decide what the sweep hits; the normal layer is then restored.
            gameObject.layer = LayerMask.NameToLayer("player_controller_no_collide");
            charC.Move(move * Time.deltaTime);
            gameObject.layer = LayerMask.NameToLayer("player_controller");
            if (charC.isGrounded) {
                velY = 0;
            }
        
            // Leaves are pushed only when the player moved more than 0.7 units per second since
            // the last frame.
            if ((transform.position - oldPos).magnitude > 0.7f * Time.deltaTime) {
                foreach (var col in Physics.OverlapSphere(transform.position, PushRadius, leafLayer)) {
                    var leaf = col.GetComponentInParent<LeafPhysics>();
                    if (leaf != null) {
                        var pushDir = leaf.transform.position - transform.position;
                        var dist = pushDir.magnitude;
                        // Push falls off with distance: PushRadius 0.6, distance 0.3 and PushPower
                        // 2 give 0.25, times dt and PushForce 300, about 1.25 at 60 fps. pushDir
                        // is not normalised and gets a random 0.4 to 1 of lift.
                        var pushForce = Mathf.Pow(1 - dist / PushRadius, PushPower) * Time.deltaTime * PushForce;
                        
                        pushDir.y += UnityEngine.Random.Range(0.4f, 1);
                        leaf.Body.AddForce(pushDir * (9 + UnityEngine.Random.Range(0f, 9)) * pushForce);
                    }
                }
            }

            var rakeInput = input == null ? new Vector3() : new Vector3(
                input.Axis(InputSource<PlayerController>.InputAxis.RakeX),
                0,
                input.Axis(InputSource<PlayerController>.InputAxis.RakeY));
            // Dropping below 0.2 resets the count and releases the -1 lock; otherwise it counts up
            // unless locked.
            if (rakeInput.magnitude < 0.2f)
                rakeTime = 0;
            else if (rakeTime >= 0)
                rakeTime += Time.deltaTime;

            // Only a flick starts a rake: the stick must pass 0.7 within TimeToPushRake of leaving
            // the dead zone. The player faces opposite the stick, so the animation angle uses
            // -rakeDir.
            if (rakeTime >= 0 && rakeInput.magnitude > 0.7f && rakeTime < TimeToPushRake) {
                playerDir = -rakeInput;
                rakeDir = rakeInput;
                state = State.Raking;
                float angle = Mathf.Atan2(-rakeDir.z, -rakeDir.x);
                if (angle < 0)
                    angle += Mathf.PI * 2.0f;

                rakeAnimDir = AnimationHandler.Direction.UpRight;
                if (angle < Mathf.PI / 2.0)
                    rakeAnimDir = AnimationHandler.Direction.UpRight;
                if (angle < Mathf.PI && angle >= Mathf.PI / 2.0)
                    rakeAnimDir = AnimationHandler.Direction.UpLeft;
                if (angle < Mathf.PI * 1.5 && angle >= Mathf.PI)
                    rakeAnimDir = AnimationHandler.Direction.DownLeft;
                if (angle >= Mathf.PI * 1.5)
                    rakeAnimDir = AnimationHandler.Direction.DownRight;

                // Locking rakeTime keeps a held stick from starting another rake after this one
                // ends.
                rakeTime = -1;
                anim.SetState("Rake", rakeAnimDir, 0);
                rakeTimer.Start(0.15f, Rake);
            }

            // State is checked again because a rake may have started earlier this frame.
            if (state == State.Walking && input != null && input.ButtonPressedThisFrame(InputSource<PlayerController>.InputButton.MakePile)) {
                rakeDir = playerDir;
                state = State.MakingPile;

                // Unlike a rake, a pile faces rakeDir itself, which here is the walking direction.
                float angle = Mathf.Atan2(rakeDir.z, rakeDir.x);
                if (angle < 0)
                    angle += Mathf.PI * 2.0f;

                rakeAnimDir = AnimationHandler.Direction.UpRight;
                if (angle < Mathf.PI / 2.0)
                    rakeAnimDir = AnimationHandler.Direction.UpRight;
                if (angle < Mathf.PI && angle >= Mathf.PI / 2.0)
                    rakeAnimDir = AnimationHandler.Direction.UpLeft;
                if (angle < Mathf.PI * 1.5 && angle >= Mathf.PI)
                    rakeAnimDir = AnimationHandler.Direction.DownLeft;
                if (angle >= Mathf.PI * 1.5)
                    rakeAnimDir = AnimationHandler.Direction.DownRight;

                rakeTime = -1;
                anim.SetState("Rake", rakeAnimDir, 0);
                // Two 0.175 s steps: the second rake frame, then MakePile.
                rakeTimer.Start(0.175f, () => {
                    anim.SetState("Rake", rakeAnimDir, 1);
                    rakeTimer.Start(0.175f, MakePile);
                });
            }
        }

        // Updated in every state, so the push check compares against the previous frame only.
        oldPos = transform.position;
    }
    /// <summary>
    /// The slide's end is found by a real CharacterController.Move so collisions limit it; the
    /// position is then reset and the tween replays the slide over RakeBackTime.
    /// </summary>
    void Rake() {
        anim.SetState("Rake", rakeAnimDir, 1);

        // rakeDir points away from the facing, so the player steps back while leaves ahead of the
        // start point are gathered.
        var rakeBack = rakeDir * RakeBackDist;
        rakeBackStart = transform.position;
        charC.Move(rakeBack);
        rakeBackEnd = transform.position;
        transform.position = rakeBackStart;

        rakeBackTween.Init(UpdateRakeBack, SimpleTween.QuadEaseInOut, 0, 1, RakeBackTime);
        rakeBackTween.OnFinish = FinishedRake;

        var potentialLeaves = new List<LeafPhysics>();
        foreach (var col in Physics.OverlapSphere(rakeBackStart - rakeDir * RakeReachDist, RakeReachRadius, leafLayer)) {
            var leaf = col.GetComponentInParent<LeafPhysics>();
            if (leaf != null) {
                potentialLeaves.Add(leaf);
            }
        }

        foreach (var leaf in potentialLeaves) {
            var roll = UnityEngine.Random.Range(0f, 1);
        
            var startPos = leaf.transform.position;
            var localPos = startPos - transform.position;
            // How far ahead along the facing the leaf lies, jittered by 0.1; pull moves it that
            // far back toward the player.
            var moveAmt = Vector3.Dot(localPos, -rakeDir);
            moveAmt += UnityEngine.Random.Range(-0.1f, 0.1f);
            var pull = rakeDir * moveAmt;

            // About 65% of leaves are dragged kinematically, 18% flung and 17% left alone.
            if (roll < 0.65f) {
                leaf.Body.isKinematic = true;
                pull.x += UnityEngine.Random.Range(-0.05f, 0.05f);
                pull.z += UnityEngine.Random.Range(-0.05f, 0.05f);

                // Half the drag follows the rake line and half heads straight for the player's
                // centre. Example: a leaf 0.5 ahead moves 0.25 along rakeDir plus 0.25 toward the
                // player.
                pull = pull * 0.5f + localPos.normalized * -0.5f * moveAmt;

                var newTime = RakeBackTime + UnityEngine.Random.Range(-0.04f, 0.04f);
                var tween = new SimpleTween((v) => {
                    // The leaf may be destroyed during the tween, hence the null checks here and
                    // at its end.
                    if (leaf != null)
                        leaf.transform.position = startPos + pull * v;
                }, SimpleTween.TweenType.EaseLinear, 0, 1, newTime);
                tween.OnFinish = () => {
                    if (leaf != null)
                        leaf.Body.isKinematic = false;
                };
            } else if (roll < 0.83f) {
                pull.Normalize();

                // The fling is turned up to 30 degrees about each axis and lifted by 0.3 before
                // the impulse.
                pull = Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(-30f, 30f)) * pull;
                pull.y += 0.3f;
                leaf.Body.AddForce(pull * RakeFlyForce, ForceMode.Impulse);
            } else {
                //left nothing
            }
        }
    }

    /// <summary>
    /// Reused on every pile attempt and cleared first.
    /// </summary>
    List<LeafPhysics> potentialPile = new List<LeafPhysics>();
    void MakePile() {
        anim.SetState("Stand", anim.Dir, 0);
        potentialPile.Clear();

        // The search centre lies RakeReachDist ahead along rakeDir.
        foreach (var col in Physics.OverlapSphere(transform.position + rakeDir * RakeReachDist, PileSearchRadius, leafLayer)) {
            var leaf = col.GetComponentInParent<LeafPhysics>();
            if (leaf != null) {
                potentialPile.Add(leaf);
            }
        }

        var leafCount = potentialPile.Count;

        bool success = false;
        // Example with LeafsForPile {3, 6, 10} and 7 leaves: index 2 fails, index 1 passes, power
        // 1/2 + 0.4 = 0.9. A 15% roll drops to index 0 with leafCount 2 and power 0.4; at index 0
        // that roll spawns no pile.
        for (int i = LeafsForPile.Length - 1; i >= 0; i--) {
            if (leafCount >= LeafsForPile[i]) {
                if (UnityEngine.Random.Range(0f, 1f) < 0.15f) {
                    i--;
                    if (i < 0) break;
                    leafCount = LeafsForPile[i] - 1;
                }
                // Power runs from 0.4 to 1.4; set before the Pile's Start, it is stored and popped
                // once Start runs.
                var power = (float)i / (LeafsForPile.Length - 1) + 0.4f;
                var pile = Instantiate(PilePrefab);
                pile.NumLeaves = leafCount;
                pile.InitialPop = power;
                pile.transform.position = transform.position + rakeDir * RakeReachDist 
                    + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), 0, UnityEngine.Random.Range(-0.1f, 0.1f));
                success = true;
                break;
            }
        }
        if (success) {
            foreach (var leaf in potentialPile) {
                // About 80% of counted leaves fade in 0.3 s; the rest stay.
                if (UnityEngine.Random.Range(0f, 1f) < 0.8f)
                    leaf.FadeOut(0.3f);
            }
        } else {
            foreach (var leaf in potentialPile) {
                // Integer Random.Range excludes its maximum, so each axis gets -2, -1, 0 or 1.
                leaf.Body.AddForce(new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2, 2)), ForceMode.Impulse);
            }

        }


        FinishedRake();
    }

    void FinishedRake() {
        state = State.Walking;
        anim.SetState("Stand", anim.Dir, 0);
    }

    void UpdateRakeBack(float val) {
        var pos = transform.position;
        // Only x and z are interpolated; y keeps whatever the character already has.
        pos.x = rakeBackStart.x * (1 - val) + rakeBackEnd.x * val;
        pos.z = rakeBackStart.z * (1 - val) + rakeBackEnd.z * val;
        transform.position = pos;
    }

    InputSource<PlayerController> input = null;
    PlayerInput.InputManager.PlayerInfo playerInfo;
    /// <summary>
    /// Called by InputManager when a controller is bound; the source also gets this player as its
    /// target.
    /// </summary>
    public void SetInput(InputSource<PlayerController> newPlayerInput, PlayerInput.InputManager.PlayerInfo playerInfo) {
        this.input = newPlayerInput;
        this.playerInfo = playerInfo;
    }
}
