using FistVR;
using UnityEngine;

namespace MapGenerator
{
    /// <summary>
    /// Marker data on a structure prefab, on the same object as the collider that casts hit.
    /// Empty markers fall back to cast positions.
    /// </summary>
    public class MG_Structure : MonoBehaviour
    {
        [Header("Audio")]
        public FVRReverbEnvironment[] reverbEnviroments = new FVRReverbEnvironment[0];

        [Header("Markers")]
        public Transform playerSpawn;
        public Transform captureZone;
        public Transform squadPoint;

        [Header("Menus")]
        public Transform buyMenu;
        public Transform recyclerMenu;
        public Transform ammoMenu;
        public Transform magazineMenu;
        public Transform attachmentMenu;

        [Header("Points")]
        public Transform[] interiorProps = new Transform[0];
        public Transform[] sosigSpawns = new Transform[0];
        public Transform[] guardPoints = new Transform[0];
        public Transform[] sniperPoints = new Transform[0];
        public Transform[] patrolPaths = new Transform[0];
        public Transform[] encryptions = new Transform[0];
    }
}
