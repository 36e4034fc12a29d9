/*
 * Every member shares offset zero, so the struct is as large as its biggest member and writing one
 * member overwrites the bytes of the rest. PropLogic picks the member to read from the prop's
 * prototype id and uses it to drive crafting, item making, refilling and collection.
 */
using System.Runtime.InteropServices;

// per-family prop state: which member is in use follows from the prop's prototype
[StructLayout(LayoutKind.Explicit)]
public struct PropData
{
    [FieldOffset(0)] public MultiPart multiPart;
    [FieldOffset(0)] public RefreshableItemExtraData refreshable;
    [FieldOffset(0)] public Door door;
    [FieldOffset(0)] public Junk junk;
    [FieldOffset(0)] public Telepad telepad;
    [FieldOffset(0)] public Collectable collectable;
    [FieldOffset(0)] public ResearchNode researchNode;
    [FieldOffset(0)] public Passthrough passthrough;
    [FieldOffset(0)] public Platform platform;
    [FieldOffset(0)] public SlotCrafter slotCrafter;
    [FieldOffset(0)] public ItemMaker itemMaker;

    public struct MultiPart
    {
        int collectedBits; // a collected part is hidden

        public bool getCollected(int part) { return Bit.get(collectedBits, part); }
        public void setCollected(int part, bool collected) { Bit.set(ref collectedBits, part, collected); }
    }

    public struct Door
    {
        public int sectorIndex;
        /// <summary>
        /// trySetUpgradeSlot lets a door be upgraded only once this research is unlocked.
        /// </summary>
        public ResearchId accessLevel;
    }

    public struct Junk
    {
        public int meshIndex;
        /// <summary>
        /// Disintegrating a JunkObject gives one givenItem and, unless neededItem is None, costs
        /// one neededItem.
        /// </summary>
        public InventoryItemPrototypeId givenItem;
        public InventoryItemPrototypeId neededItem;
    }

    public struct Telepad
    {
        public int group;
    }

    public struct Collectable
    {
        public InventoryItemPrototypeId givenItem;
        /// <summary>
        /// CollectCollectable adds this amount of givenItem.
        /// </summary>
        public int amount;
        public ResearchId requiredId;
    }

    public struct ResearchNode
    {
        public ResearchId researchId;
    }

    public struct Passthrough
    {
        public FluidPrototypeId fluid;
        public Vec3f pos1, rot1, pos2, rot2;
    }

    public struct Platform
    {
        public PropHandle next, previous;
        public bool grounded;
    }

    public struct SlotCrafter
    {
        public int slotCount;
        public InventoryItemPrototypeId recipe;
        public ulong nextMakeTick; // ulong.MaxValue when idle
        /// <summary>
        /// A slot whose input bit is set and output bit clear is being crafted; when the timer
        /// expires, updateFabricator moves it to output.
        /// </summary>
        int inputBits;
        int outputBits;

        public bool getInput(int slot) { return Bit.get(inputBits, slot); }
        public void setInput(int slot, bool value) { Bit.set(ref inputBits, slot, value); }
        public bool getOutput(int slot) { return Bit.get(outputBits, slot); }
        public void setOutput(int slot, bool value) { Bit.set(ref outputBits, slot, value); }
    }

    public struct ItemMaker
    {
        /// <summary>
        /// Used by the Consolidator (storedCount up to maxStored, connectionCount counting
        /// satisfied nodes) and by the VendingMachine (inputCount up to maxInput).
        /// </summary>
        public int storedCount;
        public int maxStored;
        public int maxInput;
        public int inputCount;
        public int connectionCount;
        public ulong nextMakeTick;
    }
}
