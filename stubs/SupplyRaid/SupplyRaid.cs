// Stand-in for the Supply Raid game mode plug-in: the manager and supply point that the map
// generator places. Not the game mode: nothing is spawned or run.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SupplyRaid
{
    public class SR_Manager : MonoBehaviour
    {
        public List<SR_SupplyPoint> supplyPoints = new List<SR_SupplyPoint>();
        public bool forceStaticPlayerSupplyPoint;
    }

    [Serializable]
    public class SR_PatrolPath
    {
        public List<Transform> patrolPoints = new List<Transform>();
    }

    public class SR_SupplyPoint : MonoBehaviour
    {
        public Transform captureZone, buyMenu, recycler, ammoStation, duplicator, attachmentStation, respawn, squadPoint;
        public Transform[] sosigSpawns = new Transform[0];
        public List<Transform> guardPoints = new List<Transform>();
        public List<Transform> sniperPoints = new List<Transform>();
        public SR_PatrolPath[] patrolPaths = new SR_PatrolPath[0];
    }
}
