using System;
using System.Collections.Generic;

/// <summary>
/// Converts objects to and from json using a serialization handler.
/// </summary>
public class SerializationHandler : ISerializationHandler
{
  /// <summary>
  /// A global delegate set as an alias for a method
  /// </summary>
  private delegate string ReplacementDelegate();
  private JSONSerializer jsonSerializer = new JSONSerializer();
  
  /// <summary>
  /// The default lookup for the replacement paths
  /// in the Serialize / Deserialize for complx
  /// objects that have config calls
  /// </summary>
  private static readonly Dictionary<string, ReplacementDelegate> ReplacementDictionary = new Dictionary<string, ReplacementDelegate>()
  {
    { "#Sideloaded", () => Utilities.DeviceData.ApplicationCachePath },
    { "#StreamingAssets", () => Utilities.DeviceData.StreamingAssetsPath }
  };
  
  /// <summary>
  /// Serialize the specified object.
  /// </summary>
  /// <returns>The JSON serialized object.</returns>
  /// <param name="source">The serializaed object.</param>
  /// <param name="noType">If set to <c>true</c>, do not include type.</param>
  public string Serialize(object source, bool noType = false)
  {
    return jsonSerializer.Serialize(source, noType);
  }


  /// <summary>
  /// Deserialize the specified json.
  /// </summary>
  /// <returns>The deserialized object.</returns>
  /// <param name="source">The JSON string of the serialized object.</param>
  /// <typeparam name="T">The type of the returned deserialized object.</typeparam>
  public T Deserialize<T>(string source)
  {
    // Only Configuration text gets its placeholders replaced. Every other type is deserialized
    // from the raw string.
    if (typeof(T) == typeof(Configuration))
    {
      ProcessConfiguration(ref source);
    }
    return jsonSerializer.Deserialize<T>(source);
  }

  /// <summary>
  /// Replaces '#' with the cache and streaming asset paths per device.
  /// </summary>
  /// <param name="configuration">Configuration.</param>
  private void ProcessConfiguration(ref string configuration)
  {
    foreach (KeyValuePair<string, ReplacementDelegate> kvp in ReplacementDictionary)
    {
      // String.Replace with string arguments is ordinal and case-sensitive, so "#sideloaded" is
      // left as it is. A null source throws here.
      configuration = configuration.Replace(kvp.Key, kvp.Value());
    }
  }
}
