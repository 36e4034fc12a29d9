/// <summary>
/// Byte-sized research ids; ResearchData stores one bit per value and setUnlocked asserts values
/// stay below 64. The later names are aliases that reuse earlier members' values, so they take no
/// bit of their own.
/// </summary>
public enum ResearchId : byte
{
    Base,
    None,
    PipeInfrastructure, AdvancedVending, AetherHacking, SpatialConfiguration, CanisterRecycling, SparkHacking,
    IlluminationInfrastructure, PipeDecking, Chemistry, Flux, Nanites, InternalNetwork, WildAether, WildSpark, DeepMaintenance,
    AetherHarvesting, SparkHarvesting, FoamRecycling, OrbProcessing, ElectronicsRecycling, ConsoleDeconstruction,
    FixFoamHarvesting,
    Pipes = PipeInfrastructure, Platforms = PipeDecking, Lights = IlluminationInfrastructure, HackSpikes = AdvancedVending,
    OverrideModules = AetherHacking, PowerCellManufacture = SparkHacking, DisintegrationTool = CanisterRecycling,
    MaintenanceAccess = InternalNetwork, StorageAccess = WildAether, WorkshopAccess = WildSpark,
    LifeSupportAccess = DeepMaintenance,
}
