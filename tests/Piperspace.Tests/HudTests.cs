/*
 * Each test starts a fresh game with GameHarness.NewGame and drives it only through harness
 * commands, plus direct changes to the world's inventory and research. Level props such as doors
 * are made inside the NewGame callback, so that the level import takes them in, and are found
 * again by position with levelPropAt once their views have spawned. Results are read back from the
 * printed screen text, from elements queried under the HUD root, or from audio sources and cameras
 * found in the scene. The doors, door and hackDoors helpers share one position formula, so door i
 * always stands at x = 4i - 4, z = 3.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static GameHarness;

// Issue 8: the HUD, ship screens, music and cameras, as the player sees them: a new game driven by input commands,
// read back from the printed screen (ScreenDriver) and the elements GameHud drives.
public unsafe class HudTests
{
    // doors in a row before the player, as the level holds them
    static void doors(int n)
    {
        // Door i is placed at x = 4i - 4, z = 3 with a yaw of 180 degrees, so n = 3 gives doors at
        // x = -4, 0 and 4. This must run inside a NewGame level callback, before the level import
        // takes props in.
        for (int i = 0; i < n; i++)
        {
            levelProp<DoorSingleItemBehaviour>(PropPrototypeId.DoorSingleItem, 4 * i - 4, 3, 180);
        }
    }

    /// <summary>
    /// Finds door i by the same formula that doors uses and waits until its view has spawned. If
    /// the two formulas drift apart, this lookup times out.
    /// </summary>
    static DoorSingleItemBehaviour door(int i) => levelPropAt<DoorSingleItemBehaviour>(4 * i - 4, 3);

    /// <summary>
    /// Hacks the first n doors in turn. When giveSpikes is false, the adjustment is zero, so each
    /// hack must use a spike the player already owns, which lets a test watch the count go down.
    /// </summary>
    static void hackDoors(int n, bool giveSpikes = true)
    {
        for (int i = 0; i < n; i++)
        {
            var door = HudTests.door(i);
            // Each door gets one spike just before it is aimed at, so every hack uses exactly the
            // spike it was given.
            world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, giveSpikes ? 1 : 0);
            // Aims one unit above the door's origin, at its body rather than at its base.
            aimAt(door.transform.position + Vector3.up);
            // One click, then three frames for the input action to reach the world before upgrade
            // 0 of the door prop is read.
            Run("mouse 0", "frames 3");
            Assert.True(world.tryGet(door.propHandle)->getUpgraded(0));
        }
    }

    static AudioSource audio(string name)
    {
        // Single throws unless exactly one audio source has this name, so two sources with the
        // same name fail the test instead of one being picked.
        return UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Single(a => a.name == name);
    }

    /// <summary>
    /// The element named hud inside the HUD's UI document; the HUD queries below search under it.
    /// </summary>
    static VisualElement hud => game.hud.GetComponent<UIDocument>().rootVisualElement.Q("hud");

    [Fact]
    public void TooltipNeedsThePropWithinTheToolsReach()
    {
        GameHarness.NewGame();
        // The vat is nine units ahead. The ray hits it (hit count above zero), yet the satisfied
        // status is not printed, because the tooltip needs the prop within the tool's reach.
        var vat = place<BioVatBehaviour>(PropPrototypeId.BioVat, 0, 9, 180);
        aimAt(vat.transform.position + Vector3.up);
        Assert.True(game.playerObject.raycastHitsCount > 0);
        Assert.DoesNotContain("StatusElement #satisfied", GameHarness.Screen());
    }

    [Fact]
    public void E2_ObjectivesFollowTheQuestChain()
    {
        // These level props are the steps of the quest chain: two doors, a pipe puzzle with a
        // source three units east of it, and a substrate maker far to the west.
        GameHarness.NewGame(() =>
        {
            doors(2);
            levelProp<PipePuzzleBehaviour>(PropPrototypeId.PipePuzzle, 6, -6);
            levelProp<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, 9, -6, 180);
            levelProp<SubstrateMakerBehaviour>(PropPrototypeId.SubstrateMaker, -12, -4);
        });
        // Two frames let the HUD redraw the objectives before the screen is read.
        Run("frames 2");
        Assert.Contains("Label #quest-heading \"EXIT THE CRYO STORAGE CHAMBER\"", GameHarness.Screen());
        Assert.Contains("\"Pick up a hack spike <b>", GameHarness.Screen());

        // Adding a spike straight to the inventory completes the pickup objective. The printed
        // text then wraps it in strike tags.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 1);
        Run("frames 2");
        Assert.Contains("\"<s>Pick up a hack spike</s>", GameHarness.Screen());

        hackDoors(2);
        // 120 frames give the quest chain time to reach its next heading after both doors are
        // hacked.
        Run("frames 120");
        string screen = GameHarness.Screen();
        Assert.Contains("Label #quest-heading \"REPAIR LOCAL ACCESS\"", screen);
        Assert.Contains("\"Remove broken pipes <b>", screen);
        // Once that step is past, no objective mentions hack spikes at all.
        Assert.DoesNotContain("hack spike", screen);

        var puzzle = levelPropAt<PipePuzzleBehaviour>(6, -6);
        var source = levelPropAt<SourceSingleBehaviour>(9, -6);
        // Obtainium pays for the pipe. The pipe runs from the source's first point to the puzzle's
        // first point, and this repair moves the chain on to its next heading.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 10);
        game.inputActionManager.addPipe(source.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint(), puzzle.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint());
        runUntil(() => GameHarness.Screen().Contains("Label #quest-heading \"UNLOCK TECH\""), "the repaired pipes");
        Assert.Contains("\"Go to the substrate maker <b>", GameHarness.Screen());
        // Faces the maker at (-12, -4) from head height. Holding W for 150 frames then walks the
        // player there, which strikes through the objective.
        aimAt(new Vector3(-12, 1, -4));
        Run("hold W 150");
        Assert.Contains("\"<s>Go to the substrate maker</s>", GameHarness.Screen());
    }

    [Fact]
    public void E3_CompassTurnsWithThePlayerAndLocationsToastIn()
    {
        GameHarness.NewGame();
        // Builds two trigger zones by hand at the player's position: a location that is a 10-unit
        // cube, and a 2 by 10 by 2 sub-location inside it.
        var zone = new GameObject("CryoZone");
        zone.transform.position = game.playerObject.transform.position;
        zone.AddComponent<BoxCollider>().size = new Vector3(10, 10, 10);
        zone.AddComponent<TrackedLocation>().locationName = "Cryo Storage";
        var airlock = new GameObject("Airlock");
        airlock.transform.position = zone.transform.position;
        airlock.AddComponent<BoxCollider>().size = new Vector3(2, 10, 2);
        var sub = airlock.AddComponent<TrackedLocation>();
        sub.locationName = "Airlock";
        sub.isSubLocation = true;
        // Setup runs only after both TrackedLocation components exist, so the tracker picks up the
        // new zones.
        UnityEngine.Object.FindFirstObjectByType<LocationChangeTracker>().Setup();

        // The offset has equal x and z, a diagonal heading. At that heading the forward label sits
        // at left 100, and the compass shows S but not A.
        aimAt(game.playerObject.transform.position + new Vector3(10, 1.7f, 10));
        var forward = hud.Q<CompassElement>().Q<Label>(null, "compass-dir");
        Assert.Equal(100f, forward.style.left.value.value, 1);
        Assert.Contains("Label \"S\"", GameHarness.Screen());
        Assert.DoesNotContain("Label \"A\"", GameHarness.Screen());
        // Turning to face the negative z direction brings A into view and removes F.
        aimAt(game.playerObject.transform.position + new Vector3(0, 1.7f, -10));
        Assert.Contains("Label \"A\"", GameHarness.Screen());
        Assert.DoesNotContain("Label \"F\"", GameHarness.Screen());

        var location = hud.Q<LocationDisplayElement>();
        Assert.Contains("Label #location \"Cryo Storage\"", GameHarness.Screen());
        // The location label has no toast class at first; 130 frames later it has gained it.
        Assert.False(location.ClassListContains("toast"));
        Run("frames 130");
        Assert.True(location.ClassListContains("toast"));

        // out of the sub-location, still in the location: the sub-location's name goes
        Assert.Contains("Label #sub-location \"Airlock\"", GameHarness.Screen());
        // Three units east is still inside the 10-unit zone (half-width 5) but outside the 2-unit
        // airlock (half-width 1), so only the sub-location name is cleared.
        game.playerObject.teleport(zone.transform.position + new Vector3(3, 0, 0));
        Run("frames 2");
        Assert.Contains("Label #sub-location \"\"", GameHarness.Screen());
    }

    [Fact]
    public void E4_InventoryListsCountsGoingUpAndDownAndToggleUiHidesTheHud()
    {
        GameHarness.NewGame(() => doors(1));
        Assert.DoesNotContain("\"INVENTORY\"", GameHarness.Screen());
        // F1 opens the panel, give_items fills the inventory, and toggleUi hides the whole HUD. A
        // second toggleUi followed by F1 brings the HUD back.
        Run("key F1", "frames 1", "click give_items", "click toggleUi", "frames 3");
        Assert.DoesNotContain("#hud", GameHarness.Screen());
        Run("click toggleUi", "key F1", "frames 1");
        Assert.Contains("#hud", GameHarness.Screen());
        var spikes = hud.Q<InventoryItemElement>("item-HackSpike");
        Assert.Contains("\"INVENTORY\"", GameHarness.Screen());
        // give_items sets the spike count to 9999. A rising count marks the item with the up
        // class, and 60 frames later that class is gone.
        Assert.Equal(9999, spikes.quantity);
        Assert.Equal(InventoryItemPrototypes.instance[InventoryItemPrototypeId.HackSpike].name, spikes.title);
        Assert.True(spikes.ClassListContains("up"));
        Run("frames 60");
        Assert.False(spikes.ClassListContains("up"));

        // No spike is given here, so the hack uses one of the 9999. That leaves 9998 and marks the
        // item with the down class.
        hackDoors(1, false);
        Assert.Equal(9998, spikes.quantity);
        Assert.True(spikes.ClassListContains("down"));

        // Subtracting the remaining 9998 brings the count to zero, and the item's element is
        // removed from the HUD.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, -9998);
        Run("frames 2");
        Assert.Null(hud.Q<InventoryItemElement>("item-HackSpike"));
    }

    [Fact]
    public void E5_PromptsShowTheToolsMouseActions()
    {
        GameHarness.NewGame(() => doors(1));
        // With nothing aimed at, no left-click prompt is printed.
        Assert.DoesNotContain("left-click-prompt", GameHarness.Screen());
        aimAt(door(0).transform.position + Vector3.up);
        // The door's prompt text without a spike; after a spike is given, the text must differ
        // from this.
        string withoutSpike = hud.Q<InteractionPromptElement>("left-click-prompt").Q<Label>("action").text;
        Assert.Contains("InteractionPromptElement #left-click-prompt", GameHarness.Screen());

        world.data.inventory.adjustCount(InventoryItemPrototypeId.HackSpike, 1);
        Run("frames 2");
        Assert.Contains("Label #action \"LMB: ", GameHarness.Screen());
        Assert.NotEqual(withoutSpike, hud.Q<InteractionPromptElement>("left-click-prompt").Q<Label>("action").text);

        // Pointing up at height 30 aims at nothing, so the prompt disappears.
        aimAt(new Vector3(0, 30, -3));
        Assert.DoesNotContain("left-click-prompt", GameHarness.Screen());

        // a part that can't be used shows why, and does nothing
        var source = place<SourceSparkBehaviour>(PropPrototypeId.SourceSpark, 0, -3, -90);
        // The cover is held off first, so the socket behind it can be reached. The hold lasts its
        // interaction time at 60 frames per second, plus 2 frames, rounded up: one second gives 62
        // frames.
        var cover = source.GetComponentInChildren<SourceRemovablePart>();
        aimAt(cover.transform.position);
        Run("holdmouse 0 " + Mathf.CeilToInt(cover.interactionTime() * 60 + 2), "frames 3");
        var socket = source.GetComponentInChildren<SourceSocketPart>();
        // Aims 0.15 below the socket's origin. With no Socket item, the prompt names what is
        // needed, and a 62-frame hold leaves the output not upgraded.
        aimAt(socket.transform.position + Vector3.down * 0.15f);
        Assert.Contains("Label #action \"Need 1x Socket\"", GameHarness.Screen());
        Run("holdmouse 0 62", "frames 3");
        Assert.False(world.tryGet(source.propHandle)->getUpgraded(socket.outputIndex));
    }

    [Fact]
    public void E6_ShipScreensShowTheVoyageFigures()
    {
        GameHarness.NewGame();
        foreach (var type in new[] { typeof(CrewScreen), typeof(CryogenicsScreen), typeof(EngineScreen), typeof(JourneyScreen), typeof(LifeSupportScreen) })
        {
            // Each ship screen gets its own object, with a UIDocument added before the screen
            // component itself.
            var screenObject = new GameObject(type.Name);
            screenObject.AddComponent<UIDocument>();
            screenObject.AddComponent(type);
        }
        Run("frames 2");
        string screen = GameHarness.Screen();
        // The text checks cover the crew, cryogenics and engine screens as printed after two
        // frames.
        Assert.Contains("Label \"Dr. Erik Johansson\"", screen);
        Assert.Contains("Label \"Humans in storage\"", screen);
        Assert.Contains("Label #accelRate \"0.0490 m/s/s\"", screen);

        var journey = UnityEngine.Object.FindFirstObjectByType<JourneyScreen>().GetComponent<UIDocument>().rootVisualElement;
        // The widths of the four journey segments must add up to 100, to two decimals, so that
        // they share the whole bar.
        float total = new[] { "prior", "accel", "cruise", "decel" }.Sum(n => journey.Q(n).style.width.value.value);
        Assert.Equal(100f, total, 2);
        string arrival = journey.Q<Label>("arrivalTime").text;
        Run("frames 120");
        // 120 frames later the arrival time label must read differently, which shows that it
        // updates as time runs.
        Assert.NotEqual(arrival, journey.Q<Label>("arrivalTime").text);

        var warning = UnityEngine.Object.FindFirstObjectByType<EngineScreen>().GetComponent<UIDocument>().rootVisualElement.Q<Label>("accelWarning");
        // Samples the warning's colour over 40 frames. The colour must alternate between exactly
        // these two colours; both lists are ordered by green so that sampling order doesn't
        // matter.
        var colours = Enumerable.Range(0, 40).Select(_ => { Run("frames 1"); return warning.style.color.value; }).Distinct().ToList();
        Assert.Equal(new[] { Color.lawnGreen, Color.darkGreen }.OrderBy(c => c.g), colours.OrderBy(c => c.g));

        // on arrival, after braking, the ship has come the whole way
        double way = RelativisticVoyage.LightYearsToMetres(163), accel = RelativisticVoyage.GravityToMs2(0.005);
        // Passes the computed arrival time back into GetDistanceAtTime. At that time the distance
        // covered divided by the whole way must equal 1 to six decimals.
        double arrivalTime = RelativisticVoyage.Calculate(way, 0, accel, 149896229).TimeUntilArrival;
        Assert.Equal(1, RelativisticVoyage.GetDistanceAtTime(way, 0, accel, 149896229, arrivalTime) / way, 6);
    }

    [Fact]
    public void E7_MusicStartsWithTheThirdHackedDoorAndDucksTheAmbience()
    {
        GameHarness.NewGame(() => doors(3));
        Run("frames 2");
        // Before any hack the music is stopped and the ambience plays at a volume of 1.
        Assert.False(audio("MusicAudioSource").isPlaying);
        Assert.True(audio("AmbientAudioSource").isPlaying);
        Assert.Equal(1f, audio("AmbientAudioSource").volume, 3);

        // Hacking the third door starts the music. The music then plays at -7 dB and the ambience
        // is lowered to -10 dB, both converted to linear gain for the comparison.
        hackDoors(3);
        Run("frames 120");
        var music = audio("MusicAudioSource");
        Assert.True(music.isPlaying);
        Assert.Equal("Music/MyVeryOwnDeadShip", music.clip.name);
        Assert.Equal(SoundEffect.decibelToLinear(-7), music.volume, 3);
        Assert.Equal(SoundEffect.decibelToLinear(-10), audio("AmbientAudioSource").volume, 3);
    }

    [Fact]
    public void G1_CutsceneCamerasCycleTurnOffAndShowPipeVision()
    {
        GameHarness.NewGame();
        // The cameras are sorted by index, so cameras[i] is the camera with index i in the checks
        // below.
        var cameras = UnityEngine.Object.FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).OrderBy(c => c.index).ToArray();
        // The first L enables camera 1 alone. It moves over the next 60 frames. A second L enables
        // camera 2, B turns on pipe vision on camera 2, and K turns every cutscene camera off.
        Run("key L", "frames 1");
        Assert.Equal(new[] { false, true, false, false, false }, cameras.Select(c => c.GetComponent<Camera>().enabled));
        Vector3 start = cameras[1].transform.position;
        Run("frames 60");
        Assert.NotEqual(start, cameras[1].transform.position);
        Run("key L", "frames 1");
        Assert.True(cameras[2].GetComponent<Camera>().enabled);
        Run("key B", "frames 1");
        Assert.True(cameras[2].GetComponent<PipeVision>().enabled);
        Run("key K", "frames 1");
        Assert.DoesNotContain(cameras, c => c.GetComponent<Camera>().enabled);

        // goToReplay is given camera index 3 and update rate 2. The wait ends once the new game's
        // HUD exists but is hidden, and the checks then find exactly that camera and rate.
        PiperMain.p.goToReplay("LoadingScene", null, 3, 2f);
        GameHarness.runUntil(() => game != null && game.hud != null && !game.hud.visible, "the replay scene");
        var replayCamera = UnityEngine.Object.FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).Single(c => c.GetComponent<Camera>().enabled);
        Assert.Equal(3, replayCamera.index);
        Assert.Equal(2f, ((SingleplayerNetworkManager)game.networkManager).updateRate);
    }

    [Fact]
    public void G2_AnimatorsAndPipeMeshesFollowTheMachines()
    {
        GameHarness.NewGame();
        var vat = place<BioVatBehaviour>(PropPrototypeId.BioVat, 0, 3, 180);
        var animator = vat.GetComponent<Animator>();
        // A freshly placed vat reports constructed but not yet connected.
        Assert.True(animator.GetBool("constructed"));
        Assert.False(animator.GetBool("connected"));

        var source = place<SourceSingleBehaviour>(PropPrototypeId.SourceSingle, 3, 3, 180);
        ConnectionPoint* input = vat.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint();
        ConnectionPoint* output = source.myNodeBodies[0].myConnectionPointBodies[0].getConnectionPoint();
        // The source's output is set to the item type the vat's input takes, so that the pipe
        // carries what the vat uses. The animator's connected flag turns on once the vat is fed.
        output->setStaticItemType(world, input->staticItemType);
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 100);
        game.inputActionManager.addPipe(output, input);
        GameHarness.runUntil(() => animator.GetBool("connected"), "the vat to be fed");
        // Single expects exactly one active pipe spline; its mesh must have vertices once the pipe
        // exists.
        var tube = UnityEngine.Object.FindObjectsByType<PipeSplineBehaviour>(FindObjectsSortMode.None).Single(p => p.gameObject.activeInHierarchy);
        Assert.NotEmpty(tube.GetComponent<MeshFilter>().mesh.vertices);
    }
}
