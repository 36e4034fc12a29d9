/*
 * Builds a tube mesh along a pipe's points, places rings on it, and tints every renderer by the
 * fluid the pipe carries. Awake creates the mesh and property block. setup stores the pipe line
 * and calls rebuild, which recreates the spline, mesh and rings. updateMaterial pushes flow and
 * colour values at the end of rebuild and again from Update on one tick in six.
 */
using System;
using UnityEngine;
using UnityEngine.Splines;
using Mesh = UnityEngine.Mesh;

public class PipeSplineBehaviour : MonoBehaviour
{
    [NonSerialized]
    public PipeLine pipeLine;
    Mesh mesh;
    public float radius = 0.25f;
    public int sides = 8;
    public int segmentsPerMetre = 12;
    public float cornerOffset = 0.4f;
    public float cornerCpOffset = 0.1f;
    public float ringsPerMetre = 0.5f;
    public GameObject ringPrefab;
    public GameObject endRingPrefab;
    /// <summary>
    /// Scratch block reused for every renderer. Each pass first reads the renderer's existing
    /// values into it, so properties not set here are kept.
    /// </summary>
    private MaterialPropertyBlock contentsBlock;
    void Awake()
    {
        mesh = new Mesh();
        // setup and rebuild write into this mesh, so Awake must run before setup.
        GetComponent<MeshFilter>().mesh = mesh;
        contentsBlock = new MaterialPropertyBlock();
    }

    public void setup(PipeLine pipeLine)
    {
        this.pipeLine = pipeLine;
        rebuild(false);
    }

    /// <summary>
    /// Ring instances owned by this pipe; rebuild destroys and clears them before placing new ones.
    /// </summary>
    System.Collections.Generic.List<GameObject> rings = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// Needs pipeLine set with at least one point; with a single point the start and end pointers
    /// are the same point.
    /// </summary>
    public unsafe void rebuild(bool disableRings)
    {
        foreach (var ring in rings)
        {
            Destroy(ring);
        }
        rings.Clear();
        var pStart = pipeLine.points[0].p;
        var pEnd = pipeLine.points[^1].p;
        var intermediatePoints = new System.Collections.Generic.List<Vector3>();
        // Room for every point plus the two possible extra points at the ends.
        intermediatePoints.Capacity = pipeLine.points.Count + 2;
        // A non-intermediate start gets an extra point half a unit along its forward direction,
        // added before the start itself, so the tube begins out from the connection and runs into
        // it.
        if (pStart->connectionType != ConnectionPointType.IntermediateConnection)
        {
            var start = pStart->getPosition(PiperMain.p.game.world);
            var direction = pStart->getForwardsDirection(PiperMain.p.game.world);
            intermediatePoints.Add(start + direction * 0.5f);
        }
        for (int i = 0; i < pipeLine.points.Count; i++)
        {
            intermediatePoints.Add(pipeLine.points[i].p->getPosition(PiperMain.p.game.world));
        }
        if (pEnd->connectionType != ConnectionPointType.IntermediateConnection)
        {
            var end = pEnd->getPosition(PiperMain.p.game.world);
            var direction = pEnd->getForwardsDirection(PiperMain.p.game.world);
            intermediatePoints.Add(end + direction * 0.5f);
        }

        // The corner tool turns the polyline into bezier knots, rounding each corner using
        // cornerOffset and cornerCpOffset.
        var bezierKnots = SmoothCornerSplineTool.generate(intermediatePoints, cornerOffset, cornerCpOffset);
        var spline = new NativeSpline(bezierKnots);
        // Places one ring at normalized position t (0 is the start, 1 the end), facing along the
        // spline tangent with the spline's up vector.
        void addRing(float t, GameObject prefab)
        {
            var ring = Instantiate(prefab, transform);
            rings.Add(ring);
            SplineUtility.Evaluate(spline, t, out var pos, out var forward, out var up);
            ring.transform.position = pos;
            ring.transform.rotation = Quaternion.LookRotation(forward, up);
        }

        try
        {
            // not currently a SplineMesh - I'm just using this method to get a tube mesh from a spline
            SplineMesh.Extrude(spline, mesh, radius, sides, segmentsPerMetre);
            // An intermediate end gets an end ring when it is unconnected, or when NodeLogic
            // reports its other side as valid; otherwise that end gets no ring.
            if (pStart->connectionType == ConnectionPointType.IntermediateConnection)
            {
                if (pStart->connectedTo == null)
                {
                    addRing(0, endRingPrefab);
                }
                else if (NodeLogic.intermediateIsValid(PiperMain.p.game.world, NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, pStart)))
                {
                    addRing(0, endRingPrefab);
                }
            }
            if (pEnd->connectionType == ConnectionPointType.IntermediateConnection)
            {
                if (pEnd->connectedTo == null)
                {
                    addRing(1, endRingPrefab);
                }
                else if (NodeLogic.intermediateIsValid(PiperMain.p.game.world, NodeLogic.intermediateGetOtherSide(PiperMain.p.game.world, pEnd)))
                {
                    addRing(1, endRingPrefab);
                }
            }
            // Example: ringsPerMetre 0.5 gives 2 m spacing. On a 7 m spline the loop stops before
            // 7 - 1 = 6, so rings sit at 2 m and 4 m (t = 2/7 and 4/7), and none lands within half
            // a spacing of the end.
            if (ringPrefab != null && !disableRings)
            {
                var length = spline.GetLength();
                var ringSpacing = 1f / ringsPerMetre;
                for (var start = ringSpacing; start < length - ringSpacing * 0.5f; start += ringSpacing)
                {
                    addRing(start / length, ringPrefab);
                }
            }
            updateMaterial();
        }
        finally
        {
            // Releases the native spline memory even if extrusion or ring placement throws.
            spline.Dispose();
        }
    }
    void Update()
    {
        // Example: instance ID 14 gives 14 % 6 = 2, so this pipe refreshes only on frames whose
        // world tick % 6 is 2. A negative ID wraps to a large unsigned value but still keeps one
        // fixed residue.
        const ulong updateRatio = 6;
        if ((ulong)gameObject.GetInstanceID() % updateRatio != PiperMain.p.game.world.data.currentTick % updateRatio) {
            return;
        }
        updateMaterial();
    }
    private unsafe void updateMaterial()
    {
        var pStart = pipeLine.points[0].p;
        var pEnd = pipeLine.points[^1].p;
        // Flow direction is 0 when the start point is not consuming, -1 when the start is nearer
        // the producer than the end, and 1 otherwise; it is then halved to ±0.5.
        float scrollSpeed = pStart->consuming ? (pStart->distanceFromProducer < pEnd->distanceFromProducer ? -1 : 1) : 0;
        scrollSpeed *= 0.5f;
        var contents = pStart->currentItemType;
        var contentsPrototype = FluidPrototypes.instance[contents];
        // RGB is doubled for a brighter emission and alpha is forced to 1.
        var emissionColor = (Vector4)(Vector3)contentsPrototype.color;
        emissionColor.x *= 2;
        emissionColor.y *= 2;
        emissionColor.z *= 2;
        emissionColor.w = 1;
        // GetComponentsInChildren includes this object's own renderer, so the base tube also gets
        // _ForceGlass 1 in this loop, along with the rings.
        foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
        {
            renderer.GetPropertyBlock(contentsBlock);
            contentsBlock.SetFloat("_ScrollSpeed", scrollSpeed);
            contentsBlock.SetVector("_EmissionColor", emissionColor);
            contentsBlock.SetFloat("_ForceGlass", 1);
            contentsBlock.SetTexture("_FluidTexture", contentsPrototype.fluidTexture);
            contentsBlock.SetFloat("_GlassWidth", contentsPrototype.glassWidth);
            contentsBlock.SetFloat("_EmissionMod", contentsPrototype.emissionMod);
            renderer.SetPropertyBlock(contentsBlock);
        }
        // disable glass on base mesh
        var selfRender = GetComponent<MeshRenderer>();
        // A second pass resets only the base tube to 0, which leaves the rings forced to glass.
        selfRender.GetPropertyBlock(contentsBlock);
        contentsBlock.SetFloat("_ForceGlass", 0);
        selfRender.SetPropertyBlock(contentsBlock);
    }
}
