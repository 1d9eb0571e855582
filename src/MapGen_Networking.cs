/*
 * Keeps the map generation profile in step across an H3MP session. At Start, if the H3MP plugin
 * flag is set, the host registers two custom packet types, "MapGen_Sync" and "MapGen_RequestSync",
 * and binds handlers to them. A client either finds the IDs already registered or asks the server
 * to register them and waits for the ID to come back through an event. A client sends an empty
 * request. The host answers by broadcasting every profile field in a fixed order, and clients read
 * the fields back in that same order into MG_Manager.profile.
 */
using System;
using System.Linq;
using UnityEngine;
using FistVR;
using System.Diagnostics;
using H3MP;
using H3MP.Networking;
using MapGenerator;
using Taldatia;
using Debug = UnityEngine.Debug;

namespace MapGenerator
{
    public class MapGen_Networking : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake is the one other code reaches.
        /// </summary>
        public static MapGen_Networking instance;

        void Awake()
        {
            instance = this;
        }

        void StartNetworking()
        {
            if (Networking.ServerRunning())
            {
                // A client that is not fully connected skips setup, so both IDs stay at -1 and no
                // handlers are bound.
                if (Networking.IsHost() || Client.isFullyConnected)
                    SetupPacketTypes();

                MG_Menu.SetClientEnable(!Networking.IsHost());
                MG_Menu.SetClientDisable(Networking.IsHost());

                // Marking the manager as a client makes MG_Button.UpdateTheme return early.
                // Generation stays locked until a sync packet sets canGenerate.
                if (Networking.IsClient())
                {
                    MG_Manager.instance.isClient = true;
                    MG_Menu.instance.canGenerate = false;
                    MG_Menu.instance.UpdateUI();
                }
            }
            else
            {
                MG_Menu.SetClientEnable(false);
            }
        }

        void Start()
        {
            if (Packer.MapGeneratorPlugin.H3MP)
            {
                Debug.Log("Map Generator: H3MP ENABLED");
                StartNetworking();
            }
        }

        void SetupPacketTypes()
        {
            // The host uses an existing ID if the name is already in registeredCustomPacketIDs.
            // Otherwise it registers a new one. Either way, it then binds the handler to that ID.
            if (Networking.IsHost())
            {
                if (Mod.registeredCustomPacketIDs.ContainsKey("MapGen_Sync"))
                    sync_ID = Mod.registeredCustomPacketIDs["MapGen_Sync"];
                else
                    sync_ID = Server.RegisterCustomPacketType("MapGen_Sync", 0);
                Mod.customPacketHandlers[sync_ID] = Sync_Handler;

                if (Mod.registeredCustomPacketIDs.ContainsKey("MapGen_RequestSync"))
                    requestSync_ID = Mod.registeredCustomPacketIDs["MapGen_RequestSync"];
                else
                    requestSync_ID = Server.RegisterCustomPacketType("MapGen_RequestSync", 0);
                Mod.customPacketHandlers[requestSync_ID] = RequestSync_Handler;
            }
            else
            {
                // MapGen_Sync
                if (Mod.registeredCustomPacketIDs.ContainsKey("MapGen_Sync"))
                {
                    sync_ID = Mod.registeredCustomPacketIDs["MapGen_Sync"];
                    Mod.customPacketHandlers[sync_ID] = Sync_Handler;
                }
                else
                {
                    // The ID is not known yet. It arrives later through
                    // CustomPacketHandlerReceived, and Sync_Received stores it.
                    ClientSend.RegisterCustomPacketType("MapGen_Sync");
                    Mod.CustomPacketHandlerReceived += Sync_Received;
                }

                // MapGen_RequestSync
                if (Mod.registeredCustomPacketIDs.ContainsKey("MapGen_RequestSync"))
                {
                    requestSync_ID = Mod.registeredCustomPacketIDs["MapGen_RequestSync"];
                    Mod.customPacketHandlers[requestSync_ID] = RequestSync_Handler;
                }
                else
                {
                    ClientSend.RegisterCustomPacketType("MapGen_RequestSync");
                    Mod.CustomPacketHandlerReceived += RequestSync_Received;
                }
            }
        }

        public void Sync_Send()
        {
            // Only the host sends. This is also the early exit when the server stops running.
            if (!Networking.ServerRunning() || Networking.IsClient()) return;

            Packet _packet = new Packet(sync_ID);
            _packet.Write(MG_Manager.profile.seed);
            _packet.Write(MG_Manager.profile.mapSize);
            _packet.Write(MG_Manager.profile.allScale);
            _packet.Write(MG_Manager.profile.generationSystem);
            // Themes go out as a count followed by that many strings. For example, ["A","B"] is
            // written as 2, "A", "B". Sync_Handler reads the count first and then loops.
            _packet.Write(MG_Manager.profile.loadedThemes.Count);
            for (int i = 0; i < MG_Manager.profile.loadedThemes.Count; i++)
            {
                _packet.Write(MG_Manager.profile.loadedThemes[i]);
            }

            _packet.Write(MG_Manager.profile.selectedLandscape);
            _packet.Write(MG_Manager.profile.terrainProps);
            _packet.Write(MG_Manager.profile.enviromentScaleMin);
            _packet.Write(MG_Manager.profile.enviromentScaleMax);
            _packet.Write(MG_Manager.profile.enviromentProps);
            _packet.Write(MG_Manager.profile.interiorPropDensity);
            _packet.Write(MG_Manager.profile.exteriorProps);
            _packet.Write(MG_Manager.profile.structureCount);
            _packet.Write(MG_Manager.profile.hub);
            _packet.Write(MG_Manager.profile.oneOfAKind);
            _packet.Write(MG_Manager.profile.structureCityGrid);
            _packet.Write(MG_Manager.profile.structureSpacing);
            _packet.Write(MG_Manager.profile.structureSmooth);
            _packet.Write(MG_Manager.profile.sections);
            _packet.Write(MG_Manager.profile.extractionEdge);
            _packet.Write(MG_Manager.profile.staticSRPoint);
            _packet.Write(MG_Manager.profile.srLootSpawns);
            // The host's mapGenerated flag is the last value written. The client reads it into
            // MG_Menu.canGenerate.
            _packet.Write(MG_Manager.instance.mapGenerated);
            ServerSend.SendTCPDataToAll(_packet, true);
        }

        private void Sync_Handler(int clientID, Packet packet)
        {
            // The list is cleared first so that repeated syncs replace the themes instead of
            // adding to them.
            MG_Manager.profile.loadedThemes.Clear();

            // Reads must match Sync_Send's write order and types exactly. Reordering or adding a
            // field on only one side shifts every later value.
            MG_Manager.profile.seed = packet.ReadInt();
            MG_Manager.profile.mapSize = packet.ReadInt();
            MG_Manager.profile.allScale = packet.ReadFloat();
            MG_Manager.profile.generationSystem = packet.ReadInt();
            int loadedThemesCount = packet.ReadInt();
            for (int i = 0; i < loadedThemesCount; i++)
            {
                MG_Manager.profile.loadedThemes.Add(packet.ReadString());
            }

            MG_Manager.profile.selectedLandscape = packet.ReadString();
            MG_Manager.profile.terrainProps = packet.ReadInt();
            MG_Manager.profile.enviromentScaleMin = packet.ReadFloat();
            MG_Manager.profile.enviromentScaleMax = packet.ReadFloat();
            MG_Manager.profile.enviromentProps = packet.ReadInt();
            MG_Manager.profile.interiorPropDensity = packet.ReadFloat();
            MG_Manager.profile.exteriorProps = packet.ReadInt();
            MG_Manager.profile.structureCount = packet.ReadInt();
            MG_Manager.profile.hub = packet.ReadBool();
            MG_Manager.profile.oneOfAKind = packet.ReadBool();
            MG_Manager.profile.structureCityGrid = packet.ReadBool();
            MG_Manager.profile.structureSpacing = packet.ReadInt();
            MG_Manager.profile.structureSmooth = packet.ReadBool();
            MG_Manager.profile.sections = packet.ReadInt();
            MG_Manager.profile.extractionEdge = packet.ReadBool();
            MG_Manager.profile.staticSRPoint = packet.ReadBool();
            MG_Manager.profile.srLootSpawns = packet.ReadInt();
            MG_Menu.instance.canGenerate = packet.ReadBool();
            MG_Menu.instance.UpdateUI();
        }

        public void RequestSync_Send()
        {
            // Only a client sends. The packet holds nothing but its ID.
            if (!Networking.ServerRunning() || Networking.IsHost()) return;

            Packet _packet = new Packet(requestSync_ID);
            ClientSend.SendTCPData(_packet, true);
        }

        private void RequestSync_Handler(int clientID, Packet packet)
        {
            // A request from any client triggers a broadcast to every client, not a reply to the
            // sender alone.
            Sync_Send();
        }

        private void Sync_Received(string handlerID, int index)
        {
            // The event fires for every handler registration. The name check ignores the others.
            // Unsubscribing after the first match means later events cannot rebind the handler.
            if (handlerID == "MapGen_Sync")
            {
                sync_ID = index;
                Mod.customPacketHandlers[index] = Sync_Handler;
                Mod.CustomPacketHandlerReceived -= Sync_Received;
            }
        }

        private void RequestSync_Received(string handlerID, int index)
        {
            if (handlerID == "MapGen_RequestSync")
            {
                requestSync_ID = index;
                Mod.customPacketHandlers[index] = RequestSync_Handler;
                Mod.CustomPacketHandlerReceived -= RequestSync_Received;
                // Once the request ID is known, the client asks the host for the current profile
                // straight away.
                RequestSync_Send();
            }
        }

        public bool isClient = false;
        /// <summary>
        /// A value of -1 means the packet ID has not been obtained yet.
        /// </summary>
        private int sync_ID = -1;
        private int requestSync_ID = -1;
    }
}
