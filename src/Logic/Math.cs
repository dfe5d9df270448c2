/*
 * Helper rules for the rear view: they size the texture to the screen's aspect under a height cap,
 * pick a shortcut key no other binding takes, and work out how far and how steeply to raise the
 * camera over an occluder and how to ease toward that raise. Each function computes only from its
 * arguments; when rule logging is on, each also records its inputs through RuleLog.
 */
using System;
using RearViewCamera.Core;

namespace RearViewCamera.Logic
{
    internal static class FullScreenSize
    {
        internal const int DefaultMaxHeight = 1080;

        /// <summary>
        /// Example: 2560x1440 with cap 1080 gives 1920x1080. Sides below 16 are treated as 16, and
        /// the width keeps the screen's aspect ratio.
        /// </summary>
        internal static void For(int screenWidth, int screenHeight, int maxHeight,
                                 out int width, out int height)
        {
            if (RuleLog.IsOn()) { RuleLog.Every(nameof(FullScreenSize) + "." + nameof(For), 2d, nameof(FullScreenSize) + "." + nameof(For) + "(screenWidth=" + screenWidth + ", screenHeight=" + screenHeight + ", maxHeight=" + maxHeight + ")"); }
            screenWidth = Math.Max(16, screenWidth);
            screenHeight = Math.Max(16, screenHeight);
            height = Math.Max(16, Math.Min(screenHeight, maxHeight));
            width = (int)Math.Round((double)screenWidth * height / screenHeight);
        }
    }

    internal static class KeyConflict
    {
        private const int KeyUnbound = 0;

        /// <summary>
        /// Tries the configured key, then the backup, asking taken about each. An unbound
        /// configured key (0) stays unbound without any check, and if both keys are taken the
        /// shortcut is switched off with used set to 0.
        /// </summary>
        internal static KeyState Resolve(int configured, int backup,
                                         Func<int, bool> taken, out int used)
        {
            if (RuleLog.IsOn()) { RuleLog.Every(nameof(KeyConflict) + "." + nameof(Resolve), 2d, nameof(KeyConflict) + "." + nameof(Resolve) + "(configured=" + configured + ", backup=" + backup + ", taken=" + taken + ")"); }
            if (configured == KeyUnbound)
            {
                used = KeyUnbound;
                return KeyState.Unbound;
            }
            if (!taken(configured))
            {
                used = configured;
                return KeyState.Free;
            }
            if (!taken(backup))
            {
                used = backup;
                return KeyState.Backup;
            }
            used = KeyUnbound;
            return KeyState.Off;
        }
    }

    internal static class OccluderLift
    {
        /// <summary>
        /// Raise is how far the eye must go up to clear the occluder top plus clearance, clamped
        /// between 0 and maxRaise. Pitch is atan of raise over lookAhead in degrees, capped at 89
        /// and 0 when either is not positive. Example: eye 10, top 11, clearance 0.5, max 2 and
        /// ahead 3 give raise 1.5 and pitch about 26.6 degrees.
        /// </summary>
        internal static void For(float eyeY, float occluderTopY, float clearance,
                                 float maxRaise, float lookAhead,
                                 out float raise, out float pitchDegrees)
        {
            if (RuleLog.IsOn()) { RuleLog.Every(nameof(OccluderLift) + "." + nameof(For), 2d, nameof(OccluderLift) + "." + nameof(For) + "(eyeY=" + eyeY + ", occluderTopY=" + occluderTopY + ", clearance=" + clearance + ", maxRaise=" + maxRaise + ", lookAhead=" + lookAhead + ")"); }
            raise = Math.Max(0f, Math.Min(maxRaise, occluderTopY + clearance - eyeY));
            pitchDegrees = raise <= 0f || lookAhead <= 0f
                ? 0f
                : (float)Math.Min(89d, Math.Atan2(raise, lookAhead) * 180d / Math.PI);
        }

        /// <summary>
        /// Moves current toward target by at most speed times seconds and lands exactly on target
        /// once within one step; a negative step counts as zero. Example: 0 toward 1.5 at speed 2
        /// over 0.1 s gives 0.2.
        /// </summary>
        internal static float Toward(float current, float target, float speed, float seconds)
        {
            if (RuleLog.IsOn()) { RuleLog.Every(nameof(OccluderLift) + "." + nameof(Toward), 2d, nameof(OccluderLift) + "." + nameof(Toward) + "(current=" + current + ", target=" + target + ", speed=" + speed + ", seconds=" + seconds + ")"); }
            float step = Math.Max(0f, speed * seconds);
            return Math.Abs(target - current) <= step
                ? target
                : current + Math.Sign(target - current) * step;
        }
    }
}
