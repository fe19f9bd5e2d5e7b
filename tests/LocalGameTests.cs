/*
 * Runs the host's game scene with human players only, building the player list and the local-game
 * flag before the scene loads and then reading DiceManager after each step. Start must come first,
 * because it sets the dm field that every other helper reads. Roll forces the faces of the free
 * dice, and it may first roll once more to hold the dice marked '-'. Press clicks die cells and
 * then sends a DiceManager message, while Turn and Text read the labels that most tests check.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// A local game between humans through the host's game scene. In Roll(faces), die i (0-3 black, 4-7 white) lands on
// faces[i] (1 reads as 10, 2 as 20, a black 2 is the wild); '-' holds die i: if it is not held yet, an earlier roll
// of the hand holds it as a 10, while the other dice show 3, 4, 6, 7 and 8 and score nothing.
public class LocalGameTests : SceneTest {
	/// <summary>
	/// Null until Start has loaded the scene.
	/// </summary>
	DiceManager dm;

	/// <summary>
	/// Adds PLAYERS humans named p0, p1 and so on, each starting on POINTS, so that Turn can read
	/// the digit back from the turn message.
	/// </summary>
	void Start(int players = 2, int points = 0) {
		for(int i = 0; i < players; i++) {
			CurrentPlayers p = new CurrentPlayers();
			p.userName = "p" + i;
			p.position = i;
			// -1 is the AIidx that Play gives a human in MenuTests, so no computer player takes
			// part in these games.
			p.AIidx = -1;
			p.points = points;
			StaticUtils.CurrentUsers.Add(p);
		}
		StaticUtils.IsLocalGame = true;
		Load("game");
		// One frame runs after the load before the instance is read.
		Engine.Frame();
		dm = DiceManager.Instance;
	}

	MyDie Die(int i) {
		return dm.allDice[i].GetComponent<MyDie>();
	}

	bool Held(int i) {
		return dm.dieButton[i].state == ButtonState.Pressed;
	}

	/// <summary>
	/// FACES needs eight characters.
	/// </summary>
	void Roll(string faces) {
		// With a '-' on a free die, one roll comes first: '-' becomes '1' and each other character
		// takes the next of 3, 4, 6, 7 and 8. For example, "--53--47" first rolls "11341167". That
		// roll has room for at most five characters other than '-'.
		if(Enumerable.Range(0, 8).Any(i => faces[i] == '-' && !Held(i))) {
			int k = 0;
			Roll(string.Concat(faces.Select(c => c == '-' ? '1' : "34678"[k++])));
		}
		// The roll is sent first and the values are written afterwards, so the dice read at rest
		// show FACES. Held dice keep their values, and their characters in FACES are ignored.
		Do("send DiceManager Roll");
		for(int i = 0; i < 8; i++) {
			if(!Held(i)) {
				// Turns the digit character into the die value; a held '-' never reaches this
				// line.
				Die(i).value = faces[i] - '0';
			}
		}
		// 0.3 seconds let the roll end and be scored before the caller checks the messages.
		Engine.Run(0.3f);
	}

	/// <summary>
	/// Each character of DICE is a single-digit die index whose grid cell is clicked; THEN names
	/// the DiceManager message that follows, such as UseIt or SkipIt.
	/// </summary>
	void Press(string dice, string then) {
		foreach(char c in dice) {
			Do("send Grid/" + c + " OnClick");
		}
		Do("send DiceManager " + then);
	}

	// The player (p0, p1...) whose turn MessageMiddle announces.
	int Turn() {
		// Reads the character after 'p' in "p1's turn!", so this works only with the one-digit
		// names from Start.
		return Text("MessageMiddle")[1] - '0';
	}

	[Fact]
	public void SetupShowsTheNamedPlayersAndWhoseTurnItIs() {
		Load("localStart");
		// OnActivate2 picks two human players, and the second wait leaves the timer one second
		// into the turn.
		Do("send localSelect Play", "wait 1", "send AISelect OnActivate2", "type Name0 ann", "type Name1 bob", "send AISelect Play", "wait 1");
		string s = Screen();
		foreach(string l in new[] { "Bar0/Name: \"ann\"", "Bar0/Points: \"0\"", "Bar1/Name: \"bob\"", "Bar1/Points: \"0\"", "QuitLabel: \"Pause\"", "Timer: \"29\"", "Roll: \"Roll\"" }) {
			Assert.Contains(l, s);
		}
		Assert.DoesNotContain("PlayerBar2", s);
		Assert.DoesNotContain("PlayerBar3", s);
		Assert.Matches("MessageMiddle: \"(ann|bob)'s turn!\"", s);
	}

	/// <summary>
	/// Value 1 shows as 10 and 2 as 20, the order the faces are sorted by.
	/// </summary>
	int Shown(int i) {
		int v = Die(i).value;
		return v == 1 ? 10 : v == 2 ? 20 : v;
	}

	[Theory]
	[InlineData("send DiceManager Roll")]
	[InlineData("shake")]
	public void RollReadsEachDieAndShowsTheFacesSorted(string roll) {
		Start();
		Do(roll, "wait 3");
		for(int i = 0; i < 8; i++) {
			Assert.InRange(Die(i).value, 1, 8);
			// A black 20 uses the wild sprite; every other die uses its shown value with _b or _w,
			// plus _selected while held.
			string face = Shown(i) == 20 && i < 4 ? "wild" : Shown(i) + (i < 4 ? "_b" : "_w");
			Assert.Equal(face + (Held(i) ? "_selected" : ""), dm.dieButton[i].target.spriteName);
			for(int j = 0; j < 8; j++) {
				// Only free dice with different faces are compared; held dice and ties can sit
				// anywhere.
				if(!Held(i) && !Held(j) && Shown(i) < Shown(j)) {
					Assert.True(dm.dieButton[i].transform.localPosition.x < dm.dieButton[j].transform.localPosition.x);
				}
			}
		}
	}

	[Fact]
	public void ADieStillRollingAfterFourAndAHalfSecondsIsStopped() {
		Start();
		Do("send DiceManager Roll");
		// The huge spin keeps die 0 rolling: at 4.3 seconds its value is still 0, and by 4.6
		// seconds it has been stopped and read.
		dm.allDice[0].rigidbody.angularVelocity = new Vector3(1e6f, 0f, 0f);
		Engine.Run(4.3f);
		Assert.Equal(0, Die(0).value);
		Engine.Run(0.3f);
		Assert.InRange(Die(0).value, 1, 8);
	}

	[Fact]
	public void SetsAreHeldAndScoredAndANoScoringRollFails() {
		Start();
		int first = Turn();
		// Dice 0, 1, 4 and 5 are two 10s and two 20s, which adds up to the 60 shown.
		Roll("11342278");
		Assert.Equal("60Points: You must roll again!", Text("Message"));
		string s = Screen();
		Assert.Contains("Roll: \"Roll\"", s);
		foreach(int i in new[] { 0, 1, 4, 5 }) {
			Assert.Contains("Grid/" + i + ": held", s);
		}
		// Those four stay held, so this roll makes no setup roll, and 3, 4, 7 and 8 score nothing.
		Roll("--34--78");
		Assert.Equal("FAIL!", Text("Message"));
		Assert.Equal(1, Die(0).value);
		Assert.Equal(0, dm.handsPoints);
		Assert.Equal(1 - first, Turn());
		Assert.Equal("0", dm.pPoints[first].text);
	}

	[Fact]
	public void AllEightHeldAreReleasedForTheNextRoll() {
		Start();
		// After all eight dice were held, the next roll frees them, because Roll only writes free
		// dice. Its 60 adds to the 600 for 660.
		Roll("11112222");
		Assert.Equal("600Points: You must roll again!", Text("Message"));
		Roll("11342278");
		Assert.Equal("660Points: You must roll again!", Text("Message"));
	}

	[Fact]
	public void AStraightIsScoredFromThePressedDiceOrRefused() {
		Start();
		// Dice 0-4 form the straight 3-7, and dice 5-7 are three more 3s.
		Roll("34567333");
		Assert.Contains("StraightBar/UseIt", Screen());
		Press("013", "UseIt");
		Assert.Equal("Invalid Straight!", Text("Message"));
		Assert.DoesNotContain("pressed", Screen());
		// 155 is the 125 of the 3-7 straight plus the 30 that StraightsScore and
		// SetsAndSinglesScore give for three 3s.
		Press("01234", "UseIt");
		Assert.Equal("155Points: You must roll again!", Text("Message"));
		Assert.DoesNotContain("StraightBar", Screen());
	}

	[Fact]
	public void TheWildOfARefusedStraightStillCompletesASet() {
		Start();
		// Die 0 is a black 2, the wild; pressing dice 0-2 is refused.
		Roll("23456778");
		Press("012", "UseIt");
		// 142 is the 72 of the 3-6 straight, plus 70 for the set that the wild completes with the
		// two 7s.
		Press("1234", "UseIt");
		Assert.Equal("142Points: You must roll again!", Text("Message"));
	}

	[Fact]
	public void SkippingTheStraightReleasesThePressedDiceAndScoresTheRest() {
		Start();
		Roll("34567333");
		// With the straight skipped, the 65 comes from the four 3s and the 5.
		Press("1", "SkipIt");
		Assert.Equal("65Points: You must roll again!", Text("Message"));
		Assert.False(Held(1));
		Assert.DoesNotContain("StraightBar", Screen());
	}

	// A first roll of 60 that must be rolled again, then a single 5: the hand bar offers 65.
	void Hand() {
		Roll("11342278");
		Roll("--53--47");
	}

	[Fact]
	public void CashAddsTheHandToThePlayerAndPassesTheTurn() {
		Start();
		int p = Turn();
		Hand();
		Assert.Equal("65", Text("HandPoints"));
		Assert.Contains("HandBar/RollAgainBtn", Screen());
		Do("send DiceManager Cash");
		Assert.Equal("65", dm.pPoints[p].text);
		Assert.Equal(1 - p, Turn());
		Assert.DoesNotContain("HandBar", Screen());
	}

	[Fact]
	public void RollAgainKeepsTheHandAndTheTurn() {
		Start();
		int p = Turn();
		Hand();
		// Die 2, the scored 5, is still held, so the '-' dice need no setup roll. Die 3 adds 5,
		// raising 65 to 70.
		Do("send DiceManager RollAgainBtn");
		Assert.DoesNotContain("HandBar", Screen());
		Roll("---5--47");
		Assert.Equal("70", Text("HandPoints"));
		Assert.Equal(p, Turn());
	}

	// Eight of a kind wins at once.
	[Theory]
	[InlineData(990, "", "1055")]
	[InlineData(0, "88888888", "1000")]
	public void ThousandPointsWinAndGoBackToTheStart(int points, string eight, string total) {
		// 990 plus the 65 of Hand gives 1055; eight 8s rolled from 0 leave 1000.
		Start(2, points);
		int p = Turn();
		if(eight == "") {
			Hand();
			Do("send DiceManager Cash");
		}
		else {
			Roll(eight);
		}
		Assert.Equal("p" + p + " WINS!!!", Text("Message"));
		Assert.Equal(total, dm.pPoints[p].text);
		// Four seconds after the win the scene has returned to the menu.
		Do("wait 4");
		Assert.Equal("localStart", Application.loadedLevelName);
	}

	[Fact]
	public void TheTimerCashesTheHandAfterThirtySeconds() {
		Start();
		int p = Turn();
		// The roll comes 0.1 seconds before the 30 seconds run out, and the turn is still running
		// afterwards.
		Do("wait 29.9");
		Roll("34567333");
		Assert.Equal("", Text("MessageMiddle"));
		Do("wait 30");
		Assert.Equal(1 - p, Turn());
		Assert.DoesNotContain("StraightBar", Screen());
		Assert.True(dm.protect.enabled);
		// The next player gets a full 30 seconds: after 29 the turn is still running, and one more
		// second cashes the 65.
		Hand();
		Do("wait 29");
		Assert.Equal("", Text("MessageMiddle"));
		Do("wait 1");
		Assert.Equal("65", dm.pPoints[1 - p].text);
		Assert.Equal(p, Turn());
	}

	[Fact]
	public void TurnsGoRoundThePlayersInOrder() {
		Start(3);
		int p = Turn();
		for(int i = 1; i <= 4; i++) {
			Do("wait 30");
			// The turn wraps modulo three: when p is 2, the next turn goes to 0.
			Assert.Equal((p + i) % 3, Turn());
		}
	}

	[Fact]
	public void PauseStopsTheTimeAndQuitGoesBackToTheStart() {
		Start();
		int p = Turn();
		Do("send DiceManager Scoring");
		Assert.Contains("HelpBar/Text", Screen());
		// Forty seconds go by during the pause without passing the turn, which is longer than the
		// 30-second turn timer.
		Do("send DiceManager OkHelp", "send DiceManager GiveUp", "wait 40");
		string s = Screen();
		Assert.DoesNotContain("HelpBar", s);
		Assert.Contains("PauseBar/QuitLocal", s);
		Assert.Equal(p, Turn());
		Do("send DiceManager ResumeLocal", "wait 1");
		Assert.DoesNotContain("PauseBar", Screen());
		// 28 shows that only the one second of play after resuming was counted.
		Assert.Equal("28", Text("Timer"));
		Do("send DiceManager GiveUp", "send DiceManager QuitLocal", "wait 1");
		Assert.Equal("localStart", Application.loadedLevelName);
		Assert.Equal(1f, Time.timeScale);
	}

	[Theory]
	[InlineData("55------", 10)]
	[InlineData("2---2---", 40)]
	[InlineData("33------", -15)]
	[InlineData("333-----", 30)]
	[InlineData("44443678", 80)]
	[InlineData("66666378", 180)]
	[InlineData("77777734", 280)]
	[InlineData("33333334", 1000)]
	[InlineData("332-----", 30)]
	[InlineData("33323334", 150)]
	[InlineData("33323331", 160)]
	[InlineData("5---12--", 35)]
	[InlineData("12------", 30)]
	public void SetsAndSinglesScore(string faces, int points) {
		Start();
		Roll(faces);
		// rollPoints covers only this roll, not the setup roll: for "12------" the six held 10s
		// are not counted, and the two free dice give 10 + 20 = 30.
		Assert.Equal(points, dm.rollPoints);
	}

	// The first DICE dice are pressed; a refused straight scores nothing.
	[Theory]
	[InlineData("3456----", 4, 72)]
	[InlineData("4567----", 4, 88)]
	[InlineData("5678----", 4, 104)]
	[InlineData("34567---", 5, 125)]
	[InlineData("45678---", 5, 150)]
	[InlineData("34567834", 6, 198)]
	[InlineData("2346----", 4, 72)]
	[InlineData("2678----", 4, 104)]
	[InlineData("34562---", 5, 0)]
	[InlineData("34561---", 5, 0)]
	[InlineData("34563---", 5, 0)]
	public void StraightsScoreByLengthAndStart(string faces, int dice, int points) {
		Start();
		Roll(faces);
		// Concatenating the range 0..DICE-1 gives the cells, for example "0123" for four dice.
		Press(string.Concat(Enumerable.Range(0, dice)), "UseIt");
		Assert.Equal(points, dm.rollPoints);
		Assert.Equal(points == 0, Text("Message") == "Invalid Straight!");
	}
}
