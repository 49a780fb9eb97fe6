using UnityEngine;
using System;

/// <summary>
/// The UXStyle extension for UIWidgetContainers.  This is used for setting style for a UX script such as UXButtonColor
/// </summary>
[Serializable]
public abstract class UXWidgetContainerStyle : UXStyle 
{

}
