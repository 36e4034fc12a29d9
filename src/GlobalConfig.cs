/*
 * Holds the game's shared tuning numbers, lookup tables and folder paths as static members of
 * Constants, plus two plain data classes that serve as entries in those tables. The const members
 * are compiled into the code that uses them. The static readonly-style fields are set up in the
 * order they appear, the first time Constants is touched, so a table built from another table must
 * stay below it. The folder properties build their paths again on every read rather than caching
 * them. SlotCrafterRecipe fills fabricatorRecipes, and CollectablePartData fills
 * multiPartCollectableMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static holder for values read across the game. Public static dictionaries and arrays here are
/// shared, mutable objects, so a change made through one reader is seen by every other reader.
/// </summary>
public static class Constants
{
    // Time, distance, resources //

    public const ulong TICKS_PER_SECOND = 60;
    public const double timeAlreadyUnderway = 3.405997728e+09;

    /// <summary>
    /// Distance, acceleration and speed share no unit shown here. Each min/max pair is ordered:
    /// 0.005 &lt; 0.045 and 0.5 &lt; 0.8.
    /// </summary>
    public const double originalTripDistance = 163;
    public const double minAcceleration = 0.005;
    public const double maxAcceleration = 0.045;

    public const double minSpeed = 0.5;
    /// <summary>
    /// The literal is a float widened to double, so the stored value is the nearest float to 0.8,
    /// not the nearest double.
    /// </summary>
    public const double maxSpeed = 0.8f;

    /// <summary>
    /// Ten fluid types, each mapped to an integer value. The same key set is used to build
    /// goalSinkNodeFluidTypes below, so adding or removing a fluid here changes that array too.
    /// </summary>
    public static Dictionary<FluidPrototypeId, int> goalSinkNodeValues = new()
    {
        { FluidPrototypeId.Spark, 3 },
        { FluidPrototypeId.Light, 3 },
        { FluidPrototypeId.Index, 15 },
        { FluidPrototypeId.Foam, 30 },
        { FluidPrototypeId.Matter, 150 },
        { FluidPrototypeId.Aether, 150 },
        { FluidPrototypeId.Wild, 150 },
        { FluidPrototypeId.Flux, 300 },
        { FluidPrototypeId.Power, 225 },
        { FluidPrototypeId.Gravity, 300 },
    };
    /// <summary>
    /// Integer amount per substrate. Keep it compatible with the long
    /// lifeSupportMaxRequiredGoalJuice if the two are combined: 2,000,000 / 6000 is about 333.3, so
    /// that total is not a whole number of substrates.
    /// </summary>
    public const int juicePerSubstrate = 6000;

    /// <summary>
    /// Radius per pipe type. A PipeType with no entry makes the indexer throw KeyNotFoundException,
    /// so adding a pipe type means adding its radius here.
    /// </summary>
    public static Dictionary<PipeType, float> pipeTypeRadii = new()
    {
        { PipeType.Standard, 0.25f },
        { PipeType.Micro, 0.1f },
    };

    /// <summary>
    /// Display text per research id. Not every id has an entry, for example Base and
    /// FixFoamHarvesting, which the collectable table uses, have none. Reading those through the
    /// indexer throws, while TryGetValue returns false. Blank lines only group the entries and have
    /// no effect on the dictionary.
    /// </summary>
    public static Dictionary<ResearchId, string> researchDescriptions = new()
    {
        { ResearchId.PipeInfrastructure, "Unlocks a tool for placing pipes. Pipes are made from Obtainium." },
        { ResearchId.AdvancedVending, "Allows Vending Machines to provide Hack Spikes, which are used for opening locked doors, chests and lockers." },
        { ResearchId.AetherHacking, "Allows Vending Machines to provide Override Modules, which are used for opening special doors." },
        { ResearchId.SpatialConfiguration, "Unlocks the ability to move certain machines." },
        { ResearchId.CanisterRecycling, "Unlocks a tool for recycling large objects directly into the inventory." },
        { ResearchId.SparkHacking, "Allows Vending Machines to provide Power Cells, which are used to upgrade machines." },
        { ResearchId.IlluminationInfrastructure, "Allows Vending Machines to provide Lights, which can be placed to illuminate areas." },
        { ResearchId.PipeDecking, "Unlocks a tool for placing walkable surfaces on walls. Platforms are made from Obtainium." },
        { ResearchId.Chemistry, "Machines for processing Sludge from the BioVat." },
        { ResearchId.Flux, "A multiuse fluid for advanced processes." },
        { ResearchId.Nanites, "Streamline the process of collecting Scrap." },

        { ResearchId.InternalNetwork, "Allows access to maintenance areas." },
        { ResearchId.WildAether, "Allows access to storage areas and lockers." },
        { ResearchId.WildSpark, "Allows access to workshop areas and workbenches." },
        { ResearchId.DeepMaintenance, "Allows access to life support systems." },

        { ResearchId.AetherHarvesting, "Get more Aether out of the machines you find in the ship." },
        { ResearchId.SparkHarvesting, "Get more Spark out of the machines you find in the ship." },
        { ResearchId.FoamRecycling, "Recycle the red canisters found throughout the ship." },

        { ResearchId.OrbProcessing, "Collect the glowing orbs found inside micro-reactors." },
        { ResearchId.ElectronicsRecycling, "Collect circuit boards and wires found in ship systems." },
        { ResearchId.ConsoleDeconstruction, "A way to use the computers ans screens from the ship." },
    };

    /// <summary>
    /// Fabricator recipes keyed by the processor item, with one recipe per key. Two recipes use
    /// craftTime 2700, which equals fabricatorCycleTime (45 * 60). The other uses 8100, three such
    /// cycles. Each turns a fixed amount of Obtainium into one output item while the named fluid is
    /// required.
    /// </summary>
    public static Dictionary<InventoryItemPrototypeId, SlotCrafterRecipe> fabricatorRecipes = new()
    {
        { InventoryItemPrototypeId.IndexProcessor, new SlotCrafterRecipe()
            { outputId = InventoryItemPrototypeId.HackSpike, outputAmount = 1, inputId = InventoryItemPrototypeId.Obtainium, inputAmount = 20,
            craftTime = 2700, requiredFluid = FluidPrototypeId.Matter, slotsAvailable = 3}
        },
        { InventoryItemPrototypeId.EnduranceProcessor, new SlotCrafterRecipe()
            { outputId = InventoryItemPrototypeId.Socket, outputAmount = 1, inputId = InventoryItemPrototypeId.Obtainium, inputAmount = 40,
            craftTime = 8100, requiredFluid = FluidPrototypeId.Matter, slotsAvailable = 1}
        },
        { InventoryItemPrototypeId.GoalProcessor, new SlotCrafterRecipe()
            { outputId = InventoryItemPrototypeId.DisintegratorCharge, outputAmount = 1, inputId = InventoryItemPrototypeId.Obtainium, inputAmount = 40,
            craftTime = 2700, requiredFluid = FluidPrototypeId.Flux, slotsAvailable = 2}
        },
    };

    /// <summary>
    /// Built from goalSinkNodeValues, so it must stay below that field: static initializers run top
    /// to bottom, and moving this line above would read a null dictionary and fail type
    /// initialization. Keys are sorted by their byte value, so the array order is fixed no matter
    /// how the dictionary orders its keys. For example, a fluid with byte value 2 always comes
    /// before one with value 5.
    /// </summary>
    public static FluidPrototypeId[] goalSinkNodeFluidTypes = goalSinkNodeValues.Keys.OrderBy(id => (byte)id).ToArray();

    /// <summary>
    /// Maps each collectable prop to the parts it can be broken into, in array order. Part names
    /// repeat within a prop (the crate has six "canister" parts), so a name alone does not identify
    /// a part; its index does. Worked total: the crate yields 10 + 6 * 5 = 40 Obtainium when every
    /// part is taken. The obtainium tank's "contents" part uses the const consolidatorStorage
    /// (100), which is safe to reference before its declaration because consts need no runtime
    /// initialization.
    /// </summary>
    public static Dictionary<PropPrototypeId, CollectablePartData[]> multiPartCollectableMap = new()
    {
        { PropPrototypeId.CollectableObtainiumTank, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.FixFoamHarvesting },
            new CollectablePartData() { name = "contents", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = Constants.consolidatorStorage, requiredResearchId = ResearchId.Base },
        }},
        { PropPrototypeId.CollectableLocker, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvesting },
            new CollectablePartData() { name = "door", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "suit", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
        }},
        { PropPrototypeId.CollectableCanisterCrate, new CollectablePartData[] {
            new CollectablePartData() { name = "crate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.FixFoamHarvesting },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.CanisterRecycling },
        }},
        { PropPrototypeId.CollectableControlDeskSingle, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvesting },
            new CollectablePartData() { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
            new CollectablePartData() { name = "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling },
        }},
        { PropPrototypeId.CollectableControlDeskLong, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.FixFoamHarvesting },
            new CollectablePartData() { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
            new CollectablePartData() { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.ConsoleDeconstruction },
            new CollectablePartData() { name = "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling },
            new CollectablePartData() { name = "blades", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ElectronicsRecycling },
        }},
        { PropPrototypeId.CollectableOrbReactor, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "orb", obtainedItem = InventoryItemPrototypeId.PowerCell, obtainedAmount = 1, requiredResearchId = ResearchId.OrbProcessing },
            new CollectablePartData() { name = "container", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "controls", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
        }},
        { PropPrototypeId.CollectableSlideRack, new CollectablePartData[] {
            new CollectablePartData() { name = "hull", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 25, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "head", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "panel", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "cables", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.ConsoleDeconstruction },
            new CollectablePartData() { name = "tank1", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "tank2", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
        }},
        { PropPrototypeId.CollectableWorkshopTable, new CollectablePartData[] {
            new CollectablePartData() { name = "table", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "drill", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "canister", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.CanisterRecycling },
            new CollectablePartData() { name = "carbine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base },
        }},
        { PropPrototypeId.CollectableRifle, new CollectablePartData[] {
            new CollectablePartData() { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 15, requiredResearchId = ResearchId.Nanites },
            new CollectablePartData() { name = "clip", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 5, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "scope", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 1, requiredResearchId = ResearchId.Nanites },
        }},
        { PropPrototypeId.CollectableCarbine, new CollectablePartData[] {
            new CollectablePartData() { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.Nanites },
            new CollectablePartData() { name = "shell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
        }},
        { PropPrototypeId.CollectableDrone, new CollectablePartData[] {
            new CollectablePartData() { name = "body", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 8, requiredResearchId = ResearchId.Nanites },
            new CollectablePartData() { name = "power cell", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "chassis", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Nanites },
            new CollectablePartData() { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "engine", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "optics", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 2, requiredResearchId = ResearchId.Base },
        }},
        { PropPrototypeId.SourceMultiOperations, new CollectablePartData[] {
            new CollectablePartData() { name = "cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 30, requiredResearchId = ResearchId.Base },
            new CollectablePartData() { name = "plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.AetherHacking, neededItem = InventoryItemPrototypeId.HackSpike },
            new CollectablePartData() { name = "inner plate", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.AetherHacking, neededItem = InventoryItemPrototypeId.DisintegratorCharge },
        }},
        { PropPrototypeId.SourceSpark, new CollectablePartData[] {
            new CollectablePartData() { name = "top cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.Base},
            new CollectablePartData() { name = "bottom cover", obtainedItem = InventoryItemPrototypeId.Obtainium, obtainedAmount = 10, requiredResearchId = ResearchId.SparkHacking, neededItem = InventoryItemPrototypeId.DisintegratorCharge},
        }},
    };

    /// <summary>
    /// Upper bound stored as long, so the amount can pass int.MaxValue without overflowing if it is
    /// scaled up.
    /// </summary>
    public const long lifeSupportMaxRequiredGoalJuice = 2000000;
    /// <summary>
    /// The three times are ascending: initial 2.592e+06 &lt; first threshold 3.1536e+09 &lt;
    /// maximum 1.26144e+10. Keep that order if any of them is changed.
    /// </summary>
    public const double lifeSupportMaxPossibleTime = 1.26144e+10;
    public const double lifeSupportInitialTimeRemaining = 2.592e+06;
    public const double lifeSupportFirstThresholdTime = 3.1536e+09;

    // Processes //

    public const int consolidatorStorage = 100;
    /// <summary>
    /// An integer factor, unlike the float speed factor below, so arithmetic that mixes the two
    /// yields a float.
    /// </summary>
    public const int consolidatorStorageUpgradeMod = 3;
    public const float consolidatorSpeedUpgradeMod = 0.8f;

    /// <summary>
    /// 30 * 60 = 1800 ticks, which is 30 seconds at TICKS_PER_SECOND = 60.
    /// </summary>
    public const int respawnTicksPerScrap = 30 * 60;
    /// <summary>
    /// Declared ulong like TICKS_PER_SECOND. 300 ticks is 5 seconds at 60 ticks per second.
    /// </summary>
    public const ulong ticksPerRecyclerConvert = 300;

    /// <summary>
    /// Both values are written as a count times 60: 60 * 60 = 3600 and 45 * 60 = 2700.
    /// </summary>
    public const int refreshableAutoCloseTime = 60 * 60;
    public const int fabricatorCycleTime = 45 * 60;

    // Unity layers //

    public const int LAYER_DEFAULT = 1;
    public const int LAYER_TRANSPARENT_FX = 2;
    public const int LAYER_IGNORE_RAYCAST = 4;
    public const int LAYER_PLAYER = 8;
    public const int LAYER_WATER = 16;
    public const int LAYER_UI = 32;
    public const int LAYER_TERRAIN = 64;
    public const int LAYER_ATTACHSURFACE = 128;
    public const int LAYER_PIPE_END = 256;
    public const int LAYER_HOLOGRAM = 512;
    public const int LAYER_FURNITURE = 1024;
    public const int LAYER_PIPE_ATTACH_ONLY = 2048;
    public const int LAYER_PLAYER_BLOCKING_ONLY = 4096;
    public const int LAYER_UNUSED = 8192;
    public const int LAYER_INTERACTION_ONLY = 16384;
    public const int LAYER_LEVEL_CHUNK = 32768;
    /// <summary>
    /// -1 has every bit set, so it matches all layers, including ones with no named constant.
    /// </summary>
    public const int LAYER_ALL = -1;
    /// <summary>
    /// Clears only the two blocking and interaction bits: ~4096 &amp; ~16384 = ~20480 = -20481.
    /// Every other bit stays set, including the ones that have no name.
    /// </summary>
    public const int LAYER_NORMAL_COLLISION = ~LAYER_PLAYER_BLOCKING_ONLY & ~LAYER_INTERACTION_ONLY;

    // Networking //

    public const int MAX_PLAYER_NAME_LENGTH_UTF8_BYTES = 63;
    public const int MAX_PLAYER_COUNT = 32;
    /// <summary>
    /// Length of the multiplayer auth key. Its unit is not stated here.
    /// </summary>
    public const int MULTIPLAYER_AUTH_KEY_LENGTH = 32;

    /// <summary>
    /// Fixed identifier shared by every running instance, so spectator identity matches without any
    /// exchange between them. Guid.Parse throws on a malformed string, and that would fail the
    /// whole Constants type initialization.
    /// </summary>
    public static NetUid spectatorGuid = new NetUid(Guid.Parse("695569e9-7f9e-4df8-b6c1-2da4ae7d20c8"));
    /// <summary>
    /// Static int, not const, computed when the type initializes. 32 - 1 = 31 is the last player
    /// index, reserved for the spectator.
    /// </summary>
    public static int SPECTATOR_PLAYER_INDEX = Constants.MAX_PLAYER_COUNT - 1;
    /// <summary>
    /// Rebuilt on every read under the machine-wide common application data folder. Editor runs get
    /// a different subfolder name than built players, so their profiles stay apart.
    /// </summary>
    public static string profileFolder => Path.Join(
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
        Application.isEditor ? "PipeGameInEditor" : "PipeGame");
    /// <summary>
    /// Both folders sit under profileFolder, so they follow its editor/player split. Path.Join only
    /// builds the string and does not create the directories.
    /// </summary>
    public static string saveGameFolder => Path.Join(profileFolder, "Saves");
    public static string replaysFolder => Path.Join(profileFolder, "Replays");
}

/// <summary>
/// Plain data for one fabricator recipe, filled with object initializers in fabricatorRecipes. It
/// has no validation, so amounts and times are used exactly as written.
/// </summary>
public class SlotCrafterRecipe
{
    public InventoryItemPrototypeId outputId;
    public int outputAmount;
    public InventoryItemPrototypeId inputId;
    public int inputAmount;
    /// <summary>
    /// Same number scale as fabricatorCycleTime. The recipes use 2700 or 8100, a multiple of that
    /// cycle.
    /// </summary>
    public int craftTime;
    public FluidPrototypeId requiredFluid;
    public int slotsAvailable;
}

/// <summary>
/// Plain data for one removable part of a collectable prop. An unset numeric field stays 0, and an
/// unset enum field holds the enum's zero value.
/// </summary>
public class CollectablePartData
{
    public string name;
    public InventoryItemPrototypeId obtainedItem;
    public int obtainedAmount;
    /// <summary>
    /// Defaults to ResearchId.Base, so parts written without a research id fall back to it rather
    /// than to the enum's zero value.
    /// </summary>
    public ResearchId requiredResearchId = ResearchId.Base;
    /// <summary>
    /// Only the SourceMultiOperations and SourceSpark parts set this. Every other part leaves it at
    /// the enum's zero value.
    /// </summary>
    public InventoryItemPrototypeId neededItem;
}
