using Fensaro.Common;
using RearViewCamera.Logic;
using UnityEngine;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Lifts the rear camera when a character (not the owner) sits between the owner's eye and the
    /// camera spot: the camera goes up above the character's top and is pitched down (OccluderLift.For).
    /// The lift travels toward its goal at LiftSpeed and comes down with the same ramp.
    ///
    /// The blockers are found by physics on the character layers: a SphereCast from the eye to the
    /// camera spot and an OverlapSphere at the spot, both with the probe radius. The layer mask is
    /// resolved from the layer names on first use.
    /// </summary>
    internal sealed class AnimalLift
    {
        /// <summary>
        /// Shared fixed buffers keep the per-frame queries free of allocation; beyond 16 hits the
        /// rest are dropped.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[16];
        private static readonly Collider[] Overlaps = new Collider[16];
        // The mask never changes, so it is resolved once per session.
        private static int _mask = -1;

        private float _lastTime = -1f;

        internal float Lift { get { return _lift; } }

        private float _lift;
        private int _lastBlocker;

        /// <summary>
        /// Adds the lift (if any) onto the camera's up axis and the look-down onto its pitch. A no-op
        /// keeps the arguments untouched, so nothing is written back for the common case.
        /// </summary>
        internal void Apply (Player player, Vector3 eye, Vector3 look, ref Vector3 position, ref Quaternion rotation)
        {
            // -1 marks the mask as not yet resolved.
            if (_mask == -1)
            {
                _mask = LayerMask.GetMask ("character", "character_net", "character_ghost", "character_noenv");

                ModLog.Verbose ("AnimalLift: character layer mask 0x" + _mask.ToString ("X8"));
            }

            float top;
            Character blocker = FindBlocker (player, eye, position, out top);
            float wanted = 0f, pitch = 0f;

            // With no blocker, wanted stays 0, so the lift ramps back down.
            if (blocker != null) OccluderLift.For (eye.y, top, ModSettings.LiftClearance.Value, ModSettings.LiftMax.Value, ModSettings.LiftLookAhead.Value, out wanted, out pitch);

            // Logged only when the blocker changes.
            int blockerId = blocker != null ? blocker.GetInstanceID () : 0;

            if (blockerId != _lastBlocker)
            {
                ModLog.Verbose ("AnimalLift: "
                    + (blocker != null
                        ? "animal in the way: " + blocker.m_name + " (top " + top.ToString ("F2") + " m, eye " + eye.y.ToString ("F2") + " m), lift to " + wanted.ToString ("F2") + " m"
                        : "no animal in the way, lift back to 0"));

                _lastBlocker = blockerId;
            }

            float now = Time.unscaledTime;
            // The first frame after a reset uses a one-second step, so the lift jumps most of the
            // way to its goal at once.
            float dt = _lastTime < 0f ? 1f : now - _lastTime;

            _lastTime = now;

            _lift = OccluderLift.Toward (_lift, wanted, ModSettings.LiftSpeed.Value, dt);

            // At zero lift the position and rotation are left as they came in.
            if (_lift <= 0f) return;

            // The pitch follows the current lift, not the goal.
            OccluderLift.For (0f, _lift - ModSettings.LiftClearance.Value, ModSettings.LiftClearance.Value, ModSettings.LiftMax.Value, ModSettings.LiftLookAhead.Value, out _, out float lookPitch);

            position = position + Vector3.up * _lift;
            rotation = rotation * Quaternion.Euler (lookPitch, 0f, 0f);
        }

        internal void Reset ()
        {
            // Reset also clears the last time and the blocker, so the next Apply starts from a
            // first frame and logs the blocker again.
            _lift = 0f;
            _lastTime = -1f;
            _lastBlocker = 0;
        }

        /// <summary>
        /// The character the camera has to rise above, found by:
        ///  1. a sphere cast from the eye to the camera spot;
        ///  2. an overlap sphere at the camera spot itself.
        /// Of all hits, the one whose collider reaches highest decides; its top is returned.
        /// </summary>
        private Character FindBlocker (Player player, Vector3 eye, Vector3 camera, out float top)
        {
            top = float.MinValue;

            Character found = null;
            Vector3 away = camera - eye;
            // The cast runs one probe radius past the camera spot, so a character just behind the
            // spot is still found.
            float dist = away.magnitude + ModSettings.LiftProbeRadius.Value;

            // A cast of almost zero length would have no usable direction, so only the overlap
            // test runs then.
            if (dist > 0.01f)
            {
                int n = Physics.SphereCastNonAlloc (eye, ModSettings.LiftProbeRadius.Value, away.normalized, Hits, dist, _mask, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < n; i++) found = Higher (Hits[i].collider, player, found, ref top);
            }

            int spot = Physics.OverlapSphereNonAlloc (camera, ModSettings.LiftProbeRadius.Value, Overlaps, _mask, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < spot; i++) found = Higher (Overlaps[i], player, found, ref top);

            return found;
        }

        private static Character Higher (Collider c, Player player, Character best, ref float top)
        {
            if (c == null) return best;

            Character hit = c.GetComponentInParent<Character> ();

            // The owner's own colliders never count as a blocker.
            if (hit == null || hit == player) return best;

            float height = c.bounds.max.y;

            // Only a strictly higher collider top replaces the current one, so when two tops are
            // equal the first one found is kept.
            if (height <= top) return best;

            top = height;

            return hit;
        }
    }
}
