/*
 * Orders isometric items each frame and moves each item's LinkedImage to a camera distance that
 * matches that order. Items register through AddIsoItem and RemoveIsoItem, which keep a set and
 * three lists in step. LateUpdate clears every Behind set and mark, then gathers ordering edges in
 * two ways: camera-aligned casts from sprites, and a chain over objects sorted by
 * ObjectManualDepth. It then runs a depth-first walk in which an item's Behind entries get their
 * depths first. Depth grows from 10 as items are placed, so the entries of Behind end nearer the
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[SelectionBase]
public class IsoHandler : MonoBehaviour
{
	private Camera mainCamera;
	private int numChunks;

	public int ChunksX = 40;
	public int ChunksY = 40;

	private List<List<IsoItem>> chunks;
	private HashSet<IsoItem> items = new HashSet<IsoItem>();
	private List<IsoItem> spriteList = new List<IsoItem>();
	private List<IsoItem> objectList = new List<IsoItem>();
	private List<IsoItem> allList = new List<IsoItem>();
	private List<IsoItem> ordered = new List<IsoItem>();
	private float nextDepth;

	private Vector3 camForward;
	private Vector3 camRight;
	private Vector3 camUp;
	private Vector3 camPos;

	private RaycastHit hitInfo = new RaycastHit();

	// Use this for initialization
	void Start()
	{
		// One empty list per chunk, ChunksX * ChunksY in all; 40 by 40 gives 1600.
		numChunks = ChunksX * ChunksY;
		mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		mainCamera.transparencySortMode = TransparencySortMode.Orthographic;

		chunks = new List<List<IsoItem>>();

		for (int i = 0; i < numChunks; i++)
		{
			chunks.Add(new List<IsoItem>());
		}
	}

	public void AddIsoItem(IsoItem item)
	{
		// The set rejects duplicates, so an item enters the lists only once.
		if (items.Add(item))
		{
			if (item.IsoType == IsoItem.IsoTypes.Sprite)
			{
				spriteList.Add(item);
			}
			else
			{
				objectList.Add(item);
			}
			allList.Add(item);
		}
	}

	public void RemoveIsoItem(IsoItem item)
	{
		if (items.Remove(item))
		{
			if (item.IsoType == IsoItem.IsoTypes.Sprite)
			{
				spriteList.Remove(item);
			}
			else
			{
				objectList.Remove(item);
			}
			allList.Remove(item);
		}
	}

	/// <summary>
	/// Orders by viewport z descending, so items farther from the camera sort first. Example: a.z 5
	/// and b.z 8 gives 1, which puts b before a.
	/// </summary>
	private int ItemSort(IsoItem a, IsoItem b)
	{
		float r = b.CameraSpace.z - a.CameraSpace.z;
		if (r > 0)
		{
			return 1;
		}
		else if (r < 0)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}

	private void LateUpdate()
	{

		camForward = mainCamera.transform.forward;
		camRight = mainCamera.transform.right;
		camUp = mainCamera.transform.up;
		camPos = mainCamera.transform.position;

		ordered.Clear();
		// Each frame, depth placement starts again at a camera distance of 10.
		nextDepth = 10f;
		for (int i = 0; i < spriteList.Count; i++)
		{
			spriteList[i].Behind.Clear();
			spriteList[i].MarkTemp = false;
			spriteList[i].MarkPerm = false;
		}
		for (int i = 0; i < objectList.Count; i++)
		{
			objectList[i].Behind.Clear();
			objectList[i].MarkTemp = false;
			objectList[i].MarkPerm = false;
		}

		Ray ray = new Ray();
		ray.direction = camForward;

		Ray rayUp = new Ray();
		rayUp.direction = -camForward;

		int isoMask = LayerMask.GetMask("iso_piece", "leaf", "player_controller", "iso_piece_no_collide");

		int checkMask = LayerMask.GetMask("iso_piece", "iso_piece_no_collide");

		for (int i = 0, len = spriteList.Count; i < len; i++)
		{
			IsoItem spriteItem = spriteList[i];

			spriteItem.CameraSpace = mainCamera.WorldToViewportPoint(spriteItem.transform.position);

			Vector3 itemPos = spriteItem.transform.position;

			rayUp.origin = itemPos;
			ray.origin = itemPos;
			// The ray toward the camera runs for CameraSpace.z, the item's distance from the
			// camera, and its hits go into the item's own Behind. The away ray runs 50 units and
			// puts the item into the hit's Behind instead.
			DepthHitCheck(spriteItem, rayUp, spriteItem.CameraSpace.z, isoMask, false);
			DepthHitCheck(spriteItem, ray, 50.0f, isoMask, true);
		}

		for (int i = 0; i < objectList.Count; i++)
		{
			IsoItem objItem = objectList[i];

			// Objects take their viewport position from LinkedImage rather than from their own
			// transform.
			objItem.CameraSpace = mainCamera.WorldToViewportPoint(objItem.LinkedImage.transform.position);
		}


		// Sorts by ObjectManualDepth descending, then links each object to the next. Depths 5, 3
		// and 1 give 5 -> 3 -> 1, so the object with 1 is placed nearest the camera.
		objectList.Sort((a, b) => { return b.ObjectManualDepth - a.ObjectManualDepth; });

		for (int i = 0; i < objectList.Count - 1; i++)
		{
			objectList[i].Behind.Add(objectList[i + 1]);
		}

		// Every item is visited; items already placed by an earlier walk are skipped.
		for (int i = 0, len = allList.Count; i < len;)
		{
			IsoItem item = allList[i];
			Visit(item);
			i++;

			while (i < len)
			{
				if (allList[i].MarkPerm)
				{
					i++;
				}
				else
				{
					break;
				}
			}
		}

	}

	/// <summary>
	/// Adds ordering edges between item and whatever the cast along ray finds within dist. When
	/// itemInFront is true or the hit's ObjectManualDepth is 100, item goes into the hit's Behind;
	/// otherwise the hit goes into item's Behind. An edge is skipped when the reverse edge already
	/// exists, which keeps a pair from pointing at each other.
	/// </summary>
	private void DepthHitCheck(IsoItem item, Ray ray, float dist, int layer, bool itemInFront)
	{
		IsoItem hit = null;
		switch (item.Custom)
		{
			case IsoItem.CustomSort.None:
				bool didHit = Physics.Raycast(ray, out hitInfo, dist, layer);
				if (didHit)
				{
					IsoItem newIso = hitInfo.collider.GetComponentInParent<IsoItem>();
					if (newIso != null)
					{
						hit = newIso;
					}
				}
				break;
			case IsoItem.CustomSort.Capsule:
				// The capsule spans from the origin up to CustomCapsuleHeight. With 1.4, the end
				// centres sit at 0.35 and 1.05 and the radius is 0.35.
				Vector3 p1 = ray.origin + Vector3.up * item.CustomCapsuleHeight * 0.25f;
				Vector3 p2 = ray.origin + Vector3.up * item.CustomCapsuleHeight * 0.75f;

				float closestHitCapsule = float.MaxValue;

				RaycastHit[] capsuleHits = Physics.CapsuleCastAll(p1, p2, item.CustomCapsuleHeight * 0.25f, ray.direction, dist, layer);
				foreach (var cHit in capsuleHits)
				{
					IsoItem newIso = cHit.collider.GetComponentInParent<IsoItem>();
					if (newIso != null)
					{
						if (newIso != item)
						{
							// Among sprites, only the nearest one ahead along the ray is kept,
							// judged by projection on the ray direction. Every object hit gets an
							// edge right away.
							if (newIso.IsoType == IsoItem.IsoTypes.Sprite)
							{
								float dotCam = Vector3.Dot(newIso.transform.position - ray.origin, ray.direction);
								if (dotCam > 0)
								{
									if (hit == null || dotCam < closestHitCapsule)
									{
										closestHitCapsule = dotCam;
										hit = newIso;
									}
								}
							}
							else
							{
								if (itemInFront || newIso.ObjectManualDepth == 100)
								{
									if (!item.Behind.Contains(newIso))
									{
										newIso.Behind.Add(item);
									}
								}
								else
								{
									if (!newIso.Behind.Contains(item))
									{
										item.Behind.Add(newIso);
									}
								}
							}
						}
					}
				}
				break;
			case IsoItem.CustomSort.Sphere:
				// The sphere cast starts CustomSphereHeight above the item.
				Vector3 p3 = ray.origin + Vector3.up * item.CustomSphereHeight;

				float closestHitSphere = float.MaxValue;

				foreach (var cHit in Physics.SphereCastAll(p3, item.CustomSphereRadius, ray.direction, dist, layer))
				{
					IsoItem newIso = cHit.collider.GetComponentInParent<IsoItem>();
					if (newIso != null)
					{
						if (newIso != item)
						{
							if (newIso.IsoType == IsoItem.IsoTypes.Sprite)
							{
								float dotCam = Vector3.Dot(newIso.transform.position - ray.origin, ray.direction);
								if (dotCam > 0)
								{
									if (hit == null || dotCam < closestHitSphere)
									{
										closestHitSphere = dotCam;
										hit = newIso;
									}
								}
							}
							else
							{
								if (itemInFront || newIso.ObjectManualDepth == 100)
								{
									if (!item.Behind.Contains(newIso))
									{
										newIso.Behind.Add(item);
									}
								}
								else
								{
									if (!newIso.Behind.Contains(item))
									{
										item.Behind.Add(newIso);
									}
								}
							}
						}
					}
				}
				break;
		}

		if (hit != null)
		{
			if (itemInFront || hit.ObjectManualDepth == 100)
			{
				if (!item.Behind.Contains(hit))
				{
					hit.Behind.Add(item);
				}
			}
			else
			{
				if (!hit.Behind.Contains(item))
				{
					item.Behind.Add(hit);
				}
			}
		}
	}

	/// <summary>
	/// Depth-first walk over Behind. An item reached again while still on the walk is marked placed
	/// and returns, which stops cycles from recursing endlessly. Its depth is still set when its
	/// own outer call finishes.
	/// </summary>
	private void Visit(IsoItem item)
	{
		if (item.MarkPerm)
		{
			return;
		}
		if (item.MarkTemp)
		{
			item.MarkTemp = false;
			item.MarkPerm = true;
			return;
		}

		item.MarkTemp = true;
		foreach (var i in item.Behind)
		{
			Visit(i);
		}
		item.MarkTemp = false;
		item.MarkPerm = true;

		// Each item sits in the middle of a slot 2 * Thickness wide, followed by a 0.01 gap.
		// Thickness 0.1 at nextDepth 10 goes to 10.1, and the next slot starts at 10.21.
		item.SetDepth = nextDepth + item.Thickness;
		var camSpace = item.CameraSpace;
		camSpace.z = nextDepth + item.Thickness;
		// Only the viewport z changes, so the image keeps its screen position and moves only along
		// the view direction.
		item.LinkedImage.transform.position = mainCamera.ViewportToWorldPoint(camSpace);
		nextDepth += 0.01f + item.Thickness * 2;
	}
}
