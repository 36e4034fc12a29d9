/*
 * Draws the whole voyage as a horizontal bar of four phases (already travelled, accelerate,
 * cruise, decelerate) plus two countdown labels. BuildScreen creates the elements and fixes
 * startDistance and startSpeed from the voyage so far. Each UpdateScreen reruns the voyage
 * calculation with the current bonus sliders, resizes the bar segments, and refreshes the
 * countdowns. UpdateScreen finds every element by name, so BuildScreen must have run first.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class JourneyScreen : ScreenController
{
    /// <summary>
    /// The literal distance (light years) and speed (fraction of C) are replaced in BuildScreen.
    /// arrivalTimeStamp is recomputed on each update.
    /// </summary>
    private double startDistance = 28.0325334400815;
    private double startSpeed = 0.486645512706169;
    private double arrivalTimeStamp = 0;
    [Range(0, 1)] public float accelBonus;
    [Range(0, 1)] public float maxSpeedBonus;

    protected override void BuildScreen(string screenName = "")
    {

        // The base build is always given "journey.remaining", not the caller's screenName.
        base.BuildScreen("journey.remaining");

        var content = doc.rootVisualElement.Q<VisualElement>("content");

        // The four phase children are added in time order and share the "phase" class.
        // UpdateScreen looks them up by the names "prior", "accel", "cruise" and "decel", so
        // renaming one here breaks the update.
        var journey = new VisualElement() { name = "journey-plan" };
        content.Add(journey);

        var priorCruise = new VisualElement() { name = "prior" };
        priorCruise.AddToClassList("phase");
        journey.Add(priorCruise);

        var accelerate = new VisualElement() { name = "accel" };
        accelerate.AddToClassList("phase");
        journey.Add(accelerate);

        var cruiseSpeed = new VisualElement() { name = "cruise" };
        cruiseSpeed.AddToClassList("phase");
        journey.Add(cruiseSpeed);

        var decelerate = new VisualElement() { name = "decel" };
        decelerate.AddToClassList("phase");
        journey.Add(decelerate);

        // Position after timeAlreadyUnderway, starting from rest at minimum acceleration,
        // expressed in light years. Everything below uses only the distance that remains.
        startDistance = RelativisticVoyage.MetresToLightYears(RelativisticVoyage.GetDistanceAtTime(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance),
            0,
            RelativisticVoyage.GravityToMs2(Constants.minAcceleration),
            149896229d,
            Constants.timeAlreadyUnderway
        ));
        // Speed at the same moment as a fraction of light speed. It becomes the starting speed, in
        // metres per second, for every later Calculate call.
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

        // Each width is a share of the total trip time. For example, with 10 s already underway
        // and 20 + 50 + 20 s of accel, cruise and decel, journeyTime is 100 and the widths are
        // 10%, 20%, 50% and 20%. They add to 100% only when the three phase durations add up to
        // TimeUntilArrival.
        var journeyTime = result.TimeUntilArrival + Constants.timeAlreadyUnderway;
        var priorPercent = Constants.timeAlreadyUnderway / journeyTime * 100;
        var accelPercent = result.AccelDuration / journeyTime * 100;
        var cruisePercent = result.CruiseDuration / journeyTime * 100;
        var decelPercent = result.DecelDuration / journeyTime * 100;

        priorCruise.style.width = new StyleLength(new Length((float)priorPercent, LengthUnit.Percent));
        accelerate.style.width = new StyleLength(new Length((float)accelPercent, LengthUnit.Percent));
        cruiseSpeed.style.width = new StyleLength(new Length((float)cruisePercent, LengthUnit.Percent));
        decelerate.style.width = new StyleLength(new Length((float)decelPercent, LengthUnit.Percent));


        var shipTime = new Label() { name = "shipTime", text = "4,999,999,999" };
        shipTime.AddToClassList("count");
        content.Add(shipTime);

        var shipLabel = new Label() { text = "Remaining ship time" };
        shipLabel.AddToClassList("label");
        content.Add(shipLabel);

        var arrivalTime = new Label() { name = "arrivalTime", text = "4,999,999,999" };
        arrivalTime.AddToClassList("count");
        content.Add(arrivalTime);

        var arrivalLabel = new Label() { text = "Time until arrival" };
        arrivalLabel.AddToClassList("label");
        content.Add(arrivalLabel);

        // This build-time value is replaced on every update by the formula in UpdateScreen.
        arrivalTimeStamp = shipLaunchTime + result.ShipElapsedTime;
    } 

    protected override void UpdateScreen()
    {
        base.UpdateScreen();

        // Same linear bonus mapping as the engine screen: accelBonus 1 adds 0.04 g, and
        // maxSpeedBonus 1 adds 0.3 to the cruise speed fraction.
        var A = accelBonus * 0.04 + Constants.minAcceleration;
        var S = maxSpeedBonus * 0.3f + Constants.minSpeed;

        var result = RelativisticVoyage.Calculate(
            RelativisticVoyage.LightYearsToMetres(Constants.originalTripDistance - startDistance),
            RelativisticVoyage.C * startSpeed,
            RelativisticVoyage.GravityToMs2(A),
            RelativisticVoyage.C * S
        );
        // The arrival moment moves whenever the sliders change, because TimeUntilArrival comes
        // from the fresh calculation above.
        arrivalTimeStamp = shipLaunchTime + Constants.timeAlreadyUnderway + result.TimeUntilArrival;

        var journeyTime = result.TimeUntilArrival + Constants.timeAlreadyUnderway;
        var priorPercent = Constants.timeAlreadyUnderway / journeyTime * 100;
        var accelPercent = result.AccelDuration / journeyTime * 100;
        var cruisePercent = result.CruiseDuration / journeyTime * 100;
        var decelPercent = result.DecelDuration / journeyTime * 100;

        // The bar segments are resized on every update, so slider changes show up immediately.
        doc.rootVisualElement.Q<VisualElement>("prior").style.width =
            new StyleLength(new Length((float)priorPercent, LengthUnit.Percent));

        doc.rootVisualElement.Q<VisualElement>("accel").style.width =
            new StyleLength(new Length((float)accelPercent, LengthUnit.Percent));

        doc.rootVisualElement.Q<VisualElement>("cruise").style.width =
            new StyleLength(new Length((float)cruisePercent, LengthUnit.Percent))
                ;

        doc.rootVisualElement.Q<VisualElement>("decel").style.width =
            new StyleLength(new Length((float)decelPercent, LengthUnit.Percent));

        // timeAlreadyUnderway cancels out, leaving shipLaunchTime + TimeUntilArrival −
        // currentTime. For example, launch 1000, arrival in 5000 and current 1500 gives 4500.
        doc.rootVisualElement.Q<Label>("arrivalTime", "count").text =
            Utils.formatSecondsAsTime(arrivalTimeStamp - currentTime - Constants.timeAlreadyUnderway);



        // Ship-frame time left is ShipElapsedTime minus both the pre-existing travel time and the
        // game seconds elapsed since tick zero.
        doc.rootVisualElement.Q<Label>("shipTime", "count").text =
            Utils.formatSecondsAsTime(result.ShipElapsedTime - Constants.timeAlreadyUnderway - PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND);
    }
}
