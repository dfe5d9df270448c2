// Replacement for KydlCore (the author's framework mod): the in-game test lab's hooks, runner and arena.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace KydlCore.Common
{
    /// <summary>Marks a private static method as a console hook of the test lab.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TestHookAttribute : Attribute
    {
        /// <summary>Marks the hook called <paramref name="hookName"/>.</summary>
        public TestHookAttribute(string hookName)
        {
            HookName = hookName;
        }

        /// <summary>The name the console runs the hook by.</summary>
        public string HookName { get; }
    }

    /// <summary>Runs a mod's in-game checks.</summary>
    public static class TestLabSupport
    {
        /// <summary>
        /// Runs the private static parameterless string methods of <paramref name="tests"/> in
        /// declaration order: one "Name: result" line each (a throw is "Name: FAIL (message)"),
        /// then "N checks: P passed, F failed, S skipped". The report also goes to the Info log
        /// when <paramref name="log"/> is true.
        /// </summary>
        public static string RunInGameTests(Type tests, bool log)
        {
            var lines = new List<string>();
            int passed = 0, failed = 0, skipped = 0;
            var checks = tests.GetMethods(BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .Where(m => m.ReturnType == typeof(string) && m.GetParameters().Length == 0 && !m.Name.StartsWith("<"))
                .OrderBy(m => m.MetadataToken);
            foreach (MethodInfo check in checks)
            {
                string result;
                try
                {
                    result = (string)check.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    result = "FAIL (" + e.InnerException.Message + ")";
                }
                lines.Add(check.Name + ": " + result);
                passed += result.StartsWith("PASS") ? 1 : 0;
                failed += result.StartsWith("FAIL") ? 1 : 0;
                skipped += result.StartsWith("SKIP") ? 1 : 0;
            }
            lines.Add(lines.Count + " checks: " + passed + " passed, " + failed + " failed, " + skipped + " skipped");
            string report = string.Join("\n", lines);
            if (log)
            {
                ModLog.Info("TestLab: " + tests.Name + "\n" + report);
            }
            return report;
        }
    }

    /// <summary>The test arena: a fixed spot in the world.</summary>
    public static class TestArena
    {
        private const float X = 100f;
        private const float Z = 100f;

        /// <summary>Moves the local player to the arena, on the ground there, and says where.</summary>
        public static string MovePlayer()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return "arena: no local player";
            }
            float y = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(new Vector3(X, 0f, Z)) : 0f;
            player.transform.position = new Vector3(X, y, Z);
            return string.Format(CultureInfo.InvariantCulture, "arena: player moved to ({0:F1}, {1:F1}, {2:F1})", X, y, Z);
        }
    }
}
