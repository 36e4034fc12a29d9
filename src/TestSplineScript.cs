/*
 * Rebuilds this object's SplineContainer spline from the world positions of the points objects, at
 * most once every 0.1 seconds of real time, using SmoothCornerSplineTool to turn the corner
 * positions into Bezier knots.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

public class TestSplineScript : MonoBehaviour {
    [SerializeField] public GameObject[] points;
    [SerializeField] public float off = 0.2f;
    [SerializeField] public float cpOff = 0.1f;

    const bool useFastSpline = false;

    private void Awake()
    {
        GetComponent<SplineContainer>().enabled = true;
        GetComponent<SplineExtrude>().enabled = true;
    }

    private double lastUpdate;

    private Mesh mesh;

    void Update() {
        double now = Time.realtimeSinceStartupAsDouble;
        // Real time ignores Time.timeScale, so rebuilds go on while the game is paused; lastUpdate
        // starts at 0, so nothing is built in the first 0.1 s.
        if (now - lastUpdate < 0.1) {
            return;
        }
        lastUpdate = now;
        List<Vector3> segments = points.Select(o => o.transform.position).ToList();
        List<BezierKnot> knots = SmoothCornerSplineTool.generate(segments, off, cpOff);
        
        var spline = GetComponent<SplineContainer>().Spline;
        spline.Clear();
        spline.UpVectorCalcType = UpVectorCalcType.AxisAlignment;
        foreach (var knot in knots) {
            spline.Add(knot);
        }
    }
}
