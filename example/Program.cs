// The host: loads localStart, then reads one command a line from standard input and runs one frame after each (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

public static class Host {
	/// <summary>
	/// Null until the online command creates a client; Server refuses to run before then, and each
	/// online call replaces the earlier client.
	/// </summary>
	static SmartFox sfs;

	/// <summary>
	/// The frame after the first load lets that scene's objects start before any command is read;
	/// each command then gets exactly one frame, and the end of input leaves the loop and quits.
	/// </summary>
	public static void Main() {
		Scenes.Register();
		Application.LoadLevel("localStart");
		Engine.Frame();
		string line;
		while((line = Console.ReadLine()) != null) {
			Execute(line);
			Engine.Frame();
		}
		Engine.Quit();
	}

	/// <summary>
	/// Runs of spaces collapse, so a blank or all-space line does nothing; w[0] is the command and
	/// the later words are its arguments.
	/// </summary>
	public static void Execute(string line) {
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if(w.Length == 0) {
			return;
		}
		try {
			switch(w[0]) {
			case "send":
				Click(Find(w[1]), w[1], w[2]);
				break;
			case "type":
				// The text is the rest of the line from the third word, inner spaces kept: for
				// "type Name0  Ann  Lee" the search for "Ann" starts after "Name0" and gives "Ann
				// Lee"; with no third word the field is cleared.
				Find(w[1]).GetComponentInChildren<UIInput>().text = w.Length > 2 ? line.Substring(line.IndexOf(w[2], line.IndexOf(w[1]) + w[1].Length)) : "";
				break;
			case "mouse":
				// Coordinates parse with the invariant culture; an optional fourth word is a mouse
				// button number passed to SetMouseButtonDown.
				Input.mousePosition = new Vector3(Num(w[1]), Num(w[2]), 0f);
				if(w.Length > 3) {
					Input.SetMouseButtonDown(int.Parse(w[3]));
				}
				break;
			case "tap":
				Touch t = new Touch();
				t.position = new Vector2(Num(w[1]), Num(w[2]));
				t.phase = TouchPhase.Ended;
				// A tap is one touch already in its Ended phase at x, y; the tap count defaults to
				// 1, so "tap 10 20 2" makes a double tap.
				t.tapCount = w.Length > 3 ? int.Parse(w[3]) : 1;
				Input.touches = new[] { t };
				break;
			case "shake":
				// Only a strong negative z acceleration is set; nothing in this host sets it back.
				Input.acceleration = new Vector3(0f, 0f, -3f);
				break;
			case "wait":
				Engine.Run(Num(w[1]));
				break;
			case "load":
				Application.LoadLevel(w[1]);
				break;
			case "online":
				Online(w.Skip(1).ToArray());
				break;
			case "server":
				Server(w);
				break;
			case "show":
				Show();
				break;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				break;
			}
		}
		catch(HostException e) {
			// Host errors carry a message meant for the user, print it and leave the host running.
			Console.WriteLine(e.Message);
		}
		catch(Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException) {
			// A missing word, an unparsable number or an absent object or component prints this
			// line instead; any other exception leaves Execute.
			Console.WriteLine("cannot do: " + line);
		}
	}

	class HostException : Exception {
		public HostException(string message) : base(message) {
		}
	}

	/// <summary>
	/// Invariant culture, so "1.5" reads the same in every locale.
	/// </summary>
	static float Num(string s) {
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Yields go and then every descendant depth-first in child order, inactive ones included;
	/// callers do their own filtering.
	/// </summary>
	static IEnumerable<GameObject> All(GameObject go) {
		yield return go;
		for(int i = 0; i < go.transform.childCount; i++) {
			foreach(GameObject c in All(go.transform.GetChild(i).gameObject)) {
				yield return c;
			}
		}
	}

	// The active object whose trimmed name is NAME, or PARENT/N: the N-th child of PARENT.
	public static GameObject Find(string name) {
		string[] p = name.Split('/');
		// The first active match in that order wins; with PARENT/N the part after the slash is a
		// child index, so Grid/3 is Grid's fourth child, whose own activity is checked below.
		GameObject go = Engine.Roots.SelectMany(All).FirstOrDefault(o => o.active && o.name.Trim() == p[0]);
		if(go != null && p.Length > 1) {
			go = go.transform.GetChild(int.Parse(p[1])).gameObject;
		}
		if(go == null || !go.active) {
			throw new HostException("no active object " + name);
		}
		return go;
	}

	// Active and not under a panel slid away: what `show` prints and what a click can reach.
	static bool OnScreen(GameObject go) {
		// Walks from the object up through every ancestor: any tween last played backward, such as
		// a panel built hidden, takes the whole subtree off screen.
		for(Transform t = go.transform; t != null; t = t.parent) {
			UITweener tween = t.GetComponent<UITweener>();
			if(tween != null && !tween.shown) {
				return false;
			}
		}
		return go.active;
	}

	// As NGUI delivers a click: OBJECT, and the button named after the message if the scene has one, must be on
	// screen, and a die button must not lie under DiceManager's protect collider.
	static void Click(GameObject go, string name, string method) {
		// The button is looked up by the message name among all objects, active or not, so "send
		// localSelect Play" also needs the label named Play to be on screen.
		GameObject button = Engine.Roots.SelectMany(All).FirstOrDefault(o => o.name.Trim() == method);
		if(!OnScreen(go) || button != null && !OnScreen(button)) {
			// The error names the message's button when the object itself is on screen, and the
			// object otherwise.
			throw new HostException("not on screen: " + (OnScreen(go) ? method : name));
		}
		// Only a child of a grid counts as a die button here, and it is blocked whenever the
		// protect collider is enabled.
		if(go.transform.parent != null && go.transform.parent.GetComponent<UIGrid>() != null && DiceManager.Instance.protect.enabled) {
			throw new HostException("covered: " + name);
		}
		go.SendMessage(method);
	}

	// What the login and lobby would leave: a connected client as ME in a room with the others.
	static void Online(string[] names) {
		sfs = new SmartFox();
		// The room is named after the first name; each user gets id i+1 and seat position i in
		// command order, with AIidx -1 for every one.
		Room room = new Room(names[0], new Sfs2X.Entities.SFSRoomManager());
		StaticUtils.CurrentUsers.Clear();
		for(int i = 0; i < names.Length; i++) {
			User u = new User(i + 1, names[i]);
			sfs.UserManager.Users.Add(u);
			room.UserList.Add(u);
			CurrentPlayers p = new CurrentPlayers();
			p.position = i;
			p.userName = names[i];
			p.AIidx = -1;
			StaticUtils.CurrentUsers.Add(p);
		}
		// The first name given is the local player.
		sfs.MySelf = room.UserList[0];
		sfs.LastJoinedRoom = room;
		SmartFoxConnection.Connection = sfs;
		StaticUtils.IsLocalGame = false;
		StaticUtils.IsMyTurn = false;
		// Loading last means the game scene starts with the connection and player list already in
		// place.
		Application.LoadLevel("game");
	}

	static User UserNamed(string name) {
		User u = sfs.UserManager.Users.Find(x => x.Name == name);
		if(u == null) {
			throw new HostException("no user " + name);
		}
		return u;
	}

	/// <summary>
	/// Each word is KEY=VALUE, split at the first '=' only; the value is stored as a long if whole,
	/// else a double, else text: "n=3" gives 3, "x=0.5" gives 0.5, "s=a=b" gives "a=b". A word
	/// without '=' fails as a missing word.
	/// </summary>
	static SFSObject Data(IEnumerable<string> pairs) {
		SFSObject o = new SFSObject();
		foreach(string kv in pairs) {
			string[] p = kv.Split(new[] { '=' }, 2);
			long l;
			double d;
			if(long.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) {
				o.Put(p[0], l);
			}
			else if(double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out d)) {
				o.Put(p[0], d);
			}
			else {
				o.Put(p[0], p[1]);
			}
		}
		return o;
	}

	// The server's side: an extension response, or one of its other events.
	static void Server(string[] w) {
		if(sfs == null) {
			throw new HostException("no server: use online first");
		}
		Hashtable h = new Hashtable();
		// Any first word other than those below is an extension command, and the words after it
		// become its parameters.
		string type = SFSEvent.EXTENSION_RESPONSE;
		switch(w[1]) {
		case "msg":
			type = SFSEvent.PUBLIC_MESSAGE;
			h["sender"] = UserNamed(w[2]);
			h["message"] = w[3];
			h["data"] = Data(w.Skip(4));
			break;
		case "points":
			type = SFSEvent.USER_VARIABLES_UPDATE;
			h["user"] = UserNamed(w[2]);
			((User)h["user"]).SetVariable(new UserVariable("points", int.Parse(w[3])));
			h["changedVars"] = new ArrayList { "points" };
			break;
		case "leave":
			type = SFSEvent.USER_EXIT_ROOM;
			h["user"] = UserNamed(w[2]);
			h["room"] = sfs.LastJoinedRoom;
			// The user is taken off the room's list before the event goes out.
			sfs.LastJoinedRoom.UserList.Remove((User)h["user"]);
			break;
		case "lost":
			type = SFSEvent.CONNECTION_LOST;
			break;
		default:
			h["cmd"] = w[1];
			h["params"] = Data(w.Skip(2));
			break;
		}
		sfs.Dispatch(new SFSEvent(type, h));
	}

	// Prints each active object that has a visible part, in hierarchy order; a panel slid away hides its children too.
	public static void Show() {
		Console.WriteLine("screen " + Application.loadedLevelName);
		foreach(GameObject root in Engine.Roots) {
			Show(root, root.name.Trim());
		}
	}

	static void Show(GameObject go, string name) {
		// Only the object's own line depends on this; its children are still visited, and each
		// checks its own ancestors.
		if(OnScreen(go)) {
			List<string> parts = new List<string>();
			UILabel l = go.GetComponent<UILabel>();
			if(l != null && l.enabled && l.text != "") {
				parts.Add("\"" + l.text + "\"");
			}
			UISprite s = go.GetComponent<UISprite>();
			if(s != null && s.enabled && s.color.a > 0f) {
				// The colour is printed only when it is not white; a sprite with alpha 0, such as
				// the unfaded Fade, is left out.
				parts.Add("sprite " + s.spriteName + (s.color == Color.white ? "" : " " + s.color));
			}
			UIInput input = go.GetComponent<UIInput>();
			if(input != null) {
				parts.Add("input \"" + input.text + "\"");
			}
			UIImageStateButton b = go.GetComponent<UIImageStateButton>();
			if(b != null && b.state == ButtonState.Pressed) {
				// A pressed button shows as held when it is locked.
				parts.Add(b.locked ? "held" : "pressed");
			}
			Renderer r = go.GetComponent<Renderer>();
			if(r != null && r.materials.Length > 0) {
				parts.Add("material " + string.Join(",", r.materials.Select(m => m.name)));
			}
			GUITexture g = go.GetComponent<GUITexture>();
			if(g != null) {
				parts.Add("colour " + g.color);
			}
			Camera c = go.GetComponent<Camera>();
			if(c != null) {
				parts.Add("camera rect " + c.rect + " size " + c.orthographicSize);
			}
			if(parts.Count > 0) {
				Console.WriteLine("  " + name + ": " + string.Join("  ", parts));
			}
		}
		// Children are listed under their path; a grid's children as laid out, left to right, as PARENT/N.
		bool grid = go.GetComponent<UIGrid>() != null;
		IEnumerable<int> order = Enumerable.Range(0, go.transform.childCount);
		if(grid) {
			// Sorting by x changes only the print order; the N printed stays the child index that
			// Find expects, so if child 2 lies leftmost, Grid/2 prints first.
			order = order.OrderBy(i => go.transform.GetChild(i).localPosition.x);
		}
		foreach(int i in order) {
			GameObject child = go.transform.GetChild(i).gameObject;
			Show(child, name + "/" + (grid ? i.ToString() : child.name.Trim()));
		}
	}
}
