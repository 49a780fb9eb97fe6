// Stand-in for UnityEngine's Collider, BoxCollider, Rigidbody and the (Unity 4) ParticleSystem. No physics runs
// here; the particle system moves the particles it holds by their velocity and ages them in frame time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Collider : Component
  {
    public bool enabled { get; set; } = true;
  }

  public class BoxCollider : Collider
  {
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
  }

  public class Rigidbody : Component { }

  public class ParticleSystem : Component
  {
    public struct Particle
    {
      public Vector3 position { get; set; }
      public Vector3 velocity { get; set; }
      public float lifetime { get; set; }
      public float startLifetime { get; set; }
      public float size { get; set; }
      public Color32 color { get; set; }
    }

    readonly List<Particle> particles = new List<Particle>();
    float simulatedTo;

    public float startSize { get; set; } = 1f;
    public bool isPlaying { get; private set; }
    public int particleCount { get { Simulate(); return particles.Count; } }

    public void Play() { Simulate(); isPlaying = true; }
    public void Stop() { Simulate(); isPlaying = false; }
    public void Clear() { particles.Clear(); }

    /// <summary>Copies the live particles into the array; returns how many were copied.</summary>
    public int GetParticles(Particle[] buffer)
    {
      Simulate();
      int n = Math.Min(buffer.Length, particles.Count);
      particles.CopyTo(0, buffer, 0, n);
      return n;
    }
    public void SetParticles(Particle[] buffer, int size)
    {
      Simulate();
      particles.Clear();
      for (int i = 0; i < size && i < buffer.Length; i++) particles.Add(buffer[i]);
    }

    // Moves and ages the particles over the frame time passed since the last look.
    void Simulate()
    {
      float dt = Time.time - simulatedTo;
      simulatedTo = Time.time;
      if (dt <= 0f) return;
      for (int i = particles.Count - 1; i >= 0; i--)
      {
        Particle p = particles[i];
        p.lifetime -= dt;
        if (p.lifetime <= 0f) { particles.RemoveAt(i); continue; }
        p.position += p.velocity * dt;
        particles[i] = p;
      }
    }
  }
}
