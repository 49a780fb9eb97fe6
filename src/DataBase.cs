using UnityEngine;

/// <summary>
/// Abstract database class for list of items.
/// Used for Behavior, Layer and Annotations
/// </summary>
/// <typeparam name="T">generic return type</typeparam>
/// <typeparam name="U">container type to retrieve data from</typeparam>
public abstract class DataBase<T, U>
{
  /// <summary>
  /// Creates the contents of an object retrieved from a data source.
  /// The source defines the format of the data format and the implementation
  /// of this method will know how to interpret the data.
  /// </summary>
  /// <returns>data to be retrieved from db</returns>
  /// <param name="container">data source</param>
  public abstract T Create(U container);
}
