/*
 * Draws a platform prop in a linked chain, with a strip bridging to the next platform and a
 * landing turned toward the lower neighbour. Visuals refresh on reset, which also refreshes the
 * next and previous platforms, and otherwise on a staggered tick schedule.
 */
using UnityEngine;

public unsafe class PlatformBehaviour : PropBehaviour
{
    public GameObject strip;
    public GameObject landing;

    public PlatformBehaviour() : base(PropPrototypeId.Platform)
    {
    }

    public void Update()
    {
        // We want to update platforms only every N ticks
        ulong updateRateInTicks = 12;
        // Staggers refreshes by instance id so each platform updates on one tick in 12; for
        // example, id 25 runs when the tick mod 12 is 1.
        if ((ulong)gameObject.GetInstanceID() % updateRateInTicks !=
            PiperMain.p.game.world.data.currentTick % updateRateInTicks) return;

        updateVisuals();
    }

    private Prop* tryGetPlatform(PropHandle handle)
    {
        return PiperMain.p.game.world.tryGet(handle, PropPrototypeId.Platform);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        updateVisuals();

        var s = tryGetPlatform(propHandle);
        // Neighbours are refreshed as well, since their strip and landing are computed from this
        // platform's position.
        var n = PiperMain.p.game.syncer.propSyncer.tryGet(s->data.platform.next) as PlatformBehaviour;
        var p = PiperMain.p.game.syncer.propSyncer.tryGet(s->data.platform.previous) as PlatformBehaviour;

        if (n != null) n.updateVisuals();
        if (p != null) p.updateVisuals();
    }

    private void updateVisuals()
    {
        Prop* getLowerPlatform(Prop* s, Prop* t)
        {
            if (s == null) return t;
            if (t == null) return s;
            return s->position.y < t->position.y ? s : t;
        }

        Prop* s = null;
        Prop* n = null;
        Prop* p = null;
        Prop* nn = null;

        s = tryGetPlatform(propHandle);
        if (s != null)
        {
            p = tryGetPlatform(s->data.platform.previous);
            n = tryGetPlatform(s->data.platform.next);

            if (n != null)
            {
                nn = tryGetPlatform(n->data.platform.next);
            }
        }

        // Without a next platform there is no strip, and with neither neighbour there is nothing
        // for the landing to face, so the method stops.
        if (s == null || n == null)
        {
            strip.SetActive(false);
        }

        if (s == null || n == null && p == null) return;

        var lowerPlatformS = getLowerPlatform(n, p);
        SUtil.ReleaseAssert(lowerPlatformS != null, "");

        if (n != null)
        {
            var lowerPlatformE = getLowerPlatform(s, nn);

            var start = (Vector3)n->position;
            var end = (Vector3)s->position;
            float lenS = 0.5f;
            float lenE = 0.5f;
            var forward = (Vector3)(s->position - n->position);
            // The y part is zeroed before normalising so the insets stay horizontal whatever the
            // height difference.
            forward.y = 0;
            forward.Normalize();
            var back = (Vector3)(n->position - s->position);
            back.y = 0;
            back.Normalize();

            // The start inset grows to 0.9 when this platform is lower than the one after next,
            // and the end inset grows when the next platform is lower than the previous one.
            if (lowerPlatformE == s) lenS = 0.9f;
            if (lowerPlatformS == n) lenE = 0.9f;

            start += forward * lenS;
            end += back * lenE;

            strip.SetActive(true);
            strip.transform.position = end;
            strip.transform.LookAt(start);
            // After LookAt aims the strip from end to start, it is stretched along local z to the
            // gap length.
            strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(end, start));
        }

        // Only the landing's yaw changes, so it keeps its existing pitch and roll while facing the
        // lower neighbour.
        var landingRot = Quaternion.LookRotation((Vector3)(lowerPlatformS->position - s->position));
        var eulers = landing.transform.eulerAngles;
        eulers.y = landingRot.eulerAngles.y;
        landing.transform.eulerAngles = eulers;
    }
}
