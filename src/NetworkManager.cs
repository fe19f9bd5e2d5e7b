/*
 * Connects one scene of the dice game to a SmartFox room. On Start it takes the shared connection,
 * registers event handlers, starts the clock and records the last joined room, then dispatches
 * queued network events on each FixedUpdate. Incoming extension responses and peer public messages
 * are routed by command string to handlers that update DiceManager, the turn flag in StaticUtils
 * and the message GUI. The Send methods pack values into SFSObjects addressed to the room. A
 * declared winner or an emptied room sends the player back to the lobby scene, and a lost
 * connection sends them to the login scene.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Util;
using Sfs2X.Requests;
using Sfs2X.Logging;


using Sfs2X.Entities.Data;

public class NetworkManager : MonoBehaviour{

	//the name of the extension
	public static readonly string ExtName = "EightGame";
	
	//the java class on the server that defines the extension and gets loaded at runtime
	public static readonly string ExtClass = "com.brararel.eightgame";

	//identifier for the login scene;
	const string STR_Login = "login";

	//Networking	
	[HideInInspector]
	public Room room;
	/// <summary>
	/// Gates FixedUpdate polling. It is set only after Start has found a connection, so
	/// ProcessEvents never runs against a null connection.
	/// </summary>
	private bool running = false;
	/// <summary>
	/// Makes BackToLobby run once: a winner message and a departing user can both start it, but
	/// only the first call leaves the room. It is never reset.
	/// </summary>
	private bool leaving = false;

	//GUI
	public NGUIFading fading;
	public MessageGUI message;

	/// <summary>
	/// Set in Awake so that other scripts can reach this component through Instance before Start
	/// runs.
	/// </summary>
	private static NetworkManager instance;
	public static NetworkManager Instance { get { return instance; } }
	private SmartFox smartFox;

	void Awake(){
		instance = this;
	}

	/// <summary>
	/// Listeners are removed before disconnecting, so the deliberate disconnect cannot reach
	/// OnConnectionLost and trigger a scene load.
	/// </summary>
	void OnApplicationQuit(){
		if (smartFox != null) {
			smartFox.RemoveAllEventListeners ();
			smartFox.Disconnect ();
		}
	}

	// Use this for initialization
	void Start(){

		// In a local game the component removes itself, and nothing is subscribed or polled.
		if (StaticUtils.IsLocalGame) {
			Destroy(this);
			return;
		}
		// A null connection means there is no online session, so the local start scene is loaded
		// instead.
		smartFox = SmartFoxConnection.Connection;
		if (smartFox != null) {
			SubscribeDelegates ();

			//initialize the clock
			TimeManager.Instance.Init ();
			//register the room and the localplayer
			room = smartFox.LastJoinedRoom;
			// Set last, so polling begins only once the handlers and the room are in place.
			running = true;
		} else {
			Application.LoadLevel("localStart");
		}
	}

	void FixedUpdate(){
		if (!running)
			return;
		
		// SmartFox holds incoming events until ProcessEvents is called, so every handler here runs
		// on Unity's main thread at the physics rate.
		smartFox.ProcessEvents ();
	}


	private void OnUserVarsUpdate(BaseEvent evt){
		// The changed variable names are passed to DiceManager unfiltered.
		User user = (User)evt.Params ["user"];
		ArrayList changedVars = evt.Params ["changedVars"] as ArrayList;
		DiceManager.Instance.UpdatePoints(user, changedVars);
	}

	private void SubscribeDelegates(){
		smartFox.AddEventListener (SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		smartFox.AddEventListener (SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);

		//NOTE: used to track a users score
		smartFox.AddEventListener (SFSEvent.USER_VARIABLES_UPDATE, OnUserVarsUpdate);

		smartFox.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnPublicMessage);
	}

	private void OnPublicMessage(BaseEvent evt){
		// Both branches ignore messages sent by the local user, so a client never applies its own
		// transform or points. Any missing key or bad cast ends the handler without effect.
		try{
			string message = (string)evt.Params ["message"];
			User sender = (User)evt.Params ["sender"];

			if ((sender.Id != smartFox.MySelf.Id) && message == "transform") {
				ISFSObject dt = (SFSObject)evt.Params ["data"];
				HandleTransform (dt);
			} else if ((sender.Id != smartFox.MySelf.Id) && message == "h_r") {
				ISFSObject dt = (SFSObject)evt.Params ["data"];
				// Hand and roll points published by another client's TellPoints.
				DiceManager.Instance.UpdatePointsNet(dt.GetInt("h"), dt.GetInt("r") );
			}
		}catch (Exception e) {}
	}

	/// <summary>
	/// Commands not listed are ignored. A throwing handler stops only the current event.
	/// </summary>
	private void OnExtensionResponse(BaseEvent evt){
		try{
			string cmd = (string)evt.Params["cmd"];
			ISFSObject dt = (SFSObject)evt.Params["params"];

			if (cmd == "spawnPlayer") {
				HandleInstantiatePlayer (dt);
			} else if (cmd == "transform") {
				HandleTransform (dt);
			} else if (cmd == "finalTransform") {
				HandleFinalTransform (dt);
			}  else if (cmd == "notransform") {
				HandleNoTransform (dt);
			} else if (cmd == "score") {
				HandleScoreChange (dt);				
			} else if (cmd == "spawnItem") {
				HandleItem (dt);
			} else if (cmd == "time") {
				HandleServerTime (dt);
			} else if (cmd == "diceReset") {
				DiceManager.Instance.ResetDicePosition();
			} else if (cmd == "sturn") {
				HandleTurnChange(dt);
			} else if (cmd == "winner") {
				HandleWinner(dt);
			} else if (cmd == "pAdded") {
				HandlePassNow(dt);
			}
		}catch (Exception e) {
		}
	}

	public void InstantWin(){
		// The final false sends the request over TCP rather than UDP.
		smartFox.Send(new Sfs2X.Requests.ExtensionRequest("instantWin", new SFSObject(), room, false));
	}

	private void HandleWinner(ISFSObject dt){
		DiceManager.Instance.HideRollPanel ();
		StaticUtils.IsMyTurn = false;
		string winnerName = dt.GetUtfString ("winner");
		int currentPoints = 0;
		int oponentPoints = 0;
		// This loop finds the winner's points and the highest total among the other users. With A
		// 30, B 20 and C 25, and A as winner, it gives 30 and 25.
		for (int i = 0; i < StaticUtils.CurrentUsers.Count; i++) {
			if (StaticUtils.CurrentUsers [i].userName == winnerName) {
				currentPoints = StaticUtils.CurrentUsers [i].points;
			} else {
				if(oponentPoints < StaticUtils.CurrentUsers [i].points)
					oponentPoints = StaticUtils.CurrentUsers [i].points;
			}
		}

		if (smartFox.MySelf.Name == winnerName) {
			message.Message("You are the Winner!");
			int won = dt.GetInt("won");
		}
		else{
			message.Message("The Winner is " + dt.GetUtfString("winner"));
		}

		// Returning to the lobby is left to BackToLobby, whose delay keeps the winner text on
		// screen.
		StartCoroutine ("BackToLobby");
	}

	public IEnumerator BackToLobby(){
		if (leaving)
			yield break;
		leaving = true;
		// The three-second pause shows the result before the scene changes.
		yield return new WaitForSeconds (3);
		smartFox.Send(new Sfs2X.Requests.LeaveRoomRequest(room));
		// A room whose name matches the local user's name is also removed from the local room
		// list.
		if (room.Name == smartFox.MySelf.Name) {
			room.RoomManager.RemoveRoom(room);
		}
		MoPubAndroid.destroyBanner ();
		fading.FadeOut();
		TransitionManager.Instance.LoadScene("Eight", true);
	}

	private void HandleTurnChange(ISFSObject dt){
		// Both branches unlock the buttons. Only the named player gets the roll panel and a zeroed
		// hand.
		if (smartFox.MySelf.Name == dt.GetUtfString ("turn")) {
			DiceManager.Instance.UnlockButtons (true);
			DiceManager.Instance.ShowRollPanel();
			DiceManager.Instance.ZeroHand();
			StaticUtils.IsMyTurn = true;
			message.Message("It's your turn!");
		} else {
			DiceManager.Instance.UnlockButtons (true);
			DiceManager.Instance.HideRollPanel();
			StaticUtils.IsMyTurn = false;
			message.Message("It's " + dt.GetUtfString("turn") + " turn!");
		}
	}

	private void HandleInstantiatePlayer(ISFSObject dt){
		ISFSObject userObj = dt.GetSFSObject ("player");

		int id = userObj.GetInt ("id");
		int score = userObj.GetInt ("score");
		NetworkTransform ntrans = NetworkTransform.FromSFSObject (userObj);			
		// An unknown id makes u null, and reading its name throws. OnExtensionResponse catches
		// that.
		User u = smartFox.UserManager.GetUserById(id);
		string userName = u.Name;
		
		if (id == smartFox.MySelf.Id) {
		}
	}

	//handle a general transform update message
	private void HandleTransform(ISFSObject dt){
		
		// The transform's id selects the receiving object. Ids with no receiver are dropped.
		NetworkTransform ntransform = NetworkTransform.FromSFSObject (dt);
		string id = ntransform.Id;

		NetworkTransformReceiver recipient = DiceManager.Instance.GetRecipient (id);
		
		if (recipient != null) {
			recipient.ReceiveTransform (ntransform);
		}
	}

	//final position after shooting eg.
	private void HandleFinalTransform(ISFSObject dt){
		int uid = dt.GetInt ("uid");
		NetworkTransform ntransform = NetworkTransform.FromSFSObject (dt);
		string id = ntransform.Id;

		// uid names the sender. The sender's own final transform is skipped.
		if (uid != smartFox.MySelf.Id) {
			NetworkTransformReceiver recipient = DiceManager.Instance.GetRecipient (id);		
			
			if (recipient != null) {
				recipient.ReceiveFinalTransform (ntransform);
			}
		}
	}

	private void HandleNoTransform(ISFSObject dt){
		int uid = dt.GetInt ("id");
		NetworkTransform ntransform = NetworkTransform.FromSFSObject (dt);
		if (uid == smartFox.MySelf.Id) {
		}
	}

	//use a server delivered timestamp to synchonize the client clock
	private void HandleServerTime(ISFSObject dt){
		// The server timestamp arrives as a 64-bit value under the key "t".
		Int64 serverTime = dt.GetLong ("t");
		TimeManager.Instance.Synchronize (serverTime);
	}


	//score update "score" message param "object:{id:int, score:int}"
	private void HandleScoreChange(ISFSObject dt){
		int uid = dt.GetInt ("id");
		int score = dt.GetInt ("score");
		
		User u = smartFox.UserManager.GetUserById(uid);
		// Users no longer in the user list are skipped.
		if (u != null) {
			string userName = u.Name;
		}
	}

	//add a new item
	private void HandleItem(ISFSObject dt){
		ISFSObject itemObj = dt.GetSFSObject ("item");
		int iid = itemObj.GetInt ("id");
		string itemType = itemObj.GetUtfString ("type");
		NetworkTransform nitem = NetworkTransform.FromSFSObject (itemObj);
	}


	#region smartfox callbacks
	private void OnUserLeaveRoom(BaseEvent evt){
		User user = (User)evt.Params ["user"];
		Room room = (Room)evt.Params ["room"];
		
		// Only other users' departures are reported to DiceManager.
		if (user.Id != smartFox.MySelf.Id) {
			DiceManager.Instance.UserGone(user);
		}

		// With fewer than two users left, the match cannot go on. The leaving flag stops a second
		// exit if a winner coroutine is already running.
		if (room.UserCount < 2) {
			StartCoroutine (BackToLobby ());
		}
	}

	private void HandlePassNow(ISFSObject dt){
		room = smartFox.LastJoinedRoom;
		// A "pAdded" notice is answered with a "next" request carrying an empty payload.
		ExtensionRequest request = new ExtensionRequest("next", new SFSObject(), room, false);
		smartFox.Send(request);
	}
	#endregion

	#region server messages
	public void SendReload(){
		// The room is re-read from LastJoinedRoom before sending. TellPoints and SendShot use the
		// stored field instead.
		room = smartFox.LastJoinedRoom;
		ExtensionRequest req = new ExtensionRequest("reload", new SFSObject(), room);
		smartFox.Send(req);
	}

	internal void SendDiceReset(){
		room = smartFox.LastJoinedRoom;
		ExtensionRequest request = new ExtensionRequest("diceReset", new SFSObject(), room, false);
		smartFox.Send(request);
	}

	internal void SendAddPoints(int p){
		room = smartFox.LastJoinedRoom;
		ISFSObject dt = new SFSObject ();
		// The point amount travels under the key "value".
		dt.PutInt ("value", p);
		ExtensionRequest request = new ExtensionRequest("add", dt, room, false);
		smartFox.Send(request);
	}

	internal void TellPoints(){
		ISFSObject dt = new SFSObject ();
		dt.PutInt("h", DiceManager.Instance.handsPoints);
		dt.PutInt("r", DiceManager.Instance.rollPoints);
		// A public message goes to the room's users rather than through the extension.
		// OnPublicMessage's "h_r" branch reads it on the other clients.
		smartFox.Send(new Sfs2X.Requests.PublicMessageRequest ("h_r", dt, room));
	}

	public void SendShot(){
		ExtensionRequest request = new ExtensionRequest ("shot", new SFSObject (), room);
		smartFox.Send (request);
	}


	//just sending the transform to opponent
	public void SendTransform(NetworkTransform ntransform){
		room = smartFox.LastJoinedRoom;
		ISFSObject dt = new SFSObject ();
		ntransform.ToSFSObject (dt);
		// Relayed as a public message and handled by OnPublicMessage's "transform" branch on
		// peers. The first and final transforms go through the extension instead.
		smartFox.Send (new Sfs2X.Requests.PublicMessageRequest ("transform", dt, room));
	}

	//if an opponent needs to pass an extra frame to get to lets say the destination
	public void SendFirstTransform(NetworkTransform ntransform){
		room = smartFox.LastJoinedRoom;		
		ISFSObject dt = new SFSObject ();
		ntransform.ToSFSObject (dt);
		// Sent over TCP, like the final transform below.
		ExtensionRequest request = new ExtensionRequest("send1Transform", dt, room, false);
		smartFox.Send (request);
	}

	//after an extra frame turn that one back off
	public void SendFinalTransform(NetworkTransform ntransform){
		room = smartFox.LastJoinedRoom;
		ISFSObject dt = new SFSObject ();
		ntransform.ToSFSObject (dt);
		ExtensionRequest request = new ExtensionRequest("sendFinalTransform", dt, room, false);
		smartFox.Send (request);
	}
	#endregion

	//message could be the state of the state machine to force the animation and layer the layer
	public void SendAnimationState(string message, int layer){
		room = smartFox.LastJoinedRoom;
		//animation transition message extension request
		ISFSObject dt = new SFSObject ();
		// The state name travels as "msg" and the layer index as "layer".
		dt.PutUtfString ("msg", message);
		dt.PutInt ("layer", layer);
		ExtensionRequest request = new ExtensionRequest("sendAnim", dt, room);
		smartFox.Send (request);
	}

	public void TimeSyncRequest(){
		// This local variable hides the field, so the stored room is not updated here.
		Room room = smartFox.LastJoinedRoom;
		ExtensionRequest request = new ExtensionRequest ("getTime", new SFSObject (), room);
		smartFox.Send (request);
	}

	#region inherited smartfox CB methods
	/// <summary>
	/// All listeners are dropped first, so no further events reach this component while the login
	/// scene loads.
	/// </summary>
	private void OnConnectionLost(BaseEvent evt){
		// Remove SFS2X listeners
		UnsubscribeDelegates();
		
		// Return to login Scene
		fading.FadeOut();
		TransitionManager.Instance.LoadScene (STR_Login, true);
	}


	#endregion

	private void UnsubscribeDelegates(){
		smartFox.RemoveAllEventListeners();
	}

	public void SendSpawnRequest(){
		room = smartFox.LastJoinedRoom;
		ExtensionRequest request = new ExtensionRequest("spawnMe", new SFSObject(), room);
		smartFox.Send(request);
	}
}
