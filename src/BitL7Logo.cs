/*
 * Animates a logo made of particles, one per vertex of the object's mesh, through a timed
 * sequence: a burst out from the center, a pull onto shuffled mesh vertices, an idle phase driven
 * by the gyroscope, and an implosion. Each Update copies the live particles out of the
 * ParticleSystem, lets the current state's method change them, and writes them back, so the
 * system's own velocity simulation combines with these per-frame edits. Burst and FormMesh each
 * move on to the next state after a set time, and Implode is set from outside. Entering a state is
 * detected by comparing it with last_state, which also restarts the state timer.
 */
using UnityEngine;

public class BitL7Logo : MonoBehaviour
{
	public enum State
	{
		Burst = 0,
		FormMesh = 1,
		Control = 2,
		Implode = 3
	}

	public AudioClip burstSound;
	public AudioClip formSound;
	public UIPanel outline;
	public State state;
	/// <summary>
	/// Starts different from the default Burst, so the first Update counts as entering Burst; that
	/// places the particles and plays the burst sound.
	/// </summary>
	private State last_state = State.Implode;
	private float state_start;
	private Vector3[] positions;
	private Vector3[] velocities;
	/// <summary>
	/// For each particle, x is the current alpha, y is the alpha it is fading toward, and z is the
	/// seconds left to reach it.
	/// </summary>
	private Vector3[] alphas;
	private float[] sizes;
	private ParticleSystem.Particle[] particles;
	private Gyroscope gyro;

	private void Awake()
	{
		GenerateParticles();
		state_start = Time.time;
		gyro = Input.gyro;
	}

	private void OnEnable()
	{
		gyro.enabled = true;
	}

	private void OnDisable()
	{
		gyro.enabled = false;
	}

	private void GenerateParticles()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		Vector3[] vertices = mesh.vertices;
		positions = new Vector3[vertices.Length];
		velocities = new Vector3[vertices.Length];
		alphas = new Vector3[vertices.Length];
		sizes = new float[vertices.Length];
		particles = new ParticleSystem.Particle[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			positions[i] = vertices[i];
			// Burst velocity points away from the mesh origin along the vertex, scaled by 3 and by
			// a random factor from 0.75 to 1.25.
			velocities[i] = vertices[i] * 3f * Random.Range(0.75f, 1.25f);
			alphas[i] = new Vector3(Random.value, Random.Range(0.01f, 0.5f), Random.value);
			// This is the integer overload, so sizes are 30 to 49.
			sizes[i] = Random.Range(30, 50);
			// Infinite lifetime keeps the system from retiring particles; they wait at the center
			// with size zero until the burst begins.
			particles[i].startLifetime = float.PositiveInfinity;
			particles[i].lifetime = float.PositiveInfinity;
			particles[i].position = Vector3.zero;
			particles[i].size = 0f;
			particles[i].color = new Color(1f, 1f, 1f, alphas[i].x);
		}
		// Shuffles the targets so a particle usually settles on a different vertex from the one
		// its burst direction came from; j is drawn from 0 to i-1.
		for (int i = positions.Length - 1; i > 0; i--)
		{
			int j = Random.Range(0, i);
			Vector3 swapped = positions[i];
			positions[i] = positions[j];
			positions[j] = swapped;
		}
		GetComponent<ParticleSystem>().SetParticles(particles, particles.Length);
	}

	private void Update()
	{
		// Holds the state as it was at the start of the frame, and last_state receives this value.
		// When a state method switches this.state, the next frame sees a mismatch, restarts
		// state_start and runs the new state's entry branch.
		State state = this.state;
		if (this.state != last_state)
		{
			state_start = Time.time;
		}
		GetComponent<ParticleSystem>().GetParticles(particles);
		// Implode writes its own fading colors, so the random twinkle is skipped there.
		if (this.state != State.Implode)
		{
			UpdateRandomBitColors();
		}
		// Outside Control the outline fades at 4 per second, going from 1 to hidden within a
		// quarter second.
		if (this.state != State.Control)
		{
			outline.alpha = Mathf.MoveTowards(outline.alpha, 0f, Time.deltaTime * 4f);
		}
		switch (this.state)
		{
		case State.Burst:
			UpdateBurst();
			break;
		case State.FormMesh:
			UpdateFormMesh();
			break;
		case State.Control:
			UpdateGyroControl();
			break;
		case State.Implode:
			UpdateImplode();
			break;
		}
		GetComponent<ParticleSystem>().SetParticles(particles, particles.Length);
		last_state = state;
	}

	/// <summary>
	/// Moves value in a straight line toward target so it arrives when duration runs out; each call
	/// subtracts the frame time from duration, and an overshoot snaps to target. For value 0.2,
	/// target 0.4, duration 0.5 and a 0.1 s frame, duration becomes 0.4 and value becomes 0.2 +
	/// 0.2/0.4*0.1 = 0.25. Returns true once value equals target.
	/// </summary>
	private bool LerpToTarget(ref float value, float target, ref float duration)
	{
		if (value != target)
		{
			duration -= Time.deltaTime;
			if (duration > 0f)
			{
				bool wasBelow = value < target;
				value += (target - value) / duration * Time.deltaTime;
				if (wasBelow ^ (value < target))
				{
					value = target;
				}
			}
			else
			{
				value = target;
			}
		}
		return value == target;
	}

	private void UpdateRandomBitColors()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			// When a particle reaches its alpha target, it picks a new random target and has one
			// second to reach it.
			if (LerpToTarget(ref alphas[i].x, alphas[i].y, ref alphas[i].z))
			{
				alphas[i].y = Random.value;
				alphas[i].z = 1f;
			}
			particles[i].color = new Color(1f, 1f, 1f, alphas[i].x);
		}
	}

	private void UpdateBurst()
	{
		if (last_state != State.Burst)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i].position = Vector3.zero;
				particles[i].velocity = velocities[i];
			}
			GetComponent<AudioSource>().PlayOneShot(burstSound);
		}
		// Size grows from 27.5 to the particle's own size over 0.5 s, and Mathf.Lerp clamps once
		// progress passes 1. After 1 s the logo moves on to FormMesh.
		float progress = (Time.time - state_start) / 0.5f;
		for (int j = 0; j < particles.Length; j++)
		{
			particles[j].size = Mathf.Lerp(27.5f, sizes[j], progress);
		}
		if (Time.time - state_start > 1f)
		{
			state = State.FormMesh;
		}
	}

	private void UpdateFormMesh()
	{
		if (last_state != State.FormMesh)
		{
			GetComponent<AudioSource>().PlayOneShot(formSound);
		}
		// Each frame lerps from the current position by a growing fraction, so particles ease in
		// and sit exactly on target once progress reaches 1 at 1.5 s. The 0.97 factor bleeds off
		// burst velocity each frame.
		float progress = (Time.time - state_start) / 1.5f;
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].position = Vector3.Lerp(particles[i].position, positions[i], progress);
			particles[i].velocity *= 0.97f;
		}
		if (Time.time - state_start > 1.5f)
		{
			state = State.Control;
		}
	}

	private void UpdateGyroControl()
	{
		for (int i = 0; i < particles.Length; i++)
		{
			Vector3 offset = particles[i].position - positions[i];
			// Return speed, in units per second, grows with distance from the target: 140 at zero
			// offset, about 293 at 260, and 670 from 700 on.
			float speed = 70f + (1f - Mathf.Clamp01(offset.magnitude / 260f)) * 70f + Mathf.Clamp01(offset.magnitude / 700f) * 600f;
			particles[i].position = Vector3.MoveTowards(particles[i].position, positions[i], speed * Time.deltaTime);
			particles[i].velocity *= 0.97f;
		}
		Vector3 rotationRateUnbiased = gyro.rotationRateUnbiased;
		// Rotation faster than 0.2 kicks a run of particles that starts at a random index and
		// wraps by modulo, pushing them against the y and x rates, and fades the outline out. At
		// rest the outline fades back in at 0.25 per second, which takes four seconds from 0 to 1.
		if (rotationRateUnbiased.magnitude > 0.2f)
		{
			int start = Random.Range(0, positions.Length);
			for (int j = start; j < start + Random.Range(positions.Length / 4, positions.Length * 3 / 4); j++)
			{
				int index = j % positions.Length;
				particles[index].velocity += new Vector3(-rotationRateUnbiased.y * Random.value, -rotationRateUnbiased.x * Random.value) * 50f;
			}
			outline.alpha = Mathf.MoveTowards(outline.alpha, 0f, Time.deltaTime * 2f);
		}
		else
		{
			outline.alpha = Mathf.MoveTowards(outline.alpha, 1f, Time.deltaTime * 0.25f);
		}
	}

	private void UpdateImplode()
	{
		// Over 2 s, x eases to 0, y at twice that rate, and size and alpha at four times, so
		// particles are invisible after 0.5 s. After 2 s nothing more is written.
		float progress = (Time.time - state_start) / 2f;
		if (progress > 1f)
		{
			return;
		}
		float progressY = progress * 2f;
		float progressFade = progress * 4f;
		for (int i = 0; i < particles.Length; i++)
		{
			Vector3 position = particles[i].position;
			position.x = Mathf.Lerp(position.x, 0f, progress);
			position.y = Mathf.Lerp(position.y, 0f, progressY);
			particles[i].position = position;
			particles[i].size = Mathf.Lerp(sizes[i], 0f, progressFade);
			particles[i].color = new Color(1f, 1f, 1f, Mathf.Lerp(alphas[i].x, 0f, progressFade));
		}
	}
}
