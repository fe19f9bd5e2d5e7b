using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Computer players (heads pressed in AISelect) play their turns by themselves.
public class ComputerPlayerTests : SceneTest {
	DiceManager dm;

	// ann and the computer players of the pressed heads, from the main menu into the game.
	void Start(params int[] heads) {
		Load("localStart");
		Do("send localSelect Play", "wait 1", "type Name0 ann");
		foreach(int h in heads) {
			Do("send Head" + h + " OnClick");
		}
		Do("send AISelect Play");
		while(Application.loadedLevelName != "game") {
			Engine.Frame();
		}
		dm = Get<DiceManager>("DiceManager");
	}

	// Once a computer player rolls (no timer shown), the dice it rolled show FACES (1 is 10, 2 is 20,
	// dice 0-3 are black) and the hand is read.
	void Roll(params int[] faces) {
		for(int f = 0; !dm.Rolling; f++) {
			Assert.True(f < 5000);
			Engine.Frame();
		}
		Assert.Equal("", dm.timerL.text);
		int k = 0;
		for(int i = 0; i < 8; i++) {
			if(dm.dieButton[i].state != ButtonState.Pressed) {
				dm.allDice[i].GetComponent<MyDie>().value = faces[k++];
			}
		}
		while(dm.Rolling) {
			Engine.Frame();
		}
	}

	// ann's turn, once the mood of the last computer hand has cleared. Each computer player on the way
	// rolls a set and must roll again into FAIL, so that none of them wins a long turn by chance.
	void AnnsTurn() {
		for(int f = 0; Text("MessageMiddle") != "ann's turn!"; f++) {
			Assert.True(f < 5000);
			if(dm.Rolling) {
				Roll(4, 4, 4, 4, 3, 6, 7, 8);
				Roll(3, 6, 7, 8);
			}
			Engine.Frame();
		}
		Engine.Run(3f);
	}

	[Fact]
	public void AGameOfOneHumanAndThreeHeadsRunsToAWinnerByWaiting() {
		Start(1, 3, 5);
		AnnsTurn();
		Engine.Run(28f);
		Assert.Equal("Otto's turn!", Text("MessageMiddle"));
		Assert.Equal("0", dm.pPoints[0].text);
		for(int i = 1; i < 4; i++) {
			StaticUtils.CurrentUsers[i].points = 900;
		}
		for(int s = 0; s < 900 && !Text("Message").EndsWith(" WINS!!!"); s++) {
			Engine.Run(1f);
		}
		CurrentPlayers w = StaticUtils.CurrentUsers.Single(p => Text("Message") == p.userName + " WINS!!!");
		Assert.True(w.AIidx > 0 && w.points >= 1000);
		Engine.Run(5f);
		Assert.Equal("localStart", Application.loadedLevelName);
	}

	[Fact]
	public void EachHeadShowsItsOwnSpriteInTheGame() {
		Start(3, 5);
		Assert.False(dm.heads[0].gameObject.active);
		Assert.Contains("PlayerHead1: sprite 3\n", Screen());
		Assert.Contains("PlayerHead2: sprite 5\n", Screen());
	}

	[Theory]
	[InlineData("SetSad", "_sad")]
	[InlineData("SetHappy", "_happy")]
	[InlineData("SetAngry", "_angry")]
	public void AHeadShowsAMoodAndRevertsAfterTwoAndAHalfSeconds(string set, string mood) {
		Start(4);
		AnnsTurn();
		headInteraction h = dm.headInteraction[1];
		h.gameObject.SendMessage(set, "Ow");
		Assert.Equal(("4" + mood, "Ow!", true), (h.mySprite.spriteName, h.myLabel.text, h.myLabelScale.shown));
		Engine.Run(2.4f);
		Assert.Equal("Ow!", h.myLabel.text);
		Engine.Run(0.2f);
		Assert.Equal(("4", ""), (h.mySprite.spriteName, h.myLabel.text));
	}

	[Theory]
	[InlineData(new[] { 3, 4, 5, 6, 7, 8, 3, 4 }, 6, 198)]
	[InlineData(new[] { 4, 5, 6, 7, 8, 4, 6, 7 }, 5, 150)]
	[InlineData(new[] { 3, 4, 5, 6, 7, 3, 4, 6 }, 5, 125)]
	[InlineData(new[] { 4, 5, 6, 7, 4, 6, 7, 5 }, 4, 93)]
	[InlineData(new[] { 3, 4, 5, 6, 3, 4, 6, 5 }, 4, 77)]
	[InlineData(new[] { 2, 4, 5, 6, 8, 8, 4, 6 }, 0, 35)]
	public void TheComputerTakesTheLongestStraightOfPlainDice(int[] faces, int straight, int hand) {
		Start(1);
		Roll(faces);
		Assert.Equal(straight, dm.dieButton.Count(b => b.target.color == Color.cyan));
		Assert.Equal(hand, dm.handsPoints);
	}

	// A set must be rolled again; then single dice (5 and 10) leave the choice to the computer.
	[Theory]
	[InlineData(0, 8, 175, -1)]
	[InlineData(900, 8, 175, 1)]
	[InlineData(0, 3, 75, 0)]
	[InlineData(940, 3, 75, 1)]
	public void TheComputerCashesFrom80HalfTheTimeAndAlwaysWhenReaching1000(int points, int set, int hand, int cash) {
		Start(1);
		StaticUtils.CurrentUsers[1].points = points;
		Roll(set, set, set, set, 4, 6, 7, 11 - set);
		Roll(5, 1, 4, 7);
		Assert.Equal(hand, dm.handsPoints);
		Engine.Run(2.1f);
		bool cashed = StaticUtils.CurrentUsers[1].points != points;
		Assert.True(cash < 0 || cashed == (cash == 1));
		Assert.Equal(cashed ? points + hand : points, StaticUtils.CurrentUsers[1].points);
		Assert.Equal(!cashed, dm.Rolling);
		Assert.Equal(cashed && points + hand < 1000 ? "ann's turn!" : "", Text("MessageMiddle"));
		Assert.Equal(points + hand >= 1000, Text("Message") == "Otto WINS!!!");
	}

	[Theory]
	[InlineData(new[] { 1, 1, 5, 5, 3, 3, 7, 8 }, 15, "_angry")]
	[InlineData(new[] { 6, 6, 6, 8, 8, 3, 4, 7 }, 20, "")]
	[InlineData(new[] { 1, 1, 1, 3, 4, 6, 7, 8 }, 100, "")]
	[InlineData(new[] { 1, 1, 1, 3, 2, 4, 6, 7 }, 120, "_happy")]
	public void AfterAHandTheHeadIsAngryUnder20AndHappyOver100For2Point5Seconds(int[] faces, int hand, string mood) {
		Start(2);
		Roll(faces);
		Assert.Equal(hand, dm.handsPoints);
		Engine.Run(2.1f);
		headInteraction h = dm.headInteraction[1];
		Assert.Equal("2" + mood, h.mySprite.spriteName);
		string[] words = mood == "" ? new[] { "" } : (string[])typeof(DiceManager).GetField(mood, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dm);
		Assert.Contains(h.myLabel.text.TrimEnd('!'), words);
		Engine.Run(2.5f);
		Assert.Equal(("2", ""), (h.mySprite.spriteName, h.myLabel.text));
	}
}
