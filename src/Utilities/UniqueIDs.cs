/*
 * Static pass-through to the native utility plugin for the vendor and advertiser identifiers; the
 * plugin reference is captured once when the class is first used.
 */
using System;

namespace Utilities
{
    public class UniqueIDs
    {
        private static INativePluginBindings plugins = PluginFactory.UtilityPlugins;

        public static String VendorID
        {
            get
            {
                return UniqueIDs.plugins.VendorID;
            }
        }

        public static String AdvertiserID
        {
            get
            {
                return UniqueIDs.plugins.AdvertiserID;
            }
        }
    }
}
