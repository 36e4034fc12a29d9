using UnityEngine;

public interface IAmMovable
{
    PropHandle GetHandle();
    GameObject GetGameObject();

    // can be grabbed by the super tool
    public bool isSuperAccessable()
    {
        return false;
    }
}
