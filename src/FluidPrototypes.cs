/*
 * Builds a table of fluid display settings, one FluidPrototype per FluidPrototypeId, indexed by
 * the id's numeric value. Each FluidPrototype constructor fills in defaults: a pipe view color, a
 * glass width, an emission of 1, the default texture and the id's icon sprite. Object initializers
 * in the FluidPrototypes table then override width, emission or texture for some entries. The
 * FluidPrototypes constructor places every entry in an array sized by the largest enum value and
 * checks for duplicate ids and for any defined id left without an entry, so afterwards the indexer
 * is a plain array lookup.
 */
using System;
using System.Linq;
using UnityEngine;

public class FluidPrototype
{
    public FluidPrototypeId id;
    public string englishName;
    public Vec3f color;
    public Vec3f pipeViewColor;
    public float glassWidth;
    public float emissionMod;
    public Texture fluidTexture;
    public Sprite sprite;

    public FluidPrototype(FluidPrototypeId id, Vec3f color, Vec3f? pipeViewColor = null, float glassWidth = 0.05f)
    {
        this.id = id;
        // Lowercased enum name, e.g. FixFoam becomes "fixfoam".
        this.englishName = this.id.ToString().ToLower();
        this.color = color;
        // Without an explicit pipe view color the fluid color is reused; in the table below only
        // the None entry passes one.
        this.pipeViewColor = pipeViewColor != null ? pipeViewColor.Value : color;
        this.glassWidth = glassWidth;
        // Emission multiplier starts at 1; entries such as Spark, Aether and Wild raise it through
        // their object initializers.
        this.emissionMod = 1;
        // Every fluid first gets the default texture; object initializers run after this
        // constructor, so entries like Matter, Sludge and Gas replace it afterwards.
        fluidTexture = Resources.Load<Texture>("FluidTextures/default");
        // The icon is looked up as Sprites/icon- plus the lowercased id, so every id, None
        // included, needs a matching sprite resource or the assert below fails.
        sprite = Resources.Load<Sprite>("Sprites/icon-" + this.id.ToString().ToLower());
        SUtil.ReleaseAssert(sprite != null, "Can't find icon-" + this.id.ToString().ToLower());
    }
}

public class FluidPrototypes {
    /// <summary>
    /// Shared instance; nothing in this class assigns it, so a caller has to construct one and
    /// store it here before others read it.
    /// </summary>
    public static FluidPrototypes instance;

    readonly FluidPrototype[] fluidPrototypes;

    public FluidPrototypes()
    {
        // Order within this table does not matter, since each entry is placed by its id value
        // below.
        FluidPrototype[] entries = {
            new FluidPrototype(FluidPrototypeId.None, new Vec3f(0, 0, 0), new Vec3f(0.7f, 0.7f, 0.7f)),

            new FluidPrototype(FluidPrototypeId.Spark, new Vec3f(1f, 0.9f, 0.5f)) { emissionMod = 2f },
            new FluidPrototype(FluidPrototypeId.Light, new Vec3f(0.5f, 0.9f, 1f)),
            new FluidPrototype(FluidPrototypeId.Index, new Vec3f(10/255f, 0.07f, 189/255f)),
            new FluidPrototype(FluidPrototypeId.Foam, new Vec3f(1f, 7/255f, 0)) { glassWidth = 0.04f },
            new FluidPrototype(FluidPrototypeId.Matter, new Vec3f(211/255f, 248/255f, 0)) { glassWidth = 0.04f, fluidTexture = Resources.Load<Texture>("FluidTextures/matter") },
            new FluidPrototype(FluidPrototypeId.Aether, new Vec3f(39f/255f, 212/255f, 188f/255f)) { glassWidth = 0.04f, emissionMod = 3f },
            new FluidPrototype(FluidPrototypeId.Wild, new Vec3f(204/255f, 42/255f, 215/255f)) { emissionMod = 1.5f },
            new FluidPrototype(FluidPrototypeId.Flux, new Vec3f(1f, 137/255f, 0)),
            new FluidPrototype(FluidPrototypeId.Power, new Vec3f(1f, 183/255f, 47/255f)),
            new FluidPrototype(FluidPrototypeId.Gravity, new Vec3f(1f, 0.5f, 0.9f)),
            new FluidPrototype(FluidPrototypeId.Exo, new Vec3f(0, 209/255f, 0.05f)),
            new FluidPrototype(FluidPrototypeId.FixFoam, new Vec3f(165/255f, 88/255f, 0)) { fluidTexture = Resources.Load<Texture>("FluidTextures/sludge") },

            new FluidPrototype(FluidPrototypeId.Sludge, new Vec3f(1f, 1f, 1f)) {
                glassWidth = 0.04f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/sludge"),
            },

            new FluidPrototype(FluidPrototypeId.SludgeRefined, new Vec3f(1f, 1f, 1f)),

            new FluidPrototype(FluidPrototypeId.SludgePowdered, new Vec3f(1f, 1f, 1f)),

            new FluidPrototype(FluidPrototypeId.SludgeHot, new Vec3f(204/255f, 42/255f, 215/255f)) {
                glassWidth = 0.04f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/sludge"),
                emissionMod = 1.5f,
            },


            new FluidPrototype(FluidPrototypeId.ControlFluid, new Vec3f(1f, 1f, 1f)),
            new FluidPrototype(FluidPrototypeId.DarkMatter, new Vec3f(1f, 1f, 1f)),
            new FluidPrototype(FluidPrototypeId.Composit, new Vec3f(39f/255f, 212/255f, 188f/255f)) {
                glassWidth = 0.04f,
                emissionMod = 3f,
            },
            new FluidPrototype(FluidPrototypeId.MiasmaContaminated, new Vec3f(1f, 1f, 1f)),

            new FluidPrototype(FluidPrototypeId.Gas, new Vec3f(211/255f, 248/255f, 0)) {
                glassWidth = 0.04f,
                fluidTexture = Resources.Load<Texture>("FluidTextures/matter"),
            },
            new FluidPrototype(FluidPrototypeId.Steam, new Vec3f(165/255f, 88/255f, 0)),
            new FluidPrototype(FluidPrototypeId.SuperSteam, new Vec3f(1f, 137/255f, 0)),
            new FluidPrototype(FluidPrototypeId.QuickSteam, new Vec3f(1f, 167/255f, 0)),
            new FluidPrototype(FluidPrototypeId.HyperSteam, new Vec3f(1f, 183/255f, 47/255f)),
            new FluidPrototype(FluidPrototypeId.CorruptWaste, new Vec3f(0, 209/255f, 0.05f)),
            new FluidPrototype(FluidPrototypeId.CorruptWaste2, new Vec3f(10/255f, 0.07f, 189/255f)),
            new FluidPrototype(FluidPrototypeId.Ruination, new Vec3f(1f, 7/255f, 0)),

            new FluidPrototype(FluidPrototypeId.LIGHT_Sunlight, new Vec3f(0.5f, 0.9f, 1f)),
            new FluidPrototype(FluidPrototypeId.LIGHT_Lavalight, new Vec3f(1f, 0.5f, 0.9f)),
            new FluidPrototype(FluidPrototypeId.LIGHT_Bulblight, new Vec3f(1f, 0.9f, 0.5f)),

            new FluidPrototype(FluidPrototypeId.SludgePredigested, new Vec3f(1f, 1f, 1f)),

            new FluidPrototype(FluidPrototypeId.SludgeFertilized, new Vec3f(1f, 1f, 1f)),
            new FluidPrototype(FluidPrototypeId.CorruptFertilized, new Vec3f(1f, 1f, 1f)),
        };

        // Largest numeric value in FluidPrototypeId; the array gets one slot for each value from 0
        // up to it, so gaps in the enum leave null slots.
        int maxId = Enum.GetValues(typeof(FluidPrototypeId)).Cast<FluidPrototypeId>().Select(x => (int)x).Max();

        fluidPrototypes = new FluidPrototype[maxId + 1];

        foreach (var entry in entries) {
            // A second entry with the same id trips this assert instead of silently replacing the
            // first.
            SUtil.ReleaseAssert(fluidPrototypes[(byte)entry.id] == null);
            fluidPrototypes[(byte)entry.id] = entry;
        }

        // Every defined id, None included, must have an entry; adding an enum value without a
        // table row is caught here at construction rather than at the first lookup.
        for (byte i = 0; i <= maxId; i++) {
            if (Enum.IsDefined(typeof(FluidPrototypeId), i)) {
                SUtil.ReleaseAssert(fluidPrototypes[i] != null);
            }
        }
    }

    /// <summary>
    /// Direct array index by the id's byte value with no null check; after construction every
    /// defined id has a non-null entry.
    /// </summary>
    public FluidPrototype this[FluidPrototypeId id] {
        get => fluidPrototypes[(byte)id];
    }
}
