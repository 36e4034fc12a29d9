/*
 * Pipe-placement interaction mode that owns a hologram pipe body to preview the pipe being built.
 * It resolves what the player's raycast hits within interactDistance point at: an open pipe end,
 * or a pipe body with its nearer and farther ends. ModeUpdate runs InnerUpdate and refreshes the
 * hologram mesh only while the mode is active, so DeactivateMode clears the build state and
 * refreshes the mesh once itself. SetupMode must run before the other methods, since it creates
 * the hologram.
 */
using DG.Tweening;
using Pipeliner.Magic;
using UnityEngine;
using Utility;
using VisualElements;

public partial class PipeInteraction : InteractionMode {
    public Camera mainCamera;
    public GameObject pipeHologramPrefab;
    public Material goodPlacement;
    public Material badPlacement;
    public Transform placementMarker;

    private FakePipeBody temporaryPipeBody;
    /// <summary>
    /// Null while no pipe is being built; reset on setup and on deactivation.
    /// </summary>
    private ConnectionPointNetworkIdentifier? buildingFromHandle = null;
    public bool DEBUG_NO_COST = false;
    public float maxPipeLength = 20;
    private bool selfActive;
    private int pipePlacementStep;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() {
        return "pipe-mode";
    }

    public override string GetEnglishName() {
        return "Pipe manipulation mode";
    }

    public override void SetupMode(UnityEngine.UIElements.VisualElement root) {
        base.SetupMode(root);

        SUtil.DebugAssert(pipeHologramPrefab != null);
        // Each SetupMode call instantiates a fresh hologram.
        temporaryPipeBody = Instantiate(pipeHologramPrefab).GetComponent<FakePipeBody>();
        buildingFromHandle = null;
        // Zero scale hides the placement marker.
        placementMarker.localScale = new Vector3(0, 0, 0);
    }

    public override void ActivateMode() {
        base.ActivateMode();
        selfActive = true;
    }

    public override void DeactivateMode() {
        base.DeactivateMode();
        // Invalidate and refresh here, because ModeUpdate stops refreshing the mesh once
        // selfActive is false.
        temporaryPipeBody.invalidate();
        buildingFromHandle = null;
        temporaryPipeBody.refreshMesh();

        selfActive = false;

        // clean up super tool vars
        cameFromSuperTool = false;
        placementMarker.localScale = new Vector3(0, 0, 0);
    }

    public override bool ModeUpdate() {
        var ret = InnerUpdate();
        if (selfActive)
            temporaryPipeBody.refreshMesh();
        return ret;
    }

    public override bool ObjectOfInterestUnderCursor() {
        var soul = PiperMain.p.game.playerObject;
        // Requires at least one hit with the first hit within reach; the third test accepts a
        // broken pipe found on the first hit's collider or its parents.
        return soul.raycastHitsCount > 0 &&
               soul.raycastHits[0].distance <= interactDistance &&
               (
                   CheckPipeUnderCursor().actual ||
                   CheckPipeEndUnderCursor() ||
                   soul.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>() != null
               );
    }

    // unsafe method, do nicht touchen
    private unsafe ConnectionPointBody CheckPipeEndUnderCursor() {
        var pp = PiperMain.p;
        var soul = pp.game.playerObject;
        // Hits are scanned in array order, but only those on normal-collision layers count, and
        // the first such hit decides the result: if it is beyond reach or is not a pipe part, the
        // search ends with null.
        for (var i = 0; i < soul.raycastHitsCount; i++)
            if (((1 << soul.raycastHits[i].collider.gameObject.layer) & Constants.LAYER_NORMAL_COLLISION) != 0) {
                if (soul.raycastHits[i].distance >= interactDistance) break;
                var cic = soul.raycastHits[i].collider.GetComponent<ConnectionInteractionCollider>();
                if (cic != null) {
                    return cic.GetConnectionPoint();
                }

                // On an intermediate pipe sphere, returns whichever of its node's two connection
                // points is unconnected, checking point 0 first, or null if both are connected.
                var pipeSphere = soul.raycastHits[i].collider.GetComponentInParent<IntermediatePipeSphereBehaviour>();
                if (pipeSphere == null) break;
                var prop = pipeSphere.propHandle.p;
                var node = pp.game.world.get(prop->getNode(0));
                var conn1 = pp.game.world.get(node->getConnectionPoint(0));
                var conn2 = pp.game.world.get(node->getConnectionPoint(1));

                if (conn1->connectedTo == ConnectionPointHandle.Null) return conn1->body();

                if (conn2->connectedTo == ConnectionPointHandle.Null) return conn2->body();

                break;
            }

        return null;
    }

    // unsafe method, do nicht touchen
    private unsafe PipeHit CheckPipeUnderCursor() {
        var pp = PiperMain.p;
        var soul = pp.game.playerObject;
        var r = new PipeHit();
        for (var i = 0; i < soul.raycastHitsCount; i++)
            if (((1 << soul.raycastHits[i].collider.gameObject.layer) & Constants.LAYER_NORMAL_COLLISION) != 0) {
                if (soul.raycastHits[i].distance >= interactDistance) break;
                var sr = soul.raycastHits[i].collider.GetComponent<PipeBodySelectionRedirect>();
                // The first normal-layer hit must redirect to a pipe body; otherwise actual stays
                // false.
                if (sr == null) break;
                var pipe = sr.redirectTo;
                if (pipe == null) break;
                r.pipe = pipe;

                var hitPos = soul.raycastHits[i].point;
                var pos1 = pp.game.world.get(pipe.connection.a)->getPosition(pp.game.world);
                var pos2 = pp.game.world.get(pipe.connection.b)->getPosition(pp.game.world);

                var d1 = Vector3.Distance(hitPos, pos1);
                var d2 = Vector3.Distance(hitPos, pos2);

                // Picks the nearer end by distance from the hit point: a hit 2 units from a and 5
                // from b makes a closest and b farthest, and a tie also picks a as closest.
                if (d1 > d2) {
                    r.farthest = pipe.connection.a;
                    r.closest = pipe.connection.b;
                }
                else {
                    r.farthest = pipe.connection.b;
                    r.closest = pipe.connection.a;
                }

                r.actual = true;
                break;
            }

        return r;
    }

    /// <summary>
    /// actual is false when no pipe was hit, and the other fields are then left at their defaults.
    /// </summary>
    private class PipeHit {
        public bool actual;
        public PipeBody pipe;
        public ConnectionPointHandle farthest;
        public ConnectionPointHandle closest;
    }

    private void UpdatePipeMeshMaterial(bool good) {
        temporaryPipeBody.pipeMesh.GetComponent<MeshRenderer>().material = good ? goodPlacement : badPlacement;
    }

    private void UpdateCurrentPipeEndpoint() {
        var soul = PiperMain.p.game.playerObject;

        if (soul.raycastHitsCount == 0 || soul.raycastHits[0].distance >= interactDistance) {
            // With nothing hit within reach, the endpoint floats three units in front of the
            // camera.
            temporaryPipeBody.toPos = mainCamera.transform.position + mainCamera.transform.forward * 3;
            return;
        }

        temporaryPipeBody.toPos = soul.raycastHits[0].point;
    }
}
