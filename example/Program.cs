// 示例宿主：只做应用程序宿主的部分——标记为 "MainCamera" 的主相机、模块宿主创建并初始化插件、
// 代表另一模块的 IPlayable、一个默认场景——然后播放、运行一帧、暂停、继续、停止，并打印每一步的变化。
using System;
using System.Linq;
using ActionSystemShell;
using CustomTypeInterface;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace SceneMgr.Example
{
    /// <summary>
    /// 代表另一模块的可播放类型。
    /// </summary>
    public class Timeline : IPlayable
    {
        /// <summary>
        /// Each member only writes a line, so the output shows when the player calls this playable.
        /// Main never creates it.
        /// </summary>
        public void Play() => Console.WriteLine("[example] IPlayable Timeline.Play()");

        public void Stop() => Console.WriteLine("[example] IPlayable Timeline.Stop()");

        public void Pause() => Console.WriteLine("[example] IPlayable Timeline.Pause()");

        public void Resume() => Console.WriteLine("[example] IPlayable Timeline.Resume()");
    }

    public static class Program
    {
        /// <summary>
        /// Kept so Print can show the camera's parent, field of view and any Bloom after each step.
        /// </summary>
        private static Camera mainCamera;
        /// <summary>
        /// Shared by AddNode and Print, so it must be set before the first AddNode call.
        /// </summary>
        private static Scene scene;

        public static void Main()
        {
            // 引擎中的主相机
            GameObject world = new GameObject("World");
            // The "MainCamera" tag is what Camera.main looks for. World is the parent that Print
            // reports before Play and again after Stop.
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(world.transform);
            // The default field of view of 60 is what Print shows before Play.
            mainCamera = cameraObject.AddComponent<Camera>();

            // 模块宿主：创建插件并初始化
            new ScenePlayerPlugin().Initialize(null);

            // 默认场景：播放相机、带行为脚本的节点、镜效体
            scene = SceneManager.Instance.DefaultScene;
            // The tests expect that, once this node's object has had Start and Update, the main
            // camera sits under it and takes its field of view, which is 35 here.
            SceneNodeDescriptor playCamera = AddNode("PlayCamera", SceneNodeType.PlayCamera);
            playCamera.RealObject.AddComponent<Camera>().fieldOfView = 35;
            // Binders start disabled, so before Play Print shows "Door off".
            AddNode("Door").RealObject.AddComponent<AgentScriptBinder>();
            SceneNodeDescriptor robot = AddNode("Robot");
            // Robot's object is its own HierarchyRoot, and Arm is a plain child object rather than
            // a node. The tests expect binders below such a root to be switched on too.
            robot.HierarchyRoot = robot.RealObject;
            GameObject arm = new GameObject("Robot/Arm");
            arm.transform.SetParent(robot.RealObject.transform);
            arm.AddComponent<AgentScriptBinder>();
            SceneNodeDescriptor lamp = AddNode("Lamp");
            lamp.RealObject.AddComponent<AgentScriptBinder>();
            // The tests expect the binder of a node whose object is inactive to stay off after
            // Play.
            lamp.RealObject.SetActive(false);
            GameObject lensCamera = new GameObject("LensVolume/Camera");
            // The tests expect the Bloom on this volume's camera (intensity 1.5) to be copied onto
            // the main camera by Play and removed again by Stop.
            lensCamera.transform.SetParent(AddNode("LensVolume", SceneNodeType.Volume_LensEffect).RealObject.transform);
            lensCamera.AddComponent<Camera>();
            lensCamera.AddComponent<Bloom>().bloomIntensity = 1.5f;

            Print("Before Play");
            ScenePlayer.Instance.Play();
            Print("Play");
            // SendMessage reaches only MonoBehaviour components, and Main added none to this
            // object, so only components attached during Play can answer Start and Update.
            playCamera.RealObject.SendMessage("Start");
            playCamera.RealObject.SendMessage("Update");
            Print("One frame");
            // The tests expect the state to become Paused, then Playing again, with each
            // playable's Pause and Resume called.
            ScenePlayer.Instance.Pause();
            Print("Pause");
            ScenePlayer.Instance.Resume();
            Print("Resume");
            // The tests expect the main camera to be back under World with a field of view of 60,
            // the binders off, and the state Unknown.
            ScenePlayer.Instance.Stop();
            Print("Stop");
        }

        /// <summary>
        /// Nodes are linked twice: in Root.Children, which DeleteNode and the player walk, and in
        /// the transform tree, which GetComponentsInChildren walks.
        /// </summary>
        private static SceneNodeDescriptor AddNode(string name, SceneNodeType type = SceneNodeType.Normal)
        {
            SceneNodeDescriptor node = new SceneNodeDescriptor { Scene = scene, Type = type, RealObject = new GameObject(name) };
            node.RealObject.transform.SetParent(scene.Root.RealObject.transform);
            scene.Root.Children.Add(node);
            return node;
        }

        private static void Print(string step)
        {
            // Looked up before any output is written. It is null when the camera has no Bloom,
            // which Print shows as "none".
            Bloom bloom = mainCamera.GetComponent<Bloom>();
            Console.WriteLine("[example] == " + step + " ==");
            Console.WriteLine("[example] default scene: " + ScenePlayer.Instance.GetScenePlayState(scene));
            Console.WriteLine("[example] main camera: under " + mainCamera.transform.parent.gameObject.name + ", field of view " + mainCamera.fieldOfView);
            // Walks transforms depth-first in attach order, so it includes Robot/Arm, which is not
            // a node. The stub also keeps the inactive Lamp, so before Play the list starts "Door
            // off, Robot/Arm off, Lamp off".
            Console.WriteLine("[example] binders: " + string.Join(", ", scene.Root.RealObject.GetComponentsInChildren<AgentScriptBinder>()
                .Select(binder => binder.gameObject.name + (binder.enabled ? " on" : " off"))));
            Console.WriteLine("[example] lens on main camera: " + (bloom == null ? "none" : "Bloom, intensity " + bloom.bloomIntensity));
        }
    }
}
