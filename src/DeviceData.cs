/*
 * Describes a device by manufacturer, model and model pattern, and checks it against the running
 * Android device.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class DeviceData : Utilities.DeviceData
{
    string manufacturer;
    string model;
    string modelRegex;

    public DeviceData() { }

    /// <summary>
    /// An empty manufacturer accepts any maker, and a different one fails at once. Then an exact
    /// case-insensitive model match gives true, else a case-insensitive regex match on the model
    /// does. With neither model nor pattern set the result is false. For example, with no
    /// manufacturer and pattern "^SM-", the model "SM-G900" matches.
    /// </summary>
    public bool Matches
    {
        get
        {
            AndroidJavaClass clazz = new AndroidJavaClass("android.os.Build");
            string deviceManufacturer = clazz.GetStatic<string>("MANUFACTURER");

            if (!string.IsNullOrEmpty(manufacturer) && string.Compare(manufacturer, deviceManufacturer, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            string deviceModel = clazz.GetStatic<string>("MODEL");

            if (!string.IsNullOrEmpty(model) && string.Compare(model, deviceModel, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            if(!string.IsNullOrEmpty(modelRegex) && Regex.IsMatch(deviceModel, modelRegex, RegexOptions.IgnoreCase))
            {
                return true;
            }


            return false;
        }
    }
}
