/*
 * Describes one kind of prop: its id, the item it is crafted as and its craft cost, display text,
 * upgrade slots and nodes, prefab, tooltip callbacks, wireframe geometry and bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PropPrototype
{
    public PropPrototypeId id;
    public InventoryItemPrototypeId itemId;
    public int craftCost;
    public string name;
    public string description;
    public List<UpgradeSlotPrototype> upgradeSlots = new();
    public List<NodePrototype> nodes = new();
    public PropBehaviour prefab;
    public Func<PropHandle, TooltipElement> createTooltip;
    public Action<PropHandle, TooltipElement> updateTooltip;
    public Mesh wireframeTriangleMesh;
    public ComplexPolygonMesh wireframeComplexMesh;
    public PropBounds bounds;
}
