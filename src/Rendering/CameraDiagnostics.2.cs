using System;
using System.Text;
using Fensaro.Common;
using RearViewCamera.Game;
using UnityEngine;
using UnityEngine.Rendering;

namespace RearViewCamera.Rendering
{
    /// <summary>
    /// Writes once what the game's camera and the rear camera are - renderer, culling, fog, components,
    /// quality settings - to the log.
    /// </summary>
    internal static class CameraDiagnostics
    {
        private static bool _written;

        internal static bool WriteOnce(Camera rear)
        {
            // After one full report every later call returns true at once and logs nothing more.
            if (_written) return _written;

            Camera source = GameCamera.instance != null ? GameCamera.instance.GetComponent<Camera>() : Camera.main;

            if (source == null)
            {
                ModLog.Warn("CameraDiagnostics: no game camera found (GameCamera.instance "
                    + (GameCamera.instance != null) + ", Camera.main null) - report not written");

                // With no game camera the flag stays false, so the report is tried again on the
                // next call.
                return _written;
            }

            ModLog.Info("CameraDiagnostics: game camera '" + Path(source.transform) + "' " + Describe(source));
            ModLog.Info("CameraDiagnostics: game camera components: " + Components(source.gameObject));
            ModLog.Info("CameraDiagnostics: game camera layer cull distances (non-zero): " + LayerCull(source));
            ModLog.Info("CameraDiagnostics: rear camera " + (rear != null ? Describe(rear) : "not made"));

            foreach (Camera cam in Camera.allCameras)
            {
                // The game and rear cameras are already described above, so they are skipped here.
                if (cam == source || cam == rear) continue;

                ModLog.Info("CameraDiagnostics: other active camera '" + Path(cam.transform) + "' " + Describe(cam)
                    + "; components: " + Components(cam.gameObject));
            }

            // This also counts disabled and inactive cameras, unlike Camera.allCameras.
            Camera[] all = Resources.FindObjectsOfTypeAll<Camera>();

            ModLog.Info("CameraDiagnostics: cameras loaded (incl. disabled): " + all.Length + ", active: " + Camera.allCamerasCount);
            ModLog.Info("CameraDiagnostics: fog " + RenderSettings.fog + " " + RenderSettings.fogMode + ", density "
                        + RenderSettings.fogDensity.ToString("F5") + ", start/end " + RenderSettings.fogStartDistance + "/"
                        + RenderSettings.fogEndDistance + ", colour " + RenderSettings.fogColor
                        + "; skybox " + (RenderSettings.skybox != null ? RenderSettings.skybox.name + " (" + RenderSettings.skybox.shader.name + ")" : "none")
                        + "; ambient " + RenderSettings.ambientMode + " " + RenderSettings.ambientLight
                        + "; sun " + (RenderSettings.sun != null ? RenderSettings.sun.name : "none"));

            ModLog.Info("CameraDiagnostics: quality '" + QualitySettings.names[QualitySettings.GetQualityLevel()]
                        + "', lodBias " + QualitySettings.lodBias + ", maxLOD " + QualitySettings.maximumLODLevel
                        + ", shadow distance " + QualitySettings.shadowDistance + " m, pixel lights " + QualitySettings.pixelLightCount
                        + ", AA " + QualitySettings.antiAliasing + ", colour space " + QualitySettings.activeColorSpace
                        + ", global max LOD " + Shader.globalMaximumLOD);

            ModLog.Info("CameraDiagnostics: grass ClutterSystem " + (ClutterSystem.instance != null
                ? "present on '" + ClutterSystem.instance.name + "' (enabled " + ClutterSystem.instance.enabled + ")"
                : "not found"));

            // The flag is set only after every line is written, so an exception partway leaves it
            // false and the report is tried again.
            _written = true;

            return _written;
        }

        private static string Describe(Camera c)
        {
            return "enabled " + c.enabled + ", depth " + c.depth + ", path " + c.renderingPath
                   + " (actual " + c.actualRenderingPath + "), HDR " + c.allowHDR + ", MSAA " + c.allowMSAA
                   + ", clear " + c.clearFlags + " " + c.backgroundColor
                   + ", mask 0x" + c.cullingMask.ToString("X8") + ", near/far " + c.nearClipPlane + "/" + c.farClipPlane
                   + " m, FOV " + c.fieldOfView.ToString("F1") + ", depth texture " + c.depthTextureMode
                   + ", occlusion " + c.useOcclusionCulling + ", spherical cull " + c.layerCullSpherical
                   + ", target " + (c.targetTexture != null ? c.targetTexture.name : "screen")
                   + ", event mask 0x" + c.eventMask.ToString("X8") + ", opaque sort " + c.opaqueSortMode
                   + ", command buffers " + CommandBuffers(c);
        }

        private static string CommandBuffers(Camera c)
        {
            StringBuilder sb = new StringBuilder();

            foreach (CameraEvent ev in Enum.GetValues(typeof(CameraEvent)))
            {
                CommandBuffer[] buffers = c.GetCommandBuffers(ev);

                // Events with no buffers are left out, so a camera with none reads "none".
                if (buffers.Length == 0) continue;

                sb.Append(ev).Append(':');

                foreach (CommandBuffer cb in buffers) sb.Append(' ').Append(cb.name);

                sb.Append("; ");
            }

            return sb.Length > 0 ? sb.ToString() : "none";
        }

        private static string Components(GameObject go)
        {
            StringBuilder sb = new StringBuilder();

            foreach (Component comp in go.GetComponents<Component>())
            {
                // A component whose script cannot be loaded shows up as null here and is listed as
                // missing.
                if (comp == null) { sb.Append("(missing script), "); continue; }

                sb.Append(comp.GetType().FullName);

                if (comp is Behaviour b) sb.Append(b.enabled ? "" : " [disabled]");

                sb.Append(", ");
            }

            // This strips the trailing separator; an object with no components gives an empty
            // string.
            return sb.ToString().TrimEnd(',', ' ');
        }

        private static string LayerCull(Camera c)
        {
            StringBuilder sb = new StringBuilder();
            float[] cull = c.layerCullDistances;

            // A cull distance of zero means the layer follows the far clip plane, so only
            // distances above zero are listed.
            for (int i = 0; i < cull.Length; i++)
                if (cull[i] > 0f) sb.Append(LayerMask.LayerToName(i)).Append('(').Append(i).Append(")=").Append(cull[i]).Append(' ');

            return sb.Length > 0 ? sb.ToString() : "none";
        }

        /// <summary>
        /// Walks up to the root, so the name reads like root/child/camera.
        /// </summary>
        private static string Path(Transform t)
        {
            string s = t.name;

            for (Transform p = t.parent; p != null; p = p.parent) s = p.name + "/" + s;

            return s;
        }
    }
}
