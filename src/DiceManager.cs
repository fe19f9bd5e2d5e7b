using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;

public class DiceManager : MonoBehaviour {

	#region	as outcomes
	public struct ComputedScoringSet {
		public int value;
		public int setOf;
		public int idx;
	}
	public enum StraightType {
		FourA,
		FourAW,
		FourB,
		FourBW,
		FourC,
		FourCW,
		FiveA,
		FiveAW,
		FiveB,
		FiveBW,
		Six,
		SixW
    }
	#endregion

	public static DiceManager Instance = null;

	#region	private variables
	private const float FLOAT_tTo					= 15f;
	private const float FLOAT_tFrom				= -15f;
	private const float FLOAT_yFrom				= -0.5f;
	private const float FLOAT_yTo					= -1.5f;

	private const string STR_DEmpty				= "dEmpty";
	private const string STR_Message				= "message";

	private const string STR_SFSDEBUG				= "[SFS DEBUG] ";

	private const string STR_10_b					= "10_b";
	private const string STR_10_b_selected			= "10_b_selected";
	private const string STR_10_w					= "10_w";
	private const string STR_10_w_selected			= "10_w_selected";
	private const string STR_Wild					= "wild";
	private const string STR_Wild_selected			= "wild_selected";
	private const string STR_20_w					= "20_w";
	private const string STR_20_w_selected			= "20_w_selected";
	private const string STR_3_b					= "3_b";
	private const string STR_3_b_selected			= "3_b_selected";
	private const string STR_3_w					= "3_w";
	private const string STR_3_w_selected			= "3_w_selected";
	private const string STR_4_b					= "4_b";
	private const string STR_4_b_selected			= "4_b_selected";
	private const string STR_4_w					= "4_w";
	private const string STR_4_w_selected			= "4_w_selected";
	private const string STR_5_b					= "5_b";
	private const string STR_5_b_selected			= "5_b_selected";
	private const string STR_5_w					= "5_w";
	private const string STR_5_w_selected			= "5_w_selected";
	private const string STR_6_b					= "6_b";
	private const string STR_6_b_selected			= "6_b_selected";
	private const string STR_6_w					= "6_w";
	private const string STR_6_w_selected			= "6_w_selected";
	private const string STR_7_b					= "7_b";
	private const string STR_7_b_selected			= "7_b_selected";
	private const string STR_7_w					= "7_w";
	private const string STR_7_w_selected			= "7_w_selected";
	private const string STR_8_b					= "8_b";
	private const string STR_8_b_selected			= "8_b_selected";
	private const string STR_8_w					= "8_w";
	private const string STR_8_w_selected			= "8_w_selected";

	private const string STR_Ka					= "ka";
	private const string STR_Sturn				= "sturn";
	private const string STR_Cmd					= "cmd";
	private const string STR_Login				= "login";
	private const string STR_Owner				= "owner";
	private const float FLOAT_handTimer			= 30f;

	private const string STR_Network				= "network";
	private const string STR_Quit					= "Quit";
	private const string STR_Pause				= "Pause";
	private const string STR_Local				= "local";
	private const string STR_BackToLobby			= "BackToLobby";
	private const string STR_WINS					= " WINS!!!";
	private const string STR_LocalStart			= "localStart";
	private const string STR_PointsYouMustRollAgain	= "Points: You must roll again!";
	private const string STR_Attention			= "Attention";
	private const string STR_FAIL_Exclamative	    = "FAIL!";
	private const string STR_FAIL				    = "FAIL";
	private const string STR_InvalidStraight		= "Invalid Straight!";
	private const string STR_InstantWIN			= "Instant WIN!";

	private bool canRoll;
	private float handTimer							= FLOAT_handTimer;

	private int wildPosition							= -1;
	#endregion

	#region	AI

	private string[] _sad = new string[]{"Oi", "Bah", "Gadzooks", "Geez", "Sheesh", "Crud", "Hark", "Alas", "Heavens", "Ow", "Ouch", "Ack", "Ahh", "Argh", "Anyhoo", "Blah", "Boo", "Doh", "Jeez", "Duh", "Eek", "Eh", "Gee", "Geepers", "Woops"};
	private string[] _angry = new string[]{"Fiddlesticks", "Bollocks", "Blast", "Bugger", "Awww", "Awful", "Darn", "Fudge", "Bah humbug", "Crud", "Darn", "Dang", "Drat", "No", "Rats", "Shoot", "Shucks", "Uggh", "Waa", "What", "Yikes", "Nah", "Huh", "Gosh", "Oops"};
	private string[] _happy = new string[]{"Eureka", "My gosh", "Golly", "Goodness", "Wow", "Aha", "Ahem", "Alas", "Alrighty", "Alrighty-roo", "Amen", "Bam", "Behold", "Bingo", "Woah", "Phew", "Bravo", "Cheers", "Gee Whiz", "Yes", "Gosh", "Ha", "Hallelujah", "Wow", "Yay"};
	#endregion

	#region	external references
	public UnityEngine.BoxCollider protect;
	public TweenPosition helpBar;
	public TweenPosition pauseBar;
	public UILabel quitLabel;
	public UISprite[] heads;
	public headInteraction[] headInteraction;

	public TweenPosition straightTween;
	public UILabel stLbl;
	public UILabel handPointsTop;
	public UILabel rollPointsTop;

	public TweenPosition handBar;
	public MessageGUI message;
	public MessageGUI messageMiddle;
	public NGUIFading fading;

	public UILabel timerL;
	public GameObject	timerPanel;
	public GameObject	barPanel;
	public GameObject	rollPanel;
	public UILabel handPointsLbl;
	public GameObject[] pBar;
	public UILabel[] pName;
	public UILabel[] pPoints;
	public GameObject[] allDice;
	public UIGrid grid;
	public UnityEngine.GameObject dieBtnPrefab;
	public UIImageStateButton[] dieButton;
	#endregion

	#region	private variables
	private RolledComparer rc							= new RolledComparer();
	private List<UIImageStateButton> activeButtons	= new List<UIImageStateButton>();
	private List<Rolled>	current					= new List<Rolled>();

	[HideInInspector]
	public int handsPoints;
	[HideInInspector]
	public int rollPoints;
	private bool mustRollAgain;
	private bool madePoints;

	private bool wUsedInStraight						= false;
	private int wUsedInPos							= 0;

	private	bool shallUnlock;

	private float rollCounter;

	private MyDie [] die;
	private bool wannaRoll;					//round about local and network
	private int frame;
	private bool rolling;
	private int rolledDice;

	private int currentTurn;

	private bool isAI;
	private bool stcm;
	#endregion
	#region	properties
	public bool Rolling {
		get {
			return rolling;
		}
		set {
			rolling = value;
		}
	}
	#endregion
	#region Networks
	private Dictionary<string, NetworkTransformReceiver> rDice	= new Dictionary<string, NetworkTransformReceiver>();
	#endregion

	#region	UNITY METHODS

	void Awake() {
		for(int i = 0; i < StaticUtils.CurrentUsers.Count; i++) {
			pName[StaticUtils.CurrentUsers[i].position].text = StaticUtils.CurrentUsers[i].userName;
			pPoints[StaticUtils.CurrentUsers[i].position].text = StaticUtils.CurrentUsers[i].points.ToString();
			heads[StaticUtils.CurrentUsers[i].position].spriteName = "0";
			headInteraction[StaticUtils.CurrentUsers[i].position].baseName = "0";
		
			if(StaticUtils.CurrentUsers[i].AIidx >= 0) {
                heads[StaticUtils.CurrentUsers[i].position].gameObject.active = true;
				heads[StaticUtils.CurrentUsers[i].position].spriteName = StaticUtils.CurrentUsers[i].AIidx.ToString();
				headInteraction[StaticUtils.CurrentUsers[i].position].baseName = StaticUtils.CurrentUsers[i].AIidx.ToString();
				heads[StaticUtils.CurrentUsers[i].position].gameObject.transform.localScale = new Vector3(238.0f, 249.0f, 1.0f);
			}
		}
		for(int i = StaticUtils.CurrentUsers.Count; i < pName.Length; i++) {
			pBar[i].active = false;
		}
	}

	public void UserGone(User user) {
		for(int i = 0; i < StaticUtils.CurrentUsers.Count; i++) {
			if(user.Name == StaticUtils.CurrentUsers[i].userName) {
				pName[StaticUtils.CurrentUsers[i].position].text = string.Empty;
				pPoints[StaticUtils.CurrentUsers[i].position].text = string.Empty;
				StaticUtils.CurrentUsers.RemoveAt(i);
				return;
			}
		}
	}

	void Start () {
		string evt			= STR_Network;
		quitLabel.text		= STR_Quit;
		if(StaticUtils.IsLocalGame) {
			quitLabel.text	= STR_Pause;
			evt				= STR_Local;
		}
		FlurryAndroid.logEvent(evt, false);

#if UNITY_ANDROID
		MoPubAndroid.getScreenDensity();
		MoPubAndroid.createBanner("YOUR_MOPUB_AD_UNIT_ID", 100, 0);
#endif

		Instance = this;
		die = new MyDie[allDice.Length];

		grid.sorted = true;
		for(int i = 0; i < allDice.Length; i++) {
			allDice[i].active		= false;
			die[i]					= allDice[i].GetComponent<MyDie>();
			die[i].dieIdx				= i;
			NetworkTransformReceiver ntr = allDice[i].GetComponent<NetworkTransformReceiver>();
			rDice.Add(allDice[i].name, ntr);			//creo un dizionario contenente tutti gli oggetti rollanti, per facilitarmi le cose in ricezione di un lancio
		}
		grid.Reposition();

		if(!StaticUtils.IsLocalGame) {
			if(!StaticUtils.IsMyTurn) {
				canRoll	= false;
				HideRollPanel();
			}
			else {
				ShowRollPanel();
				canRoll	= true;
			}
		}
		else {
			PassTurn(true);
		}
	}

	void PassTurn(bool init) {
		if(init) {
			this.currentTurn = UnityEngine.Random.Range(0, StaticUtils.CurrentUsers.Count);
		}
		else {
			this.currentTurn++;
			if(this.currentTurn >= StaticUtils.CurrentUsers.Count) {
				this.currentTurn = 0;
			}
		}

		messageMiddle.Message(StaticUtils.CurrentUsers[this.currentTurn].userName + "'s turn!");

		if(StaticUtils.CurrentUsers[this.currentTurn].AIidx < 0) {
			this.isAI = false;
			this.canRoll = true;
			UnlockButtons(true);
			ShowRollPanel();
			ZeroHand();
		}
		else {
			this.isAI = true;
			this.canRoll = true;
			UnlockButtons(true);
			ShowRollPanel();
			ZeroHand();
		}
	}

	public void SetActiveDice() {
		for(int i = 0; i < this.allDice.Length; i++) {
			if(this.allDice[i].active == true)	{
				allDice[i].rigidbody.isKinematic		= false;
			}
		}
	}

	public void ResetDicePosition() {
		for(int i = 0; i < allDice.Length; i++) {
			allDice[i].rigidbody.isKinematic		= true;
			allDice[i].active						= false;
			allDice[i].GetComponent<NetworkTransformReceiver>().gotFinal	= false;
				
			allDice[i].transform.position = new Vector3(die[i].basPos.x, die[i].basPos.y, die[i].basPos.z);
			allDice[i].transform.eulerAngles = new Vector3(die[i].basRot.x, die[i].basRot.y, die[i].basRot.z);

			allDice[i].GetComponent<DontGoThroughThings>().previousPosition = new Vector3(die[i].basPos.x, die[i].basPos.y, die[i].basPos.z);
				
			if(dieButton[i].state != ButtonState.Pressed) {
				die[i].hitGround							= false;
				die[i].value								= 0;
				dieButton[i].name							= "a";
				dieButton[i].normalSprite					= STR_DEmpty;
				dieButton[i].pressedSprite					= STR_DEmpty;
				dieButton[i].target.spriteName				= STR_DEmpty;
			}
		}
		grid.Reposition();
	}

	public void Roll() {
		if(!canRoll) {
			return;
		}

		this.rollCounter	= 0;
		this.handTimer		= FLOAT_handTimer;

		this.canRoll		= false;
		this.wannaRoll		= true;
		this.frame			= Time.frameCount;

		if(this.shallUnlock) {
			this.shallUnlock = false;
			this.UnlockButtons(false);
		}

		this.ResetDicePosition();

		if(!StaticUtils.IsLocalGame) {
			NetworkManager.Instance.SendDiceReset();
		}
	}

	IEnumerator RollNow() {
		Vector3 tt		= Vector3.zero;
		Vector3 tt0		= Vector3.zero;

		rolling			= true;
		rolledDice		= 0;
		
		for(int i = 0; i < allDice.Length; i++) {
			if(dieButton[i] != null) {
				if(dieButton[i].state == ButtonState.NotPressed) {
					rolledDice++;
					
					allDice[i].rigidbody.isKinematic			= false;
					allDice[i].active							= true;
					tt			= new Vector3(UnityEngine.Random.Range(FLOAT_tFrom,FLOAT_tTo),UnityEngine.Random.Range(FLOAT_tFrom,FLOAT_tTo),UnityEngine.Random.Range(FLOAT_tFrom,FLOAT_tTo));
					tt0			= new Vector3(0f, UnityEngine.Random.Range(FLOAT_yFrom, FLOAT_yTo), 0f);

					allDice[i].transform.position = new Vector3(die[i].basPos.x, die[i].basPos.y, die[i].basPos.z);
					allDice[i].transform.eulerAngles = new Vector3(die[i].basRot.x, die[i].basRot.y, die[i].basRot.z);
					allDice[i].rigidbody.isKinematic			= false;
					allDice[i].rigidbody.AddTorque(tt, ForceMode.Impulse);
					allDice[i].rigidbody.AddForce(tt0, ForceMode.Impulse);

					allDice[i].GetComponent<NetworkTransformSender>().StartSendTransform();

					yield return new WaitForEndOfFrame();
				}
				else {
					allDice[i].rigidbody.isKinematic = true;
					allDice[i].active = false;
					dieButton[i].Lock();
				}
			}
		}
	}

	public void UnlockButtons(bool zeroPoints) {
		for(int i = 0; i < allDice.Length; i++) {
			if(dieButton[i] != null) {
				dieButton[i].normalSprite		= STR_DEmpty;
				dieButton[i].pressedSprite		= STR_DEmpty;
				dieButton[i].target.spriteName	= STR_DEmpty;
				dieButton[i].state				= ButtonState.NotPressed;
				dieButton[i].Unlock();
				dieButton[i].name				= "a";
				dieButton[i].gameObject.GetComponentInChildren<UISprite>().color = Color.white;
			}
		}
		grid.Reposition();
		if(zeroPoints) {
			handsPoints							= 0;
		}
	}

	public void RollAgainBtn() {
		RollAgain(true);
	}

	public void RollAgain(bool hideHandBar) {
		if(hideHandBar) {
			handBar.Play(false);
		}
		rollPanel.active = true;
		handTimer = FLOAT_handTimer;
		timerPanel.active = true;
		canRoll = true;

		ShowRollPanel();
		grid.Reposition();
	}

	public void Cash() {
		handBar.Play(false);
		handTimer = FLOAT_handTimer;
		protect.enabled = true;
		straightTween.Play(false);
		int aR = UnityEngine.Random.Range(0,4);
		switch (aR) {
		case 0:
			AudioController.Play("cash1");
			break;
		case 1:
			AudioController.Play("cash2");
			break;
		case 2:
			AudioController.Play("cash3");
			break;
		case 3:
			AudioController.Play("cash4");
			break;
		}
		if(!StaticUtils.IsLocalGame) {
			NetworkManager.Instance.SendAddPoints(handsPoints);
		}
		else {
			StaticUtils.CurrentUsers[currentTurn].points += handsPoints;
			pPoints[StaticUtils.CurrentUsers[currentTurn].position].text = StaticUtils.CurrentUsers[currentTurn].points.ToString();
			
			if(StaticUtils.CurrentUsers[currentTurn].points >= 1000) {
				Instance.HideRollPanel();
				StaticUtils.IsMyTurn = false;

				message.Message(StaticUtils.CurrentUsers[currentTurn].userName + STR_WINS);
				StartCoroutine(STR_BackToLobby);
			}
			else {
				PassTurn(false);
			}
		}
	}

	IEnumerator BackToLobby() {
		yield return new WaitForSeconds(3.0f);
#if UNITY_ANDROID
		MoPubAndroid.destroyBanner();
#endif
		fading.FadeOut();
		TransitionManager.Instance.LoadScene(STR_LocalStart, true);
	}

	public void GiveUp() {
		if(!StaticUtils.IsLocalGame) {
			StartCoroutine(NetworkManager.Instance.BackToLobby());
		}
		else {
			Time.timeScale = 0.0f;
			pauseBar.Play(true);
		}
	}

	public void Scoring() {
		helpBar.Play(true);
	}
	public void OkHelp() {
		helpBar.Play(false);
	}

	public void QuitLocal() {
#if UNITY_ANDROID
		MoPubAndroid.destroyBanner();
#endif
		Time.timeScale = 1.0f;
		fading.FadeOut();
		TransitionManager.Instance.LoadScene(STR_LocalStart, true);
	}

	public void ResumeLocal() {
		Time.timeScale = 1.0f;
		pauseBar.Play(false);
	}

	void FixedUpdate () {
		if(StaticUtils.IsMyTurn || StaticUtils.IsLocalGame) {		//per la rete, il turno "diventa" mio per il calcolo dei punteggi
			if(!isAI) {
				if(Mathf.Abs(Input.acceleration.sqrMagnitude) >= 3.0f) {
					this.Roll();
				}
			}

			#region timer As in timeout
			if(!isAI) {
				handTimer -= Time.deltaTime;
				timerL.text = ((int)handTimer).ToString();
				if(handTimer > 10.0f) {
					timerL.color = Color.yellow;
				}
				else {
					timerL.color = Color.red;
				}
				if(handTimer <= 0.0f) {
					AudioController.Play(STR_Attention);
					Cash();
					return;
				}
			}
			else {
				timerL.text = string.Empty;
			}
			#endregion

			if(this.isAI && this.canRoll) {
				this.Roll();
			}

			if(wannaRoll && frame != Time.frameCount) {
				wannaRoll	= false;
				StartCoroutine(RollNow());
			}
			else if(rolling) {
				rollCounter		+= Time.deltaTime;
				if(rollCounter > 4.5f) {
					rollCounter	= 0.0f;
					for(int i = 0; i < allDice.Length; i++) {
						if(die[i].value == 0 && dieButton[i].state != ButtonState.Pressed) {
							die[i].stopNow = true;
							AudioController.Play(STR_Attention);
						}
					}
				}

				int eR	= 0;
				for(int i = 0; i < allDice.Length; i++) {
					if(die[i].value != 0 && dieButton[i].state != ButtonState.Pressed) {
						eR++;
						allDice[i].GetComponent<NetworkTransformSender>().StopSendTransform();
					}
				}

				if(eR > 0 && eR == rolledDice) {
					rolling = false;

					#region	UI stuff. espone: dieButton, current
					current.Clear();

					// calcola la mia mano solo quando non sta lanciando nessuno!
					for(int i = 0; i < allDice.Length; i++) {
						Rolled r	= new Rolled();
						r.index		= i;
						r.value		= die[i].value;
						r.color		= die[i].dieColor;

						if(r.value == 1) {
							r.value = 10;
						}
						else if(r.value == 2) {
							r.value = 20;
						}

						if(dieButton[i].state != ButtonState.Pressed) {
							current.Add(r);
						}
					}
					current.Sort(rc);

					wildPosition = -1;
					for(int i = 0; i < current.Count; i++) {
						if(dieButton[current[i].index].state != ButtonState.Pressed) {
							dieButton[current[i].index].dieIndex = i;
							if(current[i].value > 9) {
								dieButton[current[i].index].name = current[i].value.ToString();
							}
							else {
								dieButton[current[i].index].name = "0" + current[i].value.ToString();
							}
							switch(current[i].value) {
							case 10:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_10_b;
									dieButton[current[i].index].pressedSprite		= STR_10_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_10_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_10_w;
									dieButton[current[i].index].pressedSprite		= STR_10_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_10_w;
								}
								break;
							}
							case 20:
							{
								if(current[i].color == DieColor.Black) {
									wildPosition = i;
									dieButton[current[i].index].normalSprite		= STR_Wild;
									dieButton[current[i].index].pressedSprite		= STR_Wild_selected;
									dieButton[current[i].index].target.spriteName	= STR_Wild;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_20_w;
									dieButton[current[i].index].pressedSprite		= STR_20_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_20_w;
								}
								break;
							}
							case 3:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_3_b;
									dieButton[current[i].index].pressedSprite		= STR_3_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_3_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_3_w;
									dieButton[current[i].index].pressedSprite		= STR_3_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_3_w;
								}
								break;
							}
							case 4:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_4_b;
									dieButton[current[i].index].pressedSprite		= STR_4_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_4_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_4_w;
									dieButton[current[i].index].pressedSprite		= STR_4_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_4_w;
								}
								break;
							}
							case 5:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_5_b;
									dieButton[current[i].index].pressedSprite		= STR_5_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_5_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_5_w;
									dieButton[current[i].index].pressedSprite		= STR_5_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_5_w;
								}
								break;
							}
							case 6:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_6_b;
									dieButton[current[i].index].pressedSprite		= STR_6_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_6_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_6_w;
									dieButton[current[i].index].pressedSprite		= STR_6_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_6_w;
								}
								break;
							}
							case 7:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_7_b;
									dieButton[current[i].index].pressedSprite		= STR_7_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_7_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_7_w;
									dieButton[current[i].index].pressedSprite		= STR_7_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_7_w;
								}
								break;
							}
							case 8:
							{
								if(current[i].color == DieColor.Black) {
									dieButton[current[i].index].normalSprite		= STR_8_b;
									dieButton[current[i].index].pressedSprite		= STR_8_b_selected;
									dieButton[current[i].index].target.spriteName	= STR_8_b;
								}
								else {
									dieButton[current[i].index].normalSprite		= STR_8_w;
									dieButton[current[i].index].pressedSprite		= STR_8_w_selected;
									dieButton[current[i].index].target.spriteName	= STR_8_w;
								}
								break;
							}
							}
						}
					}
					grid.Reposition();
					#endregion

					rollPoints						= 0;
					madePoints						= false;
					canRoll							= false;
					mustRollAgain					= false;

					ProposeStraight();
				}
			}
		}
	}
		
	public void UpdatePointsNet (int hand, int roll)	{
		handPointsTop.text		= hand.ToString();
		rollPointsTop.text		= roll.ToString();
	}

	IEnumerator FinalComputing() {
		handPointsLbl.text		= handsPoints.ToString();

		handPointsTop.text		= handsPoints.ToString();
		rollPointsTop.text		= rollPoints.ToString();

		if(!StaticUtils.IsLocalGame) {
			NetworkManager.Instance.TellPoints();
		}

		#region AI
		if(isAI) {
			yield return new WaitForSeconds(2.0f);

			if(this.handsPoints < 0)	{
				this.headInteraction[StaticUtils.CurrentUsers[this.currentTurn].position].SetSad(_sad[UnityEngine.Random.Range(0, _sad.Length)]);
			}
			else if(this.handsPoints < 20) {
				this.headInteraction[StaticUtils.CurrentUsers[this.currentTurn].position].SetAngry(_angry[UnityEngine.Random.Range(0, _angry.Length)]);
			}
			else if(this.handsPoints > 100) {
				this.headInteraction[StaticUtils.CurrentUsers[this.currentTurn].position].SetHappy(_happy[UnityEngine.Random.Range(0, _happy.Length)]);
			}
		}
		#endregion

		if(madePoints) {
			int us = 0;
			for(int i = 0; i < dieButton.Length; i++)
			{
				if(dieButton[i].state == ButtonState.Pressed) {
					us++;
				}
			}
			if(us == 8) {
				this.shallUnlock = true;
				this.mustRollAgain = true;
			}

			if(mustRollAgain)
			{
				message.Message(handsPoints.ToString() + STR_PointsYouMustRollAgain);
				AudioController.Play(STR_Attention);
				RollAgain(false);
				if(this.isAI) {
					this.Roll();
				}
			}
			else
			{
				if(!this.isAI) {
					handBar.Play(true);

				}
				else {
					if(this.handsPoints >= 80 && UnityEngine.Random.Range(0, 2) != 0) {
						this.Cash();
					}
					else
					{
						if(StaticUtils.CurrentUsers[this.currentTurn].points + this.handsPoints >= 1000) {
							this.Cash();
						}
						else {
							this.RollAgainBtn();
						}
					}
				}
			}
		}
		else
		{
			message.Message(STR_FAIL_Exclamative);
			AudioController.Play(STR_FAIL);
			if(handsPoints > 0) {
				handsPoints = 0;
			}
			Cash();
		}	
	}

	public void ShowRollPanel() {
		rollPanel.active		= true;
		timerPanel.active		= true;
		barPanel.active			= true;
		handTimer				= FLOAT_handTimer;
		canRoll					= true;
	}

	public void HideRollPanel() {
		rollPanel.active		= false;
		timerPanel.active		= false;
		barPanel.active			= false;
		handTimer				= FLOAT_handTimer;
		canRoll					= false;
	}

	void ProposeStraight() {
		Rolled w3		= current.Find(ByValue(  3));
		Rolled w4		= current.Find(ByValue(  4));
		Rolled w5		= current.Find(ByValue(  5));
		Rolled w6		= current.Find(ByValue(  6));
		Rolled w7		= current.Find(ByValue(  7));
		Rolled w8		= current.Find(ByValue(  8));

		if(	current.Count > 3 &&
           (
			(w3 != null && w4 != null && w5 != null && w6 != null && w7 != null && w8 != null)
			|| 
			(wildPosition >= 0 && w4 != null && w5 != null && w6 != null && w7 != null && w8 != null)
			||
			(w3 != null && wildPosition >= 0 && w5 != null && w6 != null && w7 != null && w8 != null)
			||
			(w3 != null && w4 != null && wildPosition >= 0 && w6 != null && w7 != null && w8 != null)
			||
			(w3 != null && w4 != null && w5 != null && wildPosition >= 0 && w7 != null && w8 != null)
			||
			(w3 != null && w4 != null && w5 != null && w6 != null && wildPosition >= 0 && w8 != null)
			||
			(w3 != null && w4 != null && w5 != null && w6 != null && w7 != null && wildPosition >= 0)
			||
			(w3 != null && w4 != null && w5 != null && w6 != null && w7 != null)
			||
 			(wildPosition >= 0 && w4 != null && w5 != null && w6 != null && w7 != null)
			||
			(w3 != null && wildPosition >= 0 && w5 != null && w6 != null && w7 != null)
			||
			(w3 != null && w4 != null && wildPosition >= 0 && w6 != null && w7 != null)
			||
			(w3 != null && w4 != null && w5 != null && wildPosition >= 0 && w7 != null)
			||
			(w3 != null && w4 != null && w5 != null && w6 != null && wildPosition >= 0)
			||
			(w4 != null && w5 != null && w6 != null && w7 != null && w8 != null)
			||
 			(wildPosition >= 0 && w5 != null && w6 != null && w7 != null && w8 != null)
			||
			(w4 != null && wildPosition >= 0 && w6 != null && w7 != null && w8 != null)
			||
			(w4 != null && w5 != null && wildPosition >= 0 && w7 != null && w8 != null)
			||
			(w4 != null && w5 != null && w6 != null && wildPosition >= 0 && w8 != null )
			||
			(w4 != null && w5 != null && w6 != null && w7 != null && wildPosition >= 0)
			||
			(w3 != null && w4 != null && w5 != null && w6 != null)
			||
 			(wildPosition >= 0 && w4 != null && w5 != null && w6 != null)
			||
			(w3 != null && wildPosition >= 0 && w5 != null && w6 != null)
			||
			(w3 != null && w4 != null && wildPosition >= 0 && w6 != null)
			||
			(w3 != null && w4 != null && w5 != null && wildPosition >= 0)
			||
			(w4 != null && w5 != null && w6 != null && w7 != null)
			||
 			(wildPosition >= 0 && w5 != null && w6 != null && w7 != null)
			||
			(w4 != null && wildPosition >= 0 && w6 != null && w7 != null)
			||
			(w4 != null && w5 != null && wildPosition >= 0 && w7 != null)
			||
			(w4 != null && w5 != null && w6 != null && wildPosition >= 0)
			||
			(w5 != null && w6 != null && w7 != null && w8 != null)
			||
 			(wildPosition >= 0 && w6 != null && w7 != null && w8 != null)
			||
			(w5 != null && wildPosition >= 0 && w7 != null && w8 != null)
			||
			(w5 != null && w6 != null && wildPosition >= 0 && w8 != null )
			||
			(w5 != null && w6 != null && w7 != null && wildPosition >= 0)
			)
			) {
			if(!isAI) {
				protect.enabled			= false;
				straightTween.Play(true);
			}
			else {
				if(w3 != null && w4 != null && w5 != null && w6 != null && w7 != null && w8 != null) {
					dieButton[w3.index].OnClick();
					dieButton[w4.index].OnClick();
					dieButton[w5.index].OnClick();
					dieButton[w6.index].OnClick();
					dieButton[w7.index].OnClick();
					dieButton[w8.index].OnClick();
					UseIt();
				}
				else if(w4 != null && w5 != null && w6 != null && w7 != null && w8 != null) {
					dieButton[w4.index].OnClick();
					dieButton[w5.index].OnClick();
					dieButton[w6.index].OnClick();
					dieButton[w7.index].OnClick();
					dieButton[w8.index].OnClick();
					UseIt();
				}
				else if(w3 != null && w4 != null && w5 != null && w6 != null && w7 != null) {
					dieButton[w3.index].OnClick();
					dieButton[w4.index].OnClick();
					dieButton[w5.index].OnClick();
					dieButton[w6.index].OnClick();
					dieButton[w7.index].OnClick();
					UseIt();
				}
				else if(w4 != null && w5 != null && w6 != null && w7 != null) {
					dieButton[w4.index].OnClick();
					dieButton[w5.index].OnClick();
					dieButton[w6.index].OnClick();
					dieButton[w7.index].OnClick();
					UseIt();
				}
				else if(w3 != null && w4 != null && w5 != null && w6 != null) {
					dieButton[w3.index].OnClick();
					dieButton[w4.index].OnClick();
					dieButton[w5.index].OnClick();
					dieButton[w6.index].OnClick();
					UseIt();
				}
				else {
					ComputeHand();
				}
			}
		}
		else {
			ComputeHand();
		}
	}
	
	public void SkipIt() {
		protect.enabled					= true;
		straightTween.Play(false);
		
		for(int i = 0; i < dieButton.Length; i++)
		{
			if(!dieButton[i].locked && dieButton[i].state == ButtonState.Pressed) {
				dieButton[i].OnClick();
			}
		}
		ComputeHand();	
	}
	
	public void UseIt() {

		List<Rolled> r					= new List<Rolled>();
		bool right						= false;
		
		for(int i = 0; i < dieButton.Length; i++)
		{
			if(!dieButton[i].locked && dieButton[i].state == ButtonState.Pressed) {
				r.Add(current[dieButton[i].dieIndex]);
			}
		}

		if(ValidateStraight(ref r)) {
			r.Sort(rc);
			for(int i = 0; i < r.Count; i++) {
				dieButton[r[i].index].Lock();
			}

			if(r.Count == 6 && r[0].value == 3 || r.Count == 6 && r[1].value == 4 || r.Count == 6 && r[2].value == 5 || r.Count == 6 && r[3].value == 6 || r.Count == 6 && r[4].value == 7 || r.Count == 6 && r[5].value == 8) {
				handsPoints						+= 198;
				rollPoints						+= 198;
				right							= true;
			}
			else if(r.Count == 5 && r[0].value == 4 || r.Count == 5 && r[1].value == 5 || r.Count == 5 && r[2].value == 6 || r.Count == 5 && r[3].value == 7 || r.Count == 5 && r[4].value == 8) {
				handsPoints						+= 150;
				rollPoints						+= 150;
				right							= true;
			}
			else if(r.Count == 5 && r[0].value == 3 || r.Count == 5 && r[1].value == 4 || r.Count == 5 && r[2].value == 5 || r.Count == 5 && r[3].value == 6 || r.Count == 5 && r[4].value == 7) {
				handsPoints						+= 125;
				rollPoints						+= 125;
				right							= true;
			}
			else if(r.Count == 4 && r[0].value == 3 || r.Count == 4 && r[1].value == 4 || r.Count == 4 && r[2].value == 5 || r.Count == 4 && r[3].value == 6) {
				handsPoints						+= 72;
				rollPoints						+= 72;
				right							= true;
			}
			else if(r.Count == 4 && r[0].value == 4 || r.Count == 4 && r[1].value == 5 || r.Count == 4 && r[2].value == 6 || r.Count == 4 && r[3].value == 7) {
				handsPoints						+= 88;
				rollPoints						+= 88;
				right							= true;
			}
			else if(r.Count == 4 && r[0].value == 5 || r.Count == 4 && r[1].value == 6 || r.Count == 4 && r[2].value == 7 || r.Count == 4 && r[3].value == 8) {
				handsPoints						+= 104;
				rollPoints						+= 104;
				right							= true;
			}
		}

		if(right) {
			protect.enabled						= true;

			straightTween.Play(false);
			if(wUsedInStraight) {
				wUsedInStraight					= false;
				dieButton[current[wildPosition].index].name			= " 0" + wUsedInPos.ToString();
				wildPosition					= -1;
			}

			madePoints							= true;
			mustRollAgain 						= true;

			for(int i = 0; i < r.Count; i++) {
				dieButton[r[i].index].name			= "  " + dieButton[r[i].index].name;
				dieButton[r[i].index].gameObject.GetComponentInChildren<UISprite>().color = Color.cyan;
			}
			grid.Reposition();

			ComputeHand();
		}
		else {
			for(int i = 0; i < r.Count; i++) {
				dieButton[r[i].index].Unlock();
				dieButton[r[i].index].OnClick();
			}
			wUsedInStraight						= false;
			message.Message(STR_InvalidStraight);
			AudioController.Play(STR_Attention);
		}
	}

	bool ValidateStraight(ref List<Rolled> r) {
		List<Rolled> tmp			= new List<Rolled>();
		for(int i = 0; i < r.Count; i++) {
			Rolled rol				= new Rolled();
			rol.color				= r[i].color;
			rol.value				= r[i].value;
			rol.index				= r[i].index;
			tmp.Add(rol);
		}

		bool canBeW					= false;

		if(tmp.Count == 0) {
			return false;
		}

		tmp.Sort(rc);
		if(tmp[tmp.Count - 1].value == 10) {
			return false;
		}
		else if(tmp[tmp.Count - 1].value == 20) {
			if(tmp[(tmp.Count - 1)].color == DieColor.Black)
				canBeW				= true;
			else
				return false;
		}
		for(int i = 1; i < tmp.Count; i++) {
			if(tmp[i-1].value != tmp[i].value - 1) {
				if(canBeW) {
					tmp[(tmp.Count - 1)].value		= tmp[i - 1].value + 1;
					wUsedInStraight					= true;
					wUsedInPos						= tmp[(tmp.Count - 1)].value;
					if(tmp[(tmp.Count - 1)].value > 8) {
						if(tmp[0].value < 4) {
							wUsedInStraight			= false;
							return false;
						}
						else {
							tmp[(tmp.Count - 1)].value	= tmp[0].value -1;
							wUsedInPos					= tmp[(tmp.Count - 1)].value;
						}
					}
					tmp.Sort(rc);
					if(ValidateStraight(ref tmp)) {
						for(int j = 0; j < tmp.Count; j++) {
							r[j] = tmp[j];
						}
						return true;
					}
					else {
						wUsedInStraight					= false;
						return false;
					}
				}
				else {
					return false;
				}
			}
		}
		return true;
	}

	void ComputeHand() {
		rollPanel.active				= false;
		timerPanel.active				= false;

		List<ComputedScoringSet> tmpScoringSets = ComputeSet();

		if(tmpScoringSets.Count > 0) {
			mustRollAgain 					= true;
		}

		//se il wild non riesce a completare un tris, una quaterne, una cinquine, forza un match con una serie
		if(wildPosition >= 0) {
			bool isW						= false;
			for(int i = 0; i < tmpScoringSets.Count; i++) {
				if(CheckWildInSet(tmpScoringSets[i])){
					isW						= true;
					break;
				}
			}
			if(!isW && tmpScoringSets.Count > 0) {
				ComputedScoringSet tssb		= tmpScoringSets[0];
				tssb.setOf++;
				tmpScoringSets[0] = tssb;
				
				if(tssb.value >= 10) {
					dieButton[current[wildPosition].index].name	= tssb.value.ToString();
				}
				else {
					dieButton[current[wildPosition].index].name	= "0" + tssb.value.ToString();
				}
				dieButton[current[wildPosition].index].OnClick();
				dieButton[current[wildPosition].index].Lock();
				grid.Reposition();
				wildPosition = tssb.idx + tssb.setOf - 1;	// the wild now counts as the set's last die
			}
		}

		for(int i = 0; i < tmpScoringSets.Count; i++) {
			int val				= tmpScoringSets[i].value;
			switch(tmpScoringSets[i].setOf) {
			case 2:
			{
				if(val == 5 || val == 10 || val == 20) {
					handsPoints	+= val * 2;
					rollPoints	+= val * 2;
					if(CheckWildInSet(tmpScoringSets[i])) {
						wildPosition						= -1;
					}
				}
				else {
					handsPoints						+= val * -5;
					rollPoints						+= val * -5;
				}
				break;
			}
			case 3:
			{
				handsPoints							+= val * 10;
				rollPoints							+= val * 10;
				if(CheckWildInSet(tmpScoringSets[i])) {
					wildPosition								= -1;
				}
				break;
			}
			case 4:
			{
				handsPoints							+= val * 20;
				rollPoints							+= val * 20;
				if(CheckWildInSet(tmpScoringSets[i])) {
					wildPosition								= -1;
				}
				break;
			}
			case 5:
			{
				handsPoints							+= val * 30;
				rollPoints							+= val * 30;
				if(CheckWildInSet(tmpScoringSets[i])) {
					wildPosition								= -1;
				}
				break;
			}
			case 6:
			{
				handsPoints							+= val * 40;
				rollPoints							+= val * 40;
				if(CheckWildInSet(tmpScoringSets[i])) {
					wildPosition								= -1;
				}
				break;
			}
			case 7:
			{
				if(wildPosition >= 0 && CheckWildInSet ( tmpScoringSets[i]) && val != 20 ) {
					handsPoints						+= val * 50;
					rollPoints						+= val * 50;
					wildPosition							= -1;
				}
				else {
					handsPoints						+= 1000;
					rollPoints						+= 1000;
				}
				break;
			}
			case 8:
			{
				if(!(wildPosition >= 0 && CheckWildInSet ( tmpScoringSets[i] ) && val != 20))
				{
					message.Message(STR_InstantWIN);

					if(!StaticUtils.IsLocalGame) {
						NetworkManager.Instance.InstantWin();
					}
					else {
						handsPoints					+= 1000;
						Cash();
						return;
					}
				}
				if(wildPosition >= 0 && CheckWildInSet ( tmpScoringSets[i] ) ) {
					wildPosition							= -1;
				}
				break;
			}
			}
		}

		if(tmpScoringSets.Count > 0)
		{
			madePoints				= true;
		}

		for(int i = 0; i < dieButton.Length; i++) {
			if(dieButton[i].state == ButtonState.NotPressed) {
				int idx = dieButton[i].dieIndex;
				if(current[idx].value == 20 || current[idx].value == 10 || current[idx].value == 5) {
					madePoints								= true;
					handsPoints								+= current[idx].value;
					rollPoints								+= current[idx].value;
					if(current[idx].value >= 10) {
						dieButton[i].name					= "-" + current[idx].value.ToString();
					}
					else {
						dieButton[i].name					= "-0" + current[idx].value.ToString();
					}
					dieButton[i].OnClick();
					dieButton[i].Lock();
					grid.Reposition();
				}
			}
		}

		StartCoroutine(FinalComputing());
	}
	
	bool CheckWildInSet(ComputedScoringSet set) {
		for(int i = set.idx; i < set.idx + set.setOf; i++) {
			if(i == wildPosition) {
				return true;
			}
		}
		return false;
	}

	List<ComputedScoringSet> ComputeSet() {
		List<ComputedScoringSet> l		= new List<ComputedScoringSet>();

		//conta indietro dall'ultimo elemento
		ComputedScoringSet b			= new ComputedScoringSet();
		int idx							= 0;
		for(b.idx = current.Count - 1; b.idx >= 1; b.idx--) {
			if(dieButton[current[b.idx].index].state == ButtonState.Pressed) {
				continue;
			}
			b.setOf						= 1;
			for(int i = b.idx; i >= 1; i--) {
				if(current[i-1].value != current[i].value || dieButton[current[i-1].index].state == ButtonState.Pressed || i == wildPosition) {
					break;
				}
				else {
					b.setOf++;
					b.value				= current[i-1].value;
					idx					= i-1;
				}
			}

			if(b.setOf > 1) {
				ComputedScoringSet cs		= new ComputedScoringSet();
				cs.idx						= idx;
				cs.setOf					= b.setOf;
				cs.value					= b.value;
				
				for(int i = cs.idx; i < cs.idx + cs.setOf; i++) {
					dieButton[current[i].index].OnClick();
					dieButton[current[i].index].Lock();
				}
				
				l.Add(cs);

				b.idx						= cs.idx;
				b.setOf						= 1;
			}
		}

		grid.Reposition();

		return l;
	}
	#endregion

	#region Networks methods

	public NetworkTransformReceiver GetRecipient(string Id) {
		return this.rDice[Id];
	}
	#endregion

	#region	lambdas - C# 3.0
	static Predicate<CurrentPlayers> ByName(string name) {
		return delegate(CurrentPlayers usr) {
			return usr.userName == name;
		};
	}
	
	static Predicate<Rolled> ByValue(int val) {
		return delegate(Rolled rolled) {
			return rolled.value == val;
		};
	}
	#endregion
	#region event Sfs-based recipients
	internal void UpdatePoints(User usr, ArrayList vars) {
		int points								= usr.GetVariable("points").GetIntValue();

		CurrentPlayers cp						= StaticUtils.CurrentUsers.Find(ByName(usr.Name));
		cp.points								= points;
		pPoints[cp.position].text				= cp.points.ToString();
	}
	#endregion

	internal void ZeroHand() {
		handsPoints								= 0;
	}
}
