/*
 * Binds MultiSourceBehaviour to the SourceSpark prototype, with no members of its own.
 */
using static PropLogic;

public class SourceSparkBehaviour : MultiSourceBehaviour
{
    public SourceSparkBehaviour() : base(PropPrototypeId.SourceSpark)
    {
    }
}
