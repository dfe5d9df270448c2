/*
 * Works out how far to raise the rear camera while a character stands between the player's eye and
 * that camera, and applies the raise and a small pitch to a camera pose passed by reference. Apply
 * asks FindBlocker for the tallest such character. FindBlocker folds sphere-cast and overlap hits
 * through Higher. Apply then turns the blocker's top into a target lift with OccluderLift.For and
 * steps the stored lift towards that target with OccluderLift.Toward, using unscaled frame time.
 * Lift, timestamp and last blocker live on the instance, so Apply is called once per rendered view
 * and Reset starts a fresh one, while the query buffers and layer mask are static and shared.
 */
using BepInEx;
using KydlCore.Common;
using UnityEngine;
using RearViewCamera.Logic;
using RearViewCamera.Core;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Keeps an animal you are riding out of the rear-view image.
    ///
    /// The animal sits behind the player's eye, so much of the wide rear view can be its back and
    /// head. The rear camera is therefore raised until the animal is no longer between it and where
    /// it is looking.
    ///
    /// It rises only as far as it must and settles back down once the animal is out of the way.
    ///
    /// Blockers are whatever sits in the character collision layers. They are found with a sphere
    /// cast along the eye→camera line and an overlap sphere at the camera itself. The player's own
    /// colliders are ignored.
    /// </summary>
    internal sealed class AnimalLift
    {
        /// <summary>
        /// Current raise in metres, carried from call to call so the camera eases instead of
        /// jumping.
        /// </summary>
        private float _lift;
        /// <summary>
        /// Negative means there is no previous call, so the next Apply counts one whole second as
        /// elapsed; Reset puts this back.
        /// </summary>
        private float _lastTime = -1f;
        /// <summary>
        /// Instance id of the blocker last reported, 0 for none; it only decides when the verbose
        /// log line is written.
        /// </summary>
        private int _lastBlocker;

        /// <summary>
        /// Fixed 16-entry buffers for the non-allocating queries, so hits past the sixteenth are
        /// dropped; being static, they are overwritten by every instance on each query.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[16];
        private static readonly Collider[] Overlaps = new Collider[16];
        /// <summary>
        /// -1 marks the mask as not yet built; Apply builds it once on its first call and keeps it
        /// from then on.
        /// </summary>
        private static int _mask = -1;

        /// <summary>How far the rear camera is currently raised, in metres.</summary>
        internal float Lift { get { return _lift; } }

        /// <summary>
        /// Raise the given camera pose to clear a character you are riding, and step the current
        /// lift towards its target.
        /// </summary>
        internal void Apply(Player player, Vector3 eye, Vector3 look, ref Vector3 position, ref Quaternion rotation)
        {
            if (_mask == -1)
            {
                _mask = LayerMask.GetMask(
                    "character", "character_net", "character_ghost", "character_noenv");
                ModLog.Verbose("AnimalLift: character layer mask 0x" + _mask.ToString("X8"));
            }

            float top;
            // The pose is searched before any lift is added, so the lift is held for as long as
            // the animal would block the level camera spot.
            Character blocker = FindBlocker(player, eye, position, out top);

            // With no blocker the target is zero, so the lift eases back down.
            float want = 0f;
            if (blocker != null)
            {
                // The blocker's top is compared with the eye height to get the lift it calls for.
                OccluderLift.For(eye.y, top, ModSettings.LiftClearance.Value, ModSettings.LiftMax.Value,
                    ModSettings.LiftLookAhead.Value, out want, out _);
            }

            int id = blocker != null ? blocker.GetInstanceID() : 0;
            if (id != _lastBlocker)
            {
                ModLog.Verbose("AnimalLift: " +
                    (blocker != null
                        ? "animal in the way: " + blocker.m_name + " (top " + top.ToString("F2") + " m, eye " +
                          eye.y.ToString("F2") + " m), lift to " + want.ToString("F2") + " m"
                        : "no animal in the way, lift back to 0"));
                _lastBlocker = id;
            }

            float now = Time.unscaledTime;
            // Unscaled time keeps the easing moving while game time is slowed or paused.
            float dt = _lastTime < 0f ? 1f : now - _lastTime;
            _lastTime = now;

            _lift = OccluderLift.Toward(_lift, want, ModSettings.LiftSpeed.Value, dt);
            // At zero or below the pose is left exactly as given.
            if (_lift <= 0f)
            {
                if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Apply:48", 2.0)) { ModLog.Every("AnimalLift.Apply:48", 2.0, string.Format("AnimalLift.Apply: returns (line 48) - inputs (player={0}, eye={1}, look={2}, position={3}, rotation={4})", new object[] { player, eye, look, position, rotation })); }
                return;
            }

            // The second output of the same rule, for the current lift, gives the pitch to apply.
            float pitch;
            OccluderLift.For(0f, _lift - ModSettings.LiftClearance.Value,
                ModSettings.LiftClearance.Value, ModSettings.LiftMax.Value,
                ModSettings.LiftLookAhead.Value, out _, out pitch);
            // The raise is straight up in world space. The pitch multiplies after the existing
            // rotation, so it tilts about the camera's own sideways axis.
            position += Vector3.up * _lift;
            rotation = rotation * Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>Put the camera back down, so a new rear view starts level.</summary>
        internal void Reset()
        {
            if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Reset", 2.0)) { ModLog.Every("AnimalLift.Reset", 2.0, string.Format("AnimalLift.Reset() - lift was {0:0.00} m, last blocker {1}", _lift, _lastBlocker)); }
            // Clearing the blocker id makes the next Apply log the current blocker state again,
            // even when it is the same animal.
            _lift = 0f; _lastTime = -1f; _lastBlocker = 0;
        }

        /// <summary>
        /// The highest character between the eye and the rear camera, and how high it reaches.
        ///
        /// Two queries: the cast covers the line the view crosses, while the overlap at the camera
        /// covers what the camera is already nearly inside, which the cast can miss.
        /// </summary>
        private Character FindBlocker(Player player, Vector3 eye, Vector3 camera, out float top)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.FindBlocker", 2.0)) { ModLog.Every("AnimalLift.FindBlocker", 2.0, string.Format("AnimalLift.FindBlocker(player={0}, eye={1}, camera={2})", player, eye, camera)); }

            // Starting from the lowest float lets the first character collider found always win.
            top = float.MinValue;
            Character best = null;

            Vector3 shot = camera - eye;
            // The sweep runs one probe radius past the camera point, so the sphere reaches the
            // camera spot itself.
            float reach = shot.magnitude + ModSettings.LiftProbeRadius.Value;
            // Skips the cast when there is almost no distance to sweep.
            if (reach > 0.01f)
            {
                int n = Physics.SphereCastNonAlloc(eye, ModSettings.LiftProbeRadius.Value, shot.normalized,
                    Hits, reach, _mask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < n; i++)
                    best = Higher(Hits[i].collider, player, best, ref top);
            }

            // Both queries feed the same running top, so the tallest character across the cast and
            // the overlap wins.
            int overlaps = Physics.OverlapSphereNonAlloc(camera, ModSettings.LiftProbeRadius.Value, Overlaps,
                _mask, QueryTriggerInteraction.Ignore);
            for (int j = 0; j < overlaps; j++)
                best = Higher(Overlaps[j], player, best, ref top);

            if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.FindBlocker:78", 2.0)) { ModLog.Every("AnimalLift.FindBlocker:78", 2.0, string.Format("AnimalLift.FindBlocker: returns {0} (line 78)", best)); }
            return best;
        }

        /// <summary>
        /// Fold one collider into the running tallest blocker, found via its character root.
        /// The character whose collider bounds reach higher wins; the player's own colliders do not
        /// count.
        /// </summary>
        private static Character Higher(Collider c, Player player, Character best, ref float top)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Higher", 2.0)) { ModLog.Every("AnimalLift.Higher", 2.0, string.Format("AnimalLift.Higher(c={0}, player={1}, best={2}, top={3})", new object[] { c, player, best, top })); }
            if (c == null) { if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Higher:84", 2.0)) { ModLog.Every("AnimalLift.Higher:84", 2.0, string.Format("AnimalLift.Higher: returns {0} (line 84)", best)); } return best; }

            // The parent chain is searched, so colliders on child objects count for the character
            // above them; the rider is skipped by comparing with the player.
            Character ch = c.GetComponentInParent<Character>();
            if (ch == null || ch == player) { if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Higher:86", 2.0)) { ModLog.Every("AnimalLift.Higher:86", 2.0, string.Format("AnimalLift.Higher: returns {0} (line 86)", best)); } return best; }

            // Ranks by this one collider's world bounding-box top. A character with colliders
            // topping out at 1.2 m and 2.0 m therefore counts as 2.0 m once both are seen.
            float extent = c.bounds.max.y;
            // An equal height does not replace the current best, so on ties the earlier character
            // stays.
            if (extent <= top) { if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Higher:88", 2.0)) { ModLog.Every("AnimalLift.Higher:88", 2.0, string.Format("AnimalLift.Higher: returns {0} (line 88)", best)); } return best; }

            top = extent;
            if (RuleLog.IsOn() && ModLog.IsDue("AnimalLift.Higher:90", 2.0)) { ModLog.Every("AnimalLift.Higher:90", 2.0, string.Format("AnimalLift.Higher: returns {0} (line 90)", ch)); }
            return ch;
        }
    }
}
