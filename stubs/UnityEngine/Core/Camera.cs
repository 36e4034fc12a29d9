// Stand-in for Unity's Camera (Unity is not available here): a perspective camera on its transform; Camera.main is the first enabled camera tagged or named MainCamera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main
        {
            get
            {
                foreach (Camera c in SceneRegistry.Find<Camera>(false))
                {
                    if (c.enabled && (c.CompareTag("MainCamera") || c.name == "MainCamera" || c.name == "Main Camera")) return c;
                }
                return null;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
    }
}
