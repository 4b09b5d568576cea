/*
 * Spawns leaves at a steady rate around this object while the scene's LeafHandler reports fewer
 * than MaxLeaves.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeafSpawner : MonoBehaviour
{
	public LeafPhysics[] Leafs;
	public float Radius = 3;
	public float Rate = 5;

	private LeafHandler leafHandler;

	private float time;

	private List<LeafPhysics> leaves = new List<LeafPhysics>();

	// Use this for initialization
	void Start()
	{
		leafHandler = FindObjectOfType<LeafHandler>();
	}

	// Update is called once per frame
	void Update()
	{
		// Each 1/Rate seconds of accumulated time is one spawn attempt. Rate 5 gives one every 0.2
		// s, and a 0.5 s frame makes two attempts with 0.1 s carried over. Attempts made at the
		// cap still use up their time.
		float leafRate = 1 / Rate;
		time += Time.deltaTime;

		while (time > leafRate)
		{
			time -= leafRate;
			if (leafHandler != null && leafHandler.NumLeaves < leafHandler.MaxLeaves)
			{
				float angle = UnityEngine.Random.Range(0, 2 * Mathf.PI);
				// A uniform distance packs leaves more densely near the center.
				float dist = UnityEngine.Random.Range(0.0f, Radius);
				Vector3 pos = transform.position + new Vector3(Mathf.Sin(angle) * dist, 0, Mathf.Cos(angle) * dist);

				LeafPhysics newLeaf = Instantiate(Leafs[UnityEngine.Random.Range(0, Leafs.Length)]);
				leaves.Add(newLeaf);
				newLeaf.transform.position = pos;
				// Random heading, with up to 12.5 degrees of tilt either way on x and z.
				newLeaf.transform.rotation = Quaternion.Euler(new Vector3((UnityEngine.Random.value - 0.5f) * 25, UnityEngine.Random.value * 360, (UnityEngine.Random.value - 0.5f) * 25));

				float scale = UnityEngine.Random.Range(0.9f, 1.3f);
				newLeaf.transform.localScale = new Vector3(scale, scale, scale);
			}
		}
	}
}
