// one gameplay action, copied raw into network packets and replays (80 bytes)
public struct InputAction
{
    public int sequenceNumber;
    public InputActionType type;
    public AllocatorContextData allocatorData;
    public InputActionData data;
}
