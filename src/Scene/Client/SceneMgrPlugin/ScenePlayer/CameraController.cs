/*
 * Hands the main camera to a scene's play camera node while playback runs and puts it back
 * afterwards. On the first activation, RestoreMainInfo saves the main camera's settings and parent
 * into a disabled TempCamera object. ActivePlayCamera then parents the main camera under the
 * PlayCamera node and attaches a CameraSynchronizer there, which copies the node's disabled camera
 * into the main camera every frame. DeactivePlayCamera removes the synchronizer and lens effects,
 * copies the saved settings back, restores the parent and destroys TempCamera, so the next
 * activation saves afresh.
 */
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 相机控制
    /// </summary>
    class CameraController
    {
        //临时相机
        GameObject tempCamera;

        //用于同步PlayCamera的参数到MainCamera上的组件
        private CameraSynchronizer currentCameraSynchronizer;

        //主相机
        private Camera mainCamera;

        //运行的主Scene的id
        private string mainSceneId;

        //当前Active的PlayCamera
        public SceneNodeDescriptor currentActivedPlayCamera = null;

        internal Camera MainCamera
        {
            get { return mainCamera; }
        }

        internal CameraController()
        {
        }

        /// <summary>
        /// 当前激活的PlayCamera。
        /// </summary>
        public SceneNodeDescriptor CurrentActivedPlayCamera
        {
            get { return currentActivedPlayCamera; }
        }

        /// <summary>
        /// 激活播放相机
        /// </summary>
        /// <param name="scene"></param>
        internal bool ActivePlayCamera(Scene scene)
        {
            // Without a camera tagged MainCamera, the method returns false and changes nothing.
            if (UnityEngine.Camera.main == null)
            {
                UnityEngine.Debug.LogError("Cann't find main camera!");
                return false;
            }

            // Cached on first use, so later activations reuse this camera even if Camera.main
            // changes.
            if (mainCamera == null)
            {
                mainCamera = UnityEngine.Camera.main;
            }

            // Saves only when no TempCamera exists. Repeated activations without a deactivation
            // keep the first saved settings.
            RestoreMainInfo();

            bool actived = false;
            // Only the root's direct children are examined, in list order.
            scene.Root.Children.ForEach(node =>
            {
                if (node.Type == SceneNodeType.PlayCamera)
                {
                    //若真实对象上有Camera组件，则关闭该组件，并保留该组件中数据，通过相机同步器使得主相机数据与组件中数据同步。
                    Camera playCamera = node.RealObject.GetComponent<Camera>();
                    if (playCamera != null)
                    {
                        // The previous synchronizer is removed first, so only one component copies
                        // into the main camera.
                        UnityEngine.Object.DestroyImmediate(currentCameraSynchronizer);

                        // Disabled so that only the main camera renders; its settings stay
                        // readable for the synchronizer.
                        playCamera.enabled = false;
                        currentCameraSynchronizer = playCamera.gameObject.AddComponent<CameraSynchronizer>();
                        currentCameraSynchronizer.TargetCamera = mainCamera;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("There's no camera component attached to play camera!");
                    }
                    //1. 主相机设置为PlayCamera子结点
                    mainCamera.transform.SetParent(node.RealObject.transform, false);
                    currentActivedPlayCamera = node;
                    actived = true;
                    // This return only ends this lambda call and ForEach continues. With two
                    // PlayCamera children, the second one ends up active.
                    return;
                }

                if (node.Type == SceneNodeType.Volume_LensEffect)
                    SetCameraLens(node);
            });

            return actived;
        }

        /// <summary>
        /// 取消激活播放相机。
        /// </summary>
        internal void DeactivePlayCamera()
        {
            UnityEngine.Object.DestroyImmediate(currentCameraSynchronizer);
            currentActivedPlayCamera = null;
            if (mainCamera != null)
            {
                LensEffectUtil.RemoveLensEffectComponents(mainCamera);
                // Camera.CopyFrom also copies the transform, so the main camera gets back the
                // saved pose as well as its settings.
                if (tempCamera != null && tempCamera.GetComponent<Camera>() != null)
                {
                    //a. 还原主相机中原有参数
                    mainCamera.CopyFrom(tempCamera.GetComponent<Camera>());
                    //b. 还原被播放相机至主场景根节点
                    mainCamera.transform.SetParent(tempCamera.transform.parent);
                    //c. 销毁临时相机
                    UnityEngine.Object.DestroyImmediate(tempCamera);
                }
            }
        }

        /// <summary>
        /// 设置LensEffect
        /// </summary>
        /// <param name="unitySceneRoot"></param>
        internal void SetLensEffect(GameObject unitySceneRoot)
        {
            // A null root removes the effects instead of adding them.
            if (unitySceneRoot != null)
            {
                LensEffectUtil.AddLensEffectComponents(mainCamera, unitySceneRoot);
            }
            else
            {
                LensEffectUtil.RemoveLensEffectComponents(mainCamera);
            }
        }


        /// <summary>
        /// 恢复MainCamera中原有参数，保存至临时相机中
        /// </summary>
        private void RestoreMainInfo()
        {
            // This guard keeps one saved copy per activate/deactivate cycle; DeactivePlayCamera
            // destroys TempCamera to reset it.
            if (tempCamera != null)
            {
                return;
            }
            tempCamera = new GameObject("TempCamera");
            tempCamera.AddComponent<Camera>().enabled = false;
            tempCamera.GetComponent<Camera>().CopyFrom(mainCamera);
            // The parent is recorded so that DeactivePlayCamera can reattach the main camera to
            // it.
            tempCamera.transform.parent = mainCamera.transform.parent;
        }

        /// <summary>
        /// 设置相机镜效果。
        /// </summary>
        /// <param name="node"></param>
        private void SetCameraLens(SceneNodeDescriptor node)
        {
            if (node.Type != SceneNodeType.Volume_LensEffect)
            {
                return;
            }

            GameObject realGameObject = node.RealObject;
            if (realGameObject == null)
            {
                Debug.LogWarning("Unity Scene node :" + node.Guid + " has no real gameobject");
                return;
            }

            SetLensEffect(realGameObject);
        }
    }
}
