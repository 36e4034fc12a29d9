/*
 * Shows the current acceleration and the time left until the cruise phase. Both are recomputed on
 * every update from two 0–1 bonus sliders. BuildScreen creates the named labels, works out where
 * the voyage stands after Constants.timeAlreadyUnderway, and starts a looping tween. UpdateScreen
 * reads those fields and finds the labels by name, so it depends on BuildScreen having run first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class EngineScreen : ScreenController
{
    /// <summary>
    /// These literals are only starting values. BuildScreen overwrites both before UpdateScreen
    /// uses them: distance in light years, speed as a fraction of C.
    /// </summary>
    private double startDistance = 28.0325334400815;
    private double startSpeed = 0.486645512706169;
    [Range(0, 1)] public float accelBonus;
    [Range(0, 1)] public float maxSpeedBonus;

    protected override void BuildScreen(string screenName = "")
    {
        base.BuildScreen("engine.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        var accelWarning = new Label() { name = "accelWarning", text = "* UNDER ACCELERATION *" };
        accelWarning.AddToClassList("blink");

        content.Add(accelWarning);

        var accelVar = new Label() { name = "accelRate", text = "4,999,999,999" };
        accelVar.AddToClassList("count");
        content.Add(accelVar);

        var accelLabel = new Label() { text = "Acceleration" };
        accelLabel.AddToClassList("label");
        content.Add(accelLabel);

        // Distance covered after timeAlreadyUnderway, starting from speed 0 at minimum
        // acceleration. It is converted back to light years so it can be subtracted from
        // originalTripDistance.
        startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
            0,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            149896229d,
            Constants.timeAlreadyUnderway
        ));
        // Speed at that same moment, kept as a fraction of light speed. Callers multiply it by C
        // to get metres per second.
        startSpeed =
            RelativisticVoyage.GetSpeedAtTime(
                RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
                0,
                RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
                149896229d,
                Constants.timeAlreadyUnderway
            ).SpeedFraction;

        var result = RelativisticVoyage.Calculate(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            RelativisticVoyage.C * startSpeed,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            149896229d
        );

        var cruiseEtaVar = new Label() { name = "cruiseETA", text = "4,999,999,999" };
        cruiseEtaVar.AddToClassList("count");
        content.Add(cruiseEtaVar);

        var cruiseEtaLabel = new Label() { text = "Time until cruise" };
        cruiseEtaLabel.AddToClassList("label");
        content.Add(cruiseEtaLabel);

        // Drives alpha from 0 to 255 over 0.5 s and back, forever (yoyo loop). UpdateScreen reads
        // alpha to blink the warning.
        blinkTween = DOTween.To(x => alpha = x, 0f, 255f, 0.5f)
            .SetLoops(-1, LoopType.Yoyo);

        blinkTween.Play();
    }

    Tween blinkTween;
    float alpha = 0;

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        // The bonuses scale linearly. For example, accelBonus 0.5 adds 0.02 to minAcceleration (in
        // g, converted by GravityToMs2), and maxSpeedBonus 1 adds 0.3 to minSpeed, which is used
        // as a fraction of C.
        var A = accelBonus * 0.04 + Constants.minAcceleration;
        var S = maxSpeedBonus * 0.3f + Constants.minSpeed;

        var result = RelativisticVoyage.Calculate(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            RelativisticVoyage.C * startSpeed,
            RelativisticVoyage.GravityToMs2(A),
            RelativisticVoyage.C * S
        );

        // Elapsed game seconds are the tick counter divided by TICKS_PER_SECOND. Subtracting them
        // from the acceleration phase length gives the time left before cruise.
        doc.rootVisualElement.Q<Label>("cruiseETA", "count").text =
            Utils.formatSecondsAsTime(result.AccelDuration - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);

        doc.rootVisualElement.Q<Label>("accelRate", "count").text =
            RelativisticVoyage.GravityToMs2(A).ToString("F4") + " m/s/s";

        var underColor1 = Color.lawnGreen;
        var underColor2 = Color.darkGreen;

        // Alpha below 125 selects the light green and anything else the dark green. The warning
        // therefore changes colour each time the tween crosses 125.
        doc.rootVisualElement.Q<Label>("accelWarning").style.color = new StyleColor(alpha < 125 ? underColor1 : underColor2);
    }
}
