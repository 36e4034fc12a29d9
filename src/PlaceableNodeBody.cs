/*
 * Placeable object type for node bodies, adding no members of its own.
 */
using UnityEngine;

public class PlaceableNodeBody : PlaceableObject {}
