/// <summary>
/// Prop placement request that converts implicitly into a PlacePropWithCost InputAction, copied
/// whole into the matching data slot.
/// </summary>
public struct PlacePropWithCostData
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlacePropWithCostData data)
    {
        return new InputAction { type = InputActionType.PlacePropWithCost, data = { placePropWithCost = data } };
    }
}
