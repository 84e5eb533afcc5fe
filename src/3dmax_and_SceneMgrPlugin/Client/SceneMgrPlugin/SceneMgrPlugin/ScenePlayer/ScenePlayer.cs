/*
 * Drives playback of the scenes known to SceneManager. It keeps a PlayState per scene in a
 * dictionary keyed by SceneID, turns AgentScriptBinder components on or off across scene node
 * trees, and lets CameraController take over the main camera. The public Play, Pause, Resume and
 * Stop calls fan out to each scene and then to each IPlayable that PlayableTypeLoader has loaded.
 * While scenes play, the player listens to scene creation, load, unload and node-delete events, so
 * scenes that finish loading can join playback and unloaded scenes are stopped; Stop removes these
 * handlers. The isPlaying flag decides whether a finished load starts playback.
 * SceneStateChangedEvent reports each transition, with Unknown meaning stopped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ActionSystemShell;
using CustomTypeInterface;

namespace SceneMgr
{
    /// <summary>
    /// 播放器。
    /// </summary>
    public class ScenePlayer
    {
        /// <summary>
        /// 单例播放器实例
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// volatile supports the double-checked locking in Instance, so a thread that skips the
        /// lock still sees a fully built instance.
        /// </summary>
        private static volatile ScenePlayer instance = null;

        /// <summary>
        /// 当Scene状态已发生变化时。
        /// </summary>
        /// <remarks>
        /// 当<see cref="ScenePlayer"/>播放、暂停、停止时触发。
        /// </remarks>
        /// <param name="scene"></param>
        /// <param name="currentState"></param>
        public delegate void SceneStateChanged(Scene scene, PlayState currentState);
        /// <summary>
        /// Raised once per scene: Playing from Play and Resume, Paused from Pause, Unknown from
        /// Stop.
        /// </summary>
        public event SceneStateChanged SceneStateChangedEvent;

        //控制器
        internal CameraController cameraController;

        //场景对应的播放状态
        private Dictionary<string, PlayState> sceneStates = new Dictionary<string, PlayState>();
        //需要在播放完之后删除的
        private List<string> shouldBeDeletedAfterStop = new List<string>();

        //Default Scene在Unity场景中的对应物
        private GameObject unitySceneRoot;

        //运行的MainScene的id
        private string mainSceneId;

        //播放器状态
        private bool isPlaying;

        /// <summary>
        /// 初始化ScenePlayer，初始化CameraController。
        /// </summary>
        private ScenePlayer()
        {
            // One controller lives as long as the singleton and holds the saved main-camera
            // settings between Play and Stop.
            cameraController = new CameraController();
        }

        /// <summary>
        /// 返回单例的Scene播放器。
        /// </summary>
        public static ScenePlayer Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check handles
                // two threads that both passed the outer check.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new ScenePlayer();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 返回当前激活的Camera。
        /// </summary>
        public Camera CurrentActivedCamera
        {
            get { return cameraController.MainCamera; }
        }

        /// <summary>
        /// 返回当前激活的PlayCamera。
        /// </summary>
        public GameObject CurrentActivedPlayCamera
        {
            get
            {
                // Returns null when no scene has a recorded state, even if the controller still
                // holds a camera node.
                if (sceneStates.Count == 0 || cameraController.CurrentActivedPlayCamera == null)
                {
                    return null;
                }

                return cameraController.CurrentActivedPlayCamera.RealObject;
            }
        }

        public void Play()
        {
            // Scenes created after this point are recorded for deletion at Stop and start playing
            // when their load finishes.
            SceneManager.Instance.SceneCreatedEvent += SceneCreatedEvent;
            // Play(Scene) skips scenes that are still loading or already playing, so calling Play
            // again does not re-enable scripts in scenes that are running.
            foreach (Scene scene in SceneManager.Instance.Scenes)
            {
                Play(scene);
            }

            foreach (IPlayable playable in PlayableTypeLoader.Instance.LoadedPlayableObjects)
            {
                playable.Play();
            }
        }

        /// <summary>
        /// Turns the agent scripts of one node on or off, and of its subtree unless isRecursive is
        /// false. The call is refused with a warning unless the node's scene is recorded as
        /// Playing, so paused or stopped scenes are rejected.
        /// </summary>
        public void ActiveAcOnSceneNode(SceneNodeDescriptor node, bool isActived, bool force = false, bool isRecursive = true)
        {
            if (node == null)
            {
                return;
            }
            // This runs before the state check, so load-finished handlers are removed from the
            // scene nodes of every scene even when the call is then refused. StartPlaying below
            // re-adds them only for the nodes it visits.
            UnBindSceneNodeEvents();

            if (!sceneStates.ContainsKey(node.Scene.SceneID) || sceneStates[node.Scene.SceneID] != PlayState.Playing)
            {
                Debug.LogWarning("Can't do this cause current scene is not playing.");
                return;
            }

            if (isActived)
            {
                // force lets scripts start on an inactive node object.
                StartPlaying(node, force, isRecursive);
            }
            else
            {
                StopPlaying(node, isRecursive);
            }
        }

        private void Play(string sceneId)
        {
            Debug.Log("ScenePlayer.Play(sceneId:" + sceneId + ")");

            Scene scene = null;
            // An unknown id logs a warning in TryGetSceneByGuid and plays nothing.
            if (TryGetSceneByGuid(sceneId, ref scene))
            {
                Play(scene);
            }
        }

        private void Play(Scene scene)
        {
            if (scene == null)
            {
                Debug.LogError("The 3dp scene that you want to play is NULL.");
                return;
            }

            // A scene that is still loading is skipped here. It starts later only if its
            // LoadSceneFinishedEvent is already hooked, as SceneCreatedEvent does for scenes
            // created after Play.
            if (scene.Root.IsLoading)
            {
                Debug.LogWarning("3dp scene has not been totally loaded!");
                return;
            }

            // Returns for scenes already Playing. Paused scenes pass this check and are played
            // again, which re-runs StartPlaying on them.
            if (sceneStates.ContainsKey(scene.SceneID) && sceneStates[scene.SceneID] == PlayState.Playing) { return; }

            Debug.Log("ScenePlayer.Play(scene):SceneId:" + scene.SceneID);
            // One flag for the whole player, not per scene; LoadSceneFinishedEvent reads it.
            isPlaying = true;

            // These hooks let a reload restart the scene and an unload stop it.
            scene.LoadSceneFinishedEvent += LoadSceneFinishedEvent;
            scene.UnloadSceneFinishedEvent += UnloadSceneEvent;

            // ActivePlayCamera returns true only when a direct child of the scene root is a
            // PlayCamera. That scene becomes mainSceneId and its root is watched for the camera
            // node's deletion. With several such scenes, the last one played holds the camera.
            if (cameraController.ActivePlayCamera(scene))
            {
                scene.Root.SceneNodeBeginDeleteEvent += SceneNodeBeginDeleteEvent;
                mainSceneId = scene.SceneID;
            }

            //设定播放器状态为“Playing”
            if (sceneStates.ContainsKey(scene.SceneID))
            {
                sceneStates[scene.SceneID] = PlayState.Playing;
            }
            else
            {
                sceneStates.Add(scene.SceneID, PlayState.Playing);
            }

            //设定脚本实体的状态
            StartPlaying(scene.Root);

            // Raised after the state is stored, so handlers that call GetScenePlayState already
            // see Playing.
            if (SceneStateChangedEvent != null)
            {
                SceneStateChangedEvent.Invoke(scene, PlayState.Playing);
            }
        }

        public void Stop()
        {
            // Unhooked first, so scenes created during teardown are not added to the deletion
            // list.
            SceneManager.Instance.SceneCreatedEvent -= SceneCreatedEvent;
            // The main camera is restored to its saved settings and parent before any scene
            // scripts stop.
            cameraController.DeactivePlayCamera();
            if (sceneStates.Count != 0)
            {
                // The keys are copied because Stop(Scene) removes entries while the loop runs;
                // enumerating Keys directly would throw InvalidOperationException.
                foreach (string sceneId in sceneStates.Keys.ToArray())
                {
                    Stop(sceneId);
                }
            }

            foreach (IPlayable playable in PlayableTypeLoader.Instance.LoadedPlayableObjects)
            {
                playable.Stop();
            }
        }

        private void Stop(string sceneId)
        {
            if (!sceneStates.ContainsKey(sceneId)) { return; }

            Debug.Log("ScenePlayer.Stop(sceneId:" + sceneId + ")");

            Scene scene = null;
            // If the scene can no longer be found, scene stays null and Stop(Scene) returns
            // without removing the id from sceneStates.
            TryGetSceneByGuid(sceneId, ref scene);

            Stop(scene);
        }

        private void Stop(Scene scene)
        {
            if (scene == null) { return; }

            if (!sceneStates.ContainsKey(scene.SceneID)) { return; }

            Debug.Log("ScenePlayer.Stop(scene) : SceneId:" + scene.SceneID);

            // Cleared as soon as any scene stops, including a single-scene stop reached through
            // UnloadSceneEvent. From then on, no finished load starts playback.
            isPlaying = false;

            // These remove the three handlers that Play attached.
            scene.UnloadSceneFinishedEvent -= UnloadSceneEvent;
            scene.LoadSceneFinishedEvent -= LoadSceneFinishedEvent;
            scene.Root.SceneNodeBeginDeleteEvent -= SceneNodeBeginDeleteEvent;
            // Turns off scripts across the whole tree and unhooks the load-finished handlers of
            // its scene nodes.
            StopPlaying(scene.Root);
            sceneStates.Remove(scene.SceneID);

            // Only scenes recorded by SceneCreatedEvent during play are deleted through
            // SceneManager when they stop.
            if (shouldBeDeletedAfterStop.Contains(scene.SceneID))
            {
                SceneManager.Instance.DeleteScene(scene);
            }

            // After the last scene stops, the deletion list is emptied so the next session starts
            // without stale ids.
            if (sceneStates.Count == 0)
            {
                sceneStates.Clear();
                shouldBeDeletedAfterStop.Clear();
            }

            if (SceneStateChangedEvent != null)
            {
                // Unknown here means the scene is stopped.
                SceneStateChangedEvent.Invoke(scene, PlayState.Unknown);
            }
        }

        /// <summary>
        /// Pausing changes only the recorded states, the event and the IPlayable calls. Agent
        /// scripts stay active.
        /// </summary>
        public void Pause()
        {
            // The keys are copied because Pause(Scene) writes to sceneStates while the loop runs.
            foreach (string sceneId in sceneStates.Keys.ToArray())
            {
                Pause(sceneId);
            }

            foreach (IPlayable playable in PlayableTypeLoader.Instance.LoadedPlayableObjects)
            {
                playable.Pause();
            }
        }

        private void Pause(string sceneId)
        {
            if (!sceneStates.ContainsKey(sceneId))
            {
                Debug.LogWarning("Scene whose id is " + sceneId + " is not played");
            }

            Scene scene = null;

            // Pause(Scene) returns for a scene with no recorded state, so an id that was never
            // played ends with the warning above and no change.
            if (TryGetSceneByGuid(sceneId, ref scene))
            {
                Pause(scene);
            }
        }

        private void Pause(Scene scene)
        {
            if (scene == null) { return; }

            // Only scenes that already have a state can be paused. Paused scenes return at the
            // next check, so the event fires once per transition.
            if (!sceneStates.ContainsKey(scene.SceneID))
                return;

            //已经在暂停的scene不需要暂停了。
            if (sceneStates.ContainsKey(scene.SceneID) && sceneStates[scene.SceneID] == PlayState.Paused)
                return;

            if (sceneStates.ContainsKey(scene.SceneID))
            {
                sceneStates[scene.SceneID] = PlayState.Paused;
            }
            else
            {
                sceneStates.Add(scene.SceneID, PlayState.Paused);
            }

            SceneStateChangedEvent?.Invoke(scene, PlayState.Paused);
        }

        /// <summary>
        /// Mirrors Pause: it changes recorded states back to Playing and resumes the playables,
        /// without touching scripts.
        /// </summary>
        public void Resume()
        {
            foreach (string sceneId in sceneStates.Keys.ToArray())
            {
                Resume(sceneId);
            }

            foreach (IPlayable playable in PlayableTypeLoader.Instance.LoadedPlayableObjects)
            {
                playable.Resume();
            }
        }

        private void Resume(string sceneId)
        {
            // Ids without a recorded state are not resumed, so Resume cannot start a scene that
            // was never played.
            if (!sceneStates.ContainsKey(sceneId))
            {
                Debug.LogWarning("Scene whose id is:" + sceneId + " is not played.");
                return;
            }

            Scene scene = null;

            if (TryGetSceneByGuid(sceneId, ref scene))
            {
                Resume(scene);
            }
        }

        private void Resume(Scene scene)
        {
            if (scene == null)
            {
                Debug.LogError("The 3dp scene that you want to resume is NULL.");
                return;
            }

            // Any state other than Playing becomes Playing. This includes Unknown, which the
            // camera-node deletion handler writes, and in that case StartPlaying is not re-run.
            if (sceneStates.ContainsKey(scene.SceneID) && sceneStates[scene.SceneID] == PlayState.Playing)
            {
                return;
            }

            if (sceneStates.ContainsKey(scene.SceneID))
            {
                sceneStates[scene.SceneID] = PlayState.Playing;
            }
            else
            {
                sceneStates.Add(scene.SceneID, PlayState.Playing);
            }

            SceneStateChangedEvent?.Invoke(scene, PlayState.Playing);
        }

        /// <summary>
        /// Returns Unknown for any id with no entry, whether it was never played or has been
        /// stopped.
        /// </summary>
        public PlayState GetScenePlayState(string guid)
        {
            if (!sceneStates.ContainsKey(guid))
            {
                return PlayState.Unknown;
            }

            return sceneStates[guid];
        }

        public PlayState GetScenePlayState(Scene scene)
        {
            if (scene == null) { return PlayState.Unknown; }

            if (!sceneStates.ContainsKey(scene.SceneID)) { return PlayState.Unknown; }

            return sceneStates[scene.SceneID];
        }


        /// <summary>
        /// 通过ID获得Scene对象。
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="scene"></param>
        /// <returns></returns>
        private bool TryGetSceneByGuid(string sceneId, ref Scene scene)
        {
            // Lookup goes through SceneManager.GetScene. The ref argument is overwritten even when
            // the result is null, and then false is returned after a warning.
            scene = SceneManager.Instance.GetScene(sceneId);
            if (scene == null)
            {
                Debug.LogWarning("Can't find 3dp scene by guid:" + sceneId);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Walks the tree breadth-first. The whole walk is skipped when the starting node's object
        /// is inactive and not forced. Children are queued whatever their own active state; the
        /// per-node check is in EnableAgentScriptBinder. Scene-descriptor nodes get a load-finished
        /// handler, so content that loads later also starts.
        /// </summary>
        private void StartPlaying(SceneNodeDescriptor sceneDescriptor, bool force = false, bool isRecursive = true)
        {
            if (sceneDescriptor == null || sceneDescriptor.RealObject == null)
            {
                return;
            }

            if (!sceneDescriptor.RealObject.activeSelf && !force)
            {
                return;
            }

            Queue<SceneNodeDescriptor> nodes = new Queue<SceneNodeDescriptor>();
            nodes.Enqueue(sceneDescriptor);

            while (nodes.Count > 0)
            {
                SceneNodeDescriptor node = nodes.Dequeue();
                // With isRecursive false, only the starting node is processed.
                if (isRecursive && node.Children.Count > 0)
                {
                    node.Children.ForEach(descriptor => nodes.Enqueue(descriptor));
                }

                EnableAgentScriptBinder(true, node, force);

                if (node.IsScene)
                {
                    (node as SceneDescriptor).SceneNodeLoadFinishedEvent += SceneNodeLoadFinishedEvent;
                }
            }
        }

        /// <summary>
        /// Unlike StartPlaying, this has no active check, so inactive objects also have their
        /// scripts deactivated.
        /// </summary>
        private void StopPlaying(SceneNodeDescriptor sceneDescriptor, bool isRecursive = true)
        {
            if (sceneDescriptor == null || sceneDescriptor.RealObject == null)
            {
                return;
            }

            Queue<SceneNodeDescriptor> nodes = new Queue<SceneNodeDescriptor>();
            nodes.Enqueue(sceneDescriptor);
            while (nodes.Count > 0)
            {
                SceneNodeDescriptor node = nodes.Dequeue();
                if (isRecursive && node.Children.Count > 0)
                {
                    node.Children.ForEach(descriptor => nodes.Enqueue(descriptor));
                }

                EnableAgentScriptBinder(false, node);

                if (node.IsScene)
                {
                    (node as SceneDescriptor).SceneNodeLoadFinishedEvent -= SceneNodeLoadFinishedEvent;
                }
            }
        }

        private void EnableAgentScriptBinder(bool isEnable, SceneNodeDescriptor node, bool force = false)
        {
            Debug.Log("Starting to Active/DisActive agent script");

            GameObject realObject = node.RealObject;

            if (realObject == null)
            {
                Debug.LogWarning("Scene node :" + node.Guid + " has no real gameobject");
                return;
            }

            AgentScriptBinder[] binders = null;

            // Nodes with a HierarchyRoot collect binders from the object and its active
            // descendants (GetComponentsInChildren without includeInactive). Other nodes use only
            // their own binder.
            if (node.HierarchyRoot != null)
            {
                binders = realObject.GetComponentsInChildren<AgentScriptBinder>();
            }
            else
            {
                AgentScriptBinder binder = realObject.GetComponent<AgentScriptBinder>();
                if (binder != null)
                {
                    binders = new AgentScriptBinder[] { binder };
                }
            }

            if (binders != null)
            {
                foreach (AgentScriptBinder binder in binders)
                {
                    if (isEnable)
                    {
                        // This tests the node's own object, not the binder's. When that object is
                        // inactive and force is false, the method returns on the first binder and
                        // activates none of them.
                        if (!realObject.activeSelf && !force)
                        {
                            Debug.Log("Ignore gameobject:" + realObject.name + " cause it's not active and not force to active.");
                            return;
                        }
                        Debug.Log("binder.ActiveScript();");
                        binder.ActiveScript();
                    }
                    else
                    {
                        Debug.Log("binder.UnActiveScript();");
                        binder.UnActiveScript();
                    }
                }
            }

            else
            {
                // Reached only on the single-object path when no binder exists. The hierarchy path
                // yields an array, possibly empty, and skips this log.
                Debug.Log("There is no action script on this node : " + node.RealObject.name);
            }
        }

        /// <summary>
        /// Acts only when the node being deleted is the active play camera. The camera is released
        /// and the main scene is marked Unknown but kept in sceneStates, so Stop still processes
        /// it. The first other scene in SceneManager order then gets a chance to supply a play
        /// camera.
        /// </summary>
        internal void SceneNodeBeginDeleteEvent(SceneNodeDescriptor sceneNode)
        {
            if (cameraController.CurrentActivedPlayCamera != null && cameraController.CurrentActivedPlayCamera.Guid.Equals(sceneNode.Guid))
            {
                cameraController.DeactivePlayCamera();
                if (sceneStates.ContainsKey(mainSceneId))
                {
                    sceneStates[mainSceneId] = PlayState.Unknown;
                }

                foreach (Scene scene in SceneManager.Instance.Scenes)
                {
                    if (!scene.SceneID.Equals(mainSceneId))
                    {
                        cameraController.ActivePlayCamera(scene);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A scene created during play is marked for deletion at Stop and hooked so that Play runs
        /// when its root finishes loading.
        /// </summary>
        private void SceneCreatedEvent(string guid)
        {
            Scene scene = SceneManager.Instance.GetScene(guid);
            shouldBeDeletedAfterStop.Add(guid);
            scene.LoadSceneFinishedEvent += LoadSceneFinishedEvent;
        }

        private void LoadSceneFinishedEvent(Scene scene, bool isSuccess)
        {
            // Loads that finish after any Stop, or that failed, do not start playback.
            if (isPlaying && isSuccess)
            {
                Play(scene);
            }
        }

        /// <summary>
        /// A nested scene node finished loading, so the scripts in its subtree start, subject to
        /// the active check.
        /// </summary>
        private void SceneNodeLoadFinishedEvent(SceneNodeDescriptor sceneNode, bool isSuccess)
        {
            if (!isSuccess)
            {
                return;
            }
            StartPlaying(sceneNode);
        }

        private void UnloadSceneEvent(Scene scene, bool isSuccessed)
        {
            // Scene.Unload destroys and clears the root's children before raising this, so Stop
            // then walks a root that has no children left.
            if (sceneStates.ContainsKey(scene.SceneID))
            {
                Stop(scene);
            }
        }

        /// <summary>
        /// Walks every scene's full tree, whether or not it is playing, and detaches the
        /// load-finished handler from each scene-descriptor node.
        /// </summary>
        private void UnBindSceneNodeEvents()
        {
            foreach (Scene scene in SceneManager.Instance.Scenes)
            {
                Queue<SceneNodeDescriptor> nodes = new Queue<SceneNodeDescriptor>();
                nodes.Enqueue(scene.Root);

                while (nodes.Count > 0)
                {
                    SceneNodeDescriptor node = nodes.Dequeue();
                    if (node.Children.Count > 0)
                    {
                        node.Children.ForEach(descriptor => nodes.Enqueue(descriptor));
                    }
                    if (node.IsScene)
                    {
                        (node as SceneDescriptor).SceneNodeLoadFinishedEvent -= SceneNodeLoadFinishedEvent;
                    }
                }
            }
        }
    }
}
