/*
 * Defines the fixed catalogue of inventory items and renders one of them into tooltip labels. Each
 * item is assembled through the private Builder, whose setters fill a single
 * InventoryItemPrototype and whose build returns it. The InventoryItemPrototypes constructor
 * stores the results in an array indexed by id and checks for duplicates and gaps. addItemTooltip
 * reads an item through the static instance and appends labels for its name, missing research,
 * Obtainium cost and description. Which labels appear depends on its flags and on the current
 * world's research state.
 */
using System;
using UnityEngine.UIElements;

/// <summary>
/// Crafting requirement of an item: cost appears in the tooltip as Obtainium, and a
/// requiredResearch left at Base produces no research line.
/// </summary>
public class ItemRecipePrototype
{
    public ResearchId requiredResearch = ResearchId.Base;
    public int cost;
}

public class InventoryItemPrototype
{
    public InventoryItemPrototypeId id;
    public InventoryItemCategory category;
    public string name;
    /// <summary>
    /// Empty by default; addItemTooltip treats an empty description as none and adds no label for
    /// it.
    /// </summary>
    public string description = "";
    public PropPrototypeId placedBuildingId;
    /// <summary>
    /// Quantity multiplier; only values above 1 are appended to the tooltip title, as in "Platform
    /// x5".
    /// </summary>
    public int stackMod = 1;
    /// <summary>
    /// Null for items built without a recipe call, which then get neither a research nor a cost
    /// line.
    /// </summary>
    public ItemRecipePrototype recipe;
}

public class InventoryItemPrototypes
{
    /// <summary>
    /// Fluent builder: each setter changes the one prototype it owns and returns itself, so calls
    /// chain in any order before build.
    /// </summary>
    private class Builder
    {
        private InventoryItemPrototype prototype = new InventoryItemPrototype();

        public Builder(InventoryItemPrototypeId id, InventoryItemCategory category, string name)
        {
            prototype.id = id;
            prototype.category = category;
            prototype.name = name;
        }

        public Builder stackMod(int stackMod)
        {
            prototype.stackMod = stackMod;
            return this;
        }

        public Builder recipe(ItemRecipePrototype recipe)
        {
            prototype.recipe = recipe;
            return this;
        }

        public Builder description(string description)
        {
            prototype.description = description;
            return this;
        }

        /// <summary>
        /// Returns the same object, not a copy, so further setter calls on this builder would
        /// change the built item as well.
        /// </summary>
        public InventoryItemPrototype build()
        {
            return prototype;
        }
    }

    /// <summary>
    /// addItemTooltip looks items up through this field rather than through its own object, so it
    /// must be assigned before any tooltip is built.
    /// </summary>
    public static InventoryItemPrototypes instance;

    readonly InventoryItemPrototype[] itemPrototypes;

    public InventoryItemPrototypes()
    {
        // Order within this table does not matter, since each entry is placed by its id value
        // below.
        InventoryItemPrototype[] entries = {
            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.Obtainium, InventoryItemCategory.SpecialBuilding, "Obtainium")
                .description("The most useful material in the universe. Made of everything you can get.")
                .stackMod(5)
                .recipe(new ItemRecipePrototype {
                    cost = 1,
                    requiredResearch = ResearchId.PipeInfrastructure,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.Platform, InventoryItemCategory.SpecialBuilding, "Platform")
                .stackMod(5)
                .recipe(new ItemRecipePrototype {
                    cost = 1,
                    requiredResearch = ResearchId.PipeDecking,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.LightUnit, InventoryItemCategory.Building, "Light Unit")
                .description("A placeable and self powered emergency lighting solution.")
                .recipe(new ItemRecipePrototype {
                    cost = 5,
                    requiredResearch = ResearchId.IlluminationInfrastructure,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.GreenSlate, InventoryItemCategory.UpgradeSlate, "Green upgrade slate")
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.Socket, InventoryItemCategory.UpgradeSlate, "Fluid Socket")
                .description("Gives access to the fluid inside.")
                .recipe(new ItemRecipePrototype {
                    cost = 100,
                    requiredResearch = ResearchId.WildSpark,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.OverrideModule, InventoryItemCategory.UpgradeSlate, "Override Module")
                .description("A hacking tool for opening high security things.")
                .recipe(new ItemRecipePrototype  {
                    cost = 100,
                    requiredResearch = ResearchId.AetherHacking,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.HackSpike, InventoryItemCategory.UpgradeSlate, "Hack Spike")
                .description("A simple hacking tool for opening locked things.")
                .recipe(new ItemRecipePrototype {
                    cost = 60,
                    requiredResearch = ResearchId.AdvancedVending,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.PowerCell, InventoryItemCategory.UpgradeSlate, "Power Cell")
                .description("Used to upgrade machines.")
                .recipe(new ItemRecipePrototype {
                    cost = 100,
                    requiredResearch = ResearchId.SparkHacking,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.CapacityBottle, InventoryItemCategory.UpgradeSlate, "Capacity bottle")
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.DisintegratorCharge, InventoryItemCategory.SpecialBuilding, "Disintegrator Charge")
                .description("Packaged nanites which can recycle objects made of Obtainium instantly.")
                .recipe(new ItemRecipePrototype {
                    cost = 10,
                    requiredResearch = ResearchId.CanisterRecycling,
                })
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.PlasmaCell, InventoryItemCategory.UpgradeSlate, "Plasma Cell")
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.Substrate, InventoryItemCategory.UpgradeSlate, "Tech Substrate")
                .description("A crystalline structure that serves as both Processor and Memory for modern computing.")
                .build(),

            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.IndexProcessor, InventoryItemCategory.UpgradeSlate, "Index Processor").build(),
            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.EnduranceProcessor, InventoryItemCategory.UpgradeSlate, "Endurance Processor").build(),
            new InventoryItemPrototypes.Builder(InventoryItemPrototypeId.GoalProcessor, InventoryItemCategory.UpgradeSlate, "Goal Processor").build(),
        };

        // Fixed slot count: every InventoryItemPrototypeId value with an entry must be below 25,
        // since the id's byte value indexes this array.
        byte length = 25;
        itemPrototypes = new InventoryItemPrototype[length];

        foreach (var entry in entries) {
            // A second entry with the same id trips this assert instead of overwriting the first.
            SUtil.ReleaseAssert(itemPrototypes[(byte)entry.id] == null);
            itemPrototypes[(byte)entry.id] = entry;
        }

        for (byte i = 0; i < length; i++) {
            // Defined ids from 1 to 24 must each have an entry; value 0 is exempt and may stay
            // null.
            if (Enum.IsDefined(typeof(InventoryItemPrototypeId), i) && i != 0) {
                SUtil.ReleaseAssert(itemPrototypes[i] != null);
            }
        }
    }

    /// <summary>
    /// Array lookup by byte value; it can return null for value 0 or for a value with no enum
    /// member.
    /// </summary>
    public InventoryItemPrototype this[InventoryItemPrototypeId id] {
        get => itemPrototypes[(byte)id];
    }

    public void addItemTooltip(TooltipElement tooltip, InventoryItemPrototypeId itemId, bool includeRecipe = false, bool includeMod = false, bool includeDescription = true)
    {
        // Reads through the static instance, so this works only once instance has been assigned.
        InventoryItemPrototype proto = instance[itemId];

        string title = proto.name;
        // Example: Obtainium has stackMod 5, so with includeMod set the heading reads "Obtainium
        // x5"; with stackMod 1 or includeMod off the name stays bare.
        if (proto.stackMod > 1 && includeMod) title += $" x{proto.stackMod}";
        var nameElement = new Label {
            name = "heading",
            text = title
        };
        // The heading uses hudtext-large; the labels after it use hudtext, and the research
        // warning also gets incorrect.
        nameElement.AddToClassList("hudtext-large");
        tooltip.Add(nameElement);

        // research/recipe
        bool researchRecipe = proto.recipe != null && proto.recipe.requiredResearch != ResearchId.Base && includeRecipe;
        // Unlock state comes from the current world's research data, so Socket, for example, shows
        // "Requires research WildSpark" only until that research is unlocked.
        if (researchRecipe && !PiperMain.p.game.world.data.researchData.getUnlocked(proto.recipe.requiredResearch))
        {
            var notResearched = new Label
            {
                name = "description",
                text = $"Requires research {proto.recipe.requiredResearch}",
            };
            notResearched.AddToClassList("hudtext");
            notResearched.AddToClassList("incorrect");
            tooltip.Add(notResearched);
        }
        // The cost line is added whenever a recipe exists and includeRecipe is set, unlocked or
        // not; e.g. Hack Spike reads "Costs 60 Obtainium".
        if (proto.recipe != null && includeRecipe)
        {
            var recipeCost = new Label
            {
                name = "description",
                text = $"Costs {proto.recipe.cost} Obtainium",
            };
            recipeCost.AddToClassList("hudtext");
            tooltip.Add(recipeCost);
        }

        // Labels are appended in order heading, research warning, cost, description; items built
        // without a description call keep the empty default and skip this last one.
        if (proto.description != "" && includeDescription)
        {
            var descriptionElement = new Label
            {
                name = "description",
                text = proto.description,
            };
            descriptionElement.AddToClassList("hudtext");
            tooltip.Add(descriptionElement);
        }
    }
}
