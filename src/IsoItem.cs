/*
 * Registers the item with the scene's IsoHandler on Start and removes it on OnDestroy; the handler
 * reads and writes the ordering fields here every frame.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class IsoItem : MonoBehaviour
{
	public enum IsoTypes { Sprite, Object }
	public enum CustomSort { None, Capsule, Sphere }

	public Vector3 CameraSpace;
	public float SetDepth;

	public GameObject LinkedImage;

	public float IsoRadius;
	public bool IsoPerspective;

	/// <summary>
	/// Walk marks for IsoHandler.Visit, cleared each LateUpdate.
	/// </summary>
	internal bool MarkTemp;
	internal bool MarkPerm;

	/// <summary>
	/// Items that IsoHandler places nearer the camera before this one.
	/// </summary>
	internal HashSet<IsoItem> Behind = new HashSet<IsoItem>();

	public Vector3 lastPos = new Vector3();
	public bool AllowMovedFlag;

	public int ObjectManualDepth;

	public float Thickness;

	public CustomSort Custom;
	public float CustomCapsuleHeight = 1.4f;
	public float CustomSphereRadius = 1;
	public float CustomSphereHeight = 1;

	public IsoTypes IsoType;

	// Use this for initialization
	void Start()
	{
		IsoHandler handler = FindObjectOfType<IsoHandler>();
		handler.AddIsoItem(this);

		// Moves LinkedImage under the IsoWorld object, with no rotation of its own.
		if (IsoPerspective)
		{
			GameObject isoWorld = GameObject.Find("IsoWorld");
			LinkedImage.transform.parent = isoWorld.transform;
			LinkedImage.transform.localRotation = Quaternion.identity;
		}

		if (IsoType == IsoTypes.Sprite)
		{
			if (IsoRadius == 0)
			{
				var meshFilter = LinkedImage.GetComponent<MeshFilter>();
				if (meshFilter != null)
				{
					meshFilter.sharedMesh.RecalculateBounds();
					// The radius is the farthest bound from the mesh origin along any one axis.
					// Example: center x 0.5 with extent 0.5 gives 1.
					float x = Mathf.Abs(meshFilter.sharedMesh.bounds.center.x) + Mathf.Abs(meshFilter.sharedMesh.bounds.extents.x);
					float y = Mathf.Abs(meshFilter.sharedMesh.bounds.center.y) + Mathf.Abs(meshFilter.sharedMesh.bounds.extents.y);
					float z = Mathf.Abs(meshFilter.sharedMesh.bounds.center.z) + Mathf.Abs(meshFilter.sharedMesh.bounds.extents.z);

					IsoRadius = Mathf.Max(x, Mathf.Max(y, z));
				}
			}
		}
	}

	void OnDestroy()
	{
		IsoHandler handler = FindObjectOfType<IsoHandler>();
		// FindObjectOfType finds nothing when no handler remains, and removal is then skipped.
		if (handler != null)
		{
			handler.RemoveIsoItem(this);
		}
	}

	// Update is called once per frame
	void Update()
	{

	}
}
