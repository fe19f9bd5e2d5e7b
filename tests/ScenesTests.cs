/*
 * Scene-level checks: every scene loads and runs for a second without an exception, the host
 * reports unknown commands and objects and keeps going, and clicks on hidden or covered controls
 * are refused.
 */
using UnityEngine;
using Xunit;

public class ScenesTests : SceneTest {
	static void AnnAndBob() {
		foreach(string name in new[] { "ann", "bob" }) {
			CurrentPlayers p = new CurrentPlayers();
			p.userName = name;
			// The position is the count before adding, so ann gets 0 and bob gets 1.
			p.position = StaticUtils.CurrentUsers.Count;
			p.AIidx = -1;
			StaticUtils.CurrentUsers.Add(p);
		}
	}

	[Fact]
	public void EachSceneLoadsAndRunsWithoutAnException() {
		AnnAndBob();
		foreach(string scene in new[] { "localStart", "AISelect", "game", "extras", "login" }) {
			StaticUtils.IsLocalGame = true;
			Load(scene);
			Engine.Run(1f);
			Assert.Equal(scene, Application.loadedLevelName);
		}
		Assert.DoesNotContain("Exception", output.ToString());
		// login still loads and keeps its name, but the host prints that it is not part of this
		// build.
		Assert.Contains("scene login is not part of this build", output.ToString());
	}

	[Fact]
	public void UnknownCommandsAndObjectsAreReportedAndTheHostGoesOn() {
		Load("localStart");
		Do("jump", "send Nobody Play", "send localSelect Help");
		Assert.Contains("unknown command: jump", output.ToString());
		Assert.Contains("no active object Nobody", output.ToString());
		// Screen clears the output before asking the host to show the screen.
		Assert.Contains("HelpPage1/Text", Screen());
	}

	[Fact]
	public void AClickOnASlidAwayBarOrACoveredDieIsRefused() {
		AnnAndBob();
		StaticUtils.IsLocalGame = true;
		Load("game");
		// The turn message is saved so the test can prove the refused clicks left it unchanged.
		string turn = Text("MessageMiddle");
		Do("send DiceManager Cash", "send Grid/0 OnClick");
		Assert.Contains("not on screen: Cash", output.ToString());
		Assert.Contains("covered: Grid/0", output.ToString());
		Assert.Equal(turn, Text("MessageMiddle"));
		Assert.Equal(ButtonState.NotPressed, DiceManager.Instance.dieButton[0].state);
	}
}
