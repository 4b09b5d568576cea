/*
 * Pushes the rigidbody of every registered leaf with randomly chosen wind gusts and whirlwinds.
 * Leaves join and leave through AddLeaf and RemoveLeaf, and NumLeaves mirrors the set's size.
 * PickNextEvent chains three stages on the one shared tween: it fades the event's strength in,
 * holds it, and fades it out. WaitForNextEvent then starts the timer that picks the next event
 * after 7 to 20 seconds. Update reads the force fields those tween callbacks write and applies
 * forces every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeafHandler : MonoBehaviour
{
	public int NumLeaves;
	public int MaxLeaves = 700;

	private HashSet<LeafPhysics> leafs = new HashSet<LeafPhysics>();

	private Vector3 windForce = new Vector3();
	
	private SimpleTimer timer;
	private SimpleTween tween;

	private Vector2 whirlwindCenter = new Vector2();
	private float whirlwindRadius;
	private float whirlwindForce;
	private float whirlwindForceUp;

	public void AddLeaf(LeafPhysics l)
	{
		leafs.Add(l);
		// The set ignores a duplicate leaf, so the count stays exact.
		NumLeaves = leafs.Count;
	}

	public void RemoveLeaf(LeafPhysics l)
	{
		leafs.Remove(l);
		NumLeaves = leafs.Count;
	}

	// Use this for initialization
	void Start()
	{
		timer = new SimpleTimer();
		tween = new SimpleTween();
		PickNextEvent();
	}

	private void WaitForNextEvent()
	{
		timer.Start(UnityEngine.Random.Range(7f, 20), PickNextEvent, false);
	}

	private void PickNextEvent()
	{
		// The integer overload excludes 2, so the result is 0 or 1, an even choice between a gust
		// and a whirlwind.
		int pick = UnityEngine.Random.Range(0, 2);
		switch (pick)
		{
			case 0:
				// wind gust
				float angle = UnityEngine.Random.Range(0, 2 * Mathf.PI);
				Vector3 windVector = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
				// The horizontal part is a unit direction; the y value of 0.8 to 1.2 adds lift to
				// every gust.
				windVector.y = UnityEngine.Random.Range(0.8f, 1.2f);
				float windStrength = UnityEngine.Random.Range(1.1f, 1.5f);
				float fadeTime = UnityEngine.Random.Range(1.0f, 2.0f);
				float windTime = UnityEngine.Random.Range(4f, 7f);

				Debug.LogError("WIND: V:" + windVector + " S:" + windStrength + " F:" + fadeTime + " T:" + windTime);

				// The callback sets windForce to the full gust scaled by v, so it rises from zero
				// over fadeTime; the last stage brings it back down to zero the same way.
				tween.Init((v) =>
				{
					windForce = windVector * windStrength * v;
				},
				SimpleTween.EaseLinear,
				0f, 1f,
				fadeTime,
				false);

				// Each stage replaces OnFinish with the next one, so the three stages run in order
				// on the same tween.
				tween.OnFinish = () =>
				{
					// The callback does nothing; this stage only lets windTime pass before the
					// fade-out.
					tween.Init(
						(v) =>
						{
							// stall
						},
						SimpleTween.EaseLinear,
						0, windTime,
						windTime,
						false);

					tween.OnFinish = () =>
					{
						tween.Init(
						(v) =>
						{
							windForce = windVector * windStrength * v;
						},
						SimpleTween.EaseLinear,
						1f, 0f,
						fadeTime,
						false);

						tween.OnFinish = () =>
						{
							WaitForNextEvent();
						};
					};
				};
				break;
			case 1:
				// whirlwind
				whirlwindCenter = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0f, 6f);
				whirlwindRadius = UnityEngine.Random.Range(3f, 4f);
				float maxWhirlwindForce = UnityEngine.Random.Range(1.0f, 1.6f);
				float maxWhirlwindForceUp = UnityEngine.Random.Range(0.3f, 0.8f);
				float fadeTimeWhirlwind = UnityEngine.Random.Range(2f, 4f);
				float whirlwindTime = UnityEngine.Random.Range(6f, 8f);

				Debug.LogError("WHIRLWIND: C:" + whirlwindCenter + " R:" + whirlwindRadius + " F:" + maxWhirlwindForce + " U:" + maxWhirlwindForceUp + " F:" + fadeTimeWhirlwind + " T:" + whirlwindTime);

				tween.Init((v) =>
				{
					whirlwindForce = maxWhirlwindForce * v;
					whirlwindForceUp = maxWhirlwindForceUp * v;
				},
				SimpleTween.EaseLinear,
				0f, 1f,
				fadeTimeWhirlwind,
				false);

				tween.OnFinish = () =>
				{
					tween.Init(
						(v) =>
						{
							// stall
						},
						SimpleTween.EaseLinear,
						0, whirlwindTime,
						whirlwindTime,
						false);

					tween.OnFinish = () =>
					{
						tween.Init(
						(v) =>
						{
							whirlwindForce = maxWhirlwindForce * v;
							whirlwindForceUp = maxWhirlwindForceUp * v;
						},
						SimpleTween.EaseLinear,
						1f, 0f,
						fadeTimeWhirlwind,
						false);

						tween.OnFinish = () =>
						{
							WaitForNextEvent();
						};
					};
				};
				break;
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Below these values the event has faded out, and that force is not applied.
		bool hasWind = windForce.sqrMagnitude > 0.00001f;
		bool hasWhirlwind = whirlwindForce > 0;

		Vector2 windForceV2 = new Vector2(windForce.x, windForce.z);
		windForceV2.Normalize();

		float maxVelocity = 3 * 3;

		foreach (var l in leafs)
		{
			if (hasWind)
			{
				// Resting leaves are pushed on about a quarter of frames, airborne leaves on every
				// frame.
				if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.25f || !l.Resting)
				{
					float forceDampen = Vector2.Dot(new Vector2(l.Body.velocity.x, l.Body.velocity.z), windForceV2);

					forceDampen = Math.Max(0, Math.Min(1, 8 - forceDampen));

					// Force is scaled by frame time times 60 so the push matches a 60 fps rate;
					// resting leaves get 3 times the force, airborne ones 0.4. The dampening fades
					// the push out for leaves already moving 7 to 8 units per second downwind.
					l.Body.AddForce(new Vector3(windForce.x * UnityEngine.Random.Range(0.75f, 1.0f), windForce.y * UnityEngine.Random.Range(0.9f, 1.0f), windForce.z * UnityEngine.Random.Range(0.75f, 1.0f)) * Time.deltaTime * 60 * (l.Resting ? 3 : 0.4f) * forceDampen);
				}
			}
			Vector2 pos = new Vector2(l.transform.position.x, l.transform.position.z);

			if (hasWhirlwind)
			{
				// WHIRLWIND
				if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.15f || !l.Resting)
				{
					Vector2 offset = new Vector2(l.transform.position.x, l.transform.position.z) - whirlwindCenter;

					Vector2 offsetNorm = offset.normalized;
					float hypot = offset.magnitude;

					if (hypot < whirlwindRadius)
					{
						// turn is offset rotated a quarter turn, so the push circles the center,
						// while the -0.9 term pulls leaves back toward it. Example: with radius
						// 3.5, a leaf 1.5 out, force 1.2 and up force 0.5, the push is 2.4
						// sideways, 1.35 inward and 2 upward.
						Vector2 turn = new Vector2(-offsetNorm.y, offsetNorm.x);

						Vector2 whirlwind = turn * (whirlwindRadius - hypot) * whirlwindForce + offset * -0.9f;

						Vector3 whirlwindV3 = new Vector3(
							whirlwind.x, whirlwindForceUp * (whirlwindRadius - hypot + 2), whirlwind.y);

						// Scaled like the wind, by frame time times 60 and by 3 for resting leaves
						// or 0.4 for airborne ones, but without the downwind dampening.
						l.Body.AddForce(new Vector3(whirlwindV3.x * UnityEngine.Random.Range(0.55f, 1.0f), whirlwindV3.y * UnityEngine.Random.Range(0.6f, 1.0f), whirlwindV3.z * UnityEngine.Random.Range(0.55f, 1.0f)) * Time.deltaTime * 60 * (l.Resting ? 3 : 0.4f));
					}
				}
			}
			if (pos.magnitude > maxVelocity && !l.Resting)
			{

			}
		}
	}
}
