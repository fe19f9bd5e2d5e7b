// Stand-in for the SmartFoxServer 2X client: users, rooms and their variables as plain lists.
using System;
using System.Collections.Generic;

namespace Sfs2X.Entities {
	public class User {
		private Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

		public int Id { get; private set; }
		public string Name { get; private set; }

		public User(int id, string name) {
			Id = id;
			Name = name;
		}

		public UserVariable GetVariable(string name) {
			UserVariable v;
			return variables.TryGetValue(name, out v) ? v : null;
		}

		public void SetVariable(UserVariable variable) {
			variables[variable.Name] = variable;
		}
	}

	public class UserVariable {
		public string Name { get; private set; }
		private object value;

		public UserVariable(string name, object value) {
			Name = name;
			this.value = value;
		}

		public int GetIntValue() {
			return Convert.ToInt32(value);
		}
	}

	public class Room {
		public string Name { get; private set; }
		public List<User> UserList { get; private set; }
		public SFSRoomManager RoomManager { get; private set; }
		public int UserCount { get { return UserList.Count; } }

		public Room(string name, SFSRoomManager roomManager) {
			Name = name;
			UserList = new List<User>();
			RoomManager = roomManager;
			// Constructing a room adds it to the given manager's list in this stub, while the real
			// client adds rooms when the server reports them.
			roomManager.Rooms.Add(this);
		}
	}

	public class SFSRoomManager {
		public List<Room> Rooms = new List<Room>();

		public void RemoveRoom(Room room) {
			Rooms.Remove(room);
		}
	}

	public class SFSUserManager {
		public List<User> Users = new List<User>();

		public User GetUserById(int id) {
			return Users.Find(u => u.Id == id);
		}
	}
}
