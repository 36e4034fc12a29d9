/*
 * Tests the building tools as the InteractionModeSelector switches between them in a new game.
 * Each test starts with newGame, which adds Obtainium, unlocks any listed research and puts the
 * player at the origin, so positions such as z = 3 lie at fixed distances ahead. Tests aim with
 * aimAt, press mouse buttons and keys through Run, then check the prompt text, the active tool,
 * the Obtainium count and the props found by scanning the world's slabs. Props are placed either
 * through the tools or by queuing input actions directly on game.inputActionManager. The game and
 * world are shared statics from GameHarness and are replaced by each newGame.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static GameHarness;

// The tools as the InteractionModeSelector runs them in a new game, driven by the stand-in's input.
public unsafe class ToolsTests
{
    static InteractionModeSelector selector => game.interactionModeSelector;

    static T mode<T>() where T : InteractionMode => selector.allModes.OfType<T>().First();

    /// <summary>
    /// Single fails if no mode or more than one mode is enabled, so every read of current also
    /// checks that exactly one tool is active.
    /// </summary>
    static InteractionMode current => selector.allModes.Single(m => m.enabled);

    static void pick<T>() where T : InteractionMode
    {
        // Toolbar keys are numbered from 1, and the tenth mode wraps to Alpha0: index 9 gives (9 +
        // 1) % 10 = 0.
        Run($"key Alpha{(selector.allModes.IndexOf(mode<T>()) + 1) % 10}", "frames 1");
    }

    /// <summary>
    /// On failure, the message carries the whole screen text and the active mode.
    /// </summary>
    static void seesPrompt(string text) => Assert.True(GameHarness.Screen().Contains(text), GameHarness.Screen() + current);

    /// <summary>
    /// Read live from the inventory on each use, so values taken before and after an action can be
    /// compared.
    /// </summary>
    static int obtainium => world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

    // a new game (the spawn area has a floor that props can stand on), with Obtainium to spend
    static void newGame(int obtainiumGiven = 200, params ResearchId[] research) => newGame(null, obtainiumGiven, research);

    // level puts props into the new game's level, as GameHarness.NewGame does
    static void newGame(System.Action level, int obtainiumGiven, params ResearchId[] research)
    {
        GameHarness.NewGame(level);
        // adjustCount adds to whatever count the new game starts with.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, obtainiumGiven);
        foreach (var id in research)
            world.data.researchData.setUnlocked(id, true);
        // The player is teleported to the origin and two frames run, so aiming starts from a known
        // spot.
        game.playerObject.teleport(Vector3.zero);
        GameHarness.Frames(2);
    }

    static Prop*[] props(PropPrototypeId id)
    {
        int count = 0;
        // The first pass only counts matches; the second allocates an array of exactly that size
        // and fills it, so an id with no props gives an empty array, not null.
        for (int pass = 0; pass < 2; pass++)
        {
            var found = pass == 1 ? new Prop*[count] : null;
            count = 0;
            for (int i = 0; i < world.props.slabs.size; i++)
            {
                var prop = world.props.slabs.get(i);
                if (prop->slabHeader.allocated && prop->prototypeId == id)
                {
                    if (found != null) found[count] = prop;
                    count++;
                }
            }
            if (found != null) return found;
        }
        return null;
    }

    static void place(PropPrototypeId id, Vector3 position)
    {
        game.inputActionManager.add(new PlacePropData { propPrototypeId = id, position = position, eulerRotation = Vector3.zero });
        // Three frames let the queued action run before the test looks for the prop.
        GameHarness.Frames(3);
    }

    /// <summary>
    /// Resolves a prop's node by index, then that node's connection point by index, into a pointer
    /// into the world.
    /// </summary>
    static ConnectionPoint* point(Prop* prop, int node, int index) => world.get(world.get(prop->getNode(node))->getConnectionPoint(index));

    [Fact]
    public void D1_D9_ToolbarPicksToolsByNumberAndV()
    {
        newGame();
        var toolbar = GameHarness.Screen();
        Assert.Contains("mode-toolbar", toolbar);
        // A new game starts with the super tool.
        Assert.IsType<SuperTool>(current);

        pick<PipeInteraction>();
        Assert.IsType<PipeInteraction>(current);
        var icon = selector.uiRoot.rootVisualElement.Q<VisualElement>("icon-pipe-mode");
        // The toolbar marks the picked tool's icon with the "selected" class.
        Assert.True(icon.ClassListContains("selected"));

        Run("key V", "frames 1");
        Assert.IsType<PipeVisionInteractionMode>(current);
        // A second V press returns to the super tool, not to the pipe tool that was picked before.
        Run("key V", "frames 1");
        Assert.IsType<SuperTool>(current);

        // the platform tool waits for its research
        var platformIcon = selector.uiRoot.rootVisualElement.Q<VisualElement>("icon-platform-mode");
        // Without its research the platform icon is hidden, and its number key leaves the super
        // tool active.
        Assert.Equal(DisplayStyle.None, platformIcon.style.display.value);
        pick<PlatformInteraction>();
        Assert.IsType<SuperTool>(current);
        world.data.researchData.setUnlocked(ResearchId.PipeDecking, true);
        GameHarness.Frames(1);
        // One frame after unlocking, the icon is shown and the key works.
        Assert.Equal(DisplayStyle.Flex, platformIcon.style.display.value);
        pick<PlatformInteraction>();
        Assert.IsType<PlatformInteraction>(current);

        // a tool whose research is lost falls back to the super tool
        world.data.researchData.setUnlocked(ResearchId.PipeDecking, false);
        GameHarness.Frames(1);
        // Removing the research drops the active platform tool back to the super tool, and
        // SkipToMode also refuses it.
        Assert.IsType<SuperTool>(current);
        selector.SkipToMode(mode<PlatformInteraction>());
        Assert.IsType<SuperTool>(current);

        // the paint tool (D9) is picked and does nothing
        pick<PipePaintTool>();
        Assert.IsType<PipePaintTool>(current);
        Run("mouse 0", "mouse 1", "frames 1");
        // Neither mouse button queues an input action with the paint tool.
        Assert.Empty(game.inputActionManager.myInputActions);
        Assert.IsType<PipePaintTool>(current);
    }

    [Fact]
    public void D2_SuperToolHandsOverToThePipeToolAndBack()
    {
        newGame();
        place(PropPrototypeId.SourceSingle, new Vector3(-3, 0, 3));
        var source = props(PropPrototypeId.SourceSingle)[0];
        aimAt(point(source, 0, 0)->getPosition(world));
        seesPrompt("LMB: start pipe");
        Assert.IsType<SuperTool>(current);

        // Clicking a connection point with the super tool switches to the pipe tool and records
        // that it came from the super tool, so a right click cancels back to the super tool.
        Run("mouse 0", "frames 1");
        Assert.IsType<PipeInteraction>(current);
        Assert.True(current.cameFromSuperTool);
        seesPrompt("RMB: cancel pipe");

        Run("mouse 1", "frames 1");
        Assert.IsType<SuperTool>(current);
        aimAt(new Vector3(0, 0, -3));
        // Aimed at empty floor, the super tool offers no left-click action.
        Assert.DoesNotContain("LMB:", GameHarness.Screen());
    }

    static PlacementModeTrigger trigger(PropPrototypeId what, Vector3 position)
    {
        // A 0.5 m box collider gives the crosshair something to hit, and PlacementModeTrigger
        // names the prop that a click starts placing.
        var trigger = new GameObject("Trigger" + what);
        trigger.transform.position = position;
        trigger.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        var placement = trigger.AddComponent<PlacementModeTrigger>();
        placement.whatToPlace = what;
        return placement;
    }

    [Fact]
    public void D3_InteractWithWhatIsUnderTheCrosshair()
    {
        newGame();
        var button = trigger(PropPrototypeId.Fabricator, new Vector3(0, 1.5f, 2));
        // With enablingResearch set, the trigger shows no prompt and ignores clicks until that
        // research is unlocked.
        button.enablingResearch = ResearchId.PipeDecking;
        aimAt(button.transform.position);
        Assert.DoesNotContain("LMB: Start Placing", GameHarness.Screen());
        Run("mouse 0", "frames 1");
        Assert.IsType<SuperTool>(current);

        world.data.researchData.setUnlocked(ResearchId.PipeDecking, true);
        GameHarness.Frames(1);
        seesPrompt("LMB: Start Placing");
        Run("mouse 0", "frames 1");
        Assert.IsType<ObjectPlacerInteraction>(current);
        Assert.Equal(PropPrototypeId.Fabricator, mode<ObjectPlacerInteraction>().currentlyPlacing);
    }

    [Fact]
    public void D4_PipeFromSourceThroughAPointToAMachine()
    {
        newGame(100);
        place(PropPrototypeId.SourceSingle, new Vector3(-3, 0, 3));
        place(PropPrototypeId.FoamGen, new Vector3(3, 0, 3));
        var output = point(props(PropPrototypeId.SourceSingle)[0], 0, 0);
        var input = point(props(PropPrototypeId.FoamGen)[0], 0, 0);
        pick<PipeInteraction>();

        aimAt(output->getPosition(world));
        seesPrompt("LMB: start pipe");
        Run("mouse 0", "frames 1");
        // nothing within reach: the pipe ends 3 m ahead
        aimAt(new Vector3(0, 4, 3));
        // Nothing is in reach at the aim point, so the free end goes 3 m along the camera's
        // forward direction.
        var bend = game.playerObject.characterCamera.transform.position + game.playerObject.characterCamera.transform.forward * 3;
        seesPrompt("LMB: place pipe");
        // The cost is the source-to-end distance rounded up; for example, 4.2 m costs 5 Obtainium.
        int cost = Mathf.CeilToInt(Vector3.Distance(props(PropPrototypeId.SourceSingle)[0]->position, bend));
        Run("mouse 0", "frames 2");
        Assert.Equal(100 - cost, obtainium);
        var sphere = props(PropPrototypeId.IntermediatePipeSphere);
        Assert.Equal(1, sphere.Length);
        var ring = Object.FindFirstObjectByType<IntermediatePipeSphereBehaviour>().transform.Find("Ring").gameObject;
        // The free end's ring is shown only after some frames, so the test polls for it.
        runUntil(() => ring.activeSelf, "the free end's ring");

        aimAt(input->getPosition(world));
        seesPrompt("LMB: connect pipe");
        Run("mouse 0", "frames 2");
        Assert.True(input->connectedTo != null);
        // Once connected, the machine's second point on node 0 reports that it cannot connect to
        // the input's body.
        Assert.False(point(props(PropPrototypeId.FoamGen)[0], 0, 1)->body().CanConnectTo(input->body()));
        GameHarness.Frames(30);
        // After 30 frames, flow from the source has satisfied the machine's first node.
        Assert.True(world.get(props(PropPrototypeId.FoamGen)[0]->getNode(0))->satisfied);
        // The pipe tool was picked from the toolbar, so finishing a pipe keeps it active.
        Assert.IsType<PipeInteraction>(current);

        // the pipe between the sphere and the machine, disconnected with its refund; the sphere stays for the other pipe
        int before = obtainium;
        // Aims at the midpoint of the pipe between the sphere and the machine input, so the right
        // click hits that pipe and not either end.
        var middle = (point(sphere[0], 0, 0)->getPosition(world) + input->getPosition(world)) / 2;
        aimAt(middle);
        seesPrompt("RMB: disconnect pipe");
        Run("mouse 1", "frames 2");
        Assert.True(input->connectedTo == null);
        Assert.True(obtainium > before);
    }

    [Fact]
    public void D4_RefusalsShowCanPlacePipesError()
    {
        // With only 2 Obtainium, the pipe to an open spot is refused and no sphere appears.
        newGame(2);
        place(PropPrototypeId.SourceSingle, new Vector3(-3, 0, 3));
        var output = point(props(PropPrototypeId.SourceSingle)[0], 0, 0);
        pick<PipeInteraction>();
        aimAt(output->getPosition(world));
        Run("mouse 0", "frames 1");

        aimAt(new Vector3(0, 4, 3));
        seesPrompt("more Obtainium");
        Run("mouse 0", "frames 2");
        Assert.Empty(props(PropPrototypeId.IntermediatePipeSphere));

        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, 100);
        // With money added, the player moves to z = 24, so the end lies too far from the source at
        // z = 3.
        game.playerObject.teleport(new Vector3(0, 0, 24));
        aimAt(new Vector3(0, 4, 27));
        seesPrompt("Pipe segment too long");

        // A right click cancels the pipe, and no sphere is left behind.
        Run("mouse 1", "frames 1");
        Assert.DoesNotContain("RMB: cancel pipe", GameHarness.Screen());
        Assert.Empty(props(PropPrototypeId.IntermediatePipeSphere));
    }

    [Fact]
    public void D4_BrokenPipeRemovedForObtainiumFromTheSuperTool()
    {
        // The level callback puts a broken pipe at (0, 3) in the new game's level, and no
        // Obtainium is given.
        newGame(() => levelProp<BrokenPipeBehaviour>(PropPrototypeId.BrokenPipe, 0, 3), 0);
        levelPropAt<BrokenPipeBehaviour>(0, 3);
        aimAt(new Vector3(0, 0.5f, 3));
        seesPrompt("RMB: remove broken pipe");
        Run("mouse 1", "frames 2");
        Assert.Equal(0, props(PropPrototypeId.BrokenPipe).Length);
        // Removing the broken pipe with the super tool yields 7 Obtainium.
        Assert.Equal(7, obtainium);
        Assert.IsType<SuperTool>(current);
    }

    [Fact]
    public void D5_PlatformChainBuiltAndDeleted()
    {
        newGame(0, ResearchId.PipeDecking);
        pick<PlatformInteraction>();
        aimAt(new Vector3(0, 0, 3));
        seesPrompt("LMB: start platform");
        Run("mouse 0", "frames 1");
        // An end 22 m from the start is refused as too long, while one at z = 9, 6 m away, is
        // accepted.
        aimAt(new Vector3(0, 0, 25));
        seesPrompt("Segment too long");
        aimAt(new Vector3(0, 0, 9));
        seesPrompt("LMB: place platform");
        Run("mouse 0", "frames 2");
        aimAt(new Vector3(5, 0, 9));
        Run("mouse 0", "frames 2");
        // The start plus two placed ends give three platforms, built with no Obtainium given; the
        // right click then ends the chain.
        Assert.Equal(3, props(PropPrototypeId.Platform).Length);
        Run("mouse 1", "frames 1");

        aimAt(new Vector3(0, 0.1f, 3));
        seesPrompt("RMB: delete platform");
        // A right click on a platform deletes only that one, leaving two.
        Run("mouse 1", "frames 2");
        Assert.Equal(2, props(PropPrototypeId.Platform).Length);
    }

    [Fact]
    public void D6_ObjectPlacerPlacesForCostOrItemAndReturnsToTheSuperTool()
    {
        newGame(60);
        var fabricator = trigger(PropPrototypeId.Fabricator, new Vector3(0, 1.5f, 2));
        aimAt(fabricator.transform.position);
        Run("mouse 0", "frames 1");
        aimAt(new Vector3(2, 0, 3));
        seesPrompt("LMB: place Fabricator");
        Run("mouse 0", "frames 2");
        Assert.IsType<SuperTool>(current);
        // The Fabricator costs 50: 60 given leaves 10, and placing returns to the super tool.
        Assert.Equal(10, obtainium);
        var placed = props(PropPrototypeId.Fabricator);
        Assert.Equal(1, placed.Length);
        Assert.True(Vector3.Distance(new Vector3(2, 0, 3), placed[0]->position) < 0.01f);

        // the lamp costs 10 Obtainium, or a Light Unit when the player has one
        Object.Destroy(fabricator.gameObject);
        var lamp = trigger(PropPrototypeId.PlaceableLamp, new Vector3(-1, 1.5f, 2));
        // Five Obtainium are left, which is 5 short of the lamp's cost of 10.
        world.data.inventory.adjustCount(InventoryItemPrototypeId.Obtainium, -5);
        aimAt(lamp.transform.position);
        Run("mouse 0", "frames 1");
        aimAt(new Vector3(-2, 0, 3));
        seesPrompt("Need 5 more Obtainium");
        Run("mouse 0", "frames 2");
        Assert.Equal(0, props(PropPrototypeId.PlaceableLamp).Length);

        world.data.inventory.adjustCount(InventoryItemPrototypeId.LightUnit, 1);
        GameHarness.Frames(1);
        seesPrompt("LMB: place Lamp");
        Run("mouse 0", "frames 2");
        Assert.Equal(1, props(PropPrototypeId.PlaceableLamp).Length);
        // With a Light Unit in the inventory, the lamp takes the unit instead of Obtainium, so the
        // count stays at 5.
        Assert.Equal(0, world.data.inventory.getCount(InventoryItemPrototypeId.LightUnit));
        Assert.Equal(5, obtainium);
        Assert.IsType<SuperTool>(current);
    }

    [Fact]
    public void D7_MoveRemoveAndDisintegrate()
    {
        newGame(0);
        place(PropPrototypeId.PlaceableLamp, new Vector3(0, 0, 3));
        aimAt(new Vector3(0, 0.3f, 3));
        // Moving a prop needs SpatialConfiguration research, so the prompt appears only once that
        // is unlocked.
        Assert.DoesNotContain("LMB: move Lamp", GameHarness.Screen());

        world.data.researchData.setUnlocked(ResearchId.SpatialConfiguration, true);
        GameHarness.Frames(1);
        seesPrompt("LMB: move Lamp");
        Run("mouse 0", "frames 1");
        Assert.IsType<ObjectPlacerInteraction>(current);
        aimAt(new Vector3(2, 0, 3));
        Run("mouse 0", "frames 2");
        Assert.IsType<SuperTool>(current);
        Assert.True(Vector3.Distance(new Vector3(2, 0, 3), props(PropPrototypeId.PlaceableLamp)[0]->position) < 0.01f);

        aimAt(new Vector3(2, 0.3f, 3));
        seesPrompt("RMB: remove Lamp");
        Run("mouse 1", "frames 2");
        Assert.Equal(0, props(PropPrototypeId.PlaceableLamp).Length);
        // Removing the lamp refunds its 10 Obtainium, starting from 0 given.
        Assert.Equal(10, obtainium);

        place(PropPrototypeId.PlaceableLamp, new Vector3(0, 0, 3));
        // The disintegrate tool is used after CanisterRecycling is unlocked, and it removes the
        // lamp.
        world.data.researchData.setUnlocked(ResearchId.CanisterRecycling, true);
        pick<DisintegrateInteraction>();
        aimAt(new Vector3(0, 0.3f, 3));
        seesPrompt("LMB: disintegrate");
        Run("mouse 0", "frames 2");
        Assert.Equal(0, props(PropPrototypeId.PlaceableLamp).Length);
    }

    [Fact]
    public void D8_PipeVisionFreezesThePlayerAndRunsItsPass()
    {
        newGame();
        place(PropPrototypeId.SourceSingle, new Vector3(-2, 0, 3));
        place(PropPrototypeId.FoamGen, new Vector3(2, 0, 3));
        // The pipe is queued directly between the source output and the machine input, so the pass
        // has a pipe to show.
        game.inputActionManager.add(new PlacePipeData { from = point(props(PropPrototypeId.SourceSingle)[0], 0, 0), to = point(props(PropPrototypeId.FoamGen)[0], 0, 0) });
        var player = game.playerObject;
        var start = player.transform.position;
        Run("key V", "frames 1");
        var vision = Object.FindFirstObjectByType<PipeVision>(FindObjectsInactive.Include);
        Assert.True(vision.enabled);
        // Pipe vision turns noclip on, so the player can fly while it runs; leaving it puts the
        // player back at the start position.
        Assert.True(player.noclip);
        Run("hold W 30");
        Assert.NotEqual(start, player.transform.position);
        Run("key V", "frames 1");
        Assert.False(vision.enabled);
        Assert.Equal(start, player.transform.position);

        // the scanner draws one instance a point; wireframes load from OBJ text with vt/vn lines and v/vt/vn faces
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // The scanner batch and its argument buffer are private fields, reached through
        // reflection.
        var scanner = typeof(PipeVisionRenderPass).GetField("scannerPointsBatch", flags).GetValue(vision.renderPass);
        var args = (GraphicsBuffer)typeof(ScannerPointsBatch).GetField("bufferWithArgs", flags).GetValue(scanner);
        // The indirect draw arguments ask for POINTS_COUNT instances, one for each scanner point.
        Assert.Equal((uint)ScannerPointsBatch.POINTS_COUNT, ((GraphicsBuffer.IndirectDrawIndexedArgs[])args.data)[0].instanceCount);
        var mesh = new ComplexPolygonMesh();
        mesh.loadFromObjString("v 0 0 0\nv 1 0 0\nv 0 1 0\nvt 0 0\nvn 0 0 1\nf 1/1/1 2/1/1 3/1/1\n");
        Assert.Equal(3, mesh.vertices.Count);
        // OBJ face indices are 1-based and become 0-based: "1/1/1 2/1/1 3/1/1" gives 0, 1, 2, and
        // the vt and vn lines are accepted.
        Assert.Equal(new short[] { 0, 1, 2 }, mesh.faces[0]);
    }
}
