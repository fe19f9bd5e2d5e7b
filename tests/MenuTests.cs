/*
 * Drives the start menu (localStart) and the player selection scene (AISelect) by sending button
 * messages and typing names. The tests check labels, button states, the loaded level and
 * StaticUtils.CurrentUsers. A refused Play leaves CurrentUsers as it was, while an accepted one
 * lists the humans first and then the computer players.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest {
	[Fact]
	public void PlayMarksALocalGameFadesAndLoadsPlayerSelection() {
		Load("localStart");
		Do("send localSelect Play");
		Assert.True(StaticUtils.IsLocalGame);
		// The Go sound is checked in the captured output.
		Assert.Contains("sound Go", output.ToString());
		Assert.True(Get<UISprite>("Fade").color.a > 0f);
		Engine.Run(1f);
		Assert.Equal("AISelect", Application.loadedLevelName);
	}

	[Fact]
	public void OnlineLoadsLoginAndLeadersAndAchievementsAreComingSoon() {
		Load("localStart");
		Do("send localSelect Leaders");
		Assert.Equal("Coming Soon!", Text("Message"));
		// Clearing the label shows that the second "Coming Soon!" comes from Achievements.
		Get<UILabel>("Message").text = "";
		Do("send localSelect Achievements");
		Assert.Equal("Coming Soon!", Text("Message"));
		Do("send localSelect Online", "wait 1");
		Assert.Equal("login", Application.loadedLevelName);
	}

	[Fact]
	public void HelpPagesStopAtTheFirstAndLastAndDismissHidesThePanel() {
		Load("localStart");
		// MenuBack on page 1 stays on page 1, and three MenuNext from there stop at page 3.
		Do("send localSelect Help", "send localSelect MenuBack");
		Assert.Contains("HelpPage1/Text", Screen());
		Do("send localSelect MenuNext", "send localSelect MenuNext", "send localSelect MenuNext");
		string screen = Screen();
		Assert.Contains("HelpPage3/Text", screen);
		Assert.DoesNotContain("HelpPage2/Text", screen);
		Do("send localSelect MenuBack");
		Assert.Contains("HelpPage2/Text", Screen());
		Do("send localSelect MenuDismiss");
		Assert.DoesNotContain("HelpPanel", Screen());
	}

	[Fact]
	public void HumanCountShowsThatManyNameRowsAndFourHumansHideAndReleaseTheHeads() {
		Load("AISelect");
		Do("send AISelect OnActivate3");
		// With three humans, only the first three name rows have their second child active.
		Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => Engine.Roots.First(g => g.name == "Name" + i).transform.GetChild(1).gameObject.active));
		// Head2 is pressed before four humans hide the heads; going back to two shows it released.
		Do("send Head2 OnClick", "send AISelect OnActivate4");
		Assert.DoesNotContain("Head", Screen());
		Do("send AISelect OnActivate2");
		Assert.Contains("Head2/Sprite: sprite 2\n", Screen());
		Assert.Equal(ButtonState.NotPressed, Get<UIImageStateButton>("Head2").state);
	}

	[Fact]
	public void AHeadPastFourPlayersIsReleasedAgain() {
		Load("AISelect");
		// Two humans and two heads make four players, so a third head is refused and stays
		// unpressed.
		Do("send AISelect OnActivate2", "send Head1 OnClick", "send Head2 OnClick");
		Assert.Equal("", Text("Message"));
		Do("send Head3 OnClick");
		Assert.Equal("Max 4 Players are allowed", Text("Message"));
		Assert.Equal(ButtonState.NotPressed, Get<UIImageStateButton>("Head3").state);
		Assert.Equal(ButtonState.Pressed, Get<UIImageStateButton>("Head2").state);
	}

	[Theory]
	[InlineData("Need at least 2 players!", "type Name0 ann")]
	[InlineData("Please insert all human's names", "send AISelect OnActivate2", "type Name0 ann", "type Name1  ")]
	[InlineData("Max 4 Players are allowed", "send AISelect OnActivate2", "type Name0 ann", "type Name1 bob", "send Head1 OnClick", "send Head2 OnClick", "send AISelect OnActivate3", "type Name2 cy")]
	public void PlayRefusesBadInputAndLeavesTheEarlierPlayers(string refusal, params string[] input) {
		// A player already in CurrentUsers must be the only entry after a refused Play.
		CurrentPlayers earlier = new CurrentPlayers();
		StaticUtils.CurrentUsers.Add(earlier);
		Load("AISelect");
		Do(input);
		Do("send AISelect Play", "wait 1");
		Assert.Equal(refusal, Text("Message"));
		Assert.Equal("AISelect", Application.loadedLevelName);
		Assert.Same(earlier, StaticUtils.CurrentUsers.Single());
	}

	[Fact]
	public void PlayPutsHumansFirstThenOneComputerPlayerPerHeadAndLoadsTheGame() {
		StaticUtils.IsLocalGame = true;
		Load("AISelect");
		Do("send AISelect OnActivate2", "type Name0 ann", "type Name1 bob", "send Head3 OnClick", "send Head6 OnClick", "send AISelect Play", "wait 1");
		Assert.Equal("game", Application.loadedLevelName);
		// Humans take positions 0 and 1 with AIidx -1; Head h adds StaticUtils.names[h-1] with
		// AIidx h, in the order pressed.
		Assert.Equal(new[] { "ann 0 -1", "bob 1 -1", StaticUtils.names[2] + " 2 3", StaticUtils.names[5] + " 3 6" },
			StaticUtils.CurrentUsers.Select(p => p.userName + " " + p.position + " " + p.AIidx));
		// Back from a fresh AISelect returns to localStart.
		Do("load AISelect", "send AISelect Back", "wait 1");
		Assert.Equal("localStart", Application.loadedLevelName);
	}
}
