// The host's part: builds each scene's objects in code, as the engine would load them from the scene file, and wires the scripts' public fields.
using Assets.Scripts;
using Assets.Scripts.UI.ViewModels;
using EZMVVM;
using UnityEngine;

/// <summary>
/// Each builder runs when Application.LoadLevel asks for its registered name; objects are made at
/// the root unless a parent is passed, and names matter, as the host finds and clicks objects by
/// them.
/// </summary>
public static class Scenes {
	public static void Register() {
		Engine.RegisterScene("localStart", LocalStart);
		Engine.RegisterScene("AISelect", AISelectScene);
		Engine.RegisterScene("game", Game);
		Engine.RegisterScene("extras", Extras);
	}

	static GameObject Obj(string name, GameObject parent) {
		GameObject go = new GameObject(name);
		if(parent != null) {
			go.transform.parent = parent.transform;
		}
		return go;
	}

	static T Add<T>(string name, GameObject parent) where T : Component, new() {
		// The object is named as given and carries just the one new component.
		return Obj(name, parent).AddComponent<T>();
	}

	static UILabel Label(string name, string text, GameObject parent) {
		UILabel l = Add<UILabel>(name, parent);
		l.text = text;
		return l;
	}

	static MessageGUI Message(string name) {
		MessageGUI m = Add<MessageGUI>(name, null);
		// The label sits on the MessageGUI's own object, so its text is listed under the name
		// Message.
		m.label = m.gameObject.AddComponent<UILabel>();
		return m;
	}

	static NGUIFading Fading() {
		NGUIFading f = Add<NGUIFading>("Fade", null);
		f.sprite = f.gameObject.AddComponent<UISprite>();
		f.sprite.spriteName = "black";
		// Black with alpha 0: the screen starts clear, and the fade sprite stays out of show's
		// listing until a fade raises its alpha.
		f.sprite.color = new Color(0f, 0f, 0f, 0f);
		return f;
	}

	// A panel that slides between an off-screen and an on-screen place.
	static T Panel<T>(string name, bool shown) where T : UITweener, new() {
		T t = Add<T>(name, null);
		TweenPosition p = t as TweenPosition;
		if(p != null) {
			// A TweenPosition's shown place stays at its default zero; only the hidden place, 2000
			// units down, is set.
			p.from = new Vector3(0f, -2000f, 0f);
		}
		TweenTransform tt = t as TweenTransform;
		if(tt != null) {
			// TweenTransform needs two poses, so two extra root objects are made: one 2000 units
			// down for hidden and one at the origin for shown.
			tt.from = Obj(name + "Off", null).transform;
			tt.from.position = new Vector3(0f, -2000f, 0f);
			tt.to = Obj(name + "On", null).transform;
		}
		// Playing at once sets the shown flag that the host's on-screen test reads, and moves the
		// panel to the matching pose.
		t.Play(shown);
		return t;
	}

	static void Buttons(GameObject parent, params string[] names) {
		foreach(string n in names) {
			// Each button is a label whose name and text both equal the message it stands for, so
			// "Play" is both the text shown and what Click looks for.
			Label(n, n, parent);
		}
	}

	public static void LocalStart() {
		localSelect s = Add<localSelect>("localSelect", null);
		s.message = Message("Message");
		s.fading = Fading();
		Buttons(Obj("Menu", null), "Play", "Online", "Leaders", "Achievements", "Help");
		s.helpPanel = Panel<TweenTransform>("HelpPanel", false);
		// The help buttons are children of the hidden help panel, so they cannot be clicked until
		// it is played forward.
		Buttons(s.helpPanel.gameObject, "MenuBack", "MenuNext", "MenuDismiss");
		string[] pages = {
			"Roll the eight dice and keep what scores: sets of equal faces, single 5s, 10s and 20s.",
			"The black 20 is wild: it completes a set or a straight. Straights of four to six dice score too.",
			"Cash your hand or roll again; a roll that scores nothing loses the hand. 1000 points wins."
		};
		s.hText = new TweenTransform[pages.Length];
		for(int i = 0; i < pages.Length; i++) {
			// Only the first page starts shown; parenting every page under the panel also hides
			// them all while the panel is hidden.
			s.hText[i] = Panel<TweenTransform>("HelpPage" + (i + 1), i == 0);
			s.hText[i].transform.parent = s.helpPanel.transform;
			Label("Text", pages[i], s.hText[i].gameObject);
		}
	}

	public static void AISelectScene() {
		AISelect s = Add<AISelect>("AISelect", null);
		s.message = Message("Message");
		s.fading = Fading();
		Buttons(Obj("Humans", null), "OnActivate1", "OnActivate2", "OnActivate3", "OnActivate4", "Play", "Back");
		s.namesObjects = new GameObject[4];
		s.nameField = new UIInput[4];
		// Four name rows; row 0 starts active, and rows 1 to 3 start inactive together with their
		// label and input, so Find cannot reach them at first.
		for(int i = 0; i < 4; i++) {
			s.namesObjects[i] = Obj("Name" + i, null);
			Label("Label", "Player " + (i + 1), s.namesObjects[i]);
			s.nameField[i] = Add<UIInput>("Input", s.namesObjects[i]);
			if(i > 0) {
				s.namesObjects[i].active = false;
				s.namesObjects[i].transform.GetChild(0).gameObject.active = false;
				s.nameField[i].gameObject.active = false;
			}
		}
		s.headsLabel = Label("HeadsLabel", "Computer players", null);
		s.heads = new UIImageStateButton[8];
		for(int i = 0; i < 8; i++) {
			// Heads are named Head1 to Head8 with sprites "1" to "8" and "1_selected" and so on,
			// each wired to the AISelect object with the function name AISel1 to AISel8.
			UIImageStateButton b = Add<UIImageStateButton>("Head" + (i + 1), null);
			b.normalSprite = (i + 1).ToString();
			b.pressedSprite = (i + 1) + "_selected";
			b.target = Add<UISprite>("Sprite", b.gameObject);
			b.target.spriteName = b.normalSprite;
			b.targetObj = s.gameObject;
			b.functionName = "AISel" + (i + 1);
			s.heads[i] = b;
		}
	}

	public static void Game() {
		DiceManager d = Add<DiceManager>("DiceManager", null);
		NetworkManager n = Add<NetworkManager>("NetworkManager", null);
		// DiceManager and NetworkManager share one message label and one fade.
		d.message = n.message = Message("Message");
		d.messageMiddle = Message("MessageMiddle");
		d.fading = n.fading = Fading();
		// The collider that the host's Click checks before a die button may be pressed.
		d.protect = Add<BoxCollider>("Protect", null);
		d.quitLabel = Label("QuitLabel", "", null);
		d.handPointsTop = Label("HandPointsTop", "", null);
		d.rollPointsTop = Label("RollPointsTop", "", null);
		d.handPointsLbl = Label("HandPoints", "", null);
		d.stLbl = Label("StraightLabel", "", null);
		d.helpBar = Panel<TweenPosition>("HelpBar", false);
		Label("Text", "Sets of 3 to 6 score 10 to 40 times their face; pairs of 5, 10 and 20 score double, other pairs cost five times their face.", d.helpBar.gameObject);
		Buttons(d.helpBar.gameObject, "OkHelp");
		d.pauseBar = Panel<TweenPosition>("PauseBar", false);
		Buttons(d.pauseBar.gameObject, "ResumeLocal", "QuitLocal");
		d.straightTween = Panel<TweenPosition>("StraightBar", false);
		Buttons(d.straightTween.gameObject, "UseIt", "SkipIt");
		d.handBar = Panel<TweenPosition>("HandBar", false);
		Buttons(d.handBar.gameObject, "Cash", "RollAgainBtn");
		d.timerL = Label("Timer", "", null);
		// The timer panel is the Timer label's own object.
		d.timerPanel = d.timerL.gameObject;
		d.rollPanel = Label("Roll", "Roll", null).gameObject;
		d.barPanel = Add<UISprite>("Bar", null).gameObject;
		d.barPanel.GetComponent<UISprite>().spriteName = "bar";
		Buttons(Obj("Menu", null), "GiveUp", "Scoring");
		d.pBar = new GameObject[4];
		d.pName = new UILabel[4];
		d.pPoints = new UILabel[4];
		d.heads = new UISprite[4];
		d.headInteraction = new headInteraction[4];
		// Four player bars, each with Name and Points labels as children; the heads start
		// inactive, and each caption's scale tween starts from zero size.
		for(int i = 0; i < 4; i++) {
			UISprite bar = Add<UISprite>("PlayerBar" + i, null);
			bar.spriteName = "playerBar";
			d.pBar[i] = bar.gameObject;
			d.pName[i] = Label("Name", "", bar.gameObject);
			d.pPoints[i] = Label("Points", "", bar.gameObject);
			d.heads[i] = Add<UISprite>("PlayerHead" + i, null);
			d.heads[i].gameObject.active = false;
			headInteraction h = d.heads[i].gameObject.AddComponent<headInteraction>();
			h.mySprite = d.heads[i];
			h.myLabel = Label("Caption", "", h.gameObject);
			h.myLabelScale = h.myLabel.gameObject.AddComponent<TweenScale>();
			h.myLabelScale.from = Vector3.zero;
			d.headInteraction[i] = h;
		}
		d.allDice = new GameObject[8];
		d.dieButton = new UIImageStateButton[8];
		d.grid = Add<UIGrid>("Grid", null);
		for(int i = 0; i < 8; i++) {
			GameObject die = Obj("Die" + i, null);
			// The dice stand in a row at y 2, die i at x = 1.5i - 5, so die 0 is at -5 and die 7
			// at 5.5; dice 0 to 3 are black and 4 to 7 white.
			die.transform.position = new Vector3(i * 1.5f - 5f, 2f, 0f);
			MyDie md = die.AddComponent<MyDie>();
			md.dieColor = i < 4 ? DieColor.Black : DieColor.White;
			die.AddComponent<MeshRenderer>().material = new Material(i < 4 ? "black" : "white");
			// Kinematic, so MyDie reads no face until something makes the body dynamic.
			die.AddComponent<Rigidbody>().isKinematic = true;
			die.AddComponent<NetworkTransformReceiver>();
			die.AddComponent<NetworkTransformSender>();
			die.AddComponent<DontGoThroughThings>();
			d.allDice[i] = die;
			// Every die button is named "a" under the grid, so show and Find address them as
			// Grid/N, and Click treats them as covered while the protect collider is enabled.
			d.dieButton[i] = Add<UIImageStateButton>("a", d.grid.gameObject);
			d.dieButton[i].target = Add<UISprite>("Sprite", d.dieButton[i].gameObject);
			// All three sprite names start as "dEmpty".
			d.dieButton[i].normalSprite = d.dieButton[i].pressedSprite = d.dieButton[i].target.spriteName = "dEmpty";
		}
	}

	public static void Extras() {
		Camera cam = Add<Camera>("Main Camera", null);
		// Ten units back from the origin, where the starter's 4 by 3 collider sits.
		cam.transform.position = new Vector3(0f, 0f, -10f);
		Menu3DFan fan = Add<Menu3DFan>("Menu3DFan", null);
		fan.normalMaterial = new Material("normal");
		fan.hoverMaterial = new Material("hover");
		fan.activeMaterial = new Material("active");
		fan.disabledMaterial = new Material("disabled");
		fan.thickMaterial = new Material("edge");
		Menu3DStarter st = Add<Menu3DStarter>("Starter", null);
		st.gameObject.AddComponent<BoxCollider>().size = new Vector3(4f, 3f, 1f);
		st.gameObject.AddComponent<MeshRenderer>().material = new Material("starter");
		st.menu = fan;
		Camera view = Add<Camera>("ViewportCamera", null);
		UIViewport vp = view.gameObject.AddComponent<UIViewport>();
		vp.sourceCamera = cam;
		// The viewport corners are at (-2, 1.5) and (2, -1.5), a 4 by 3 rectangle the size of the
		// starter's collider.
		vp.topLeft = Obj("TopLeft", null).transform;
		vp.topLeft.position = new Vector3(-2f, 1.5f, 0f);
		vp.bottomRight = Obj("BottomRight", null).transform;
		vp.bottomRight.position = new Vector3(2f, -1.5f, 0f);
		Add<GUITexture>("Flasher", null).gameObject.AddComponent<RandomizeColor>();
		DemoViewModel vm = Add<DemoViewModel>("DemoViewModel", null);
		// The view model gets its view and its model as separate root objects.
		vm.View = Add<NguiRootContext>("View", null);
		vm.Model = Add<GameLogic>("Model", null);
	}
}
