// Stand-in for the game's own assembly (FistVR): the player body, movement, UI sounds and reverb
// system that the plug-in calls. Not the game: the host sets the player objects, and sounds are
// only remembered, not played.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
    }

    public class FVRMovementManager : MonoBehaviour
    {
        /// <summary>Moves the current player body to the point, turned to the given angles.</summary>
        public void TeleportToPoint(Vector3 point, bool isAbsolute, Vector3 eulers)
        {
            GM.CurrentPlayerBody.transform.SetPositionAndRotation(point, Quaternion.Euler(eulers));
        }
    }

    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRMovementManager CurrentMovementManager;
    }

    public static class SM
    {
        public enum GlobalUISound { Up, Test, Yay, Tink }

        /// <summary>Every sound asked for, in order, so a caller can see which one answered.</summary>
        public static readonly List<GlobalUISound> Played = new List<GlobalUISound>();

        public static void PlayGlobalUISound(GlobalUISound sound, Vector3 position)
        {
            Played.Add(sound);
        }
    }

    /// <summary>Values up to 1, and Forest, VastRocky, Valley and MarbleEdge, are outdoors.</summary>
    public enum FVRSoundEnvironment
    {
        None, OpenField, SmallRoom, MediumRoom, LargeRoom, Hallway, Bunker, Forest, VastRocky, Valley, MarbleEdge
    }

    public class FVRReverbEnvironment : MonoBehaviour
    {
        public FVRSoundEnvironment Environment;
    }

    public class FVRReverbSystem : MonoBehaviour
    {
        public List<FVRReverbEnvironment> Environments = new List<FVRReverbEnvironment>();
        public FVRReverbEnvironment CurrentReverbEnvironment;
        public FVRSoundEnvironment CurrentSettings;

        public void SetCurrentReverbSettings(FVRSoundEnvironment environment)
        {
            CurrentSettings = environment;
        }
    }
}
