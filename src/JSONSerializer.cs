using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// JSON text through Newtonsoft.Json. The data classes keep their settings in non-public fields and
/// setters and hold abstract arrays, so members of any access are read and written ([JsonIgnore]
/// and compiler-made backing fields excepted), and "$type" names ("Namespace.Type, Assembly-CSharp")
/// are read, and written where the declared type does not give the type, unless noType.
/// </summary>
public class JSONSerializer
{
	private static readonly IContractResolver resolver = new DefaultContractResolver
	{
		DefaultMembersSearchFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
	};

	public string Serialize(object source, bool noType)
	{
		return JsonConvert.SerializeObject(source, Settings(noType ? TypeNameHandling.None : TypeNameHandling.Auto));
	}

	public T Deserialize<T>(string source)
	{
		return JsonConvert.DeserializeObject<T>(source, Settings(TypeNameHandling.Auto));
	}

	private static JsonSerializerSettings Settings(TypeNameHandling typeNames)
	{
		return new JsonSerializerSettings { ContractResolver = resolver, TypeNameHandling = typeNames };
	}
}
