/*
 * Closes the generic name/value pair over UXWidgetStyle, giving the dictionary's list a concrete
 * serializable entry type.
 */
using UnityEngine;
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
public class SerializedPairUXWidgetStyle : SerializedNameValuePair<UXWidgetStyle>
{
}

#region Namespace
}
}
}
#endregion // Namespace
