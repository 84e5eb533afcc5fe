/*
 * xUnit tests that drive the ScenePlayer singleton on the stub engine. One HostFixture per class
 * builds the World object and the tagged main camera and initializes the plugin. Each test adds
 * nodes to the shared default scene, plays it, and checks play states, camera placement, binder
 * switches and calls on the two IPlayable types. ScenePlayer, SceneManager and HostFixture.Calls
 * outlive a single test. For that reason each test constructor clears Calls and subscribes to
 * state changes, and Dispose stops playback, deletes every other scene and unloads the default
 * one. Log captures console output so printed warnings can be checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActionSystemShell;
using CustomTypeInterface;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace SceneMgr.Tests
{
    /// <summary>
    /// 宿主的部分：标记为 "MainCamera" 的主相机，模块宿主创建并初始化插件。
    /// </summary>
    public class HostFixture
    {
        /// <summary>
        /// Static so that playables the plugin creates on its own can record into it. It is cleared
        /// in every test constructor because the fixture lives for the whole class.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        public HostFixture()
        {
            World = new GameObject("World");
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            cameraObject.transform.SetParent(World.transform);
            MainCamera = cameraObject.AddComponent<Camera>();
            // Runs once per test class, after a tagged main camera exists.
            new ScenePlayerPlugin().Initialize(null);
        }

        public GameObject World { get; }

        public Camera MainCamera { get; }
    }

    /// <summary>
    /// 另一模块的可播放类型，只能经单例属性取得。
    /// </summary>
    public class SingletonPlayable : IPlayable
    {
        /// <summary>
        /// The private constructor leaves Instance as the only way in. PluginLoads expects exactly
        /// one Singleton.Play, so whatever loads this type must use Instance.
        /// </summary>
        private SingletonPlayable()
        {
        }

        public static SingletonPlayable Instance { get; } = new SingletonPlayable();

        public void Play() => HostFixture.Calls.Add("Singleton.Play");

        public void Stop() => HostFixture.Calls.Add("Singleton.Stop");

        public void Pause() => HostFixture.Calls.Add("Singleton.Pause");

        public void Resume() => HostFixture.Calls.Add("Singleton.Resume");
    }

    /// <summary>
    /// 另一模块的可播放类型，由无参构造函数创建。
    /// </summary>
    public class PlainPlayable : IPlayable
    {
        public void Play() => HostFixture.Calls.Add("Plain.Play");

        public void Stop() => HostFixture.Calls.Add("Plain.Stop");

        public void Pause() => HostFixture.Calls.Add("Plain.Pause");

        public void Resume() => HostFixture.Calls.Add("Plain.Resume");
    }

    public class ScenePlayerTests : IClassFixture<HostFixture>, IDisposable
    {
        private readonly HostFixture host;
        /// <summary>
        /// The same object in every test, because SceneManager is a singleton. Dispose unloads it
        /// after each test.
        /// </summary>
        private readonly Scene scene = SceneManager.Instance.DefaultScene;
        private readonly List<string> stateChanges = new List<string>();

        public ScenePlayerTests(HostFixture host)
        {
            this.host = host;
            // xUnit builds a new test object for each test, but Calls survives between tests.
            HostFixture.Calls.Clear();
            ScenePlayer.Instance.SceneStateChangedEvent += RecordState;
        }

        public void Dispose()
        {
            // Stopping comes first, so the player is idle before the handler is removed and before
            // scenes are deleted and unloaded.
            ScenePlayer.Instance.Stop();
            ScenePlayer.Instance.SceneStateChangedEvent -= RecordState;
            // ToArray copies the matches, because DeleteScene changes Scenes while the loop runs,
            // and enumerating a list while it changes throws.
            foreach (Scene other in SceneManager.Instance.Scenes.Where(other => other != scene).ToArray())
            {
                SceneManager.Instance.DeleteScene(other);
            }
            scene.Unload();
        }

        /// <summary>
        /// Records one entry per change in the form "&lt;sceneId&gt;:Playing".
        /// </summary>
        private void RecordState(Scene changed, PlayState state) => stateChanges.Add(changed.SceneID + ":" + state);

        /// <summary>
        /// Passing node lets a caller build a SceneDescriptor as a sub-scene. The node takes its
        /// parent's Scene and is linked in both Children and the transform tree.
        /// </summary>
        private static SceneNodeDescriptor AddNode(SceneNodeDescriptor parent, SceneNodeType type = SceneNodeType.Normal, bool withBinder = false, SceneNodeDescriptor node = null)
        {
            node = node ?? new SceneNodeDescriptor();
            node.Scene = parent.Scene;
            node.Type = type;
            // The object is named after the type, so a plain node's object is called "Normal".
            node.RealObject = new GameObject(type.ToString());
            node.RealObject.transform.SetParent(parent.RealObject.transform);
            if (withBinder)
            {
                node.RealObject.AddComponent<AgentScriptBinder>();
            }
            parent.Children.Add(node);
            return node;
        }

        private static SceneNodeDescriptor AddPlayCamera(SceneNodeDescriptor parent, float fieldOfView = 60)
        {
            SceneNodeDescriptor node = AddNode(parent, SceneNodeType.PlayCamera);
            node.RealObject.AddComponent<Camera>().fieldOfView = fieldOfView;
            return node;
        }

        /// <summary>
        /// Throws if the node has no binder, so it is used only on nodes added with withBinder.
        /// </summary>
        private static bool Active(SceneNodeDescriptor node) => node.RealObject.GetComponent<AgentScriptBinder>().enabled;

        /// <summary>
        /// Console.Out is restored in finally even if action throws. The stub Debug writes to
        /// Console, so its warnings end up in the returned text.
        /// </summary>
        private static string Log(Action action)
        {
            StringWriter writer = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return writer.ToString();
        }

        [Fact]
        public void PluginLoadsEachPlayableTypeOnceThroughItsSingletonOrConstructor()
        {
            // Sorted because the order in which playables are called is not fixed. Exactly one
            // entry per type shows that each type is loaded once.
            ScenePlayer.Instance.Play();

            Assert.Equal(new[] { "Plain.Play", "Singleton.Play" }, HostFixture.Calls.OrderBy(call => call));
        }

        [Fact]
        public void PlayActivatesBindersOfActiveNodesThroughAllChildren()
        {
            // Builds a two-level node chain with binders, an inactive node, and a model root whose
            // binder sits on "Part", a plain child object that is not a node.
            SceneNodeDescriptor parent = AddNode(scene.Root, withBinder: true);
            SceneNodeDescriptor child = AddNode(parent, withBinder: true);
            SceneNodeDescriptor hidden = AddNode(scene.Root, withBinder: true);
            hidden.RealObject.SetActive(false);
            SceneNodeDescriptor model = AddNode(scene.Root);
            model.HierarchyRoot = model.RealObject;
            AgentScriptBinder part = new GameObject("Part").AddComponent<AgentScriptBinder>();
            part.transform.SetParent(model.RealObject.transform);

            ScenePlayer.Instance.Play();

            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(scene));
            Assert.Equal(new[] { scene.SceneID + ":Playing" }, stateChanges);
            // Binders are expected to be switched on through node children and through objects
            // below a HierarchyRoot.
            Assert.True(Active(parent) && Active(child) && part.enabled);
            // Only the node whose object is inactive keeps its binder off.
            Assert.False(Active(hidden));
        }

        [Fact]
        public void SceneStillLoadingIsNotPlayed()
        {
            // The root is still loading when Play is called. The player is expected to print the
            // warning, and the EndLoad that follows is closed by Stop.
            scene.Root.BeginLoad();
            string log = Log(ScenePlayer.Instance.Play);
            scene.Root.EndLoad(true);
            ScenePlayer.Instance.Stop();

            Assert.Contains("3dp scene has not been totally loaded!", log);
            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(scene));
            // The playables are still played and stopped even though the scene itself was refused.
            Assert.Equal(new[] { "Plain.Play", "Plain.Stop" }, HostFixture.Calls.Where(call => call.StartsWith("Plain.")));
        }

        [Fact]
        public void PlayMovesMainCameraUnderPlayCameraAndFollowsItEachFrame()
        {
            SceneNodeDescriptor cameraNode = AddPlayCamera(scene.Root, 30);

            ScenePlayer.Instance.Play();
            // Start and then Update stand in for the engine's first frame on the play camera
            // object.
            cameraNode.RealObject.SendMessage("Start");
            cameraNode.RealObject.SendMessage("Update");

            // Expected after one frame: the main camera is active and sits under the play camera,
            // the play camera's own Camera is disabled, and the field of view of 30 has been
            // copied over.
            Assert.Same(host.MainCamera, ScenePlayer.Instance.CurrentActivedCamera);
            Assert.Same(cameraNode.RealObject, ScenePlayer.Instance.CurrentActivedPlayCamera);
            Assert.Same(cameraNode.RealObject.transform, host.MainCamera.transform.parent);
            Assert.False(cameraNode.RealObject.GetComponent<Camera>().enabled);
            Assert.Equal(30, host.MainCamera.fieldOfView);
            // With the main camera moved away, the first child of World is a disabled "TempCamera"
            // holding the main camera's original field of view of 60.
            Camera tempCamera = host.World.transform.GetChild(0).GetComponent<Camera>();
            Assert.Equal("TempCamera", tempCamera.gameObject.name);
            Assert.False(tempCamera.enabled);
            Assert.Equal(60, tempCamera.fieldOfView);
        }

        [Fact]
        public void WithoutMainCameraScenePlaysWithoutPlayCamera()
        {
            AddPlayCamera(scene.Root);
            // Untagging leaves Camera.main with nothing to find. The scene should still play, but
            // with no play camera, and the main camera should stay under World.
            host.MainCamera.gameObject.tag = "Untagged";
            string log;
            try
            {
                log = Log(ScenePlayer.Instance.Play);
            }
            finally
            {
                // The tag is restored in finally because the fixture, and so this camera, is
                // shared with later tests.
                host.MainCamera.gameObject.tag = "MainCamera";
            }

            Assert.Contains("Cann't find main camera!", log);
            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(scene));
            Assert.Null(ScenePlayer.Instance.CurrentActivedPlayCamera);
            Assert.Same(host.World.transform, host.MainCamera.transform.parent);
        }

        [Fact]
        public void LensEffectsAreCopiedOntoMainCameraAndRemovedOnStop()
        {
            // A lens-effect volume whose child camera carries Bloom at intensity 2 and a
            // screen-space reflection component. Both are expected to be copied onto the main
            // camera.
            SceneNodeDescriptor volume = AddNode(scene.Root, SceneNodeType.Volume_LensEffect);
            GameObject lensCamera = new GameObject("LensCamera");
            lensCamera.transform.SetParent(volume.RealObject.transform);
            lensCamera.AddComponent<Camera>();
            lensCamera.AddComponent<Bloom>().bloomIntensity = 2;
            lensCamera.AddComponent<ScreenSpaceReflectionComponent>();

            ScenePlayer.Instance.Play();

            Assert.Equal(2, host.MainCamera.GetComponent<Bloom>().bloomIntensity);
            Assert.NotNull(host.MainCamera.GetComponent<ScreenSpaceReflectionComponent>());

            ScenePlayer.Instance.Stop();

            // These checks can follow Stop directly because the stub Destroy removes components at
            // once.
            Assert.Null(host.MainCamera.GetComponent<Bloom>());
            Assert.Null(host.MainCamera.GetComponent<ScreenSpaceReflectionComponent>());
        }

        [Fact]
        public void PauseAndResumeAreReportedAndReachPlayables()
        {
            // The state is checked at each step. Exactly three changes are expected: Playing,
            // Paused, Playing.
            ScenePlayer.Instance.Play();
            ScenePlayer.Instance.Pause();
            Assert.Equal(PlayState.Paused, ScenePlayer.Instance.GetScenePlayState(scene));
            ScenePlayer.Instance.Resume();

            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(scene));
            // Play calls are filtered out and the rest are sorted, so each playable must receive
            // exactly one Pause and one Resume.
            Assert.Equal(new[] { "Playing", "Paused", "Playing" }.Select(state => scene.SceneID + ":" + state), stateChanges);
            Assert.Equal(new[] { "Plain.Pause", "Plain.Resume", "Singleton.Pause", "Singleton.Resume" },
                HostFixture.Calls.Where(call => !call.EndsWith(".Play")).OrderBy(call => call));
        }

        [Fact]
        public void StopRestoresCameraAndBindersAndPlayCanStartAgain()
        {
            SceneNodeDescriptor cameraNode = AddPlayCamera(scene.Root, 30);
            SceneNodeDescriptor node = AddNode(scene.Root, withBinder: true);

            // Two rounds show that Stop leaves a state from which Play works again.
            for (int round = 0; round < 2; round++)
            {
                ScenePlayer.Instance.Play();
                cameraNode.RealObject.SendMessage("Start");
                cameraNode.RealObject.SendMessage("Update");
                ScenePlayer.Instance.Stop();

                Assert.Same(host.World.transform, host.MainCamera.transform.parent);
                // A child count of 1 means the TempCamera is gone and only the main camera is left
                // under World.
                Assert.Equal(1, host.World.transform.childCount);
                Assert.Equal(60, host.MainCamera.fieldOfView);
                Assert.False(Active(node));
                Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(scene));
                Assert.Equal(scene.SceneID + ":Unknown", stateChanges.Last());
            }
            Assert.Equal(2, HostFixture.Calls.Count(call => call == "Plain.Stop"));
        }

        [Fact]
        public void PlayStateQueriesAnswerUnknownForNullUnknownAndStoppedScenes()
        {
            // Lookups by ID and by object agree. A null scene and an unknown ID both give Unknown,
            // and so does a known scene after Stop.
            ScenePlayer.Instance.Play();

            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(scene.SceneID));
            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(scene));
            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState((Scene)null));
            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState("no-such-scene"));

            ScenePlayer.Instance.Stop();

            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(scene.SceneID));
        }

        [Fact]
        public void AgentComponentSwitchesScriptsOfOneNode()
        {
            SceneNodeDescriptor node = AddNode(scene.Root, withBinder: true);
            SceneNodeDescriptor child = AddNode(node, withBinder: true);
            // Calls on this object are addressed by a node's Guid.
            AgentComponent_ScenePlayer agent = new AgentComponent_ScenePlayer();
            ScenePlayer.Instance.Play();

            // With (guid, false), the binders of both the node and its child are expected to go
            // off.
            agent.ActiveAcOnSceneNode(node.Guid, false);
            Assert.False(Active(node) || Active(child));

            node.RealObject.SetActive(false);
            // With the node's object inactive, (guid, true, false, false) is expected to leave its
            // binder off.
            agent.ActiveAcOnSceneNode(node.Guid, true, false, false);
            Assert.False(Active(node));

            // (guid, true, true, false) is expected to turn on the node's binder but not its
            // child's.
            agent.ActiveAcOnSceneNode(node.Guid, true, true, false);
            Assert.True(Active(node));
            Assert.False(Active(child));
        }

        [Fact]
        public void AgentComponentRefusesNodesOfStoppedScenesAndUnknownGuids()
        {
            SceneNodeDescriptor node = AddNode(scene.Root, withBinder: true);
            AgentComponent_ScenePlayer agent = new AgentComponent_ScenePlayer();

            // Before Play the call is refused with a message, and the binder stays off.
            string log = Log(() => agent.ActiveAcOnSceneNode(node.Guid, true));
            Assert.Contains("Can't do this cause current scene is not playing.", log);
            Assert.False(Active(node));

            ScenePlayer.Instance.Play();
            log = Log(() =>
            {
                // During Play, an empty guid and an unknown guid must change nothing. Only the
                // unknown guid is checked for a message.
                agent.ActiveAcOnSceneNode("", false);
                agent.ActiveAcOnSceneNode("no-such-node", false);
            });
            Assert.Contains("Cann't find SceneNodeDescript by guid : no-such-node", log);
            Assert.True(Active(node));
        }

        [Fact]
        public void SceneCreatedDuringPlayIsPlayedAfterLoadAndDeletedOnStop()
        {
            // Scenes created after Play wait for their load result. The one loaded successfully
            // should be Playing with its binder on, and the failed one should stay Unknown.
            ScenePlayer.Instance.Play();
            Scene created = SceneManager.Instance.CreateScene();
            SceneNodeDescriptor node = AddNode(created.Root, withBinder: true);
            Scene failed = SceneManager.Instance.CreateScene();

            created.Root.BeginLoad();
            created.Root.EndLoad(true);
            failed.Root.BeginLoad();
            failed.Root.EndLoad(false);

            Assert.Equal(PlayState.Playing, ScenePlayer.Instance.GetScenePlayState(created));
            Assert.True(Active(node));
            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(failed));

            ScenePlayer.Instance.Stop();

            // Stop is expected to delete the scene created during play from SceneManager.
            Assert.Null(SceneManager.Instance.GetScene(created.SceneID));
        }

        [Fact]
        public void SubSceneLoadedDuringPlayGetsItsScriptsActivated()
        {
            // Passing a SceneDescriptor as the node makes it a sub-scene. It is marked loading
            // after Play, and a node with a binder is added while it loads.
            SceneDescriptor subScene = (SceneDescriptor)AddNode(scene.Root, node: new SceneDescriptor());
            ScenePlayer.Instance.Play();
            subScene.BeginLoad();
            SceneNodeDescriptor loaded = AddNode(subScene, withBinder: true);

            // A failed load should leave the new binder off.
            subScene.EndLoad(false);
            Assert.False(Active(loaded));

            // A later successful EndLoad on the same sub-scene is expected to switch the binder
            // on.
            subScene.EndLoad(true);
            Assert.True(Active(loaded));
        }

        [Fact]
        public void DeletingActivePlayCameraFallsBackToAnotherScene()
        {
            // Both scenes have a play camera. After Play, the one in the scene created later is
            // expected to be active.
            SceneNodeDescriptor defaultCamera = AddPlayCamera(scene.Root);
            Scene other = SceneManager.Instance.CreateScene();
            SceneNodeDescriptor otherCamera = AddPlayCamera(other.Root);
            ScenePlayer.Instance.Play();
            // Deleting an unrelated node must not change the active play camera.
            other.Root.DeleteNode(AddNode(other.Root));
            Assert.Same(otherCamera.RealObject, ScenePlayer.Instance.CurrentActivedPlayCamera);

            // Deleting the active play camera is expected to drop its scene to Unknown and move
            // the main camera under the default scene's play camera.
            other.Root.DeleteNode(otherCamera);

            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(other));
            Assert.Same(defaultCamera.RealObject, ScenePlayer.Instance.CurrentActivedPlayCamera);
            Assert.Same(defaultCamera.RealObject.transform, host.MainCamera.transform.parent);
        }

        [Fact]
        public void UnloadingPlayingSceneStopsIt()
        {
            // Unload on a playing scene should report Unknown as the last recorded change.
            AddNode(scene.Root, withBinder: true);
            ScenePlayer.Instance.Play();

            scene.Unload();

            Assert.Equal(PlayState.Unknown, ScenePlayer.Instance.GetScenePlayState(scene));
            Assert.Equal(scene.SceneID + ":Unknown", stateChanges.Last());
        }

        [Fact]
        public void ObsoleteFacadeFollowsDefaultScene()
        {
            // global:: is needed because inside SceneMgr.Tests the name Scene resolves to the type
            // SceneMgr.Scene, not the namespace Scene.
            global::Scene.ScenePlayer facade = global::Scene.ScenePlayer.Instance;
            List<global::Scene.PlayState> reported = new List<global::Scene.PlayState>();
            // The handler is removed in finally because the facade is a singleton shared with
            // later tests.
            facade.OnPlayStateChanged += reported.Add;
            try
            {
                facade.Play();
                Assert.Same(host.MainCamera, facade.CurrentActivedCamera);
                facade.Pause();
                Assert.Equal(global::Scene.PlayState.Paused, facade.CurrentState);
                facade.Resume();
                facade.Stop();
            }
            finally
            {
                facade.OnPlayStateChanged -= reported.Add;
            }

            Assert.Equal(new[] { global::Scene.PlayState.Playing, global::Scene.PlayState.Paused, global::Scene.PlayState.Playing, global::Scene.PlayState.Unknown }, reported);
        }
    }
}
