/*
 * Keeps the menu's group table and icon folder and hands both to StandardMenuGenerator in Init,
 * which then reads this same dictionary instance.
 */
using UnityEngine;
using System.Collections.Generic;

#region Namespace
namespace UI
{
namespace AppMenu
{
namespace StandardMenu
{
#endregion // Namespace

public class Data
{
	private string      iconResourcePath = "_AppMenu/_Textures";
	private Dictionary<int, ElementGroupData> groups =
		new Dictionary<int, ElementGroupData>();

    public void Init()
    {
        StandardMenuGenerator.Init(groups, iconResourcePath);
    }
}

#region Namespace
}
}
}
#endregion // Namespace
