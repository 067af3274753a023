// Stand-in for Unity's Universal Render Pipeline camera data (UnityEngine.Rendering.Universal): the values are kept,
// nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum CameraRenderType { Base, Overlay }

    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] List<Camera> m_Cameras = new List<Camera>();

        public CameraRenderType renderType { get; set; } = CameraRenderType.Base;
        public AntialiasingMode antialiasing { get; set; } = AntialiasingMode.None;
        public List<Camera> cameraStack => m_Cameras;
    }

    public static class CameraExtensions
    {
        /// <summary>The camera's UniversalAdditionalCameraData, added if it has none.</summary>
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }
}
