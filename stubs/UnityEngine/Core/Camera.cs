// Stand-in for Unity's Camera (Unity is not available here): a perspective camera on its transform; Camera.main is the first enabled camera tagged or named MainCamera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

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
        public float aspect => (float)Screen.width / Screen.height;

        public Ray ViewportPointToRay(Vector3 p)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((p.x * 2 - 1) * h * aspect, (p.y * 2 - 1) * h, 1);
            Vector3 origin = transform.position;
            return new Ray(origin + transform.TransformDirection(local) * nearClipPlane, transform.TransformDirection(local));
        }
        public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(new Vector3(p.x / pixelWidth, p.y / pixelHeight, 0));
    }
}
