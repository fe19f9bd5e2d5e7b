/*
 * Tests for the networked game. Each test feeds host command lines through Do, which runs one
 * frame after each line, and then checks the requests the connection recorded in Sent, the screen
 * labels and the loaded scene. In these tests the first name given to online is the local player:
 * turn messages read "your" only for ann. The base class resets the static state the tests share
 * before each test, including the users, the game flags and the connection.
 */
using System;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

// The networked game through the host's `online` set-up and `server` commands.
public class NetworkGameTests : SceneTest {
	DiceManager D { get { return DiceManager.Instance; } }
	/// <summary>
	/// Maps each recorded request to its string form, kept in send order, so a test can compare
	/// plain text such as "extension next".
	/// </summary>
	string[] Sent { get { return SmartFoxConnection.Connection.Sent.Select(r => r.ToString()).ToArray(); } }

	[Fact]
	public void OnlineStartAsksTheServerTimeAndAppliesIt() {
		Do("online ann bob", "server time t=5000");
		Assert.Equal(new[] { "extension getTime" }, Sent);
		// The offset plus the engine clock in milliseconds has to land within 30 ms of the
		// server's t=5000.
		Assert.InRange(TimeManager.Instance.Offset + Time.time * 1000.0, 4970, 5030);
	}

	[Fact]
	public void WithoutAConnectionBackToLocalStartAndALocalGameDropsTheNetworkManager() {
		Load("game");
		// The base constructor leaves no connection, so quitting and running one frame must end in
		// localStart without an exception.
		Engine.Quit();
		Engine.Frame();
		Assert.DoesNotContain("Exception", output.ToString());
		Assert.Equal("localStart", Application.loadedLevelName);
		// With IsLocalGame set, the game scene still has its NetworkManager object, but that
		// object carries no NetworkManager component.
		StaticUtils.IsLocalGame = true;
		Load("game");
		Engine.Frame();
		Assert.True(Engine.Roots.First(g => g.name == "NetworkManager").GetComponent<NetworkManager>() == null);
	}

	[Theory]
	[InlineData("ann bob", "ann", "It's your turn!")]
	[InlineData("7 8", "8", "It's 8 turn!")]
	public void TurnUnlocksTheDiceAndShowsTheRollPanelToItsPlayerOnly(string players, string who, string says) {
		// The "7 8" case checks numeric user names: 8 is not the local player, so the message
		// reads "It's 8 turn!".
		Do("online " + players);
		UIImageStateButton b = D.dieButton[0];
		// The die button is pressed and locked first, so the test can see that the turn both
		// unlocks it and resets it to NotPressed.
		b.state = ButtonState.Pressed;
		b.Lock();
		Do("server sturn turn=" + who, "server pAdded");
		Assert.Equal(says, Text("Message"));
		Assert.False(b.locked);
		Assert.Equal(ButtonState.NotPressed, b.state);
		Assert.Equal(who == "ann", D.rollPanel.active);
		Assert.Equal(who == "ann", StaticUtils.IsMyTurn);
		Assert.Equal("extension next", Sent.Last());
		// After 31 idle seconds, only the player whose turn it is sends "add value=0", and sends
		// it exactly once.
		Do("wait 31");
		Assert.Equal(who == "ann" ? 1 : 0, Sent.Count(r => r == "extension add value=0"));
	}

	[Theory]
	[InlineData("34567812", 35, false)]
	[InlineData("33333333", 0, true)]
	public void RollingSendsTheDiceTheHandAndTheCash(string faces, int points, bool instantWin) {
		Do("online ann bob", "server sturn turn=ann", "send DiceManager Roll");
		// The force of a roll keeps each die rolling for more than 0.7 s: all have started and none has stopped.
		Engine.Run(0.3f);
		for(int i = 0; i < 8; i++) {
			// Each character becomes a face value, for example '3' - '0' = 3, so "34567812" sets
			// the dice to 3,4,5,6,7,8,1,2.
			D.allDice[i].GetComponent<MyDie>().value = faces[i] - '0';
		}
		Engine.Run(1f);
		Do("send DiceManager SkipIt", "send DiceManager Cash");
		string[] s = Sent;
		// One earlier request comes first, so diceReset is checked at index 1.
		Assert.Equal("extension diceReset", s[1]);
		for(int i = 0; i < 8; i++) {
			Assert.Contains(s, m => m.StartsWith("public transform id=Die" + i + " "));
			// A die may send many transform messages while it rolls, but it sends exactly one
			// final transform.
			Assert.Single(s, m => m.StartsWith("extension sendFinalTransform id=Die" + i + " "));
		}
		Assert.Equal(instantWin, s.Contains("extension instantWin"));
		Assert.Contains("public h_r h=" + points + " r=" + points, s);
		// On an instant win the last request is not the add. In the "33333333" case the hand and
		// roll are both 0.
		Assert.Equal(!instantWin, s.Last() == "extension add value=" + points);
	}

	[Fact]
	public void OthersDiceAndPointsAreShownAndTheServerResetsTheDice() {
		Do("online ann bob",
			"server msg bob transform id=Die3 a=True x=1 y=2 z=3 rx=0 ry=90 rz=0",
			"server msg ann transform id=Die4 a=True x=1 y=2 z=3 rx=0 ry=90 rz=0",
			"server finalTransform uid=2 id=Die5 a=True x=4 y=5 z=6 rx=0 ry=0 rz=0",
			"server finalTransform uid=1 id=Die6 a=True x=4 y=5 z=6 rx=0 ry=0 rz=0",
			"server msg bob h_r h=50 r=20", "server points bob 300");
		Transform t = D.allDice[3].transform;
		// The y angle is rounded so that 90 can be compared exactly despite float error.
		Assert.Equal(new[] { 1f, 2f, 3f, 90f }, new[] { t.position.x, t.position.y, t.position.z, (float)Math.Round(t.eulerAngles.y) });
		Assert.Equal(new[] { true, false, true, false }, D.allDice.Skip(3).Take(4).Select(g => g.active));
		NetworkTransformReceiver r = D.allDice[5].GetComponent<NetworkTransformReceiver>();
		Assert.True(r.gotFinal);
		Assert.False(D.allDice[3].GetComponent<NetworkTransformReceiver>().gotFinal);
		Assert.Equal(new[] { "50", "20", "300" }, new[] { Text("HandPointsTop"), Text("RollPointsTop"), D.pPoints[1].text });
		Do("server diceReset");
		Assert.False(D.allDice[3].active || D.allDice[5].active || r.gotFinal);
		// After diceReset the die's x position is back at its basPos.
		Assert.Equal(D.allDice[3].GetComponent<MyDie>().basPos.x, t.position.x);
	}

	[Theory]
	[InlineData("server winner winner=ann won=300", "You are the Winner!")]
	[InlineData("server winner winner=bob won=300", "The Winner is bob")]
	[InlineData("send DiceManager GiveUp", "")]
	public void TheGameEndsByLeavingTheRoomForTheLobby(string end, string says) {
		// The GiveUp case leaves the message empty, but it follows the same path out to the lobby
		// scene "Eight".
		Do("online ann bob", end);
		Assert.Equal(says, Text("Message"));
		// After 4 s the local user has left the room and the lobby scene "Eight" is loaded.
		Engine.Run(4f);
		Assert.Equal("leave ann", Sent.Last());
		Assert.Empty(SmartFoxConnection.Connection.LastJoinedRoom.RoomManager.Rooms);
		Assert.Equal("Eight", Application.loadedLevelName);
	}

	[Fact]
	public void ALeavingUserIsClearedAndTheLastOneLeftGoesToTheLobby() {
		// When cid leaves, slot 2's name is cleared and cid is removed from CurrentUsers. With two
		// players left, the game scene stays loaded.
		Do("online ann bob cid", "server leave cid");
		Assert.Equal("", D.pName[2].text);
		Assert.Equal(new[] { "ann", "bob" }, StaticUtils.CurrentUsers.Select(u => u.userName));
		Engine.Run(4f);
		Assert.Equal("game", Application.loadedLevelName);
		// Once bob leaves as well, ann is alone, so she leaves and the lobby loads.
		Do("server leave bob");
		Engine.Run(4f);
		Assert.Equal("leave ann", Sent.Last());
		Assert.Equal("Eight", Application.loadedLevelName);
	}

	[Fact]
	public void ALostConnectionLoadsLogin() {
		Do("online ann bob", "server lost");
		Engine.Run(1f);
		Assert.Equal("login", Application.loadedLevelName);
	}

	[Fact]
	public void QuittingDisconnects() {
		Do("online ann bob");
		Engine.Quit();
		Assert.False(SmartFoxConnection.Connection.IsConnected);
	}

	[Fact]
	public void OtherRequestsGoToTheRoom() {
		Do("online ann bob");
		NetworkManager n = NetworkManager.Instance;
		n.SendReload();
		n.SendShot();
		n.SendAnimationState("run", 1);
		n.SendSpawnRequest();
		NetworkTransform nt = new NetworkTransform();
		nt.Id = "Die0";
		n.SendFirstTransform(nt);
		// Skip(1) drops the request made during online set-up.
		Assert.Equal(new[] { "extension reload", "extension shot", "extension sendAnim msg=run layer=1", "extension spawnMe",
			"extension send1Transform id=Die0 a=False x=0 y=0 z=0 rx=0 ry=0 rz=0" }, Sent.Skip(1));
		// Cast throws if any recorded request is not an ExtensionRequest. Every request must
		// target the NetworkManager's room.
		Assert.All(SmartFoxConnection.Connection.Sent.Cast<ExtensionRequest>(), r => Assert.Same(n.room, r.Room));
	}

	[Fact]
	public void NetworkTransformRoundTripsThroughAnSFSObject() {
		GameObject go = new GameObject("Die9");
		go.transform.position = new Vector3(1f, 2f, 3f);
		go.transform.eulerAngles = new Vector3(10f, 20f, 30f);
		SFSObject o = new SFSObject();
		NetworkTransform.FromTransform(go.transform).ToSFSObject(o);
		NetworkTransform nt = NetworkTransform.FromSFSObject(o);
		Assert.Equal("Die9", nt.Id);
		Assert.True(nt.GetActive());
		// Values are rounded to 3 places because the angles come back through floats.
		Assert.Equal(new[] { 1d, 2, 3, 10, 20, 30 }, new[] { nt.GetX(), nt.GetY(), nt.GetZ(), nt.GetXR(), nt.GetYR(), nt.GetZR() }.Select(v => Math.Round(v, 3)));
	}

	[Theory]
	[InlineData(false, 3)]
	[InlineData(true, 1)]
	public void TheSenderSendsOnlyOnlineAndNothingAfterStop(bool local, int count) {
		Do("online ann bob");
		NetworkTransformSender s = D.allDice[0].GetComponent<NetworkTransformSender>();
		// The die is made active so the sender has a live object to send from.
		s.gameObject.active = true;
		StaticUtils.IsLocalGame = local;
		s.StartSendTransform();
		Engine.Frame();
		s.StopSendTransform();
		Engine.Run(1f);
		s.StopSendTransform();
		// The local case's count of 1 is what online set-up alone leaves. So online, the sender
		// adds two requests between Start and the first Stop, and the second Stop adds nothing.
		Assert.Equal(count, Sent.Length);
	}

	[Fact]
	public void UnknownCommandsAndBadMessagesAreSwallowed() {
		// Malformed, unknown and unmatched messages come before a valid sturn. The sturn still
		// shows its message, so processing carried on past them.
		Do("online ann bob", "server jump", "server sturn", "server msg bob transform id=Die3", "server msg bob h_r h=1",
			"server finalTransform uid=2 id=Nope a=True x=1 y=2 z=3 rx=0 ry=0 rz=0", "server sturn turn=ann");
		Assert.Equal("It's your turn!", Text("Message"));
		Assert.False(D.allDice[3].active);
		Assert.Equal("", Text("HandPointsTop"));
		Assert.DoesNotContain("Exception", output.ToString());
	}
}
