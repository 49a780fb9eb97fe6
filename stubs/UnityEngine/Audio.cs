// Stand-in for UnityEngine.AudioClip and AudioSource. Nothing is heard: a source plays over its clip's length in
// frame time, so isPlaying and time tell what the device would.
using System;
using System.Text;

namespace UnityEngine
{
  public class AudioClip : Object
  {
    /// <summary>Seconds; read from the header of a WAV file (other formats are not decoded here: 0).</summary>
    public float length { get; private set; }

    internal static AudioClip FromBytes(string name, byte[] bytes)
    {
      var clip = new AudioClip { name = name };
      if (bytes != null && bytes.Length >= 44 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF" && Encoding.ASCII.GetString(bytes, 8, 4) == "WAVE")
      {
        int byteRate = 0;
        for (int i = 12, size; i + 8 <= bytes.Length && (size = BitConverter.ToInt32(bytes, i + 4)) >= 0; i += 8 + size)
        {
          string id = Encoding.ASCII.GetString(bytes, i, 4);
          if (id == "fmt ") byteRate = BitConverter.ToInt32(bytes, i + 16);
          else if (id == "data" && byteRate > 0) { clip.length = (float)BitConverter.ToInt32(bytes, i + 4) / byteRate; break; }
        }
      }
      return clip;
    }
  }

  public class AudioSource : Behaviour
  {
    float startedAt, pausedAt = -1f, oneShotUntil;
    bool playing;

    public AudioClip clip { get; set; }
    public bool isPlaying
    {
      get
      {
        if (Time.time < oneShotUntil) return true;
        return playing && pausedAt < 0 && (Time.time - startedAt < clip.length);
      }
    }

    /// <summary>Starts the clip, or goes on from where Pause left it.</summary>
    public void Play()
    {
      if (playing && pausedAt >= 0) startedAt = Time.time - pausedAt;
      else startedAt = Time.time;
      playing = clip != null; pausedAt = -1f;
    }
    public void Pause() { if (playing && pausedAt < 0) pausedAt = Time.time - startedAt; }
    public void PlayOneShot(AudioClip clip)
    {
      if (clip != null) oneShotUntil = Math.Max(oneShotUntil, Time.time + clip.length);
    }

    /// <summary>As the engine: a temporary object that plays the clip there and is destroyed when it ends.</summary>
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
    {
      var go = new GameObject("One shot audio");
      go.transform.position = position;
      var source = go.AddComponent<AudioSource>();
      source.clip = clip;
      source.Play();
      Destroy(go, clip != null ? clip.length : 0f);
    }
  }
}
