/*
 * Keeps one process-wide list of scenes, built with a default scene at index 0. CreateScene
 * appends a new scene and raises SceneCreatedEvent with its ID. GetScene looks a scene up by ID.
 * DeleteScene takes a scene out of the list and destroys its root object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SceneMgr
{
    /// <summary>
    /// 场景管理器。
    /// </summary>
    public class SceneManager
    {
        private static readonly SceneManager instance = new SceneManager();

        public delegate void SceneCreated(string guid);
        public event SceneCreated SceneCreatedEvent;

        private SceneManager()
        {
            DefaultScene = new Scene();
            Scenes.Add(DefaultScene);
        }

        /// <summary>
        /// 返回单例的场景管理器。
        /// </summary>
        public static SceneManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 默认场景，随管理器创建。
        /// </summary>
        public Scene DefaultScene { get; }

        /// <summary>
        /// 所有场景，默认场景在首位。
        /// </summary>
        public List<Scene> Scenes { get; } = new List<Scene>();

        /// <summary>
        /// 通过ID获得Scene对象，找不到时返回null。
        /// </summary>
        /// <param name="sceneId"></param>
        /// <returns></returns>
        public Scene GetScene(string sceneId)
        {
            // Linear search that returns the first scene with an equal ID, so with duplicate IDs
            // the earliest in the list wins.
            return Scenes.Find(scene => scene.SceneID == sceneId);
        }

        /// <summary>
        /// 新建一个空场景。
        /// </summary>
        /// <returns></returns>
        public Scene CreateScene()
        {
            Scene scene = new Scene();
            Scenes.Add(scene);
            // The scene is already in Scenes when handlers run, so a handler can find it at once
            // through GetScene.
            SceneCreatedEvent?.Invoke(scene.SceneID);
            return scene;
        }

        /// <summary>
        /// 删除场景，并销毁其根对象。
        /// </summary>
        /// <param name="scene"></param>
        public void DeleteScene(Scene scene)
        {
            // The root object is destroyed even when the scene was not in the list.
            Scenes.Remove(scene);
            Object.Destroy(scene.Root.RealObject);
        }
    }
}
