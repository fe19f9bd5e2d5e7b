/*
 * Lazily created singleton holding the server clock offset: Init requests the server time, and
 * Synchronize stores it minus local milliseconds; 50000 at 20 s gives 30000.
 */
using UnityEngine;

public class TimeManager {
	private static TimeManager instance;

	public static TimeManager Instance {
		get {
			if(instance == null) {
				instance = new TimeManager();
			}
			return instance;
		}
	}

	// Server time minus local time, in milliseconds.
	public double Offset { get; private set; }

	public void Init() {
		NetworkManager.Instance.TimeSyncRequest();
	}

	public void Synchronize(double serverTime) {
		Offset = serverTime - Time.time * 1000.0;
	}
}
