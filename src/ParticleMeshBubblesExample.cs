/*
 * Emits simple drifting bubbles. Each Update adds at most one particle with random position,
 * speed, size and opacity, then moves every active one by speed, wobble and a decaying pulse. It
 * also eases scale toward a random target with a small twinkle and derives alpha from a falling
 * opacity. A particle is freed once its alpha reaches zero, and the base update then runs.
 */
using UnityEngine;
using System;
using ScriptLib;

public class ParticleMeshBubblesExample : ParticleMesh<ExampleBubbleParticle> {
	public Vector3 spawnRangeMin = new Vector3(-1f, -1f, 0f);
	public Vector3 spawnRangeMax = new Vector3(1f, 1f, 0f);
	public Vector3 speedRangeMin = new Vector3(-1f, 0.5f, 0f);
	public Vector3 speedRangeMax = new Vector3(1f, 1f, 0f);
	public Vector3 pulseRangeMin = new Vector3(-1f, -1f, 0f);
	public Vector3 pulseRangeMax = new Vector3(1f, 1.5f, 0f);
	public Vector2 scaleRange = new Vector2(0.0425f, 0.0625f);
	public Vector2 opacityRange = new Vector2(3f, 10f);
	public Vector2 opacityFade = new Vector2(-1f, -1f);
	public float wobbleFactor = 0.1f;
	public float wobbleSpeed = 6f;
	public float pulseFade = 0.9f;
	public float twinkleAmplitude = 0.025f;
	public float twinkleSpeed = 4f;
	public bool testPulse;
	SoftTimer timer;
	
	void Start() {
		this.timer = new SoftTimer(0.5);
	}

	public override void OnEnable() {
		base.OnEnable();
	}

	public override void Update() {
		// Spawning is throttled only by frame rate and pool size: one particle per frame until the
		// pool is full.
		if(activeParticles != particles.Length) {
			int al = Alloc();
			if(al >= 0) {
				particles[al]._position.x = UnityEngine.Random.Range(spawnRangeMin.x, spawnRangeMax.x);
				particles[al]._position.y = UnityEngine.Random.Range(spawnRangeMin.y, spawnRangeMax.y);
				particles[al]._position.z = UnityEngine.Random.Range(spawnRangeMin.z, spawnRangeMax.z);

				particles[al].speed.x = UnityEngine.Random.Range(speedRangeMin.x, speedRangeMax.x);
				particles[al].speed.y = UnityEngine.Random.Range(speedRangeMin.y, speedRangeMax.y);
				particles[al].speed.z = UnityEngine.Random.Range(speedRangeMin.z, speedRangeMax.z);

				particles[al]._scale = 0f;
				particles[al].scaleTarget = UnityEngine.Random.Range(scaleRange.x, scaleRange.y);
				// Opacity above 1 still clamps to full alpha, so it works as a lifetime. With
				// opacity 3 and fade -1 a bubble stays opaque for 2 seconds, then fades out over
				// the next second.
				particles[al].opacity = UnityEngine.Random.Range(opacityRange.x, opacityRange.y);
				particles[al].opacity_fade = UnityEngine.Random.Range(opacityFade.x, opacityFade.y);
				particles[al].alpha = 0;
				particles[al].variation = (byte)UnityEngine.Random.Range(0, 255);
			}
		}
		float wobbleShared = Time.time % (Mathf.PI*2f) * wobbleSpeed;
		float dtime = Time.deltaTime;
		bool doPulse = testPulse && timer.Process();
		if(doPulse) {
			for(int i = 0; i < activeParticles; ++i) particles[i].pulse = new Vector3(
				UnityEngine.Random.Range(pulseRangeMin.x, pulseRangeMax.x),
				UnityEngine.Random.Range(pulseRangeMin.y, pulseRangeMax.y),
				UnityEngine.Random.Range(pulseRangeMin.z, pulseRangeMax.z)
			);
		}
		for(int i = 0; i < activeParticles; ++i) {
			byte variation = particles[i].variation;
			// The vertical wobble is cosine plus one, so it never pushes downward and adds up to
			// twice wobbleFactor of upward drift.
			Vector3 wobble = new Vector3(
				Mathf.Sin(wobbleShared + variation) * wobbleFactor,
				(Mathf.Cos(wobbleShared + variation) + 1f) * wobbleFactor,
				0f
			);
			particles[i]._position +=
				(particles[i].speed + wobble + particles[i].pulse) * dtime;
			particles[i].opacity += particles[i].opacity_fade * dtime;
			particles[i].pulse *= Mathf.Pow(pulseFade, dtime * 60.0f);
			particles[i]._scale = (
				Mathf.Lerp(particles[i].scaleTarget, particles[i]._scale, Mathf.Pow(0.75f, dtime * 60.0f)) *
				(Mathf.Sin(wobbleShared * twinkleSpeed + variation + 2f) * twinkleAmplitude + 1.0f)
			);
			byte alpha = (byte)(Mathf.Clamp01(particles[i].opacity) * 255f);
			// Alpha starts at 0, so the first frame with positive opacity always writes the
			// colour; after that colours are rewritten only when the byte value changes.
			if(alpha != particles[i].alpha) {
				particles[i].alpha = alpha;
				this.SetColors(i, new Color32(255, 255, 255, alpha));
				if(alpha == 0) {
					// Decrementing i makes the loop look at slot i again after Free.
					Free(i--);
				}
			}
		}
		base.Update();
	}
}
