// Stand-in for the SmartFoxServer 2X client: events are queued by Dispatch as if the server had sent them, and requests are recorded and printed instead of going out.
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Requests;

namespace Sfs2X {
	public class SmartFox {
		private Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
		private Queue<BaseEvent> queue = new Queue<BaseEvent>();

		public User MySelf { get; set; }
		public Room LastJoinedRoom { get; set; }
		public SFSUserManager UserManager { get; private set; }
		public List<IRequest> Sent { get; private set; }
		public bool IsConnected { get; private set; }

		public SmartFox() {
			UserManager = new SFSUserManager();
			Sent = new List<IRequest>();
			// A new client counts as connected in this stub, while the real client is connected
			// only after Connect succeeds.
			IsConnected = true;
		}

		public void AddEventListener(string eventType, EventListenerDelegate listener) {
			if(!listeners.ContainsKey(eventType)) {
				listeners[eventType] = new List<EventListenerDelegate>();
			}
			listeners[eventType].Add(listener);
		}

		public void RemoveAllEventListeners() {
			listeners.Clear();
		}

		public void Dispatch(BaseEvent evt) {
			queue.Enqueue(evt);
		}

		public void ProcessEvents() {
			while(queue.Count > 0) {
				BaseEvent evt = queue.Dequeue();
				List<EventListenerDelegate> l;
				if(listeners.TryGetValue(evt.Type, out l)) {
					foreach(EventListenerDelegate d in l.ToArray()) {
						d(evt);
					}
				}
			}
		}

		public void Send(IRequest request) {
			Sent.Add(request);
			Console.WriteLine("sfs sent " + request);
		}

		public void Disconnect() {
			// No CONNECTION_LOST event is queued here, while the real client dispatches one after
			// a disconnect.
			IsConnected = false;
			Console.WriteLine("sfs disconnected");
		}
	}
}

namespace Sfs2X.Core {
	public delegate void EventListenerDelegate(BaseEvent evt);

	public class BaseEvent {
		public string Type { get; private set; }
		public IDictionary Params { get; private set; }

		public BaseEvent(string type, IDictionary args) {
			Type = type;
			Params = args;
		}
	}

	public class SFSEvent : BaseEvent {
		public const string EXTENSION_RESPONSE = "extensionResponse";
		public const string USER_EXIT_ROOM = "userExitRoom";
		public const string CONNECTION_LOST = "connectionLost";
		public const string USER_VARIABLES_UPDATE = "userVariablesUpdate";
		public const string PUBLIC_MESSAGE = "publicMessage";

		public SFSEvent(string type, IDictionary args) : base(type, args) {
		}
	}
}

namespace Sfs2X.Logging {
	public enum LogLevel {
		DEBUG,
		INFO,
		WARN,
		ERROR
	}
}

namespace Sfs2X.Util {
	public class ConfigData {
	}
}
