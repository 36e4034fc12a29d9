/// <summary>
/// Platform placement request between two platform points, converted implicitly into an InputAction
/// tagged PlacePlatform.
/// </summary>
public struct PlacePlatformData
{
    public PlatformPointNetworkIdentifier source;
    public PlatformPointNetworkIdentifier destination;

    public static implicit operator InputAction(PlacePlatformData data)
    {
        return new InputAction { type = InputActionType.PlacePlatform, data = { placePlatform = data } };
    }
}
