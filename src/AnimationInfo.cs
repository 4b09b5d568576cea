using System;
using UnityEngine;

/// <summary>
/// A sprite sheet animation: four rows, one per direction, of Frames equal cells. Offset is the
/// pivot in pixels from the top-left of a cell.
/// </summary>
[Serializable]
public class AnimationInfo {
    public string Name;
    public Texture2D Sheet;
    public int Frames;
    public Vector2 Offset;
}
