using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 场景。
    /// </summary>
    public class Scene
    {
        public delegate void SceneLoadFinished(Scene scene, bool isSuccess);

        /// <summary>
        /// 根节点加载结束时。
        /// </summary>
        public event SceneLoadFinished LoadSceneFinishedEvent;

        /// <summary>
        /// 场景卸载结束时。
        /// </summary>
        public event SceneLoadFinished UnloadSceneFinishedEvent;

        internal Scene()
        {
            // The SceneID initializer runs before the constructor body, so the object is already
            // named "Scene_" followed by the GUID.
            Root = new SceneDescriptor { Scene = this, RealObject = new GameObject("Scene_" + SceneID) };
            // Every completed load of the root, successful or not, is re-raised as the scene's
            // LoadSceneFinishedEvent.
            Root.SceneNodeLoadFinishedEvent += (node, isSuccess) => LoadSceneFinishedEvent?.Invoke(this, isSuccess);
        }

        /// <summary>
        /// 场景的唯一标识。
        /// </summary>
        public string SceneID { get; } = System.Guid.NewGuid().ToString();

        /// <summary>
        /// 场景的根节点。
        /// </summary>
        public SceneDescriptor Root { get; }

        /// <summary>
        /// 卸载场景：销毁根节点下各子节点的对应物并清空子节点。
        /// </summary>
        public void Unload()
        {
            // Only the direct children are destroyed, and Unity defers Destroy to the end of the
            // frame. The root's own GameObject is kept.
            Root.Children.ForEach(node => Object.Destroy(node.RealObject));
            Root.Children.Clear();
            // Always reports success.
            UnloadSceneFinishedEvent?.Invoke(this, true);
        }
    }

    /// <summary>
    /// 播放状态
    /// </summary>
    /// <remarks>
    /// 播放状态枚举。
    /// </remarks>
    public enum PlayState
    {
        /// <summary>
        /// 未知。
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 正在播放。
        /// </summary>
        Playing = 1,
        /// <summary>
        /// 暂停播放。
        /// </summary>
        Paused = 2
    }
}
