/// <summary>
/// Byte-sized ids for kinds of fluid; None, also named Empty, is 0 and means no fluid.
/// </summary>
public enum FluidPrototypeId : byte
{
    None,
    Spark, Light, Index, Foam, Matter, Aether, Wild, Flux, Power, Gravity, Exo, FixFoam,
    Sludge, SludgeRefined, SludgePowdered, SludgeHot, ControlFluid, DarkMatter, Composit, MiasmaContaminated, Gas, Steam,
    SuperSteam, QuickSteam, HyperSteam, CorruptWaste, CorruptWaste2, Ruination, LIGHT_Sunlight, LIGHT_Lavalight,
    LIGHT_Bulblight, SludgePredigested, SludgeFertilized, CorruptFertilized,
    Empty = None,
}
