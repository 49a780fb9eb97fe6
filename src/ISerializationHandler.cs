/// <summary>
/// Converts objects to and from text.
/// </summary>
public interface ISerializationHandler
{
	string Serialize(object source, bool noType = false);
	T Deserialize<T>(string source);
}
