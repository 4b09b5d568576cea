/*
 * Scatters up to Num leaves once at Start on iso_piece surfaces inside a circle of Radius around
 * this object, dropping rays from 20 units above.
 */
using UnityEngine;

public class LeafGenerator : MonoBehaviour
{
	public LeafPhysics[] Leafs;
	public float Radius = 6;

	public float Num = 500;

	// Use this for initialization
	void Start()
	{
		int spawned = 0;
		Ray ray = new Ray();
		ray.direction = Vector3.down;
		RaycastHit hitInfo = new RaycastHit();

		int mask = LayerMask.GetMask("iso_piece");

		// Capped at 1000 tries, so fewer than Num leaves appear when rays miss or land on steep
		// ground.
		for (int loops = 0; spawned < Num && loops < 1000; loops++)
		{
			Vector2 offset = UnityEngine.Random.insideUnitCircle;
			Vector3 pos = transform.position + new Vector3(offset.x * Radius, 20, offset.y * Radius);
			ray.origin = pos;

			bool didHit = Physics.Raycast(ray, out hitInfo, 40.0f, mask);
			if (didHit)
			{
				// Only surfaces sloped less than about 53 degrees get a leaf, and it is lifted
				// 0.07 above the hit.
				if (hitInfo.normal.y > 0.6f)
				{
					LeafPhysics newLeaf = Instantiate(Leafs[UnityEngine.Random.Range(0, Leafs.Length)]);
					newLeaf.transform.position = hitInfo.point + Vector3.up * 0.07f;
					newLeaf.transform.rotation = Quaternion.Euler(new Vector3(0, UnityEngine.Random.value * 360, 0));

					float scale = UnityEngine.Random.Range(0.9f, 1.3f);
					newLeaf.transform.localScale = new Vector3(scale, scale, scale);

					spawned++;
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{

	}
}
