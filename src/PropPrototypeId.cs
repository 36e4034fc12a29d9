/// <summary>
/// Byte-sized id for each kind of prop, carried inside PropNetworkIdentifier; Invalid is 0, the
/// value of an unset field. Values follow declaration order, so inserting or reordering members
/// renumbers every later member and changes the meaning of any value already stored or sent.
/// </summary>
public enum PropPrototypeId : byte
{
    Invalid,
    CollectableDrone, CollectableCarbine, CollectableRifle, IntermediatePipeSphere, FoamGen, SourceMultiOperations, Congealer, Loom,
    BioVat, Cauldron, Refinery, Reducer, NanitePress, Fabricator, SourceSpark, SourceFlux, SourceMatter, TeleportPad, BrokenPipe,
    PipePuzzle, EndGoalSink, PipePassThrough, Platform, VendingMachine, ToolRack, CanisterRack, OverheadLocker, OxyRack,
    LootablePanel, DoorSingleItem, DoorSingleGlass, DoorGarageItem, DoorMaint, DoorTriplePanel, BoxCrate, Locker, DoorHatch,
    SourceMulti, SourceSmall, SourceSingle, CollectableGreenSlate, CollectablePowerCell, CollectableGeneric,
    CollectableOverrideModule, CollectableHackSpike, CollectableComponent, CollectableStruct, CollectableCart,
    CollectableCanisterLong, CollectableCanisterShort, CollectableChairBacked, CollectableChairControl, CollectableStool,
    CollectableWorkshopTable, CollectableSlideRack, CollectableObtainiumTank, CollectableOrbReactor,
    CollectableControlDeskSingle, CollectableControlDeskLong, CollectableScreen, CollectableKeyboard, CollectableCanisterCrate,
    CollectableLocker, CollectablePlasmaCell, JunkObject, PlaceableLamp, SubstrateMaker, LifeSupport, ResearchNode, Consolidator,
    SecretCompartment,
}
