// Stand-in for the Unity.VisualScripting helpers the game calls (Unity is not available here).
using UnityEngine;

namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        public static string FirstCharacterToUpper(this string s) =>
            string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
    }

    public static class ComponentHolderProtocol
    {
        public static T AddComponent<T>(this Object uo) where T : Component =>
            uo is GameObject go ? go.AddComponent<T>() : ((Component)uo).gameObject.AddComponent<T>();
    }
}
