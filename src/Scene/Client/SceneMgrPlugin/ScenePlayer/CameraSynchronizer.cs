/*
 * Copies a play camera's settings, and through Camera.CopyFrom its pose, onto the main camera
 * every frame. Start caches the Camera on this GameObject, and Update copies it into TargetCamera
 * while both exist.
 */
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 相机同步器，用于播放镜头时，把播放相机的参数同步到主相机上。
    /// </summary>
    class CameraSynchronizer : MonoBehaviour
    {
        //初始化获得的播放相机
        private Camera playCamera;

        //指向主相机
        public Camera TargetCamera;
        void Start()
        {
            playCamera = transform.GetComponent<Camera>();
        }
        /// <summary>
        /// 在每帧更新过后将播放相机依次赋予主相机。
        /// </summary>
        void Update()
        {
            // This skips frames where no camera was found at Start or where TargetCamera has been
            // destroyed.
            if (TargetCamera != null && playCamera != null)
            {
                TargetCamera.CopyFrom(playCamera);
            }
        }
    }
}
