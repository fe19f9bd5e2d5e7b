/*
 * Runs the setup screen where the player count is chosen before a game. OnActivate1 to OnActivate4
 * store the number of humans in nHumans and show that many name-entry groups. Each entry in heads
 * is a toggle for one AI opponent. The AISel handlers and Play all count the pressed heads plus
 * nHumans against a limit of four players. Choosing four humans hides and unpresses every head,
 * and any smaller choice shows them again. Play then fills StaticUtils.CurrentUsers with the
 * humans first and the pressed AI heads after them, and loads the game scene.
 */
using UnityEngine;

public class AISelect : MonoBehaviour {

	public MessageGUI   		message						;
	public NGUIFading			fading						;
	public GameObject[]			namesObjects				;	
	public UIInput[] 			nameField					;
	public UIImageStateButton[] heads						;
	public UILabel 				headsLabel					;
	
	/// <summary>
	/// Starts at 1, so the player-count checks count one human even before any OnActivate call;
	/// only OnActivate1 to OnActivate4 change it.
	/// </summary>
	private int 				nHumans 		= 1			;
	
	void Start () 
	{
		
	}
	
	public void OnActivate1()
	{
		// The heads are hidden only in the four-human setting, so they are shown again only when
		// leaving it.
		if (nHumans == 4)
		{
			VisualizeHeads(true);	
		}
		AudioController.Play("Select");
		nHumans			= 1;
		// Shows the first name group and its children and hides groups 1 to 3, so only one name
		// can be entered.
		namesObjects[0].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[0].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[1].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[1].transform.GetChild(i).gameObject.active = false;	
		}
		namesObjects[2].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[2].transform.GetChild(i).gameObject.active = false;	
		}
		namesObjects[3].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[3].transform.GetChild(i).gameObject.active = false;	
		}
	}
	
	public void OnActivate2()
	{
		if (nHumans == 4)
		{
			VisualizeHeads(true);
		}
		
		AudioController.Play("Select");
		nHumans			= 2;
				// Groups 0 and 1 become active, for two human names.
				namesObjects[0].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[0].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[1].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[1].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[2].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[2].transform.GetChild(i).gameObject.active = false;	
		}
		namesObjects[3].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[3].transform.GetChild(i).gameObject.active = false;	
		}
	}
	
	public void OnActivate3()
	{
		if (nHumans == 4)
		{
			VisualizeHeads(true);
		}

		AudioController.Play("Select");
		nHumans			= 3;
		// Groups 0 to 2 become active, for three human names.
		namesObjects[0].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[0].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[1].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[1].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[2].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[2].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[3].active = false;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[3].transform.GetChild(i).gameObject.active = false;	
		}
	}
		
	/// <summary>
	/// When hiding, each pressed head is toggled off first. This keeps GetTot at 0 while the heads
	/// are hidden, so Play adds no AI players.
	/// </summary>
	private void VisualizeHeads(bool b)
	{
		for (int j = 0; j < heads.Length; j++)
		{
			if (!b && heads[j].state == ButtonState.Pressed)
			{
				heads[j].Toogle();	
			}
			heads[j].gameObject.active = b;
			for (int i = 0; i < heads[0].gameObject.transform.childCount; i++)
			{
				heads[j].gameObject.transform.GetChild(i).gameObject.active = b;	
			}
		}
		headsLabel.enabled = b;
	}
	
	/// <summary>
	/// Leaves for the localStart scene without touching CurrentUsers.
	/// </summary>
	public void Back()
	{
		fading.FadeOut();
		TransitionManager.Instance.LoadScene("localStart", true);		
	}
	
	/// <summary>
	/// Four humans fill every seat, so the AI heads are hidden at the end.
	/// </summary>
	public void OnActivate4()
	{
		AudioController.Play("Select");
		nHumans = 4;
		namesObjects[0].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[0].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[1].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[1].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[2].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[2].transform.GetChild(i).gameObject.active = true;	
		}
		namesObjects[3].active = true;
		for (int i = 0; i < namesObjects[0].transform.childCount; i++)
		{
			namesObjects[3].transform.GetChild(i).gameObject.active = true;	
		}
		VisualizeHeads(false);
	}
	
	public void Play()
	{
	    // Example: 2 humans with 3 pressed heads gives 5, which fails here; 1 human with no heads
	    // gives 1, which fails the next check.
	    int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			message.Message("Max 4 Players are allowed");
			AudioController.Play("Error");
			return;
		}
	    if (tot < 2)
	    {
			message.Message("Need at least 2 players!");
			AudioController.Play("Error");
			return;
		}
		// Only the first nHumans fields are checked. The trim applies only to this check, because
		// the text is stored as typed.
		for (int i = 0; i < nHumans; i++)
		{
			if (nameField[i].text.Trim() == string.Empty)
			{
		        message.Message("Please insert all human's names");
		        AudioController.Play("Error");
				return;
			}
		}
		
		//assign users
		StaticUtils.CurrentUsers.Clear();
		// Humans take positions 0 to nHumans-1, and an AIidx of -1 marks them as human.
		for (int i = 0; i < nHumans; i++)
		{
			var p = new CurrentPlayers();
			p.points	= 0;
			p.position = i;
			p.userName = nameField[i].text;
			p.AIidx = -1;            
            Debug.Log(p.userName + " " + p.position.ToString());
			StaticUtils.CurrentUsers.Add(p);
		}
		// offs counts the AI players added so far, so their positions follow the humans. Example:
		// with 2 humans and heads 1 and 4 pressed, the AI players get positions 2 and 3 and AIidx
		// values 2 and 5.
		int offs = 0;
		for (int i = 0; i < heads.Length; i++)
		{
			if (heads[i].state == ButtonState.Pressed)
			{
				var p = new CurrentPlayers();
				p.points	= 0;
				p.position = offs+nHumans;
				p.AIidx = i + 1;
				offs++;
				// The AI name comes from StaticUtils.names at the same index as the head.
				p.userName = StaticUtils.names[i];
	            Debug.Log(p.userName + " " + p.position.ToString());
				StaticUtils.CurrentUsers.Add(p);
			}
		}
		
		fading.FadeOut();
		TransitionManager.Instance.LoadScene("game", true);
		AudioController.Play("Go");
	}
	
	/// <summary>
	/// Counts pressed heads, whether or not they are visible.
	/// </summary>
	private int GetTot()
	{
		int tot = 0;
		for (int i = 0; i < heads.Length; i++)
		{
			if (heads[i].state == ButtonState.Pressed)
			{
				tot ++;
			}
		}
		return tot;	
	}
	
	/// <summary>
	/// If head 0's state pushes the total past four, it is toggled back and the limit message is
	/// shown.
	/// </summary>
	public void AISel1()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[0].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	
	/// <summary>
	/// AISel2 to AISel8 repeat this for heads 1 to 7, so heads needs at least eight entries.
	/// </summary>
	public void AISel2()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[1].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel3()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[2].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel4()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[3].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel5()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[4].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel6()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[5].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel7()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[6].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	public void AISel8()
	{
		int tot = GetTot() + nHumans;
		if (tot > 4)
	    {
			heads[7].Toogle();
			message.Message("Max 4 Players are allowed");
	    }
	}
	// Update is called once per frame
	void Update () {
		
	}
}
