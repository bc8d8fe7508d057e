// Stand-in for EA Nimble's NimbleBridge_PushTNG (push notification registration): registers nothing with any
// service and answers no callback; records each registration it is asked for.
using System.Collections.Generic;

public class NimbleBridge_PushTNG
{
	public delegate void PushTNGCallback(int statusCode, string data);

	public class StandInRegistration
	{
		public string UserAlias;
		public double DateOfBirth;
		public bool Sandbox;
	}

	private static readonly NimbleBridge_PushTNG s_Instance = new NimbleBridge_PushTNG();
	private static readonly List<StandInRegistration> s_Registrations = new List<StandInRegistration>();

	// Stand-in only: the Start calls made, in order.
	public static List<StandInRegistration> StandInRegistrations
	{
		get
		{
			lock (s_Registrations)
			{
				return new List<StandInRegistration>(s_Registrations);
			}
		}
	}

	public static void StandInReset()
	{
		lock (s_Registrations)
		{
			s_Registrations.Clear();
		}
	}

	public static NimbleBridge_PushTNG GetComponent()
	{
		return s_Instance;
	}

	public void Start(string userAlias, double dateOfBirth, bool sendToSandbox, PushTNGCallback onRegistrationSuccess, PushTNGCallback onConnectionError, PushTNGCallback onTrackingSuccess, PushTNGCallback onGetInAppSuccess)
	{
		lock (s_Registrations)
		{
			s_Registrations.Add(new StandInRegistration { UserAlias = userAlias, DateOfBirth = dateOfBirth, Sandbox = sendToSandbox });
		}
	}
}
