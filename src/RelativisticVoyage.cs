/*
 * Plans a straight-line trip under constant proper acceleration in special relativity, working in
 * rapidity φ, where speed = c·tanh φ and gamma = cosh φ. Calculate picks one of three profiles:
 * brake at once when the stopping distance already covers the remaining distance; accelerate to a
 * turnover point and then brake when the speed cap would not be reached; or accelerate to the cap,
 * cruise, then brake. GetSpeedAtTime and GetDistanceAtTime rerun Calculate on every call, then
 * evaluate the phase that contains the requested coordinate time. The remaining methods convert
 * common units to metres and back.
 */
using System;

public static class RelativisticVoyage
{
	public enum FlightPhase
	{
		Accelerating,
		Cruising,
		Decelerating
	}

	public readonly struct VoyageResult
	{
		public double TimeUntilArrival { get; }

		public double TimeUntilDecel { get; }

		public double TimeUntilCruise { get; }

		public double AccelDuration { get; }

		public double CruiseDuration { get; }

		public double DecelDuration { get; }

		public double ShipElapsedTime { get; }

		public double PeakSpeedFraction { get; }

		public bool CruisePhaseActive { get; }

		public bool ImmediateBraking { get; }

		internal VoyageResult(double timeUntilArrival, double timeUntilDecel, double timeUntilCruise, double accelDuration, double cruiseDuration, double decelDuration, double shipElapsedTime, double peakSpeedFraction, bool cruisePhaseActive, bool immediateBraking)
		{
			TimeUntilArrival = timeUntilArrival;
			TimeUntilDecel = timeUntilDecel;
			TimeUntilCruise = timeUntilCruise;
			AccelDuration = accelDuration;
			CruiseDuration = cruiseDuration;
			DecelDuration = decelDuration;
			ShipElapsedTime = shipElapsedTime;
			PeakSpeedFraction = peakSpeedFraction;
			CruisePhaseActive = cruisePhaseActive;
			ImmediateBraking = immediateBraking;
		}

		public override string ToString()
		{
			return $"Arrival: {TimeUntilArrival:F1} s | Ship: {ShipElapsedTime:F1} s | " + $"Accel: {AccelDuration:F1} s | Cruise: {CruiseDuration:F1} s | " + $"Decel: {DecelDuration:F1} s | Peak: {PeakSpeedFraction * 100.0:F4}% c | " + $"ImmediateBrake: {ImmediateBraking}";
		}
	}

	public readonly struct SpeedSample
	{
		public double SpeedMs { get; }

		public double SpeedFraction { get; }

		public double Gamma { get; }

		public FlightPhase Phase { get; }

		public double TimeIntoPhase { get; }

		internal SpeedSample(double speedMs, double speedFraction, double gamma, FlightPhase phase, double timeIntoPhase)
		{
			SpeedMs = speedMs;
			SpeedFraction = speedFraction;
			Gamma = gamma;
			Phase = phase;
			TimeIntoPhase = timeIntoPhase;
		}

		public override string ToString()
		{
			return $"{SpeedFraction * 100.0:F6}% c (gamma={Gamma:F4}) [{Phase}, +{TimeIntoPhase:F1} s into phase]";
		}
	}

	/// <summary>
	/// Speed of light in m/s; the literal 8.9875517873681764E+16 used below is C squared.
	/// </summary>
	public const double C = 299792458.0;

	/// <summary>
	/// Standard gravity in m/s², used by GravityToMs2.
	/// </summary>
	public const double G = 9.80665;

	public static VoyageResult Calculate(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed)
	{
		ValidateInputs(remainingDistance, currentSpeed, acceleration, maxSpeed);
		double currentRapidity = Rapidity(currentSpeed);
		double currentGamma = Math.Cosh(currentRapidity);
		// The distance needed to stop from the current rapidity is c²/a·(gamma − 1). If it reaches
		// the remaining distance, the whole voyage is the time to shed the current speed, with no
		// accel or cruise phase.
		if (8.9875517873681764E+16 / acceleration * (currentGamma - 1.0) >= remainingDistance)
		{
			double timeUntilArrival = CoordTime(0.0, currentRapidity, acceleration);
			double shipTime = ProperTime(0.0, currentRapidity, acceleration);
			return new VoyageResult(timeUntilArrival, 0.0, 0.0, 0.0, 0.0, timeUntilArrival, shipTime, currentSpeed / C, cruisePhaseActive: false, immediateBraking: true);
		}
		// The turnover rapidity solves accel distance + braking distance = d, that is c²/a·(2cosh
		// φt − cosh φ0 − 1) = d. Example: from rest with d·a/c² = 2, cosh φt = 2, so φt ≈ 1.317
		// and the peak speed is tanh φt ≈ 0.866 c.
		double turnoverRapidity = Math.Acosh((remainingDistance * acceleration / 8.9875517873681764E+16 + currentGamma + 1.0) / 2.0);
		double maxRapidity = Rapidity(maxSpeed);
		// When the cap is at or above the turnover rapidity, the ship turns over before reaching
		// the cap, so there is no cruise phase.
		if (!(maxRapidity < turnoverRapidity))
		{
			double timeToTurnover = CoordTime(currentRapidity, turnoverRapidity, acceleration);
			double brakingTime = CoordTime(0.0, turnoverRapidity, acceleration);
			double shipTimeToTurnover = ProperTime(currentRapidity, turnoverRapidity, acceleration);
			double shipBrakingTime = ProperTime(0.0, turnoverRapidity, acceleration);
			// Argument order: total arrival time, time until braking starts, time until cruise
			// (none), accel, cruise and decel durations, ship time, then peak speed as a fraction
			// of c.
			return new VoyageResult(timeToTurnover + brakingTime, timeToTurnover, 0.0, timeToTurnover, 0.0, brakingTime, shipTimeToTurnover + shipBrakingTime, Math.Tanh(turnoverRapidity), cruisePhaseActive: false, immediateBraking: false);
		}
		double cruiseRapidity = maxRapidity;
		double cruiseSpeed = Math.Tanh(cruiseRapidity) * C;
		double cruiseGamma = Math.Cosh(cruiseRapidity);
		double accelDistance = CoordDistance(currentRapidity, cruiseRapidity, acceleration);
		double decelDistance = CoordDistance(0.0, cruiseRapidity, acceleration);
		// The gap between the two burns is covered at constant cruise speed; both burn distances
		// use the same c²/a·Δcosh formula.
		double cruiseDistance = remainingDistance - accelDistance - decelDistance;
		double accelTime = CoordTime(currentRapidity, cruiseRapidity, acceleration);
		double cruiseTime = cruiseDistance / cruiseSpeed;
		double decelTime = CoordTime(0.0, cruiseRapidity, acceleration);
		// Ship time while cruising is coordinate time divided by gamma, written here as
		// distance/(v·γ).
		return new VoyageResult(accelTime + cruiseTime + decelTime, accelTime + cruiseTime, accelTime, accelTime, cruiseTime, decelTime, ProperTime(currentRapidity, cruiseRapidity, acceleration) + cruiseDistance / (cruiseSpeed * cruiseGamma) + ProperTime(0.0, cruiseRapidity, acceleration), cruiseSpeed / C, cruisePhaseActive: true, immediateBraking: false);
	}

	public static SpeedSample GetSpeedAtTime(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed, double coordinateTime)
	{
		VoyageResult voyageResult = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);
		// A requested time up to 1e-9 s past arrival passes validation and is then clamped to the
		// arrival time.
		ValidateTime(coordinateTime, voyageResult.TimeUntilArrival);
		coordinateTime = Math.Clamp(coordinateTime, 0.0, voyageResult.TimeUntilArrival);
		double currentRapidity = Rapidity(currentSpeed);
		if (voyageResult.ImmediateBraking)
		{
			return MakeSample(SpeedDuringBurn(currentRapidity, acceleration, coordinateTime, decelerating: true), FlightPhase.Decelerating, coordinateTime);
		}
		double accelDuration = voyageResult.AccelDuration;
		double decelStartTime = accelDuration + voyageResult.CruiseDuration;
		if (coordinateTime <= accelDuration)
		{
			return MakeSample(SpeedDuringBurn(currentRapidity, acceleration, coordinateTime), FlightPhase.Accelerating, coordinateTime);
		}
		if (voyageResult.CruisePhaseActive && coordinateTime <= decelStartTime)
		{
			// Cruise speed is stored as a fraction of c, so it is converted back to m/s here.
			return MakeSample(voyageResult.PeakSpeedFraction * C, FlightPhase.Cruising, coordinateTime - accelDuration);
		}
		double timeIntoDecel = coordinateTime - decelStartTime;
		double v_ms = voyageResult.PeakSpeedFraction * C;
		// Braking starts from the peak rapidity, and time is measured from the start of the
		// deceleration phase.
		return MakeSample(SpeedDuringBurn(Rapidity(v_ms), acceleration, timeIntoDecel, decelerating: true), FlightPhase.Decelerating, timeIntoDecel);
	}

	public static double GetDistanceAtTime(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed, double coordinateTime)
	{
		// Returns the distance covered since the start of the voyage, not the distance left: the
		// completed phases plus the partial current one.
		VoyageResult voyageResult = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);
		ValidateTime(coordinateTime, voyageResult.TimeUntilArrival);
		coordinateTime = Math.Clamp(coordinateTime, 0.0, voyageResult.TimeUntilArrival);
		double currentRapidity = Rapidity(currentSpeed);
		double peakRapidity = Rapidity(voyageResult.PeakSpeedFraction * C);
		double peakSpeed = voyageResult.PeakSpeedFraction * C;
		if (voyageResult.ImmediateBraking)
		{
			return DistanceDuringBurn(currentRapidity, acceleration, coordinateTime, decelerating: true);
		}
		double accelDuration = voyageResult.AccelDuration;
		double decelStartTime = accelDuration + voyageResult.CruiseDuration;
		if (coordinateTime <= accelDuration)
		{
			return DistanceDuringBurn(currentRapidity, acceleration, coordinateTime);
		}
		double accelDistance = CoordDistance(currentRapidity, peakRapidity, acceleration);
		if (voyageResult.CruisePhaseActive && coordinateTime <= decelStartTime)
		{
			// During cruise, distance grows linearly: the accel distance plus peak speed times the
			// time spent cruising.
			return accelDistance + peakSpeed * (coordinateTime - accelDuration);
		}
		double cruiseDistance = peakSpeed * voyageResult.CruiseDuration;
		double timeIntoDecel = coordinateTime - decelStartTime;
		return accelDistance + cruiseDistance + DistanceDuringBurn(peakRapidity, acceleration, timeIntoDecel, decelerating: true);
	}

	/// <summary>
	/// The constants here are metres per light-year, astronomical unit and parsec; each To/From
	/// pair multiplies or divides by the same factor.
	/// </summary>
	public static double LightYearsToMetres(double ly)
	{
		return ly * 9460730472580800.0;
	}

	public static double AuToMetres(double au)
	{
		return au * 149597870700.0;
	}

	public static double ParsecsToMetres(double pc)
	{
		return pc * 3.085677581E+16;
	}

	public static double KilometresToMetres(double km)
	{
		return km * 1000.0;
	}

	public static double MetresToLightYears(double metres)
	{
		return metres / 9460730472580800.0;
	}

	public static double MetresToAu(double metres)
	{
		return metres / 149597870700.0;
	}

	public static double MetresToParsecs(double metres)
	{
		return metres / 3.085677581E+16;
	}

	public static double MetresToKilometres(double metres)
	{
		return metres / 1000.0;
	}

	public static double FractionOfCToMs(double fraction)
	{
		return fraction * C;
	}

	public static double GravityToMs2(double gees)
	{
		return gees * G;
	}

	private static double Rapidity(double v_ms)
	{
		// Rapidity is atanh(v/c), with v/c capped just below 1 so atanh stays finite; the sign of
		// v is dropped.
		return Math.Atanh(Math.Min(Math.Abs(v_ms) / C, 0.999999999999));
	}

	private static double CoordDistance(double p0, double p1, double a)
	{
		// Coordinate distance for a constant-acceleration burn between rapidities p0 and p1:
		// c²/a·(cosh p1 − cosh p0).
		return 8.9875517873681764E+16 / a * (Math.Cosh(p1) - Math.Cosh(p0));
	}

	private static double CoordTime(double p0, double p1, double a)
	{
		// Coordinate time for the same burn is c/a·(sinh p1 − sinh p0); for example, from rest to
		// φ ≈ 1.317 it is c/a·1.732.
		return C / a * (Math.Sinh(p1) - Math.Sinh(p0));
	}

	private static double ProperTime(double p0, double p1, double a)
	{
		// Ship (proper) time grows linearly with rapidity: c/a·Δφ.
		return C / a * (p1 - p0);
	}

	private static double SpeedDuringBurn(double phi0, double a, double t, bool decelerating = false)
	{
		// Under constant proper acceleration, sinh φ changes linearly with coordinate time, by
		// ±a·t/c. Speed is then c·|sinh φ/√(1+sinh² φ)| = c·|tanh φ|, and the absolute value keeps
		// the result non-negative if a burn passes through zero.
		double sinhRapidity = Math.Sinh(phi0) + (decelerating ? (-(a * t / C)) : (a * t / C));
		return Math.Abs(sinhRapidity / Math.Sqrt(1.0 + sinhRapidity * sinhRapidity)) * C;
	}

	private static double DistanceDuringBurn(double phi0, double a, double t, bool decelerating = false)
	{
		double sinhRapidity = Math.Sinh(phi0) + (decelerating ? (-(a * t / C)) : (a * t / C));
		// Distance is c²/a·|cosh φ(t) − cosh φ0|, with cosh φ(t) = √(1+sinh²), so it comes out
		// positive whether the ship is speeding up or slowing down.
		return 8.9875517873681764E+16 / a * Math.Abs(Math.Sqrt(1.0 + sinhRapidity * sinhRapidity) - Math.Cosh(phi0));
	}

	private static SpeedSample MakeSample(double v_ms, FlightPhase phase, double timeIntoPhase)
	{
		double speedFraction = v_ms / C;
		// Gamma is recomputed from the speed; Max keeps the square root real if v/c rounds to 1 or
		// above.
		return new SpeedSample(v_ms, speedFraction, 1.0 / Math.Sqrt(Math.Max(0.0, 1.0 - speedFraction * speedFraction)), phase, timeIntoPhase);
	}

	/// <summary>
	/// Distance and acceleration must be strictly positive, current speed must lie in [0, c) and
	/// max speed in (0, c); otherwise the thrown exception names the parameter that failed.
	/// </summary>
	private static void ValidateInputs(double d, double v, double a, double vMax)
	{
		if (d <= 0.0)
		{
			throw new ArgumentOutOfRangeException("remainingDistance", "Remaining distance must be > 0.");
		}
		if (v < 0.0 || v >= C)
		{
			throw new ArgumentOutOfRangeException("currentSpeed", $"Current speed must be in [0, c). Got {v:G} m/s.");
		}
		if (a <= 0.0)
		{
			throw new ArgumentOutOfRangeException("acceleration", "Acceleration must be > 0.");
		}
		if (vMax <= 0.0 || vMax >= C)
		{
			throw new ArgumentOutOfRangeException("maxSpeed", $"Max speed must be in (0, c). Got {vMax:G} m/s.");
		}
	}

	private static void ValidateTime(double t, double duration)
	{
		if (t < 0.0)
		{
			throw new ArgumentOutOfRangeException("coordinateTime", "Coordinate time cannot be negative.");
		}
		if (t > duration + 1E-09)
		{
			throw new ArgumentOutOfRangeException("coordinateTime", $"Coordinate time ({t:G} s) exceeds voyage duration ({duration:G} s).");
		}
	}
}
