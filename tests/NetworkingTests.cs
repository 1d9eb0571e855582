/*
 * Tests how the map menu shares the generation profile over an H3MP session. Each test sets the
 * session object, the host flag and the loader's plug-in list, builds the example scene and runs
 * frames until the theme buttons exist. The tests then check which packet ids got registered and
 * which client-only objects are shown. Pump handles the queue of whichever side ThreadManager.host
 * names, so host and client are played in turn in one process, and Deliver flips to the other side
 * to collect what was sent.
 */
using System.Collections.Generic;
using System.Linq;
using H3MP;
using H3MP.Networking;
using MapGenerator.Example;
using UnityEngine;
using Xunit;

namespace MapGenerator.Tests
{
    public class NetworkingTests : SceneTest
    {
        /// <summary>
        /// Putting this GUID into the loader's plug-in list is what makes the plug-in treat H3MP as
        /// present; the last test leaves it out.
        /// </summary>
        private const string H = "VIP.TommySoucy.H3MP";

        /// <summary>The session state is set before the first frame, when networking starts.</summary>
        private void Load(bool session, bool host, bool clientShown, params string[] guids)
        {
            // A non-null managerObject counts as an open session; the base constructor resets it
            // to null, so passing false leaves no session.
            if (session) Mod.managerObject = new GameObject("H3MP");
            ThreadManager.host = host;
            StartPlugin(guids);
            ExampleScene.WritePackage(PackagePath("Theme"), "Forest Outpost", "Rolling Hills");
            scene = ExampleScene.Build();
            // The client objects start in the opposite state to what each test expects, so the
            // asserts prove the menu itself switched them.
            scene.menu.enableClient[0].SetActive(clientShown);
            scene.menu.disableClient[0].SetActive(!clientShown);
            Assert.True(EngineLoop.RunUntil(() => scene.menu.themeButtons.Count > 0, 100, Frame));
        }

        /// <summary>Plays the other side and takes what reaches it under the id.</summary>
        private List<Packet> Deliver(int id)
        {
            List<Packet> got = new List<Packet>();
            // Any earlier handler under this id is replaced; with -1 nothing was registered under
            // that id, so the list stays empty unless something is sent there.
            Mod.customPacketHandlers[id] = (c, p) => got.Add(p);
            // The flip is not undone, so later Pump calls in the test run on the side Deliver
            // switched to.
            ThreadManager.host = !ThreadManager.host;
            ThreadManager.Pump();
            return got;
        }

        private void Pick(string profile)
        {
            scene.menu.profileInput.text = profile;
            scene.menu.LoadProfile();
        }

        [Fact]
        public void HostRegistersShowsHostObjectsAndSyncsOnEveryUpdateAndRequest()
        {
            Load(true, true, true, H);
            Assert.False(scene.manager.isClient);
            Assert.False(scene.menu.enableClient[0].activeSelf);
            Assert.True(scene.menu.disableClient[0].activeSelf);
            // The host has both ids right after Load, with no Pump needed.
            int sync = Mod.registeredCustomPacketIDs["MapGen_Sync"];
            int request = Mod.registeredCustomPacketIDs["MapGen_RequestSync"];

            // Trace: seed 10 plus 5 sends 15, ToggleHub sends 15 again, then 77 is set without a
            // send, so only the request below yields 77.
            MG_Manager.profile.seed = 10;
            scene.menu.AdjustSeed(5);
            scene.menu.ToggleHub();
            MG_Manager.profile.seed = 77;
            // The request is sent as from a client, and the Pump with host still set lets the host
            // answer it with the current seed.
            ClientSend.SendTCPData(new Packet(request), true);
            ThreadManager.Pump();
            Assert.Equal(new[] { 15, 15, 77 }, Deliver(sync).Select(p => p.ReadInt()));
        }

        [Fact]
        public void ClientRegistersAsksForSyncAtOnceAndCannotPickThemeOrLandscape()
        {
            Client.isFullyConnected = true;
            Load(true, false, false, H);
            Assert.True(scene.manager.isClient);
            Assert.False(scene.menu.canGenerate);
            Assert.True(scene.menu.enableClient[0].activeSelf);
            Assert.False(scene.menu.disableClient[0].activeSelf);
            // The client registers nothing during start; its ids appear only after the first Pump.
            Assert.Empty(Mod.registeredCustomPacketIDs);

            ThreadManager.Pump();
            int request = Mod.registeredCustomPacketIDs["MapGen_RequestSync"];
            scene.manager.mapGenerated = true;
            // Pumping the host side answers the client's initial request, and the client-side Pump
            // then applies that sync, which allows generating again.
            ThreadManager.host = true;
            ThreadManager.Pump();
            ThreadManager.host = false;
            ThreadManager.Pump();
            Assert.True(scene.menu.canGenerate);

            MG_Button theme = scene.menu.themeButtons[0];
            theme.ToggleButton();
            theme.UpdateTheme();
            scene.menu.SelectLandscape("Rolling Hills");
            // Toggling a theme and choosing a landscape on a client leave the profile unchanged.
            Assert.Empty(MG_Manager.profile.loadedThemes);
            Assert.Equal("", MG_Manager.profile.selectedLandscape);

            scene.menu.RefreshClient();
            // Exactly one new request is sent, and Deliver collects it on the host side.
            Assert.Single(Deliver(request));
        }

        [Fact]
        public void ClientNotFullyConnectedRegistersNothing()
        {
            Load(true, false, false, H);
            ThreadManager.Pump();
            Assert.True(scene.manager.isClient);
            Assert.True(scene.menu.enableClient[0].activeSelf);
            Assert.Empty(Mod.registeredCustomPacketIDs);
        }

        [Fact]
        public void HostSyncLeavesExactlyTheHostsProfileOnTheClient()
        {
            Load(true, true, true, H);
            GenerationProfile host = new GenerationProfile
            {
                name = "Host", seed = 42, mapSize = 300, allScale = 1.5f, generationSystem = 1,
                loadedThemes = { "Forest Outpost", "Desert" }, selectedLandscape = "Rolling Hills",
                terrainProps = 3, enviromentScaleMin = 0.5f, enviromentScaleMax = 2f, enviromentProps = 7,
                interiorPropDensity = 0.7f, exteriorProps = 9, structureCount = 4, hub = true, oneOfAKind = false,
                structureCityGrid = true, structureSpacing = 30, structureSmooth = true, sections = 8,
                extractionEdge = false, staticSRPoint = true, srLootSpawns = 11
            };
            MG_ModLoader.profiles.Add(host);
            MG_ModLoader.profiles.Add(new GenerationProfile { name = "Client", loadedThemes = { "Jungle" } });
            scene.manager.mapGenerated = true;
            // The host loads its profile while a map is generated, which queues a sync for the
            // client.
            Pick("Host");

            ThreadManager.host = false;
            scene.manager.isClient = true;
            scene.menu.canGenerate = false;
            // The client's own profile is shown first, so its default seed reads 1 before the sync
            // is pumped.
            Pick("Client");
            Assert.Equal("1", scene.menu.seedText.text);
            ThreadManager.Pump();

            GenerationProfile got = MG_Manager.profile;
            // Only the name stays the client's; renaming it makes the JSON comparison prove that
            // every other serialized field came from the host.
            Assert.Equal("Client", got.name);
            got.name = "Host";
            Assert.Equal(JsonUtility.ToJson(host, false), JsonUtility.ToJson(got, false));
            Assert.True(scene.menu.canGenerate);
            Assert.Equal("42", scene.menu.seedText.text);
            // A mapSize of 300 is expected to show as 600m².
            Assert.Equal("600m²", scene.menu.mapSizeText.text);
        }

        [Fact]
        public void NoSessionSendsNothingAndHidesClientObjects()
        {
            // Without a session the menu hides the client objects even though they started shown.
            Load(false, true, true, H);
            Assert.False(scene.menu.enableClient[0].activeSelf);
            scene.menu.AdjustSeed(5);
            Assert.Empty(Mod.registeredCustomPacketIDs);
            Assert.Empty(Deliver(-1));
        }

        [Fact]
        public void WithoutH3MPNothingRegistersOrSends()
        {
            Load(true, true, false);
            // Without the H3MP GUID the whole network object is hidden.
            Assert.False(scene.menu.networkObject.activeSelf);
            scene.menu.AdjustSeed(5);
            Assert.Empty(Mod.registeredCustomPacketIDs);
            Assert.Empty(Deliver(-1));
        }
    }
}
