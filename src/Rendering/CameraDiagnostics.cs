/*
 * Writes a single batch of Info log lines that compares the game's camera with the rear camera
 * passed in. It also lists the other enabled cameras, the count of loaded cameras, fog, skybox,
 * ambient and sun settings, quality settings, and whether the grass ClutterSystem exists.
 * WriteOnce holds the only state, a static flag, and logs everything only on the first call that
 * finds a game camera. The remaining methods are string formatters that turn a camera, its
 * components, its per-layer cull distances, its command buffers or its transform path into text
 * for those lines.
 */
using BepInEx;
using KydlCore.Common;
using UnityEngine;
using UnityEngine.Rendering;
using RearViewCamera.Logic;
using RearViewCamera.Core;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// One log section describing the game camera against the one this mod renders, so a log sent
    /// for support carries the comparison without anyone having to open an inspector. Written once.
    /// </summary>
    internal static class CameraDiagnostics
    {
        /// <summary>
        /// Set only after a complete write. A call that finds no game camera leaves it false, so a
        /// later call tries again.
        /// </summary>
        private static bool _written;

        /// <summary>
        /// Write the section, once. Returns true the first time, so the caller can go on to dump the
        /// per-camera configuration it wants written with the section.
        /// </summary>
        internal static bool WriteOnce(Camera rear)
        {
            // Once the report exists, every later call returns false at once without logging
            // anything.
            if (_written) { if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.WriteOnce:21", 2.0)) { ModLog.Every("CameraDiagnostics.WriteOnce:21", 2.0, string.Format("CameraDiagnostics.WriteOnce: returns {0} (line 21)", false)); } return false; }

            // The GameCamera instance's Camera component comes first, and Camera.main is used only
            // when there is no instance. If the instance exists but has no Camera component, game
            // is null and Camera.main is not tried.
            Camera game = GameCamera.instance != null ? GameCamera.instance.GetComponent<Camera>() : Camera.main;
            if (game == null)
            {
                ModLog.Warn("CameraDiagnostics: no game camera found (GameCamera.instance " +
                            (GameCamera.instance != null) + ", Camera.main null) - report not written");
                // Returns false here, since nothing was written.
                return _written;
            }

            ModLog.Info("CameraDiagnostics: game camera '" + Path(game.transform) + "' " + Describe(game));
            ModLog.Info("CameraDiagnostics: game camera components: " + Components(game.gameObject));
            ModLog.Info("CameraDiagnostics: game camera layer cull distances (non-zero): " + LayerCull(game));
            ModLog.Info("CameraDiagnostics: rear camera " + (rear != null ? Describe(rear) : "not made"));

            // Camera.allCameras holds only enabled cameras; the game and rear cameras are skipped
            // because each was already described above.
            foreach (Camera c in Camera.allCameras)
                if (c != game && c != rear)
                    ModLog.Info("CameraDiagnostics: other active camera '" + Path(c.transform) + "' " + Describe(c) +
                                "; components: " + Components(c.gameObject));

            // Unlike the active count, FindObjectsOfTypeAll also returns disabled and inactive
            // cameras, so the gap between the two numbers shows how many are idle.
            Camera[] all = Resources.FindObjectsOfTypeAll<Camera>();
            ModLog.Info("CameraDiagnostics: cameras loaded (incl. disabled): " + all.Length +
                        ", active: " + Camera.allCamerasCount);

            // The atmosphere the scene is rendered with - fog, skybox and the ambient term.
            ModLog.Info("CameraDiagnostics: fog " + RenderSettings.fog + " " + RenderSettings.fogMode +
                        ", density " + RenderSettings.fogDensity.ToString("F5") +
                        ", start/end " + RenderSettings.fogStartDistance + "/" + RenderSettings.fogEndDistance +
                        ", colour " + RenderSettings.fogColor +
                        "; skybox " + ((RenderSettings.skybox != null)
                            ? RenderSettings.skybox.name + " (" + RenderSettings.skybox.shader.name + ")" : "none") +
                        "; ambient " + RenderSettings.ambientMode + " " + RenderSettings.ambientLight +
                        "; sun " + ((RenderSettings.sun != null) ? RenderSettings.sun.name : "none"));
            // Indexing the names array by the current level gives the display name of the quality
            // level in use.
            ModLog.Info("CameraDiagnostics: quality '" + QualitySettings.names[QualitySettings.GetQualityLevel()] +
                        "', lodBias " + QualitySettings.lodBias + ", maxLOD " + QualitySettings.maximumLODLevel +
                        ", shadow distance " + QualitySettings.shadowDistance + " m, pixel lights " +
                        QualitySettings.pixelLightCount + ", AA " + QualitySettings.antiAliasing +
                        ", colour space " + QualitySettings.activeColorSpace +
                        ", global max LOD " + Shader.globalMaximumLOD);
            ModLog.Info("CameraDiagnostics: grass ClutterSystem " + (ClutterSystem.instance != null
                ? "present on '" + ClutterSystem.instance.name + "' (enabled " +
                  ClutterSystem.instance.enabled + ")" : "not found"));

            // Only reached after every line has been logged, so a failure part-way through leaves
            // the flag false.
            _written = true;
            { if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.WriteOnce:48", 2.0)) { ModLog.Every("CameraDiagnostics.WriteOnce:48", 2.0, string.Format("CameraDiagnostics.WriteOnce: returns {0} (line 48)", _written)); } return _written; }
        }

        /// <summary>
        /// Logs both the requested and the actual rendering path, so a fallback the engine made
        /// shows up. The culling mask prints as eight hex digits, where bit n set means layer n is
        /// drawn.
        /// </summary>
        private static string Describe(Camera c)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.Describe", 2.0)) { ModLog.Every("CameraDiagnostics.Describe", 2.0, string.Format("CameraDiagnostics.Describe(c={0})", c)); }
            return
                "enabled " + c.enabled + ", depth " + c.depth +
                ", path " + c.renderingPath + " (actual " + c.actualRenderingPath + ")" +
                ", HDR " + c.allowHDR + ", MSAA " + c.allowMSAA +
                ", clear " + c.clearFlags + " " + c.backgroundColor +
                ", mask 0x" + c.cullingMask.ToString("X8") +
                ", near/far " + c.nearClipPlane + "/" + c.farClipPlane + " m" +
                ", FOV " + c.fieldOfView.ToString("F1") +
                ", depth texture " + c.depthTextureMode + ", occlusion " + c.useOcclusionCulling +
                ", spherical cull " + c.layerCullSpherical +
                ", target " + (c.targetTexture != null ? c.targetTexture.name : "screen") +
                ", event mask 0x" + c.eventMask.ToString("X8") +
                ", opaque sort " + c.opaqueSortMode +
                ", command buffers " + CommandBuffers(c);
        }

        private static string CommandBuffers(Camera c)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.CommandBuffers", 2.0)) { ModLog.Every("CameraDiagnostics.CommandBuffers", 2.0, string.Format("CameraDiagnostics.CommandBuffers(c={0})", c)); }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Walks every CameraEvent value and lists the buffer names attached to each, giving
            // for example "AfterForwardOpaque: a b; ". Events with no buffers are left out, and a
            // camera with none at all gives "none".
            foreach (CameraEvent ev in System.Enum.GetValues(typeof(CameraEvent)))
            {
                CommandBuffer[] bufs = c.GetCommandBuffers(ev);
                if (bufs.Length == 0) continue;
                sb.Append(ev).Append(':');
                foreach (CommandBuffer b in bufs) sb.Append(' ').Append(b.name);
                sb.Append("; ");
            }
            { string result = sb.Length > 0 ? sb.ToString() : "none"; if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.CommandBuffers:73", 2.0)) { ModLog.Every("CameraDiagnostics.CommandBuffers:73", 2.0, "CameraDiagnostics.CommandBuffers: returns " + result + " (line 73)"); } return result; }
        }

        private static string Components(GameObject go)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.Components", 2.0)) { ModLog.Every("CameraDiagnostics.Components", 2.0, string.Format("CameraDiagnostics.Components(go={0})", go)); }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (Component comp in go.GetComponents<Component>())
            {
                // A null entry is a component whose script could not be loaded, so it is listed by
                // that placeholder instead of a type name.
                if (comp == null) { sb.Append("(missing script), "); continue; }
                sb.Append(comp.GetType().FullName);
                Behaviour b = comp as Behaviour;
                // Only Behaviours have an enabled state, so plain components such as Transform
                // never get the disabled tag.
                if (b != null) sb.Append(b.enabled ? "" : " [disabled]");
                sb.Append(", ");
            }
            { string result = sb.ToString().TrimEnd(',', ' '); if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.Components:87", 2.0)) { ModLog.Every("CameraDiagnostics.Components:87", 2.0, "CameraDiagnostics.Components: returns " + result + " (line 87)"); } return result; }
        }

        private static string LayerCull(Camera c)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.LayerCull", 2.0)) { ModLog.Every("CameraDiagnostics.LayerCull", 2.0, string.Format("CameraDiagnostics.LayerCull(c={0})", c)); }
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Holds one distance per layer, where zero means the layer culls at the far clip
            // plane. Only non-zero entries are listed, as name(index)=distance.
            float[] d = c.layerCullDistances;
            for (int i = 0; i < d.Length; i++)
                if (d[i] > 0f) sb.Append(LayerMask.LayerToName(i)).Append('(').Append(i).Append(")=")
                    .Append(d[i]).Append(' ');
            { string result = sb.Length > 0 ? sb.ToString() : "none"; if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.LayerCull:97", 2.0)) { ModLog.Every("CameraDiagnostics.LayerCull:97", 2.0, "CameraDiagnostics.LayerCull: returns " + result + " (line 97)"); } return result; }
        }

        private static string Path(Transform t)
        {
            if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.Path", 2.0)) { ModLog.Every("CameraDiagnostics.Path", 2.0, string.Format("CameraDiagnostics.Path(t={0})", t)); }
            string s = t.name;
            // Prepends each parent's name, so the result reads root first, as in "Root/Rig/Camera"
            // for a camera two levels down.
            for (Transform p = t.parent; p != null; p = p.parent) s = p.name + "/" + s;
            { if (RuleLog.IsOn() && ModLog.IsDue("CameraDiagnostics.Path:105", 2.0)) { ModLog.Every("CameraDiagnostics.Path:105", 2.0, "CameraDiagnostics.Path: returns " + s + " (line 105)"); } return s; }
        }
    }
}
