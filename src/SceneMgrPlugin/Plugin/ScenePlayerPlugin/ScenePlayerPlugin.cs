/*
 * Registers an on-demand module whose initialization loads the playable objects that ScenePlayer
 * later plays, pauses, resumes and stops.
 */
using Tomato.Modularity;
using UnityEngine;

namespace SceneMgr
{
    [ModuleAttribute(ModuleName = "ScenePlayerPlugin", OnDemand = true)]
public class ScenePlayerPlugin: IModule
    {
        public void Initialize(object parameter)
        {
            PlayableTypeLoader.Instance.LoadPlayableObjects();
        }
    }
}
