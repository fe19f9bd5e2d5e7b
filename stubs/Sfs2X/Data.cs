// Stand-in for the SmartFoxServer 2X client: typed key/value objects and the requests that carry them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Data {
	public interface ISFSObject {
		void PutInt(string key, int value);
		void PutDouble(string key, double value);
		void PutBool(string key, bool value);
		void PutUtfString(string key, string value);
		int GetInt(string key);
		long GetLong(string key);
		double GetDouble(string key);
		bool GetBool(string key);
		string GetUtfString(string key);
		ISFSObject GetSFSObject(string key);
	}

	// The numeric getters read any stored number (or numeric text), and GetUtfString any value as text, as the values typed at the host may be of any type or width.
	public class SFSObject : ISFSObject {
		private Dictionary<string, object> data = new Dictionary<string, object>();

		public void Put(string key, object value) { data[key] = value; }
		public void PutInt(string key, int value) { data[key] = value; }
		public void PutDouble(string key, double value) { data[key] = value; }
		public void PutBool(string key, bool value) { data[key] = value; }
		public void PutUtfString(string key, string value) { data[key] = value; }
		public int GetInt(string key) { return Convert.ToInt32(data[key], CultureInfo.InvariantCulture); }
		public long GetLong(string key) { return Convert.ToInt64(data[key], CultureInfo.InvariantCulture); }
		public double GetDouble(string key) { return Convert.ToDouble(data[key], CultureInfo.InvariantCulture); }
		public bool GetBool(string key) { return Convert.ToBoolean(data[key], CultureInfo.InvariantCulture); }
		public string GetUtfString(string key) { return Convert.ToString(data[key], CultureInfo.InvariantCulture); }
		public ISFSObject GetSFSObject(string key) { return (ISFSObject)data[key]; }

		public override string ToString() {
			return string.Join(" ", data.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
		}
	}
}

namespace Sfs2X.Requests {
	public interface IRequest {
	}

	public class ExtensionRequest : IRequest {
		public string Command { get; private set; }
		public ISFSObject Params { get; private set; }
		public Room Room { get; private set; }

		/// <summary>
		/// The useUDP argument is ignored in this stub, whereas the SmartFoxServer 2X client sends
		/// the request over UDP when it is true.
		/// </summary>
		public ExtensionRequest(string command, ISFSObject parameters, Room room, bool useUDP) {
			Command = command;
			Params = parameters;
			Room = room;
		}

		public ExtensionRequest(string command, ISFSObject parameters, Room room) : this(command, parameters, room, false) {
		}

		public override string ToString() {
			return ("extension " + Command + " " + Params).TrimEnd();
		}
	}

	public class PublicMessageRequest : IRequest {
		public string Message { get; private set; }
		public ISFSObject Params { get; private set; }
		public Room Room { get; private set; }

		public PublicMessageRequest(string message, ISFSObject parameters, Room room) {
			Message = message;
			Params = parameters;
			Room = room;
		}

		public override string ToString() {
			return ("public " + Message + " " + Params).TrimEnd();
		}
	}

	public class LeaveRoomRequest : IRequest {
		public Room Room { get; private set; }

		public LeaveRoomRequest(Room room) {
			Room = room;
		}

		public override string ToString() {
			return "leave " + Room.Name;
		}
	}
}
