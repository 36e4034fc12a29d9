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

	public const double C = 299792458.0;

	public const double G = 9.80665;

	public static VoyageResult Calculate(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed)
	{
		ValidateInputs(remainingDistance, currentSpeed, acceleration, maxSpeed);
		double num = Rapidity(currentSpeed);
		double num2 = Math.Cosh(num);
		if (8.9875517873681764E+16 / acceleration * (num2 - 1.0) >= remainingDistance)
		{
			double timeUntilArrival = CoordTime(0.0, num, acceleration);
			double shipTime = ProperTime(0.0, num, acceleration);
			return new VoyageResult(timeUntilArrival, 0.0, 0.0, 0.0, 0.0, timeUntilArrival, shipTime, currentSpeed / C, cruisePhaseActive: false, immediateBraking: true);
		}
		double num3 = Math.Acosh((remainingDistance * acceleration / 8.9875517873681764E+16 + num2 + 1.0) / 2.0);
		double num4 = Rapidity(maxSpeed);
		if (!(num4 < num3))
		{
			double num5 = CoordTime(num, num3, acceleration);
			double num6 = CoordTime(0.0, num3, acceleration);
			double num7 = ProperTime(num, num3, acceleration);
			double num8 = ProperTime(0.0, num3, acceleration);
			return new VoyageResult(num5 + num6, num5, 0.0, num5, 0.0, num6, num7 + num8, Math.Tanh(num3), cruisePhaseActive: false, immediateBraking: false);
		}
		double num9 = num4;
		double num10 = Math.Tanh(num9) * C;
		double num11 = Math.Cosh(num9);
		double num12 = CoordDistance(num, num9, acceleration);
		double num13 = CoordDistance(0.0, num9, acceleration);
		double num14 = remainingDistance - num12 - num13;
		double num15 = CoordTime(num, num9, acceleration);
		double num16 = num14 / num10;
		double num17 = CoordTime(0.0, num9, acceleration);
		return new VoyageResult(num15 + num16 + num17, num15 + num16, num15, num15, num16, num17, ProperTime(num, num9, acceleration) + num14 / (num10 * num11) + ProperTime(0.0, num9, acceleration), num10 / C, cruisePhaseActive: true, immediateBraking: false);
	}

	public static SpeedSample GetSpeedAtTime(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed, double coordinateTime)
	{
		VoyageResult voyageResult = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);
		ValidateTime(coordinateTime, voyageResult.TimeUntilArrival);
		coordinateTime = Math.Clamp(coordinateTime, 0.0, voyageResult.TimeUntilArrival);
		double num = Rapidity(currentSpeed);
		if (voyageResult.ImmediateBraking)
		{
			return MakeSample(SpeedDuringBurn(num, acceleration, coordinateTime, decelerating: true), FlightPhase.Decelerating, coordinateTime);
		}
		double accelDuration = voyageResult.AccelDuration;
		double num2 = accelDuration + voyageResult.CruiseDuration;
		if (coordinateTime <= accelDuration)
		{
			return MakeSample(SpeedDuringBurn(num, acceleration, coordinateTime), FlightPhase.Accelerating, coordinateTime);
		}
		if (voyageResult.CruisePhaseActive && coordinateTime <= num2)
		{
			return MakeSample(voyageResult.PeakSpeedFraction * C, FlightPhase.Cruising, coordinateTime - accelDuration);
		}
		double num3 = coordinateTime - num2;
		double v_ms = voyageResult.PeakSpeedFraction * C;
		return MakeSample(SpeedDuringBurn(Rapidity(v_ms), acceleration, num3, decelerating: true), FlightPhase.Decelerating, num3);
	}

	public static double GetDistanceAtTime(double remainingDistance, double currentSpeed, double acceleration, double maxSpeed, double coordinateTime)
	{
		VoyageResult voyageResult = Calculate(remainingDistance, currentSpeed, acceleration, maxSpeed);
		ValidateTime(coordinateTime, voyageResult.TimeUntilArrival);
		coordinateTime = Math.Clamp(coordinateTime, 0.0, voyageResult.TimeUntilArrival);
		double num = Rapidity(currentSpeed);
		double num2 = Rapidity(voyageResult.PeakSpeedFraction * C);
		double num3 = voyageResult.PeakSpeedFraction * C;
		if (voyageResult.ImmediateBraking)
		{
			return DistanceDuringBurn(num, acceleration, coordinateTime, decelerating: true);
		}
		double accelDuration = voyageResult.AccelDuration;
		double num4 = accelDuration + voyageResult.CruiseDuration;
		if (coordinateTime <= accelDuration)
		{
			return DistanceDuringBurn(num, acceleration, coordinateTime);
		}
		double num5 = CoordDistance(num, num2, acceleration);
		if (voyageResult.CruisePhaseActive && coordinateTime <= num4)
		{
			return num5 + num3 * (coordinateTime - accelDuration);
		}
		double num7 = num3 * voyageResult.CruiseDuration;
		double num8 = coordinateTime - num4;
		return num5 + num7 + DistanceDuringBurn(num2, acceleration, num8, decelerating: true);
	}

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
		return Math.Atanh(Math.Min(Math.Abs(v_ms) / C, 0.999999999999));
	}

	private static double CoordDistance(double p0, double p1, double a)
	{
		return 8.9875517873681764E+16 / a * (Math.Cosh(p1) - Math.Cosh(p0));
	}

	private static double CoordTime(double p0, double p1, double a)
	{
		return C / a * (Math.Sinh(p1) - Math.Sinh(p0));
	}

	private static double ProperTime(double p0, double p1, double a)
	{
		return C / a * (p1 - p0);
	}

	private static double SpeedDuringBurn(double phi0, double a, double t, bool decelerating = false)
	{
		double num = Math.Sinh(phi0) + (decelerating ? (-(a * t / C)) : (a * t / C));
		return Math.Abs(num / Math.Sqrt(1.0 + num * num)) * C;
	}

	private static double DistanceDuringBurn(double phi0, double a, double t, bool decelerating = false)
	{
		double num = Math.Sinh(phi0) + (decelerating ? (-(a * t / C)) : (a * t / C));
		return 8.9875517873681764E+16 / a * Math.Abs(Math.Sqrt(1.0 + num * num) - Math.Cosh(phi0));
	}

	private static SpeedSample MakeSample(double v_ms, FlightPhase phase, double timeIntoPhase)
	{
		double num = v_ms / C;
		return new SpeedSample(v_ms, num, 1.0 / Math.Sqrt(Math.Max(0.0, 1.0 - num * num)), phase, timeIntoPhase);
	}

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
