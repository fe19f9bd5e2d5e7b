// Stand-ins for the analytics, ad and audio plug-ins: nothing is reported or shown, and a sound is printed as a line.
using System;

public static class FlurryAndroid {
	public static void logEvent(string eventName, bool timed) {
	}
}

public static class MoPubAndroid {
	public static void destroyBanner() {
	}
}

public static class AudioController {
	public static void Play(string audioID) {
		Console.WriteLine("sound " + audioID);
	}
}

namespace EZData {
	// The data-binding toolkit's base for a bindable context.
	public class Context {
	}
}

namespace EZMVVM {
	public class NguiRootContext : UnityEngine.MonoBehaviour {
		public EZData.Context Context { get; private set; }

		public void SetContext(EZData.Context context) {
			Context = context;
		}
	}
}
