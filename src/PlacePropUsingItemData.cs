/// <summary>
/// Has the same fields as the cost-paying placement. The implicit conversion tags the InputAction
/// PlacePropUsingItem but stores the values field by field in its placePropWithCost slot.
/// </summary>
public struct PlacePropUsingItemData
{
    public PropPrototypeId propPrototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public static implicit operator InputAction(PlacePropUsingItemData data)
    {
        return new InputAction
        {
            type = InputActionType.PlacePropUsingItem,
            data = { placePropWithCost = { propPrototypeId = data.propPrototypeId, position = data.position, eulerRotation = data.eulerRotation } },
        };
    }
}
