/*
 * Wraps a setting's description text in a BepInEx ConfigDescription carrying a
 * ConfigurationManagerAttributes tag whose Order is 1000 or -1000, so a settings list sorting by
 * Order can show that entry first or last.
 */
using System;
using System.Collections;
using System.Reflection;
using BepInEx.Configuration;
using RearViewCamera.Logic;
using KydlCore.Common;
using UnityEngine;

namespace RearViewCamera
{
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>
        /// Nullable, so an unset Order stays distinct from an explicit zero.
        /// </summary>
        public int? Order;
    }

    internal static class ConfigOrder
    {
        public const int FirstOrder = 1000;
        public const int LastOrder = -1000;

        /// <summary>
        /// The null argument means no acceptable-value range is attached.
        /// </summary>
        public static ConfigDescription First(string description) =>
            new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = FirstOrder });

        public static ConfigDescription Last(string description) =>
            new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = LastOrder });
    }
}
