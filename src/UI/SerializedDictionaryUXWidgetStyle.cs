/*
 * Concrete string-keyed dictionary of UXWidgetStyle values, stored for Unity serialization as a
 * list of name/value pairs. Reading, replacing and setting a single key all pass that values list
 * to the base class converters.
 */
using UnityEngine;
using System.Collections.Generic;
using PrimativeTypes.SerializableDictionary.Internal;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace Styles
{
#endregion // Namespace

[System.Serializable]
public class SerializedDictionaryUXWidgetStyle : SerializedBaseDictionary<UXWidgetStyle>
{
    [SerializeField]
    private List<SerializedPairUXWidgetStyle> values = new List<SerializedPairUXWidgetStyle>();
	
	protected override List<SerializedBaseKeyValuePair<string, UXWidgetStyle>> KeyValuePairs
	{
		get
		{
			return GetKeyValuePairsConverter(values);
		}
		set
		{
            SetKeyValuePairsConverter(values, value);
		}
	}
	
    protected override void SetKeyValuePair(string key, UXWidgetStyle value)
    {
        SetKeyValuePairConverter (values, key, value);
    }
}

#region Namespace
}
}
}
#endregion // Namespace
