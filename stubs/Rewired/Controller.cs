// Stand-in for Rewired: Controller and Joystick (the host connects one to a player; vibration levels are kept).
namespace Rewired
{
	public abstract class Controller
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public bool isConnected { get; internal set; } = true;
	}

	public sealed class Joystick : Controller
	{
		static int nextId;
		readonly float[] levels = new float[2];
		readonly float[] timeLeft = new float[2];

		internal Joystick(string name) { id = nextId++; this.name = name; }

		/// <summary>
		/// Fixed at true here; in Rewired it depends on whether the device can vibrate.
		/// </summary>
		public bool supportsVibration => true;
		/// <summary>
		/// Two motors for every joystick here; Rewired reports the number the device actually has.
		/// </summary>
		public int vibrationMotorCount => levels.Length;
		public float vibrationLeftMotor { get => levels[0]; set => SetVibration(0, value); }
		public float vibrationRightMotor { get => levels[1]; set => SetVibration(1, value); }

		public float GetVibration(int motorIndex) { return motorIndex >= 0 && motorIndex < levels.Length ? levels[motorIndex] : 0f; }

		// A duration of 0 or less keeps the motor running until it is set again or stopped.
		public void SetVibration(int motorIndex, float motorLevel, float duration = 0f, bool stopOtherMotors = false)
		{
			if (motorIndex < 0 || motorIndex >= levels.Length) return;
			if (stopOtherMotors) StopVibration();
			levels[motorIndex] = motorLevel < 0f ? 0f : (motorLevel > 1f ? 1f : motorLevel);
			timeLeft[motorIndex] = duration;
		}

		public void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors) { SetVibration(motorIndex, motorLevel, 0f, stopOtherMotors); }

		public void SetVibration(float leftMotorLevel, float rightMotorLevel)
		{
			SetVibration(0, leftMotorLevel);
			SetVibration(1, rightMotorLevel);
		}

		public void StopVibration()
		{
			for (int i = 0; i < levels.Length; i++) levels[i] = timeLeft[i] = 0f;
		}

		internal void Advance(float dt)
		{
			for (int i = 0; i < levels.Length; i++)
			{
				if (timeLeft[i] <= 0f) continue;
				timeLeft[i] -= dt;
				if (timeLeft[i] <= 0f) levels[i] = timeLeft[i] = 0f;
			}
		}

		public override string ToString() { return name; }
	}
}
