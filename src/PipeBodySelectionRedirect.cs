using UnityEngine;

// On a pipe's collider: the pipe it belongs to.
public class PipeBodySelectionRedirect : MonoBehaviour
{
    public PipeBody redirectTo;
}
