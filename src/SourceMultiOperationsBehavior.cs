/*
 * Binds MultiSourceBehaviour to the SourceMultiOperations prototype, with no members of its own.
 */
using static PropLogic;

public class SourceMultiOperationsBehavior : MultiSourceBehaviour
{
    public SourceMultiOperationsBehavior() : base(PropPrototypeId.SourceMultiOperations)
    {
    }
}
