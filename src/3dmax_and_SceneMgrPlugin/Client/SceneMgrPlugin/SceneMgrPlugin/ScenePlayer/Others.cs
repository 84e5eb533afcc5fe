/*
 * Wraps the SceneMgr.ScenePlayer singleton in an older Scene.ScenePlayer API whose Play, Pause,
 * Resume and Stop calls and camera property forward straight to the newer singleton. The wrapper
 * keeps only a mirrored CurrentState, and it updates that state from the newer player's
 * state-change event, for the SceneManager's default scene only. It converts between the two
 * PlayState enums by numeric cast, so both enums must keep the same member values.
 */
using SceneMgr;
using System;

namespace Scene
{
    [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer")]
    public class ScenePlayer
    {
        /// <summary>
        /// 当前Player状态发生变化时。
        /// </summary>
        /// <param name="currentState"></param>
        public delegate void ScenePlayerStateChanged(PlayState currentState);
        /// <summary>
        /// Raised only for state changes of the SceneManager's default scene, with the already
        /// converted state.
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.SceneStateChangedEvent")]
        public event ScenePlayerStateChanged OnPlayStateChanged;

        /// <summary>
        /// 单例唯一实例对象
        /// </summary>
        private static readonly object locker = new object();
        private static ScenePlayer instance;

        /// <summary>
        /// 当前状态枚举
        /// </summary>
        private PlayState currentState;

        private ScenePlayer()
        {
            // Building the wrapper also builds the newer singleton and subscribes to it. This
            // handler is the only writer of currentState.
            SceneMgr.ScenePlayer.Instance.SceneStateChangedEvent += SceneStateChangedEvent;
        }

        //当前使用的播放器为3.0以前的播放器时，需要进行相关转换
        private void SceneStateChangedEvent(SceneMgr.Scene scene, SceneMgr.PlayState currentState)
        {
            // Events for any other scene are dropped. If several scenes play, Stop raises Unknown
            // once per scene, but CurrentState and OnPlayStateChanged react only to the default
            // scene's call.
            if (scene.SceneID.Equals(SceneMgr.SceneManager.Instance.DefaultScene.SceneID))
            {
                // Cast by numeric value: Unknown=0, Playing=1 and Paused=2 match in both enums. A
                // member added to only one enum would come through as an unnamed value.
                this.currentState = (PlayState)currentState;
                OnPlayStateChanged?.Invoke(this.currentState);
            }
        }

        /// <summary>
        /// 获取单例对象
        /// </summary>
        public static ScenePlayer Instance
        {
            get
            {
                // The lock is taken on every read, so the check and the creation happen together
                // and only one wrapper is built.
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new ScenePlayer();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// 获取当前状态
        /// </summary>
        public PlayState CurrentState
        {
            // Stays Unknown (the default 0) until the first state event for the default scene
            // arrives.
            get { return currentState; }
        }

        /// <summary>
        /// 当前激活的摄像机
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.CurrentActivedCamera")]
        public UnityEngine.Camera CurrentActivedCamera
        {
            get { return SceneMgr.ScenePlayer.Instance.CurrentActivedCamera; }
        }

        /// <summary>
        /// 开始播放
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.Play()")]
        public void Play()
        {
            SceneMgr.ScenePlayer.Instance.Play();
        }

        /// <summary>
        /// 暂停播放
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.Pause()")]
        public void Pause()
        {
            SceneMgr.ScenePlayer.Instance.Pause();
        }

        /// <summary>
        /// 继续播放
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.Resume()")]
        public void Resume()
        {
            SceneMgr.ScenePlayer.Instance.Resume();
        }

        /// <summary>
        /// 停止播放
        /// </summary>
        [Obsolete("在Scene2.0中将废弃ScenePlayer，请使用SceneMgr.ScenePlayer.Stop()")]
        public void Stop()
        {
            SceneMgr.ScenePlayer.Instance.Stop();
        }
    }

    /// <summary>
    /// 播放状态
    /// </summary>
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
