using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using PlayerInput;
using UnityEngine;
using XboxCtrlrInput;

/// <summary>
/// Runs the Yard from a controller script on standard input. Each line is
/// "FRAMES [CONTROL=VALUE ...]": CONTROL is PAD.NAME (pad 1-4, an XboxButton or XboxAxis name)
/// or a KeyCode name; values hold until changed; # starts a comment. The line's FRAMES frames run
/// at 1/60 s, then a snapshot is printed.
/// </summary>
public static class Program {
    public static void Main() {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        UnityEngine.Random.InitState(1);
        Host.AddScene("Yard", Yard.Build);
        Host.Start("Yard");
        string line;
        while ((line = Console.ReadLine()) != null) {
            var words = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (!int.TryParse(words[0], out var frames) || frames < 0 || !Apply(words, false)) {
                Console.WriteLine("bad line, skipped: " + line);
                continue;
            }
            Apply(words, true);
            for (int i = 0; i < frames; i++)
                Host.Frame();
            Snapshot();
        }
    }

    /// <summary>Checks every CONTROL=VALUE of a line, and sets them when set is true.</summary>
    static bool Apply(string[] words, bool set) {
        for (int i = 1; i < words.Length; i++) {
            var parts = words[i].Split('=');
            if (parts.Length != 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return false;
            var control = parts[0].Split('.');
            if (control.Length == 1 && Enum.TryParse(control[0], out KeyCode key)) {
                if (set)
                    Host.SetKey(key, value != 0);
            } else if (control.Length == 2 && int.TryParse(control[0], out var pad) && pad >= 1 && pad <= 4) {
                if (Enum.TryParse(control[1], out XboxButton button)) {
                    if (set)
                        XCI.SetButton((XboxController)pad, button, value != 0);
                } else if (Enum.TryParse(control[1], out XboxAxis axis)) {
                    if (set)
                        XCI.SetAxis((XboxController)pad, axis, value);
                } else {
                    return false;
                }
            } else {
                return false;
            }
        }
        return true;
    }

    static void Snapshot() {
        var ground = GameObject.Find("Ground").GetComponent<IsoItem>();
        Console.WriteLine($"time {Time.frameCount * Host.FrameTime:F2}s, ground depth {ground.SetDepth:F2}");
        // The pad each player is bound to, read as an inspector would from the InputManager.
        var pads = (Dictionary<XboxController, InputSource<PlayerController>>)typeof(InputManager)
            .GetField("controllersToInput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<InputManager>());
        foreach (var pad in pads) {
            var player = pad.Value.Target;
            var anim = player.GetComponent<AnimationHandler>();
            var sheet = anim.Target.GetComponent<MeshRenderer>().material.GetTexture("_MainTex");
            Console.WriteLine($"pad {(int)pad.Key}: position {player.transform.position} facing {anim.Dir} frame {anim.Frame} sheet {(sheet == null ? "-" : sheet.name)} depth {player.GetComponent<IsoItem>().SetDepth:F2}");
        }
        Console.WriteLine($"leaves {UnityEngine.Object.FindObjectOfType<LeafHandler>().NumLeaves}");
        foreach (var pile in UnityEngine.Object.FindObjectsOfType<Pile>())
            Console.WriteLine($"pile: position {pile.transform.position} leaves {pile.NumLeaves} scale {pile.Mesh.transform.localScale.x:F2}");
    }
}
