/*
 * Draws one frame of a sprite-sheet animation on a quad mesh it builds itself. Start selects the
 * first entry of Animations, UpdateMat sets the texture and frame size, and UpdateMesh sets the
 * corners and UVs for Frame and Dir. The setters rebuild only when a value changes, and they need
 * Start to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SelectionBase]
public class AnimationHandler : MonoBehaviour
{
	/// <summary>
	/// Each direction selects one of four rows in the sheet: DownRight uses the top row and
	/// DownLeft the bottom one (see UpdateMesh).
	/// </summary>
	public enum Direction { DownRight, UpRight, UpLeft, DownLeft }

	public float PixelScale = 0.1f;
	public AnimationInfo[] Animations;
	public GameObject Target;

	private Material mat;
	private Mesh mesh;
	private AnimationInfo animationInfo;
	private Vector3 spriteSize = new Vector3();

	private List<Vector3> verts = new List<Vector3>() { new Vector3(1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0), new Vector3(-1, 1, 0) };
	private List<Vector2> uvs = new List<Vector2>() { new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0), new Vector2(0, 1) };

	public Direction Dir;
	public int Frame;

	private void Start()
	{
		MeshFilter filter = Target.GetComponentInChildren<MeshFilter>();
		MeshRenderer renderer = Target.GetComponentInChildren<MeshRenderer>();

		mat = renderer.material;

		animationInfo = Animations[0];
		// UpdateMat has to run before UpdateMesh, because the quad size comes from spriteSize.
		UpdateMat();

		mesh = new Mesh();

		mesh.SetVertices(verts);
		mesh.SetUVs(0, uvs);
		mesh.SetTriangles(new int[] { 0, 1, 2, 0, 2, 3 }, 0);

		UpdateMesh();

		filter.sharedMesh = mesh;
	}

	private void UpdateMat()
	{
		// The sheet is read as Frames columns by four rows. Example: a 256x128 sheet with 4 frames
		// gives a 64x32 frame.
		spriteSize = new Vector3(animationInfo.Sheet.width / animationInfo.Frames, animationInfo.Sheet.height * 0.25f, 1);

		mat.SetTexture("_MainTex", animationInfo.Sheet);
	}

	private void UpdateMesh()
	{
		// Offset is measured from the frame's top-left, so that pixel lands on the local origin.
		// Example: with a 64x32 frame, Offset (32, 30) and PixelScale 0.1, the bottom-left corner
		// ends at (-3.2, -0.2).
		Vector3 offsetVector = new Vector3(animationInfo.Offset.x, spriteSize.y - animationInfo.Offset.y);
		verts[0] = (Vector3.Scale(new Vector3(1, 1), spriteSize) - offsetVector) * PixelScale;
		verts[1] = (Vector3.Scale(new Vector3(1, 0), spriteSize) - offsetVector) * PixelScale;
		verts[2] = (Vector3.Scale(new Vector3(0, 0), spriteSize) - offsetVector) * PixelScale;
		verts[3] = (Vector3.Scale(new Vector3(0, 1), spriteSize) - offsetVector) * PixelScale;

		mesh.SetVertices(verts);

		// uvs
		float minX = (Frame * spriteSize.x) / animationInfo.Sheet.width;
		float maxX = minX + spriteSize.x / animationInfo.Sheet.width;
		// UV v starts at the bottom, so rows count down from the top. For the 256x128 sheet, Frame
		// 2 with UpLeft gives u from 0.5 to 0.75 and v from 0.25 to 0.5.
		float minY = (3 - (int)Dir) * spriteSize.y / animationInfo.Sheet.height;
		float maxY = minY + spriteSize.y / animationInfo.Sheet.height;

		uvs[0] = new Vector2(maxX, maxY);
		uvs[1] = new Vector2(maxX, minY);
		uvs[2] = new Vector2(minX, minY);
		uvs[3] = new Vector2(minX, maxY);

		mesh.SetUVs(0, uvs);

		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	public void SetState(string animationName, Direction dir, int frame)
	{
		bool changed = false;
		if (animationName != animationInfo.Name)
		{
			changed = true;
			// First throws if no entry has this name.
			animationInfo = Animations.First(a => a.Name == animationName);
			UpdateMat();
		}
		if (Dir != dir)
		{
			changed = true;
			Dir = dir;
		}
		if (Frame != frame)
		{
			changed = true;
			Frame = frame;
		}
		if (changed)
		{
			UpdateMesh();
		}
	}

	public void SetDir(Direction dir)
	{
		if (Dir != dir)
		{
			Dir = dir;
			UpdateMesh();
		}
	}

	public void SetFrame(int frame)
	{
		if (Frame != frame)
		{
			Frame = frame;
			UpdateMesh();
		}
	}

	// Update is called once per frame
	private void Update()
	{

	}
}
