/// <summary>
/// Names a platform prop and converts implicitly into a DeletePlatform InputAction carrying it.
/// </summary>
public struct DeletePlatformData
{
    public PropNetworkIdentifier platform;

    public static implicit operator InputAction(DeletePlatformData data)
    {
        return new InputAction { type = InputActionType.DeletePlatform, data = { deletePlatform = data } };
    }
}
