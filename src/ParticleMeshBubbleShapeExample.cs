/*
 * Emits bubble particles that can blend from a free-drifting position toward target points taken
 * from the opaque pixels of a texture. Start builds the target list once, and each Update spawns
 * particles at a rate set by a timer. Update then moves every active particle by its speed, a
 * shared wobble and a decaying pulse, and blends it toward its target by lerpValue. It fades and
 * rescales each particle and frees those whose alpha reaches zero before handing off to the base
 * mesh update.
 */
using UnityEngine;
using System;
using ScriptLib;

public class ParticleMeshBubbleShapeExample : ParticleMesh<ExampleBubbleShapeParticle> {
	public Vector3 spawnRangeMin = new Vector3(-1f, 1f, 0f);
	public Vector3 spawnRangeMax = new Vector3(1f, -1f, 0f);
	public Vector3 speedRangeMin = new Vector3(-1f, 0.5f, 0f);
	public Vector3 speedRangeMax = new Vector3(1f, 1f, 0f);
	public Vector3 pulseRangeMin = new Vector3(-1f, -1f, 0f);
	public Vector3 pulseRangeMax = new Vector3(1f, 1.5f, 0f);
	public Vector2 scaleRange = new Vector2(0.0425f, 0.1f);
	public Vector2 opacityRange = new Vector2(1f, 4f);
	public Vector2 opacityFade = new Vector2(-1f, -1f);
	public float wobbleFactor = 0.1f;
	public float wobbleSpeed = 6f;
	public float pulseFade = 0.9f;
	public float twinkleAmplitude = 0.025f;
	public float twinkleSpeed = 4f;
	public float spawnsPerSecond = 200f;
	public float lerpSpeed = 1.0f;
	public float lerpTarget = 1.0f;
	public bool testPulse;
	public bool lerpActivate;
	public float lerpValue;
	public Texture2D spawnTexture;
	public int spawnTexturePoints = 2000;
	Vector2[] spawnCoords;
	SoftTimer timer;
	float spawnsPerSecondLast;
	SoftTimer spawnTimer;

	// Each emitter walks its own spawn points, so the position is kept per instance.
	int spawnerSequence = 0;
	
	void Start() {
		this.timer = new SoftTimer(0.5);
		GenerateSpawnCoords(spawnTexture, spawnTexturePoints);
	}

	public override void OnEnable() {
		base.OnEnable();
	}

	/// <summary>
	/// Collects every pixel with alpha of at least 128 as a coordinate scaled by one over the
	/// texture width and height. The x and y values count down from the last column and row while
	/// the pixel index walks forward. A null texture clears the list, so Update falls back to the
	/// circular pattern.
	/// </summary>
	public void GenerateSpawnCoords(Texture2D spawnTexture, int spawnPointCount) {
		if(spawnTexture == null) {
			spawnCoords = null;
			return;
		}
		int validPointCount = 0;
		Vector2 spawnPointSize = new Vector2(1.0f / spawnTexture.width,1.0f / spawnTexture.height);
		Vector2[] texturePoints = new Vector2[spawnTexture.width * spawnTexture.height];
		Color32[] texturePixels = spawnTexture.GetPixels32();

		int y = spawnTexture.height;
		int i = 0;
		while(y-- != 0) {
			int x = spawnTexture.width;
			while(x-- != 0) {
				if(texturePixels[i++].a >= 128) {
					texturePoints[validPointCount] = new Vector2(x,y);
					texturePoints[validPointCount].Scale(spawnPointSize);
					++validPointCount;
				}
			}
		}
		// Picks evenly spaced points across the valid ones: with 5000 valid pixels and 2000
		// wanted, entries 1 and 2 take points 2 and 5.
		int outPointCount = (spawnPointCount < validPointCount ? spawnPointCount : validPointCount);
		this.spawnCoords = new Vector2[outPointCount];
		//Overwrite Order
		for(int i1 = 0; i1 < outPointCount; ++i1) {
			int q = Mathf.FloorToInt((float)i1 * validPointCount / outPointCount);
			this.spawnCoords[i1] = texturePoints[q];
		}
		// Four passes of random swaps hide the scan order, so consecutive spawns land in scattered
		// parts of the shape; the int overload of Random.Range never returns its upper bound.
		int shuffleAmount = 4;
		while(shuffleAmount-- != 0) {
			for(int i2 = 0; i2 < this.spawnCoords.Length; ++i2) {
				int n = UnityEngine.Random.Range(0, this.spawnCoords.Length - 1);
				Vector2 s = this.spawnCoords[i2];
				this.spawnCoords[i2] = this.spawnCoords[n];
				this.spawnCoords[n] = s;
			}
		}
	}
	public override void Update() {
		// The spawn timer is rebuilt whenever spawnsPerSecond changes, and zero disables spawning.
		// At 200 per second the period is 0.005 s, so a 1/60 s frame yields 3 ticks and the
		// remainder carries into the next frame.
		if(spawnTimer == null || spawnsPerSecondLast != spawnsPerSecond) {
			spawnTimer = (spawnsPerSecond != 0.0f ? new SoftTimer(1.0f / spawnsPerSecond) : null);
			spawnsPerSecondLast = spawnsPerSecond;
		}
		float dtime = Time.deltaTime;
		if(lerpActivate) {
			if(lerpValue < lerpTarget) {
				lerpValue += lerpSpeed * dtime;
				if(lerpValue > lerpTarget) lerpValue = lerpTarget;
			}
			if(lerpValue > lerpTarget) {
				lerpValue -= lerpSpeed * dtime;
				if(lerpValue < lerpTarget) lerpValue = lerpTarget;
			}
		}
		if(activeParticles != particles.Length && spawnTimer != null && spawnTimer.Process()) {
			int count = spawnTimer.ticks;
			for(int i = 0; i < count; ++i) {
				int al = Alloc();
				if(al >= 0) {
					particles[al].pos1.x = UnityEngine.Random.Range(spawnRangeMin.x, spawnRangeMax.x);
					particles[al].pos1.y = UnityEngine.Random.Range(spawnRangeMin.y, spawnRangeMax.y);
					particles[al].pos1.z = UnityEngine.Random.Range(spawnRangeMin.z, spawnRangeMax.z);

					particles[al].speed.x = UnityEngine.Random.Range(speedRangeMin.x, speedRangeMax.x);
					particles[al].speed.y = UnityEngine.Random.Range(speedRangeMin.y, speedRangeMax.y);
					particles[al].speed.z = UnityEngine.Random.Range(speedRangeMin.z, speedRangeMax.z);

					particles[al]._scale = 0f;
					particles[al].scaleTarget = UnityEngine.Random.Range(scaleRange.x, scaleRange.y);
					particles[al].opacity = UnityEngine.Random.Range(opacityRange.x, opacityRange.y);
					particles[al].opacity_fade = UnityEngine.Random.Range(opacityFade.x, opacityFade.y);
					particles[al].pulse = new Vector3(0f, 0f, 0f);
					particles[al].alpha = 0;
					particles[al].variation = (byte)UnityEngine.Random.Range(0, 255);
					if(this.spawnCoords != null) {
						particles[al].pos2.x = Mathf.Lerp(spawnRangeMin.x, spawnRangeMax.x, spawnCoords[spawnerSequence].x);
						particles[al].pos2.y = Mathf.Lerp(spawnRangeMin.y, spawnRangeMax.y, spawnCoords[spawnerSequence].y);
						particles[al].pos2.z = 0f;

						if(++spawnerSequence >= spawnCoords.Length) spawnerSequence = 0;
					}
					else {
						particles[al].pos2.x = Mathf.Lerp(spawnRangeMin.x, spawnRangeMax.x, Mathf.Cos(spawnerSequence *  5.2f * Mathf.PI * 2.0f / particles.Length) * 0.5f + 0.5f);
						particles[al].pos2.y = Mathf.Lerp(spawnRangeMin.y, spawnRangeMax.y, Mathf.Sin(spawnerSequence *  5.2f * Mathf.PI * 2.0f / particles.Length) * 0.5f + 0.5f);
						particles[al].pos2.z = 0f;

						if(++spawnerSequence >= particles.Length) spawnerSequence = 0;
					}
				}
			}
		}
		// Cosine easing maps lerpValue 0, 0.5 and 1 to blend factors 0, 0.5 and 1, so movement
		// eases in and out at both ends.
		float lerpA = Mathf.Cos(lerpValue * Mathf.PI) * -0.5f + 0.5f;
		float wobbleShared = Time.time % (Mathf.PI*2f) * wobbleSpeed;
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
			Vector3 wobble = new Vector3(
				Mathf.Sin(wobbleShared + variation) * wobbleFactor,
				(Mathf.Cos(wobbleShared + variation) + 1f) * wobbleFactor,
				0f
			);
			// While opacity stays above 1, pos1 drifts more slowly as the blend rises and stops at
			// a factor of 1, leaving the particle at pos2 plus wobble and pulse. Once it starts
			// fading it drifts on freely from its last drawn position.
			if(particles[i].opacity > 1.0f) {
				particles[i].pos1 +=
					(particles[i].speed + wobble + particles[i].pulse) * dtime * (1.0f - lerpA)
				;
				particles[i]._position = Vector3.Lerp(particles[i].pos1, particles[i].pos2, lerpA) + wobble + particles[i].pulse;
			}
			else {
				particles[i]._position +=
					(particles[i].speed + wobble + particles[i].pulse) * dtime;
			}

			particles[i].opacity += particles[i].opacity_fade * dtime;
			// Raising the per-frame factor to dtime times 60 keeps decay independent of frame
			// rate: at 30 fps the pulse keeps 0.81 of itself per frame instead of 0.9.
			particles[i].pulse *= Mathf.Pow(pulseFade, dtime * 60.0f);
			particles[i]._scale = (
				Mathf.Lerp(particles[i].scaleTarget, particles[i]._scale, Mathf.Pow(0.75f, dtime * 60.0f)) *
				(Mathf.Sin(wobbleShared * twinkleSpeed + variation + 2f) * twinkleAmplitude + 1.0f)
			);
			byte alpha = (byte)(Mathf.Clamp01(particles[i].opacity) * 255f);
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
public struct ExampleBubbleParticle : IMeshParticle {
	public Vector3 _position;
	public float _scale;
	public Vector3 pulse;
	public Vector3 speed;
	public float opacity;
	public float opacity_fade;
	public byte alpha;
	public byte variation;
	public float scaleTarget;
	public Vector3 position { get { return this._position; } set { this._position = value; } }
	public float scale { get { return this._scale; } set { this._scale = value; } }
}
