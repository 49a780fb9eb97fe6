// Stand-in for VideoPlayerHelper of Vuforia's VideoPlayback sample (the on-texture native video player).
// No video decoder here: Load opens the file (or the stream's URL) on a worker and then reports READY,
// taking the length from the MP4 header (moov/mvhd) or DefaultLength; playing advances the position in
// frame time (Time.time) until the length is reached (REACHED_END). Nothing is drawn into the texture.
// Its state enums live on the project's AVideoPlayerHelper, so this file is compiled with src.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class VideoPlayerHelper : AVideoPlayerHelper
{
  /// <summary>Host setting: the length in seconds of media whose header gives none (streams, non-MP4).</summary>
  public static float DefaultLength = 10f;

  private static readonly HttpClient http = new HttpClient();

  private string filename;
  private bool initialized;
  private Task<float> loading;
  private MediaType mediaType;
  private MediaState state = MediaState.NOT_READY;
  private bool playOnLoad;
  private float length;
  private float position;
  private float playFrom;
  private float playStartTime;

  public void SetFilename(string filename)
  {
    this.filename = filename;
  }

  public bool Init()
  {
    initialized = true;
    return true;
  }

  public bool Deinit()
  {
    initialized = false;
    loading = null;
    state = MediaState.NOT_READY;
    position = length = 0;
    return true;
  }

  public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition)
  {
    if (!initialized || string.IsNullOrEmpty(filename))
      return false;
    this.filename = filename;
    mediaType = requestedType;
    playOnLoad = playOnTextureImmediately;
    position = Math.Max(0, seekPosition);
    state = MediaState.NOT_READY;
    loading = Task.Run(() => OpenMedia(filename));
    return true;
  }

  public bool IsPlayableOnTexture()
  {
    return IsLoaded() && mediaType != MediaType.FULLSCREEN;
  }

  public bool SetVideoTextureID(int textureID)
  {
    return initialized;
  }

  public MediaState GetStatus()
  {
    Advance();
    return state;
  }

  /// <summary>Called every frame while the media plays.</summary>
  public MediaState UpdateVideoData()
  {
    return GetStatus();
  }

  public bool Play(bool fullScreen, float seekPosition)
  {
    if (!IsLoaded())
      return false;
    if (state == MediaState.REACHED_END)
      position = 0;
    if (seekPosition >= 0)
      position = Math.Min(seekPosition, length);
    playFrom = position;
    playStartTime = Time.time;
    state = fullScreen ? MediaState.PLAYING_FULLSCREEN : MediaState.PLAYING;
    return true;
  }

  public bool Pause()
  {
    Advance();
    if (state != MediaState.PLAYING && state != MediaState.PLAYING_FULLSCREEN)
      return false;
    state = MediaState.PAUSED;
    return true;
  }

  public bool SeekTo(float seekPosition)
  {
    if (!IsLoaded())
      return false;
    position = playFrom = Mathf.Clamp(seekPosition, 0, length);
    playStartTime = Time.time;
    return true;
  }

  public float GetCurrentPosition()
  {
    Advance();
    return position;
  }

  public float GetLength()
  {
    Advance();
    return length;
  }

  public bool SetVolume(float value)
  {
    return IsLoaded();
  }

  /// <summary>The app is pausing: playback pauses.</summary>
  public void OnPause()
  {
    Pause();
  }

  /// <summary>Takes the outcome of the load once it is done, then moves a playing position on in frame time.</summary>
  private void Advance()
  {
    if (state == MediaState.NOT_READY && loading != null && loading.IsCompleted)
    {
      state = loading.IsCompletedSuccessfully ? MediaState.READY : MediaState.ERROR;
      length = state == MediaState.READY && loading.Result > 0 ? loading.Result : DefaultLength;
      loading = null;
      if (playOnLoad && state == MediaState.READY)
        Play(false, position);
    }
    if (state != MediaState.PLAYING && state != MediaState.PLAYING_FULLSCREEN)
      return;
    position = playFrom + (Time.time - playStartTime);
    if (position >= length)
    {
      position = length;
      state = MediaState.REACHED_END;
    }
  }

  private bool IsLoaded()
  {
    Advance();
    return state != MediaState.NOT_READY && state != MediaState.ERROR;
  }

  /// <summary>Opens the media (throws when it cannot be had) and gives its length, or 0 when unknown.</summary>
  private static float OpenMedia(string filename)
  {
    if (filename.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || filename.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
    {
      using (HttpResponseMessage response = http.Send(new HttpRequestMessage(HttpMethod.Get, filename), HttpCompletionOption.ResponseHeadersRead))
        response.EnsureSuccessStatusCode();
      return 0;
    }
    if (filename.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
      filename = new Uri(filename).LocalPath;
    using (FileStream stream = File.OpenRead(filename))
      return Mp4Length(stream, stream.Length);
  }

  /// <summary>Duration from the MP4 movie header (moov/mvhd), 0 when there is none.</summary>
  private static float Mp4Length(Stream stream, long end)
  {
    BinaryReader reader = new BinaryReader(stream);
    while (stream.Position + 8 <= end)
    {
      long start = stream.Position;
      long size = ReadBig(reader, 4);
      string type = new string(reader.ReadChars(4));
      if (size == 1)
        size = ReadBig(reader, 8);
      else if (size == 0)
        size = end - start;
      if (size < 8)
        return 0;
      if (type == "moov")
        return Mp4Length(stream, start + size);
      if (type == "mvhd")
      {
        int version = reader.ReadByte();
        stream.Position += version == 1 ? 19 : 11;
        long timescale = ReadBig(reader, 4);
        long duration = ReadBig(reader, version == 1 ? 8 : 4);
        return timescale > 0 ? (float)duration / timescale : 0;
      }
      stream.Position = start + size;
    }
    return 0;
  }

  private static long ReadBig(BinaryReader reader, int bytes)
  {
    long value = 0;
    for (int i = 0; i < bytes; i++)
      value = (value << 8) | reader.ReadByte();
    return value;
  }
}
