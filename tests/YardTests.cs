/*
 * Runs the Yard scene frame by frame and checks the game's behaviour. xUnit builds a new instance
 * for each test, so the constructor gives every test a fresh log, seed and scene, and Run steps 60
 * frames per simulated second. Tests move pads with XCI, step with Host.Frame, then read
 * positions, animation frames, sheet names and the log. Two tests reach private fields (PlusX,
 * Behind) by reflection, so renaming those fields breaks them. Parallel runs are off because the
 * pad table, Random, Console and the running scene are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PlayerInput;
using UnityEngine;
using UnityEngine.SceneManagement;
using XboxCtrlrInput;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job of the game run through the Yard scene as the example builds it: pads set through the
/// pad stand-in, frames stepped through the engine stand-in's loop, Random seeded.
/// </summary>
public class YardTests {
    const XboxController Pad1 = XboxController.First;
    /// <summary>
    /// Gets all Console output from the constructor on; tests search it for the game's WIND and
    /// WHIRLWIND lines and their F: and T: values.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    public YardTests() {
        // Invariant culture lets float.Parse read the log's numbers with a dot; output and the
        // seed are set before Host.Start, so start-up lines reach log and the random draws repeat
        // on every run.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.SetOut(log);
        Random.InitState(6);
        Host.AddScene("Yard", Yard.Build);
        Host.Start("Yard");
    }

    static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }
    static PlayerController Player { get { return Find<InputManager>().ActivePlayers.First(); } }

    /// <summary>
    /// Steps Math.Round(seconds × 60) frames: 0.1 gives 6, 0.5 gives 30, 1.5 gives 90.
    /// </summary>
    static void Run(float seconds) {
        for (int i = 0; i < Math.Round(seconds * 60); i++)
            Host.Frame();
    }

    /// <summary>No generated or falling leaves, so a test places its own.</summary>
    static void NoLeaves() {
        Find<LeafGenerator>().Num = 0;
        Find<LeafSpawner>().Rate = 0;
        Run(0.1f);
    }

    /// <summary>
    /// Clones the generator's first leaf prefab to the point; the leaf handler counts it like any
    /// other leaf.
    /// </summary>
    static LeafPhysics Leaf(float x, float y, float z) {
        var leaf = Object.Instantiate(Find<LeafGenerator>().Leafs[0]);
        leaf.transform.position = new Vector3(x, y, z);
        return leaf;
    }

    static string Sheet(AnimationHandler anim) {
        return anim.Target.GetComponent<MeshRenderer>().material.GetTexture("_MainTex").name;
    }

    [Fact]
    public void StartBindsPadOneLaysLeavesOnTheGroundAndStartsTheWeather() {
        Find<LeafSpawner>().Rate = 0;
        Run(0.5f);
        Assert.Same(Find<PlayerController>(), Assert.Single(Find<InputManager>().ActivePlayers));
        // With the spawner's rate at 0, 30 frames leave exactly 100 leaves, all within 0.1 of the
        // ground.
        Assert.Equal(100, Find<LeafHandler>().NumLeaves);
        Assert.All(Object.FindObjectsOfType<LeafPhysics>(), l => Assert.InRange(l.transform.position.y, 0, 0.1f));
        // With no Multiline option, ^ anchors at the start of the whole log, so the first thing
        // printed must be a weather line.
        Assert.Matches("^(WIND|WHIRLWIND):", log.ToString());
    }

    [Fact]
    public void WalkMovesAtSpeedFallsUntilGroundedFacesAndCyclesRunFrames() {
        NoLeaves();
        var player = Player;
        var anim = player.GetComponent<AnimationHandler>();
        player.transform.position = new Vector3(0, 1, 0);
        // A player that no pad is bound to yet falls and stands too.
        var unbound = Object.Instantiate(Find<InputManager>().PlayerPrefab);
        unbound.transform.position = new Vector3(-5, 1, 0);
        Run(1);
        Assert.InRange(player.transform.position.y, 0, 0.05f);
        Assert.InRange(unbound.transform.position.y, 0, 0.05f);

        // The stick (0.6, −0.8) has length 1 and points right and down, which must read as
        // DownRight.
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, 0.6f);
        XCI.SetAxis(Pad1, XboxAxis.LeftStickY, -0.8f);
        var start = player.transform.position;
        var frames = new List<int>();
        // Records each change of animation frame over 47 frames, about 0.78 s: the run cycle must
        // show 1, 2, 3, then 0, and not reach 1 again.
        for (int i = 0; i < 47; i++) {
            Host.Frame();
            if (frames.Count == 0 || frames.Last() != anim.Frame)
                frames.Add(anim.Frame);
        }
        Assert.Equal(new[] { 1, 2, 3, 0 }, frames);
        Assert.Equal(AnimationHandler.Direction.DownRight, anim.Dir);
        // 0.3 s of each 0.8 s cycle at 1.4 times Speed 5.
        Assert.InRange((player.transform.position - start).magnitude, 4.45f, 4.6f);

        XCI.SetAxis(Pad1, XboxAxis.LeftStickY, 0);
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, -1);
        Host.Frame();
        Assert.Equal(AnimationHandler.Direction.DownLeft, anim.Dir);
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, 0);
        Host.Frame();
        Assert.Equal(0, anim.Frame);
    }

    [Fact]
    public void WalkingKicksTheLeavesWithinPushRadius() {
        NoLeaves();
        // Both leaves lie at x 0.8, ahead of a player walking +x from x 0; the far one is 1.5
        // further on z and must not move.
        var near = Leaf(0.8f, 0.05f, 0);
        var far = Leaf(0.8f, 0.05f, 1.5f);
        Run(0.5f);
        var farStart = far.transform.position;
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, 1);
        float kick = 0;
        for (int i = 0; i < 20; i++) {
            Host.Frame();
            kick = Math.Max(kick, near.Body.velocity.magnitude);
        }
        Assert.True(kick > 0.1f);
        Assert.True((far.transform.position - farStart).magnitude < 0.01f);
    }

    [Fact]
    public void FlickRakesGlidesBackPullsLeavesAndWaitsForTheStickToCentre() {
        NoLeaves();
        // Eight leaves in a row behind the player on −x: x from −0.5 to −0.71, z from −0.4 to 0.3.
        var leaves = Enumerable.Range(0, 8).Select(i => Leaf(-0.5f - 0.03f * i, 0.05f, 0.1f * (i - 4))).ToList();
        Run(0.5f);
        var anim = Player.GetComponent<AnimationHandler>();
        float before = leaves.Average(l => l.transform.position.x);

        XCI.SetAxis(Pad1, XboxAxis.RightStickX, 1);
        Host.Frame();
        Assert.Equal("Rake", Sheet(anim));
        Run(0.5f);
        // Each rake glides the player 0.8 along +x, to two decimals, and raises the leaves' mean x
        // by over 0.2.
        Assert.Equal(0.8f, Player.transform.position.x, 2);
        Assert.True(leaves.Average(l => l.transform.position.x) > before + 0.2f);
        Assert.Equal("Stand", Sheet(anim));

        // Holding the stick out gives no second rake; one frame at centre arms the next flick,
        // which rakes on to 1.6.
        Run(1);
        Assert.Equal(0.8f, Player.transform.position.x, 2);
        XCI.SetAxis(Pad1, XboxAxis.RightStickX, 0);
        Host.Frame();
        XCI.SetAxis(Pad1, XboxAxis.RightStickX, 1);
        Run(0.5f);
        Assert.Equal(1.6f, Player.transform.position.x, 2);
    }

    [Fact]
    public void MakePileHeapsTheLeavesAheadIntoARisingPileAndFadesMostOfThem() {
        NoLeaves();
        var leaves = Enumerable.Range(0, 10).Select(i => Leaf(0.1f * (i % 5), 0.05f, 0.2f * (i / 5))).ToList();
        Run(0.5f);
        XCI.SetButton(Pad1, XboxButton.A, true);
        Run(0.4f);
        var pile = Find<Pile>();
        Assert.Equal(10, pile.NumLeaves);
        Assert.Equal("Stand", Sheet(Player.GetComponent<AnimationHandler>()));
        Assert.True(pile.Mesh.transform.position.y < -0.1f);

        Run(1.5f);
        // Tier 1 of 3 gives size 0.9, shown at 0.5 + 0.9 / 2.
        Assert.Equal(0.95f, pile.Mesh.transform.localScale.x, 3);
        Assert.Equal(-0.06f, pile.Mesh.transform.position.y, 3);
        // Destroyed leaves compare equal to null, so this counts those that faded and were
        // removed: at least half of the ten, and the handler's count falls by as many.
        int faded = leaves.Count(l => l == null);
        Assert.InRange(faded, 5, 10);
        Assert.Equal(10 - faded, Find<LeafHandler>().NumLeaves);
    }

    [Fact]
    public void TooFewLeavesScatterAndMakeNoPile() {
        NoLeaves();
        var leaves = Enumerable.Range(0, 3).Select(i => Leaf(0.1f * i, 0.05f, 0)).ToList();
        Run(0.5f);
        XCI.SetButton(Pad1, XboxButton.A, true);
        Run(0.4f);
        Assert.Null(Find<Pile>());
        Assert.Contains(leaves, l => l.Body.velocity.magnitude > 0.5f);
    }

    [Fact]
    public void BackOnAnotherPadAddsAPlayerBoundToThatPad() {
        NoLeaves();
        var manager = Find<InputManager>();
        int added = 0;
        // Counts OnPlayerAdded; Back stays held for all six frames, yet must add exactly one
        // player.
        manager.OnPlayerAdded += () => added++;
        XCI.SetButton(XboxController.Second, XboxButton.Back, true);
        Run(0.1f);
        Assert.Equal(1, added);
        var second = manager.ActivePlayers.Last();
        Assert.NotSame(Player, second);

        XCI.SetAxis(XboxController.Second, XboxAxis.LeftStickX, 1);
        Run(0.5f);
        Assert.True(second.transform.position.x > 2);
        Assert.Equal(0, Player.transform.position.x, 3);
    }

    [Fact]
    public void RepeatBackIsIgnoredAndFourPadsFillTheFourSlots() {
        NoLeaves();
        var manager = Find<InputManager>();
        // Each Back is held one frame and released one, so every press is a fresh Down; Second
        // twice must not take a second slot and First is bound already, so four distinct players
        // result.
        foreach (var pad in new[] { XboxController.Second, XboxController.Second, XboxController.Third, XboxController.Fourth, XboxController.First }) {
            XCI.SetButton(pad, XboxButton.Back, true);
            Host.Frame();
            XCI.SetButton(pad, XboxButton.Back, false);
            Host.Frame();
        }
        Assert.Equal(4, manager.ActivePlayers.Distinct().Count());
    }

    [Fact]
    public void F5ReloadsTheYardAfresh() {
        Run(0.1f);
        var oldPlayer = Player;
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, 1);
        Run(0.3f);
        XCI.SetAxis(Pad1, XboxAxis.LeftStickX, 0);
        Host.SetKey(KeyCode.F5, true);
        Host.Frame();
        Assert.True(oldPlayer == null);
        Run(0.1f);
        Assert.Equal("Yard", SceneManager.GetActiveScene().name);
        Assert.Equal(Vector3.zero.x, Player.transform.position.x);
        Assert.Single(Object.FindObjectsOfType<EnterFrame>());
        Assert.Single(Object.FindObjectsOfType<LeafHandler>());
    }

    [Fact]
    public void LeavesFallAtRateUntilMaxLeaves() {
        Run(0.1f);
        var handler = Find<LeafHandler>();
        int start = handler.NumLeaves;
        handler.MaxLeaves = start + 5;
        Run(0.5f);
        // In 30 frames two leaves fall in, both still above y 2.5 and within 5 of the spawner on x
        // and z.
        Assert.Equal(start + 2, handler.NumLeaves);
        var spawner = Find<LeafSpawner>().transform.position;
        Assert.Equal(2, Object.FindObjectsOfType<LeafPhysics>().Count(l => l.transform.position.y > 2.5f
            && new Vector2(l.transform.position.x - spawner.x, l.transform.position.z - spawner.z).magnitude <= 5));
        // At that rate three more seconds would add far more than the three left under the cap, so
        // the count stops at it.
        Run(3);
        Assert.Equal(start + 5, handler.NumLeaves);
    }

    [Fact]
    public void WeatherPushesTheLeaves() {
        Find<LeafSpawner>().Rate = 0;
        Run(0.5f);
        var leaves = Object.FindObjectsOfType<LeafPhysics>();
        var start = leaves.Select(l => l.transform.position).ToArray();
        Run(10);
        Assert.Contains("WIND", log.ToString());
        Assert.Contains(leaves.Select((l, i) => (l.transform.position - start[i]).magnitude), d => d > 0.1f);
    }

    [Fact]
    public void WeatherEventsRunOneAtATimeFadingInHoldingFadingOutThenWaiting() {
        NoLeaves();
        var starts = new List<int>();
        int lines = 0;
        // Steps until two starts are recorded or frame 3600 (60 s) is reached. Split always yields
        // at least one piece, so with lines at 0 the first frame records a start; later starts are
        // frames where the log gains a line.
        while (starts.Count < 2 && Time.frameCount < 60 * 60) {
            Host.Frame();
            int now = log.ToString().Split('\n').Length;
            if (now > lines)
                starts.Add(Time.frameCount);
            lines = now;
        }
        var first = Regex.Match(log.ToString(), @"F:([\d.]+) T:([\d.]+)");
        // busy comes from the first F: and T: match in the log; with F:1.5 and T:4 it is 2 × 1.5 +
        // 4 = 7 s.
        float busy = 2 * float.Parse(first.Groups[1].Value) + float.Parse(first.Groups[2].Value);
        Assert.Equal(2, starts.Count);
        // The gap between starts, in frames over 60, must be busy plus a wait of 7 to 20 s with
        // 0.1 s slack: for busy 7, that is 13.9 to 27.1 s.
        Assert.InRange((starts[1] - starts[0]) / 60f, busy + 7 - 0.1f, busy + 20 + 0.1f);
    }

    [Fact]
    public void LeavesFloatDownRockRestAgeFadeAndLeaveTheCount() {
        NoLeaves();
        var handler = Find<LeafHandler>();
        handler.MaxLeaves = 1;
        var falling = Leaf(0, 1, 0);
        var resting = Leaf(1, 0.05f, 0);
        var lost = Leaf(20, -4.9f, 20);
        Run(0.1f);
        Assert.Equal(3, handler.NumLeaves);
        // PlusX is a private field whose value has a float Current property; if the field is
        // renamed, GetField gives null and the lambda throws.
        var rock = typeof(LeafPhysics).GetField("PlusX", BindingFlags.Instance | BindingFlags.NonPublic);
        Func<float> rocking = () => {
            var force = rock.GetValue(falling);
            return (float)force.GetType().GetProperty("Current").GetValue(force);
        };
        float rockStart = rocking();
        Run(1.5f);
        Assert.InRange(falling.Body.velocity.y, -2, -0.1f);
        Assert.NotEqual(rockStart, rocking());
        Assert.True(lost == null);
        Assert.Equal(2, handler.NumLeaves);

        float alpha = 1;
        var material = resting.Mats.First();
        var restingObject = resting.gameObject;
        // Keeps the lowest alpha of the resting leaf's first material until its object is
        // destroyed, stopping at frame 960 (16 s).
        while (restingObject != null && Time.frameCount < 60 * 16) {
            Host.Frame();
            alpha = Math.Min(alpha, material.color.a);
        }
        // At the cap a still leaf ages three times as fast: a 20 to 40 s rest life ends within
        // 40 / 3 s, then it fades for 2 s.
        Assert.True(restingObject == null);
        Assert.InRange(alpha, 0, 0.1f);
        Run(8);
        Assert.True(falling == null);
        Assert.Equal(0, handler.NumLeaves);

        // Without a leaf handler a still leaf ages at the plain rate: within 40 s, then a 2 s fade.
        Object.Destroy(handler);
        Host.Frame();
        var alone = Leaf(0, 0.05f, 0);
        // 60 × 43 frames: the 40 s and 2 s in the comment above plus 1 s of slack.
        int end = Time.frameCount + 60 * 43;
        while (alone != null && Time.frameCount < end)
            Host.Frame();
        Assert.True(alone == null);
    }

    [Fact]
    public void IsoHandlerPutsThePlayerInFrontOfTheGroundAlongItsCameraRay() {
        Run(0.2f);
        var ground = GameObject.Find("Ground").GetComponent<IsoItem>();
        var iso = Player.GetComponent<IsoItem>();
        Assert.True(iso.SetDepth < ground.SetDepth);
        Assert.All(Object.FindObjectsOfType<LeafPhysics>(), l => Assert.True(l.GetComponent<IsoItem>().SetDepth < ground.SetDepth));
        var camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // Equal viewport x and y put the image on the camera's line of sight through the player,
        // and its viewport z, the distance along forward, must equal SetDepth.
        var image = camera.WorldToViewportPoint(iso.LinkedImage.transform.position);
        var player = camera.WorldToViewportPoint(Player.transform.position);
        Assert.Equal(player.x, image.x, 3);
        Assert.Equal(player.y, image.y, 3);
        Assert.Equal(iso.SetDepth, image.z, 3);
    }

    [Fact]
    public void IsoHandlerLinksThePlayerToTheNearestSpriteItsCapsuleSweeps() {
        NoLeaves();
        var start = Player.transform.position;
        // Two leaves ahead along the view, 0.35 to its right: inside the player's capsule sweep,
        // clear of its own collider. The sweep reaches the near one first.
        var near = Leaf(start.x + 0.96f, 0.05f, start.z + 0.46f);
        var far = Leaf(start.x + 0.99f, 0.05f, start.z + 0.49f);
        Run(0.1f);
        // Behind is a private HashSet<IsoItem>; the player must be in the near leaf's set only,
        // since the near leaf is the nearest sprite the sweep reaches.
        var behind = typeof(IsoItem).GetField("Behind", BindingFlags.Instance | BindingFlags.NonPublic);
        var iso = Player.GetComponent<IsoItem>();
        Assert.Contains(iso, (HashSet<IsoItem>)behind.GetValue(near.GetComponent<IsoItem>()));
        Assert.DoesNotContain(iso, (HashSet<IsoItem>)behind.GetValue(far.GetComponent<IsoItem>()));
    }

    [Fact]
    public void AnimationShowsTheSheetCellAndAnUnknownNameThrowsKeepingTheState() {
        Run(0.1f);
        var anim = Player.GetComponent<AnimationHandler>();
        // The mesh is read once, so SetState must write the new UVs into this same Mesh rather
        // than give the filter another.
        var mesh = anim.Target.GetComponent<MeshFilter>().sharedMesh;
        anim.SetState("Rake", AnimationHandler.Direction.UpLeft, 1);
        Assert.Equal("Rake", Sheet(anim));
        // For UpLeft frame 1 of Rake the cell runs u 0.5 to 1 and v 0.25 to 0.5, with corner 2 low
        // and corner 0 high.
        Assert.Equal(new Vector2(0.5f, 0.25f), mesh.uv[2]);
        Assert.Equal(new Vector2(1, 0.5f), mesh.uv[0]);

        // After the throw every earlier value stays, so SetState must check the name before
        // changing anything.
        Assert.Throws<InvalidOperationException>(() => anim.SetState("Jump", AnimationHandler.Direction.DownLeft, 0));
        Assert.Equal(AnimationHandler.Direction.UpLeft, anim.Dir);
        Assert.Equal(1, anim.Frame);
        Assert.Equal("Rake", Sheet(anim));
        Assert.Equal(new Vector2(0.5f, 0.25f), mesh.uv[2]);
    }
}
