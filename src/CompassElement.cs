/*
 * Draws a horizontal compass strip: four lettered direction labels and an optional "*" marker
 * slide sideways according to the player's yaw, above a fixed line of ten tick segments. The
 * constructor builds every child once. UpdateElement is then called with the player transform to
 * move, fade and show or hide each label and the marker. Anything more than 90 degrees off the
 * view direction is hidden. The strip's own resolved width is used as the 180-degree span.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class CompassElement : VisualElement
{
    private const float VisibleDegrees = 180f;

    /// <summary>
    /// Each entry pairs a label letter with a world yaw in degrees, measured the same way as
    /// Transform.eulerAngles.y.
    /// </summary>
    private static readonly (string, float)[] Directions = new[]
    {
        ("F", 0f),
        ("S", 90f),
        ("A", 180f),
        ("P", 270f)
    };

    private readonly Label[] _dirLabels;
    private readonly Label _substrateMarker;

    /// <summary>
    /// Fixed world position the "*" marker points toward; only its x and z affect the bearing.
    /// </summary>
    private Vector3 SubstrateMakerPosition = new Vector3(-106, 0, 81);

    public new class UxmlFactory : UxmlFactory<CompassElement, UxmlTraits> { }

    public CompassElement()
    {
        AddToClassList("compass");
        style.overflow = Overflow.Hidden;
        style.position = Position.Relative;

        // Create direction labels as absolutes so we can move them around
        _dirLabels = new Label[Directions.Length];
        for (int i = 0; i < Directions.Length; i++)
        {
            var lbl = new Label { text = Directions[i].Item1 };
            lbl.AddToClassList("compass-dir");
            lbl.style.position = Position.Absolute;
            Add(lbl);
            _dirLabels[i] = lbl;
        }

        // Substrate marker container (Position.Absolute), initially invisible
        _substrateMarker = new Label { text = "*" };
        _substrateMarker.AddToClassList("compass-marker");
        _substrateMarker.style.position = Position.Absolute;
        _substrateMarker.style.display = DisplayStyle.None;
        Add(_substrateMarker);

        // Build fading line from repeated divs
        VisualElement line = new VisualElement();
        line.AddToClassList("compass-line");

        // count fading ticks
        int[] fadePattern = { 1, 2, 3, 4, 5, 5, 4, 3, 2, 1 };
        foreach (int fadeLevel in fadePattern)
        {
            var tick = new VisualElement();
            tick.AddToClassList("compass-line-seg");
            tick.AddToClassList($"compass-line-seg-{fadeLevel}");
            line.Add(tick);
        }

        Add(line);
    }

    // Update labels and marker positions
    public void UpdateElement(Transform playerTransform, bool showSubstrate)
    {
        float playerYaw = playerTransform.eulerAngles.y;
        float halfWidth = resolvedStyle.width / 2;

        // Update direction markers
        for (int i = 0; i < Directions.Length; i++)
        {
            float dirYaw = Directions[i].Item2;

            // DeltaAngle gives the signed shortest difference in -180..180, so wrap-around works:
            // player yaw 350 and label yaw 0 give delta 10.
            float delta = Mathf.DeltaAngle(playerYaw, dirYaw);
            float absDelta = Mathf.Abs(delta);
            float fade = absDelta / 90f;
            // Only deltas strictly inside ±90 degrees are shown, so exactly half the circle fits
            // across the strip.
            bool visible = fade < 1f;
            _dirLabels[i].style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (visible)
            {
                // Maps delta -90..90 onto 0..width: with width 200 and delta 45, x = 100 + 0.5 *
                // 100 = 150.
                float x = halfWidth + (delta / 90f) * halfWidth;
                _dirLabels[i].style.left = x;
                // Opacity falls from 1 at the centre to 0.15 at the edges; fade 0.5 gives 0.575.
                _dirLabels[i].style.opacity = 1f - fade * 0.85f;
            }
        }

        // Update substrate marker
        if (showSubstrate)
        {
            // compute bearing to substrate
            Vector3 to = SubstrateMakerPosition - playerTransform.position;
            // Atan2(x, z) measures from +Z toward +X to match eulerAngles.y, then is shifted from
            // -180..180 into 0..360; to = (1, 0, 0) gives 90.
            float bearing = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
            if (bearing < 0)
            {
                bearing += 360f;
            }

            float delta = Mathf.DeltaAngle(playerYaw, bearing);
            float absDelta = Mathf.Abs(delta);
            float fade = absDelta / 90f;
            bool visible = fade < 1f;
            _substrateMarker.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
            if (visible)
            {
                float x = halfWidth + (delta / 90f) * halfWidth;
                _substrateMarker.style.left = x;
                _substrateMarker.style.opacity = 1f - fade * 0.85f;
            }
        }
        else
        {
            // The marker is hidden every time showSubstrate is false, whatever its last position.
            _substrateMarker.style.display = DisplayStyle.None;
            return;
        }
    }
}
