using UnityEngine;

public interface IAmMovable
{
    GameObject GetGameObject();

    // can be grabbed by the super tool
    public bool isSuperAccessable()
    {
        return false;
    }
}
