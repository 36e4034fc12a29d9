/*
 * Builds, at construction, a table of prop prototypes indexed by PropPrototypeId, with one entry
 * per defined nonzero id. Each entry comes from a chained Builder that sets name, cost, linked
 * inventory item, description and upgrade slot groups. Its build() then loads the prop's prefab
 * from Resources and instantiates it under an inactive parent. From that temporary copy it reads
 * node connection points, tooltip delegates, wireframe meshes and bounds, then destroys the copy.
 * The constructor asserts that no id is built twice and that every defined nonzero id got an
 * entry.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Unity.VisualScripting;


public class PropPrototypes
{
    /// <summary>
    /// Shared table that other code reads through PropPrototypes.instance[id]. SystemInit.init
    /// assigns it after InventoryItemPrototypes.instance, which build() writes to.
    /// </summary>
    public static PropPrototypes instance;

    /// <summary>
    /// Indexed directly by the numeric id value and sized to the largest enum value plus one, so
    /// slot 0 stays null.
    /// </summary>
    public PropPrototype[] prototypes { get; private set; }

    /// <summary>
    /// No bounds or null check: an id above the largest enum value throws IndexOutOfRangeException,
    /// and id 0 returns null.
    /// </summary>
    public PropPrototype this[PropPrototypeId id] => prototypes[(int)id];


    /// <summary>
    /// Accumulates settings on one PropPrototype. Setters return this so calls chain, and build()
    /// finishes and returns that same object. nextSlateGroup counts the upgrade groups closed so
    /// far and labels the slots added by the next group.
    /// </summary>
    class Builder
    {
        public int nextSlateGroup = 0;
        public PropPrototype prototype = new PropPrototype();
        public Builder(PropPrototypeId id)
        {
            prototype.id = id;
            // Starting at None makes build() skip the inventory back-link and use the name
            // fallback unless item() is called.
            prototype.itemId = InventoryItemPrototypeId.None;
        }
        

        public Builder costs(int craftCost)
        {
            prototype.craftCost = craftCost;
            return this;
        }

        public Builder item(InventoryItemPrototypeId itemId)
        {
            prototype.itemId = itemId;
            return this;
        }

        public Builder name(String name)
        {
            prototype.name = name;
            return this;
        }

        public Builder description(String description)
        {
            prototype.description = description;
            return this;
        }

        /// <summary>
        /// Opens a slot group whose build() returns to this Builder, so each group reads
        /// upgrade().slot(...).build(). All slots added before that build() share the current
        /// nextSlateGroup.
        /// </summary>
        public UpgradeSlotGroupBuilder upgrade()
        {
            return new UpgradeSlotGroupBuilder(this);
        }

        /// <summary>
        /// Builder calls fill the prototype first, then the prefab-derived data is read. Bounds
        /// must come after fetchBlobMeshData because calculateBounds prefers the wireframe triangle
        /// mesh that call sets.
        /// </summary>
        public PropPrototype build()
        {
            // Records this prop's id as placedBuildingId on the linked item. This needs
            // InventoryItemPrototypes.instance to exist already.
            if (prototype.itemId != InventoryItemPrototypeId.None)
            {
                InventoryItemPrototypes.instance[prototype.itemId].placedBuildingId = prototype.id;
            }
            // Unnamed props take the item id's enum name; e.g. PlaceableLamp would be named
            // "LightUnit" had name() not been called.
            if (prototype.name == null)
            {
                prototype.name = prototype.itemId.ToString();
            }

            // load prefab
            var prefab = Resources.Load<GameObject>($"PropPrefabs/{prototype.id}");
            // The prefab path is the enum member name, e.g. PropPrefabs/FoamGen. An absent prefab
            // or PropBehaviour aborts construction with an exception.
            SUtil.ReleaseAssert(prefab != null, $"couldn't find PropPrefabs/{prototype.id}");
            prototype.prefab = prefab.GetComponent<PropBehaviour>();
            SUtil.ReleaseAssert(prototype.prefab, $"PropPrefabs/{prototype.id} is missing PropBehaviour");

            // make temp instance of the prefab
            var tempParent = new GameObject();
            // process() in calculateBounds tests activeSelf, not activeInHierarchy, so this
            // inactive parent does not hide the copy's meshes from the bounds.
            tempParent.SetActive(false); // for speed!

            // The copy exists only to read its children's transforms; it is destroyed with
            // tempParent before build() returns.
            PropBehaviour tempInstance = MonoBehaviour.Instantiate(prototype.prefab, tempParent.transform);

            // load nodes
            SUtil.ReleaseAssert(tempInstance.PropPrototypeId == prototype.id, $"PropPrefabs/{prototype.id} has incorrect PropPrototypeId");
            // Node order follows myNodeBodies, and that position is the index
            // ConnectionPoint.getPosition uses to look a node up in prototype.nodes.
            SUtil.ReleaseAssert(tempInstance.myNodeBodies.Count <= Prop.MAX_NODE_COUNT, $"{prototype.id} has too many nodes!");
            foreach (NodeBody nodeBody in tempInstance.myNodeBodies)
            {
                var node = new NodePrototype();
                foreach (var lp in nodeBody.myConnectionPointBodies)
                {
                    // Converts each point into the prop root's local space, so the stored offset
                    // and direction don't depend on where the copy sits.
                    // ConnectionPoint.getPosition later rotates them by the placed prop's Euler
                    // angles and adds its position.
                    Vector3 relativePosition = tempInstance.transform.InverseTransformPoint(lp.transform.position);
                    Vector3 relativeDirection = tempInstance.transform.InverseTransformDirection(lp.transform.forward);
                    node.connections.Add(new ConnectionPointPrototype()
                    {
                        pipeType = lp.editorOnly_pipeType,
                        connectionType = lp.editorOnly_connectionPointType,
                        staticItemType = lp.editorOnly_fluidType,
                        positionRelativeToProp = (Vec3f)relativePosition,
                        directionRelativeToProp = (Vec3f)relativeDirection,
                    });
                }
                prototype.nodes.Add(node);
            }

            fetchTooltipMethods(tempInstance);
            fetchBlobMeshData(tempInstance.gameObject);

            prototype.bounds = calculateBounds(tempInstance.gameObject); // must be after blob numbers load

            // clean up temp
            UnityEngine.Object.DestroyImmediate(tempParent);

            return prototype;
        }

        /// <summary>
        /// Binds the tooltip callbacks to public static methods named staticCreateTooltip and
        /// staticUpdateTooltip on the behaviour's concrete type, or on its nearest base type that
        /// declares one. When none is found it falls back to PropBehaviour's base versions. A
        /// method with the right name but the wrong signature makes CreateDelegate throw
        /// ArgumentException, which is rethrown with the type name.
        /// </summary>
        void fetchTooltipMethods(PropBehaviour tempInstance)
        {
            // the static methods are found by name through reflection

            // iterates up the type hierarchy to find the method, needed if not overridden
            System.Reflection.MethodInfo getMethod(Type type, string methodName)
            {
                // Without BindingFlags.FlattenHierarchy, GetMethod does not return static methods
                // inherited from a base class, hence the manual walk up BaseType.
                var m = type.GetMethod(methodName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                if (m == null && type.BaseType != null)
                {
                    // search up the BaseType chain
                    return getMethod(type.BaseType, methodName);
                }
                return m;
            }

            var behaviourType = tempInstance.GetType();
            var staticCreate = getMethod(behaviourType, "staticCreateTooltip");
            if (staticCreate != null)
            {
                try
                {
                    prototype.createTooltip = (Func<PropHandle, TooltipElement>)Delegate.CreateDelegate(typeof(Func<PropHandle, TooltipElement>), staticCreate);
                }
                catch (System.ArgumentException)
                {
                    throw new System.Exception("method staticCreateTooltip on " + behaviourType.FullName + " has bad signature!");
                }
            }
            else
            {
                // use base builder
                prototype.createTooltip = PropBehaviour.baseStaticCreateTooltip;
            }
            var staticUpdate = getMethod(behaviourType, "staticUpdateTooltip");
            if (staticUpdate != null)
            {
                try
                {
                    prototype.updateTooltip = (Action<PropHandle, TooltipElement>)Delegate.CreateDelegate(typeof(Action<PropHandle, TooltipElement>), staticUpdate);
                }
                catch (System.ArgumentException)
                {
                    throw new System.Exception("method staticUpdateTooltip on " + behaviourType.FullName + " has bad signature!");
                }
            }
            else
            {
                prototype.updateTooltip = PropBehaviour.baseStaticUpdateTooltip;
            }
        }

        /// <summary>
        /// When a WireframeData is found, both of its meshes must be set, and the complex mesh is
        /// parsed from the complexMesh asset's text. Otherwise the wireframe fields stay unset and
        /// calculateBounds walks renderers instead.
        /// </summary>
        void fetchBlobMeshData(GameObject tempInstance)
        {
            var wireframeData = tempInstance.GetComponentInChildren<WireframeData>();
            if (wireframeData == null)
            {
                return;
            }
            SUtil.ReleaseAssert(wireframeData.triangleMesh != null && wireframeData.complexMesh != null, $"Bad wireframe data on prop {prototype.id}!");
            prototype.wireframeTriangleMesh = wireframeData.triangleMesh;
            prototype.wireframeComplexMesh = new();
            prototype.wireframeComplexMesh.loadFromObjString(wireframeData.complexMesh.text);
        }

        /// <summary>
        /// Starts from PropBounds.initial() and expands it by every vertex considered. With a
        /// wireframe triangle mesh, only that mesh's untransformed vertices count. Otherwise
        /// process() walks the copy's hierarchy and adds the world-space vertices of each enabled
        /// MeshRenderer that has a MeshFilter.
        /// </summary>
        PropBounds calculateBounds(GameObject initialItem)
        {
            void checkMesh(Mesh mesh)
            {
            }

            PropBounds bounds = PropBounds.initial();
            void process(GameObject obj)
            {
                // The return comes before the child loop, so an object with activeSelf false is
                // skipped together with its whole subtree.
                if (!obj.activeSelf)
                {
                    return;
                }
                var filter = obj.GetComponent<MeshFilter>();
                var renderer = obj.GetComponent<MeshRenderer>();
                if (renderer != null && filter != null)
                {
                    if (renderer.enabled)
                    {
                        checkMesh(filter.sharedMesh);
                        for (int i = 0; i < filter.sharedMesh.vertices.Length; i++)
                        {
                            Vector3 vertex = obj.transform.TransformPoint(filter.sharedMesh.vertices[i]);
                            bounds.expand(vertex);
                        }
                    }
                }

                foreach (Transform child in obj.transform)
                {
                    process(child.gameObject);
                }
            }

            // Taking this branch skips the renderer walk entirely, and its vertices stay in the
            // mesh's own space without the prefab's transforms.
            if (prototype.wireframeTriangleMesh != null)
            {
                checkMesh(prototype.wireframeTriangleMesh);
                // just use the tri mesh
                for (int i = 0; i < prototype.wireframeTriangleMesh.vertices.Length; i++)
                {
                    Vector3 vertex = prototype.wireframeTriangleMesh.vertices[i];
                    bounds.expand(vertex);
                }
                return bounds;
            }
            process(initialItem);
            return bounds;
        }
    };
    /// <summary>
    /// Adds slots to the owning Builder's prototype, tagged with the current group number, and
    /// build() advances that number. E.g. SourceSpark's two upgrade() chains give one Socket slot
    /// in group 0 and one in group 1.
    /// </summary>
    class UpgradeSlotGroupBuilder
    {
        Builder builder;

        public UpgradeSlotGroupBuilder(Builder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Slots are appended in call order, and None is accepted as an item type, as BoxCrate and
        /// Locker use.
        /// </summary>
        public UpgradeSlotGroupBuilder slot(InventoryItemPrototypeId itemType)
        {
            builder.prototype.upgradeSlots.Add(new UpgradeSlotPrototype
            {
                itemType = itemType,
                group = builder.nextSlateGroup
            });
            return this;
        }

        public Builder build()
        {
            // The number advances when a group closes, so an upgrade() with no slot() still
            // consumes a group number.
            builder.nextSlateGroup++;
            return builder;
        }
    }

    /// <summary>
    /// Each build() runs while this array initializer is evaluated, so every prefab loads here.
    /// PlaceableLamp's item link also needs InventoryItemPrototypes.instance at this point.
    /// </summary>
    public PropPrototypes()
    {
        var init = new[]
        {
            new Builder(PropPrototypeId.CollectableDrone)
                .name("Drone")
                .build(),
            new Builder(PropPrototypeId.CollectableCarbine)
                .name("Carbine")
                .build(),
            new Builder(PropPrototypeId.CollectableRifle)
                .name("Rifle")
                .build(),

            new Builder(PropPrototypeId.IntermediatePipeSphere)
                .build(),

            new Builder(PropPrototypeId.FoamGen)
                .name("Foam Generator")
                .costs(30)
                .build(),
            new Builder(PropPrototypeId.SourceMultiOperations)
                .name("Aether source")
                .upgrade().slot(InventoryItemPrototypeId.Socket).build()
                .upgrade().slot(InventoryItemPrototypeId.Socket).build()
                .upgrade().slot(InventoryItemPrototypeId.Socket).build()
                .build(),


            new Builder(PropPrototypeId.Congealer)
                .name("Congealer")
                .costs(100)
                .build(),

            new Builder(PropPrototypeId.Loom)
                .name("Loom")
                .costs(100)
                .build(),

            new Builder(PropPrototypeId.BioVat)
                .name("Bio Vat")
                .costs(100)
                .build(),

            new Builder(PropPrototypeId.Cauldron)
                .name("Cauldron")
                .costs(100)
                .build(),

            new Builder(PropPrototypeId.Refinery)
                .name("Refinery")
                .costs(100)
                .build(),
            new Builder(PropPrototypeId.Reducer)
                .name("Reducer")
                .costs(100)
                .build(),

            new Builder(PropPrototypeId.NanitePress)
                .costs(100)
                .name("Nanite Press")
                .build(),
            new Builder(PropPrototypeId.Fabricator)
                .costs(50)
                .name("Fabricator")
                .build(),

            new Builder(PropPrototypeId.SourceSpark)
                .name("Spark source")
                .upgrade().slot(InventoryItemPrototypeId.Socket).build()
                .upgrade().slot(InventoryItemPrototypeId.Socket).build()
                .build(),
            new Builder(PropPrototypeId.SourceFlux)
                .build(),
            new Builder(PropPrototypeId.SourceMatter)
                .build(),

            new Builder(PropPrototypeId.TeleportPad)
                .name("Teleport Pad")
                .build(),


            new Builder(PropPrototypeId.BrokenPipe)
                .build(),
            new Builder(PropPrototypeId.PipePuzzle)
                .build(),

            new Builder(PropPrototypeId.EndGoalSink)
                .name("Overclocker")
                .description("Increases the speed of the nearest ship system.")
                .costs(50)
                .upgrade().slot(InventoryItemPrototypeId.PowerCell).build()
                .upgrade().slot(InventoryItemPrototypeId.PlasmaCell).build()
                .build(),

            new Builder(PropPrototypeId.PipePassThrough)
                .build(),
            new Builder(PropPrototypeId.Platform)
                .build(),

            new Builder(PropPrototypeId.VendingMachine)
                .costs(100)
                .name("Vending Machine")
                .description("Can turn Obtainium into many useful items. New recipes are unlocked by connecting Research Nodes.")
                .build(),
            new Builder(PropPrototypeId.ToolRack)
                .name("Tool Rack")
                .description("A handheld tool that can be refined into Obtainium. The ship will replace it over time.")
                .build(),
            new Builder(PropPrototypeId.CanisterRack)
                .name("Canister Rack")
                .description("Canisters be refined into large amounts of Obtainium. The ship will replace them over time.")
                .build(),
            new Builder(PropPrototypeId.OverheadLocker)
                .name("Overhead Locker")
                .description("Contains equipment that can be refined into Obtainium. The ship will replace it over time.")
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.OxyRack)
                .name("Atmo Station")
                .description("The canister can be refined into Obtainium. The ship will replace it over time. ")
                .build(),

            new Builder(PropPrototypeId.LootablePanel)
                .name("Maintenance Panel")
                .description("The tools inside but can be refined into Obtainium. The ship will replace them over time.")
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),

            new Builder(PropPrototypeId.DoorSingleItem)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorSingleGlass)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorGarageItem)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorMaint)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.DoorTriplePanel)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            new Builder(PropPrototypeId.BoxCrate)
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.Locker)
                .upgrade().slot(InventoryItemPrototypeId.None).build()
                .build(),
            new Builder(PropPrototypeId.DoorHatch)
                .upgrade().slot(InventoryItemPrototypeId.HackSpike).build()
                .build(),
            
            new Builder(PropPrototypeId.SourceMulti)
                .upgrade().slot(InventoryItemPrototypeId.PowerCell).build()
                .upgrade().slot(InventoryItemPrototypeId.PowerCell).build()
                .build(),
            new Builder(PropPrototypeId.SourceSmall)
                .build(),
            new Builder(PropPrototypeId.SourceSingle)
                .build(),

            new Builder(PropPrototypeId.CollectableGreenSlate)
                .build(),
            new Builder(PropPrototypeId.CollectablePowerCell)
                .build(),
            new Builder(PropPrototypeId.CollectableGeneric)
                .build(),
            new Builder(PropPrototypeId.CollectableOverrideModule)
                .build(),
            new Builder(PropPrototypeId.CollectableHackSpike)
                .build(),
            new Builder(PropPrototypeId.CollectableComponent)
                .build(),
            new Builder(PropPrototypeId.CollectableStruct)
                .build(),
            new Builder(PropPrototypeId.CollectableCart)
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterLong)
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterShort)
                .build(),
            new Builder(PropPrototypeId.CollectableChairBacked)
                .build(),
            new Builder(PropPrototypeId.CollectableChairControl)
                .build(),
            new Builder(PropPrototypeId.CollectableStool)
                .build(),
            new Builder(PropPrototypeId.CollectableWorkshopTable)
                .build(),
            new Builder(PropPrototypeId.CollectableSlideRack)
                .name("Rack")
                .build(),
            new Builder(PropPrototypeId.CollectableObtainiumTank)
                .name("Tank")
                .build(),
            new Builder(PropPrototypeId.CollectableOrbReactor)
                .name("Reactor")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskSingle)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableControlDeskLong)
                .name("Workstation")
                .build(),
            new Builder(PropPrototypeId.CollectableScreen)
                .name("Screen")
                .build(),
            new Builder(PropPrototypeId.CollectableKeyboard)
                .name("Keyboard")
                .build(),
            new Builder(PropPrototypeId.CollectableCanisterCrate)
                .name("Crate")
                .build(),
            new Builder(PropPrototypeId.CollectableLocker)
                .name("Locker")
                .build(),
            new Builder(PropPrototypeId.CollectablePlasmaCell)
                .build(),
            new Builder(PropPrototypeId.JunkObject)
                .build(),

            new Builder(PropPrototypeId.PlaceableLamp)
                .name("Lamp")
                .item(InventoryItemPrototypeId.LightUnit)
                .costs(10)
                .build(),

            new Builder(PropPrototypeId.SubstrateMaker)
                .name("Substrate Maker")
                .build(),

            new Builder(PropPrototypeId.LifeSupport)
                .name("Life Support")
                .build(),

            new Builder(PropPrototypeId.ResearchNode)
                .name("Research Node")
                .upgrade().slot(InventoryItemPrototypeId.Substrate).build()
                .build(),

            new Builder(PropPrototypeId.Consolidator)
                .name("Consolidator")
                .description("Turns FixFoam into Scrap.")
                .costs(100)
                .upgrade().slot(InventoryItemPrototypeId.PowerCell).build()
                .build(),

            new Builder(PropPrototypeId.SecretCompartment)
                .name("Secret Compartment")
                .build(),
        };
        // Sizes the table from the largest enum value; e.g. a largest value of 70 gives 71 slots,
        // indexed 0 to 70.
        int maxValue = Enum.GetValues(typeof(PropPrototypeId)).Cast<PropPrototypeId>().Select(x => (int)x).Max();
        prototypes = new PropPrototype[maxValue+1]; // 1-based, id 0 is invalid
        foreach (var prop in init)
        {
            // Two builders for the same id fail here instead of one replacing the other.
            SUtil.ReleaseAssert(prototypes[(int)prop.id] == null);
            prototypes[(int)prop.id] = prop;
        }

        // check we got them all
        for (byte id = 0; id <= maxValue; id++)
        {
            // Every defined nonzero id must have been built, so an id added to PropPrototypeId
            // without a Builder entry fails at startup.
            if (Enum.IsDefined(typeof(PropPrototypeId), id) && id != 0)
            {
                SUtil.ReleaseAssert(prototypes[id] != null);
            }
        }
    }

    /// <summary>
    /// Appends labels in this order: the prop's name as heading, the required research, the cost,
    /// then the description when the prototype has one. The cost comes from the argument, not
    /// craftCost. The research line gets the "incorrect" class while the current world's research
    /// data reports that research as locked.
    /// </summary>
    public static void AddPropTooltipWithCostAndTech(TooltipElement tooltip, PropPrototypeId propId, ResearchId researchId, int cost)
    {
        var proto = instance[propId];
        Label heading = new() { name = "heading" };
        heading.text = proto.name;
        heading.AddToClassList("hudtext-large");
        tooltip.Add(heading);

        Label techDescription = new() { name = "description" };
        techDescription.text = $"Requires research {researchId}";
        techDescription.AddToClassList("hudtext");
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(researchId))
        {
            techDescription.AddToClassList("incorrect");
        }
        tooltip.Add(techDescription);


        Label costDescription = new() { name = "description" };
        costDescription.text = $"Costs {cost} Obtainium";
        costDescription.AddToClassList("hudtext");
        tooltip.Add(costDescription);
        if (proto.description != null)
        {
            Label description = new() { name = "description" };
            description.text = proto.description;
            description.AddToClassList("hudtext");
            tooltip.Add(description);
        }
    }

}
