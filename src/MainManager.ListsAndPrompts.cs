using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using Attacks;

//as far as i am aware
//this acts like an static class, managing a few aspects of the game.
//like music, dialogue, putting dialogue/text, gameobject stuff like spinning, destroying
//and i would say, most importantly:
//this is the manager of party data (in battle and map), skills, etc.
//practical every time when something deals directly with the party, this script is prob invoked
//and then here we are at the largest script in the game.

public partial class MainManager : MonoBehaviour {

	static void CreateLetterPrompt(int id, Color color)
	{
        // The colour passed in is always replaced with white.
        color = Color.white;

        if (id == -1) {

            // An id of -1 picks layout 1 when languageid is 3, and layout 0 otherwise.
            id = languageid == 3 ? 1 : 0;

        }

        //bool to check if a prompt box already exists
		bool existent = instance.promptbox != null;

        //Cleans already existent box
        if (existent && instance.promptbox != null)
        {
            
            // Hands each child's text back through DestroyText before the old box itself is
            // destroyed.
            for (int i = 0; i < instance.promptbox.childCount; i++)
            {
                DestroyText(instance.promptbox.GetChild(i), false);
            }

            Destroy(instance.promptbox.gameObject);
        }
		instance.inputcooldown = 10;

		//gets all the numbers in this prompt. this is the syntax
		string[] promptdata = instance.flagstring[2].Split(System.Convert.ToChar(","));

		instance.prompt = true;//activates the prompt
		instance.numberprompt = true;//activates the number stuff

		//defines the prompt id, 
		instance.letterprompt = id;
		instance.flagvar[0] = -555;// n-stating variable 0 with -555
		instance.flagvar[1] = 0;// resets variable 1
		instance.flagstring [0] = string.Empty;//resets temp string variable

		// The prompt data needs at least five comma separated fields. Field 1 is the list type, 2
		// is the redirect, 3 is the title (used as is when it starts with '@', otherwise a
		// dialogue id), and 4 is stored in flagvar[10].
		instance.flagvar[10] = System.Convert.ToInt32(promptdata[4]);//sets variable 10 from the prompt data

		//load the syntax of the prompt to process
		instance.flagstring[1] = Resources.Load<TextAsset>("Data/LetterPrompt" + id).ToString();
		////////////

		instance.maxoptions = 0;//reset
		instance.option = 0;//reset

		// Only a fresh box gets true as the last argument. A box that replaces an old one is set
		// straight to full scale instead.
		instance.promptbox = Create9Box(new Vector3(0f, -1.25f, 10), new Vector2(15, 7.5f), 1, -3, color, existent == false);
		if (existent) {
			instance.promptbox.transform.localScale = Vector3.one;
		}
		//creates the title box up in 9 box form
		Transform titlebox = Create9Box(new Vector3(0f, 3.75f, 10), new Vector2(13f, 2f), 1, -3, color, false);
		titlebox.parent = instance.promptbox.transform;
		titlebox.transform.localScale = Vector3.one;
		titlebox.transform.localPosition = new Vector3(0, 5f);

		instance.StartCoroutine(SetText("|center|"+ (promptdata[3][0] == '@' ? promptdata[3] : System.Convert.ToString(MainManager.GetDialogueText(System.Convert.ToInt32(promptdata[3])))) //gets the title text of the prompt 
			,new Vector3(0f, 4.75f, 9), instance.promptbox));//sets the text

		listtype = System.Convert.ToInt32(promptdata[1]);//what list is used, letter(0), skills(1), etc
		listredirect = System.Convert.ToInt32(promptdata[2]);//redirect this prompt, usually used to check numbers like flags, etc
		listcancel = (int)listredirect;//cancel action is used to continue executing on the dialogue after confirm

		instance.npromptholder = new GameObject("letter holder").transform;//create new gameobject
		instance.npromptholder.transform.parent = instance.promptbox.transform;//set the parent to the prompt box
		instance.npromptholder.transform.localPosition = new Vector3 (0f, 2.7f, 0.05f);//local position
		instance.npromptholder.transform.localEulerAngles = Vector3.zero;//zero local angle (as in rot)
        instance.npromptholder.transform.localScale = Vector3.one;//full scale

        List<int> multiples = new List<int> ();//list to store all the impossible to select positions
		
		// Cells are 0.65 wide, starting at x -6.35, and rows are 0.75 apart, starting at y 1.8.
		// For example, the 20th cell of a row sits at -6.35 + 19 * 0.65 = 6.0.
		float o = -6.35f;//default position

		float o2 = 1.8f;//pos

		bool next = false;//materialistic thingy necessary to make the "\n" thing work

		for (int i = 0; i < instance.flagstring[1].Length; i++) {//going through the letter setting script
			if (instance.flagstring [1] [i] == '\n') { //if it is a new line
				
				next = true;//next line
                o2 -= 0.75f;//go down
				o = -6.35f;//set to starting x
			} else if (instance.flagstring [1] [i] == '{') {//this is a "filler" thing basically

				// flagvar[1] only counts cells before the first line break, so it ends up as the
				// width of the first row.
				if (!next) {
					instance.flagvar [1]++;//move by one
				}
				o += 0.65f;///

                // A filler takes no option of its own. It records the index of the letter before
                // it, or -1 when it comes first.
                multiples.Add(instance.maxoptions -1);//add this index to this list

			} else {
				if(!next) {
					instance.flagvar [1]++;
				}
				///set it up as a normal letter
				string x = instance.flagstring[1] [i] 
					+"|choicewave," + instance.maxoptions + ",true|";

				// The choicewave index is taken before the increment, so letters are numbered 0 to
				// n-1 in reading order.
				instance.maxoptions++;

				instance.StartCoroutine (SetText ("|center|" + x, 0, null, false, false, new Vector3(o,o2), Vector3.zero, Vector3.one, instance.promptbox, null));

				o += 0.65f;
			}
		}

		// With line breaks and fillers stripped, character k of this string is the letter for
		// option k.
		instance.flagstring [1] = instance.flagstring [1].Replace ("\n", string.Empty).Replace ("{", string.Empty);


		instance.multilist = multiples.ToArray ();//to an array

		// The last three options, n, n+1 and n+2, are laid out left to right at x -5, 0 and 5.
		instance.maxoptions+= 3;//3 more

		//setting up the cancel/erase/confirm letters
		instance.StartCoroutine (
			SetText ("|center|" + MainManager.menutext[74] + "|choicewave,"+(instance.maxoptions-3)+"|", 0, null, false, false,  new Vector3(-5,-3), Vector3.zero, Vector3.one,instance.promptbox, null));
		instance.StartCoroutine (
			SetText ("|center|" + MainManager.menutext[192] + "|choicewave,"+(instance.maxoptions-2)+"|", 0, null, false, false,  new Vector3(0, -3f), Vector3.zero, Vector3.one,instance.promptbox, null));
		instance.StartCoroutine (
			SetText ("|center|" + MainManager.menutext[42] + "|choicewave,"+(instance.maxoptions-1)+"|", 0, null, false, false, new Vector3(5,-3), Vector3.zero, Vector3.one,instance.promptbox, null));


		ButtonSprite button = new GameObject ("button").AddComponent<ButtonSprite>();
		button.SetUp (6, -1, menutext [GetLetterPromptHelp (id)], new Vector3 (-2.25f, -1.9f), Vector3.one*0.5f, 10, instance.promptbox);

		//Refresher the whole number, or in this case, the title which for now on is the selection part.
        
        instance.RefreshNumberPrompt ();

	}
    /// <summary>
    /// Only ids 0 to 3 have a help text. Any other id gives -1.
    /// </summary>
    static int GetLetterPromptHelp(int id) {

        switch (id) {

        case 0:
            return 204;
        case 1:
            return 205;
        case 2:
            return 267;
        case 3:
            return 203;

        }

        return -1;
    }

	/// <summary>
	/// Reuses the first pooled letter whose text is empty, and fills a null slot with a new letter
	/// named after its index. Returns null when every slot is in use.
	/// </summary>
	public static TextMesh GetEmptyLetter()
	{

		for (int i = 0; i < letterpool.Length; i++)
		{

			if (letterpool[i] == null)
			{
				letterpool[i] = NewLetter(System.Convert.ToString(i));
				return letterpool[i];
			}
			else
			{
				if (letterpool[i].text == string.Empty)
				{
					return letterpool[i];
				}
			}

		}

		return null;
	}

	/// <summary>
	/// Returns true once the threshold is reached. Only one neededexp is subtracted, so the rest
	/// carries over: 90 + 25 with 100 needed leaves 15 and returns true.
	/// </summary>
	public static bool AddExp(int ammount)
	{
		instance.partyexp+= ammount;

		//plays the exp sound on the first free channel
		if (!sounds[4].isPlaying)
		{
			PlaySound("Exp2", 4, 1.5f + Random.Range(-0.1f, 0.1f), 1f);
		}
		else if (!sounds[5].isPlaying)
		{
			PlaySound("Exp2", 5, 1.5f + Random.Range(-0.1f, 0.1f), 1f);
		}
		else if (!sounds[6].isPlaying)
		{
			PlaySound("Exp2", 6, 1.5f + Random.Range(-0.1f, 0.1f), 1f);
		}
		else
		{
			PlaySound("Exp2", 7, 1.5f + Random.Range(-0.1f, 0.1f), 1f);
		}

		if (instance.partyexp >= instance.neededexp)
		{
            instance.partyexp -= instance.neededexp;
			return true;
		}
		else
		{

			return false;
		}
	}

	public static void DeathSmoke(Vector3 pos, Vector3 size, int render)
	{
		deathpart.transform.localScale = size;
		deathpart.transform.position = pos;
		deathpart.Emit(20);//explosion burst
        deathpart.GetComponent<Renderer>().material.renderQueue = render;//draw material queue
	}

    public static void DeathSmoke(Vector3 pos, Vector3 size){
        DeathSmoke(pos, size, defaultpartqueue);
    }

    public static void DeathSmoke(Vector3 pos){
        DeathSmoke(pos, Vector3.one);
    }

	public static void HitPart(Vector3 pos)
	{
		hitpart.transform.position = pos;
		hitpart.Play();

	}
	//converts the list of boards of quests into a int array that represents combined quests
	static int[] GetQuestsBoard(int type)
	{

		int[] quests = instance.boardquests [type].ToArray ();//quests list
        // map.name must parse as a number. The exception applies to every type but 0, and to map
        // 30.
        bool leagueexception = type != 0||System.Convert.ToInt32(map.name) == 30;
		List<int> actualquests = new List<int> ();//int list of actual quests

		for (int i = 0; i < quests.Length; i++)
		{

			// Filtering only happens outside map 0. Quests 30, 26 and 11 to 17 are always hidden
			// there, and 8, 9, 10, 21 and 23 only when the exception does not apply.
			if (System.Convert.ToInt32(map.name) != 0 && (quests[i] == 30 || quests[i] == 26 || (quests[i] >= 11 && quests[i] <= 17) || (!leagueexception && (quests[i] == 10 || quests[i] == 9 || quests[i] == 8 || quests[i] == 23 || quests[i] == 21)))) {
				continue;

			}
			actualquests.Add(quests[i]);
		}

		// An empty result becomes { 0 }, so callers always get at least one entry.
		if (actualquests.Count == 0) {
			actualquests.Add(0);
		}
		return actualquests.ToArray ();

	}

    //gets the enemy ids of the list that have been encountered
	public static int[] GetBosses()
	{
		List<int> ubosses = new List<int>();
		for (int i = 0; i < instance.multilist.Length; i++)
		{
			// A -1 entry is only listed when flags[118] is set.
			if (instance.multilist [i] == -1) {

				if (instance.flags [118]) {
					ubosses.Add (-1);
				}
				continue;
			}
			if (instance.enemyencounter[instance.multilist[i], 0] > 0) {
				ubosses.Add(instance.multilist [i]);
			}
		}
		return ubosses.ToArray();
	}

	public static void ShakeScreen(Vector3 ammount, float time)
    {
       ShakeScreen(ammount, time, false);
    }
    /// <summary>
    /// dontreset is passed as persist, so true leaves the camera where the shake left it.
    /// </summary>
    public static void ShakeScreen(float ammount, float time, bool dontreset)
    {
        ShakeScreen(Vector3.one * ammount, time, dontreset);
    }
    public static void ShakeScreen(Vector3 ammount, float time, bool persist)
    {

        // The offset is saved so StopScreenShakeReturn can restore it. The vertical strength is
        // halved.
        camposshake =  instance.camoffset;
        screenshake = new Vector3(ammount.x, ammount.y/2);

        // With a time of 0 or less nothing is scheduled, and the shake runs until a stop method is
        // called. The overloads without a time pass -1.
        if (time > 0)
        {
            if (persist)
            {
                instance.Invoke("StopScreenShake", time);
            }else
            {
                instance.Invoke("StopScreenShakeReturn", time);
            }
            
        }
    }
	public static void ShakeScreen(float ammount, float time)
	{
        ShakeScreen(Vector3.one * ammount, time);
	}
    public static void ShakeScreen(float time)
    {
        ShakeScreen(Vector3.one * 0.1f, time);
    }
    public static void ShakeScreen()
    {
        ShakeScreen(Vector3.one * 0.1f,-1);
    }

    public static void ShakeScreen(Vector3 ammount)
    {
        ShakeScreen(ammount, -1);
    }

    public void StopScreenShakeReturn()
    {
        screenshake = Vector3.zero;
        MainCamera.transform.localPosition = camposshake;
    }

    public void StopScreenShake()
    {
        screenshake = Vector3.zero;
    }

    public static void FadeMusic (float fadespeed = 0.05f)
	{
		
		ChangeMusic ((AudioClip)null, fadespeed);

	}//changes the music service without a clip, thus just fading the volume

    static bool CheckIfCamera(Vector3 campos, float tolerance, Vector3 offset)
    {
        campos = MainCamera.WorldToViewportPoint(campos + offset);
        // The -0.5 to 1.5 bounds allow half a screen of margin on each side. z must exceed
        // tolerance, so points behind the camera fail.
        return campos.x > -0.5f && campos.x < 1.5f && campos.y > -0.5f && campos.y < 1.5f && campos.z > tolerance;
    }

	public static void CreateCursor(Transform parent)
	{
        
		instance.cursor = new GameObject ("Cursor").AddComponent<SpriteRenderer>();
		instance.cursor.sprite = cursorsprite [0];
		instance.cursor.GetComponent<SpriteRenderer> ().sortingOrder = 1;

		instance.cursor.transform.parent = parent;
		instance.cursor.gameObject.layer = 5;
		instance.cursor.transform.localScale = Vector3.one;
		instance.cursor.transform.localEulerAngles = Vector3.zero;
		instance.cursor.gameObject.AddComponent<SpriteBounce> ().MessageBounce ();
	}

    public static void PlayBleep(AudioClip bleep, float bleeppitch, float bleepvol, int i)
    {

        // Only even character indices bleep, and never over a bleep that is still playing.
        if (i % 2 == 0 && bleep != null && !bleeps.isPlaying)
        {

            bleeps.clip = bleep;
            // The pause menu's volume takes over from bleepvolume when it exists.
            bleeps.volume = bleepvol*((pausemenu == null) ? bleepvolume : pausemenu.dvolume);
            bleeps.pitch = bleeppitch + Random.Range(-0.05f, 0.05f);

            bleeps.Play();
        }

    }

	public static bool ArrayIsEmpty(object[] input, bool stringcheck)
	{
		if (stringcheck)
		{
			return ArrayIsEmpty(input);
		}
		else
		{
			for (int i = 0; i < input.Length; i++)
			{
				if (input[i] != null)
				{
					return false;
				}
			}

		}
		return true;
	}//is array empty


	public static bool ArrayIsEmpty(object[] input) {
		for (int i = 0; i < input.Length; i++) {
			// The string "null" also counts as empty.
			if (input [i] != null && input[i].ToString() != "null") {
				return false;
			}
		}
		return true;
	}

    public static void UpdateJounal()
    {
        UpdateJounal(Library.Discovery, -1);
    }

    public static void UpdateJounal(Library type, int variable)
    {
		// Bestiary entries found during battle are recorded without the popup. In that branch,
		// variable must be a valid index.
		if (type != Library.Bestiary || !instance.inbattle) {
			if (variable > -1) {
				instance.librarystuff [(int)type, variable] = true;
			}
			instance.discoveryhud = 350;
			instance.discoverymessage.GetComponentInChildren<Animator> ().PlayInFixedTime (type == Library.Logbook ? "Arch" : "Disc");

			for (int i = 0; i < 3; i++) {

				// Children 1 to 3 are toggled: Logbook shows child 3, everything else child 1.
				instance.discoverymessage.GetChild (i + 1).gameObject.SetActive (type == Library.Logbook ? i + 1 == 3 : i+1 == 1);

			}
		} else {
			instance.librarystuff [(int)type, variable] = true;
		}

    }

    static EntityControl GetEntity(NPCControl caller, string args)
    {
        EntityControl entity = null;
        if(caller!=null)
        {
            entity = GetEntity(args, caller.entity);
        }else
        {
            entity = GetEntity(System.Convert.ToInt32(args));
        }

        return entity;
    }

	static void SetTalk(bool dialogue, bool talkstate)
	{
		if (dialogue && instance.tailtarget!=null) {
			instance.tailtarget.GetComponent<EntityControl>().talking = talkstate;
			if (talkstate) {
				instance.tailtarget.GetComponent<EntityControl>().backsprite = false;
			}
		}
	}//toggle talking state (on the eyes, for example), with note to the dialogue so that it senses

	public static float GetTextLenght(string text, int fontid) //get lenght of text
	{
		float calc = 0;
		for (int i = 0; i < text.Length; i++) {
			if (text [i] == ' ') {
				calc = calc + spacing;
			} else {
				// Spaces use the fixed spacing, and every other character uses its font offset.
				calc = calc + GetLetterOffset(text [i], fontid, 1);
			}
		}
		return calc;
	}



	public static void HealParticle(Transform parent, Vector3 size, Vector3 offset)
	{
		HealParticle(parent, size, offset, false);
	}
	public static void HealParticle(Transform parent, Vector3 size, Vector3 offset,bool UI)//generates heal particle, a plus sign in other words, with a fade animation
	{
		GameObject particle = Instantiate(Resources.Load("Prefabs/Particles/Heal")) as GameObject;

		particle.transform.parent = parent;
		particle.transform.localScale = size;
		particle.transform.localPosition = offset;

		if(UI) {
			particle.layer = 5;
		}
		Destroy(particle, 3);



	}




	public static Vector3 RandomItemBounce(float range = 5f, float height = 12.5f)
	{
		return new Vector3(Random.Range(-range, range), height, Random.Range(-range, range));
	}

	public static void DestroyTemp(ref GameObject obj, float time)
	{
		if (obj != null)
		{
			// Moved far away first, so it is out of view during the delay. The ref version also
			// clears the caller's reference.
			obj.transform.position = new Vector3(0, -9999f);
			Destroy(obj.gameObject,time);
			obj = null;
		}
	}
	public static void DestroyTemp(GameObject obj, float time)
	{
		if (obj != null)
		{
			obj.transform.position = new Vector3(0, -9999f);
			Destroy(obj.gameObject,time);
		}
	}



	static int[] GetLibraryIDs(int index)
	{
		List<int> indexes = new List<int>();
		for (int i = 0; i < librarylimit[index]; i++)
		{
			indexes.Add(libraryorder[index,i]);
		}
		return indexes.ToArray();
	}

	public static IEnumerator DelayedPosition(Transform obj, Vector3 pos, float delay, bool local)//sets a position delayed
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		else
		{
			yield return null;
		}
		if (local)
		{
			obj.transform.localPosition = pos;
		}
		else
		{
			obj.transform.position = pos;
		}
	}
	public static void DisableRender(Renderer render, float tolerance, Vector3 offset)
	{
		if (CheckIfCamera (render.transform.position, tolerance, offset)) {
			render.shadowCastingMode = ShadowCastingMode.On;//if within camera, shows shadow
		} else {
			render.shadowCastingMode = ShadowCastingMode.ShadowsOnly;//if is not within camera, only the shadow is drawn
		}
	}
	public static void DisableRender(GameObject render, float tolerance, Vector3 offset)
	{
		render.SetActive(CheckIfCamera(render.transform.position, tolerance, offset));//if within camera, displays, otherwise not
	}
    //gets the TP cost of a skill id of a character, useful for knowing how much TP a skill costs
    public static int GetTPCost(int player, int id) {
        return GetTPCost(player, id, false);
    }
    public static int GetTPCost(int player, int id, bool matchid)
    {

        // Turns a skill id into its slot index. If the id is not found, it is used unchanged as a
        // slot index.
        if (matchid) {

            int[] ids = instance.playerdata [player].skills.ToArray ();

            for (int i = 0; i < ids.Length; i++) {

                if (ids [i] == id) {
                    id = i;
                    break;
                }

            }

        }
        id = instance.playerdata[player].skills.ToArray()[id];
        int price = System.Convert.ToInt32(skilldata[id, 2]);
        // Badge 28 adds one to the cost of skills 16, 2 and 18 before reductions.
        if (BadgeIsEquipped(28))
        {
            if (id == 16 || id == 2 || id == 18) {
                price++;
            }
        }

        //checks to see if the price is 0, and returns
        if (price == 0)
        {
            return 0;
        }
        //if positive cost, returns a price reducded by a badge
        if (price > 0)
        {
            // Reductions never take a positive cost below 1: a price of 3 with three reducing
            // badges gives 1.
            return Mathf.Clamp(price - BadgeHowManyEquipped(25, player) - BadgeHowManyEquipped(72, player), 1, 99);
        }
        //negative cost, returns as such
        return Mathf.Clamp(price + BadgeHowManyEquipped(25, player) + BadgeHowManyEquipped(72, player), -99, -1);
    }

	public static IEnumerator ArcMovement(GameObject obj, Vector3 startpos, Vector3 targetpos, Vector3 spin, float height, float frametime, bool destroyonend)
	{
		float actualframe = 0;
		// The curve parameter can pass 1 by up to one step before the loop ends. Afterwards the
		// exact target is set, unless the object is destroyed.
		do
		{
			if (obj == null)//have you been destroyed?
			{
				yield break;
			}
			obj.transform.Rotate(spin * TieFramerate(1));//spin
			obj.transform.position = BeizierCurve3(startpos, targetpos, height, actualframe / frametime);//go
			actualframe += TieFramerate(1);
			yield return null;
		} while (actualframe < frametime + 1);
		if (obj != null)
		{
			if (destroyonend)
			{
				Destroy(obj);
			}
			else
			{
				obj.transform.position = targetpos;
			}
		}
		yield return null;
	}

    public static string GetBadgeName(int id)
    {

        // Goes through placeholder tokens so that an "i" or "m" inside the inserted badge name is
        // not replaced again.
        string text = menutext[268].Replace("i", "replace1").Replace("m", "replace2");
        return text.Replace("replace1", badgedata[id, 0]).Replace("replace2", menutext[159]);

    }

	public static IEnumerator ArcMovement(GameObject obj, Vector3 targetpos, float height, float frametime)
	{
		// Runs the arc as a separate coroutine and returns after one frame, so yielding on this
		// does not wait for the arc to finish.
		instance.StartCoroutine(
			ArcMovement(
				obj,
				obj.transform.position,
				targetpos,
				Vector3.zero,
				height,
				frametime,
				false
			)
		);
		yield return null;
	}
	
	/// <summary>
	/// Rebuilds the list in badgeorder order. Badges whose id is not in badgeorder are dropped, and
	/// duplicates are all kept.
	/// </summary>
	public static void RefreshBadgeOrder()
	{
		List<int[]> newlist = new List<int[]>();
		 
		for (int i = 0; i < badgeorder.Length; i++){
			for (int j = 0; j < instance.badges.ToArray().Length; j++){
				if (instance.badges.ToArray()[j][0] == badgeorder[i]){
					newlist.Add(instance.badges.ToArray()[j]);
				}
			}
		}
		instance.badges = newlist;
	}

    //from a array of given ids and a ordered array of numbers, orders that array following that order.
    public static int[] OrganizeArrayInt(int[] inputarray, int[] order)
    {

        List<int> organized = new List<int>();

        for(int i = 0; i < order.Length; i++)
        {

            for (int j = 0; j < inputarray.Length; j++)
            {

                // Only the first match per order entry is taken, so duplicates collapse and values
                // missing from order are dropped.
                if (inputarray[j] == order[i])
                {
                    organized.Add(inputarray[j]);
                    break;
                }

            }


        }

        return organized.ToArray();

    }



	static int[] GetBadgeIDs()
	{
		if (instance.badges.ToArray().Length == 0)
		{
			// With no badges, an open pause menu gets an empty array and anything else gets { -1
			// }.
			return pausemenu != null ? new int[0] : new int[] { -1 };
		}
		List<int> indexes = new List<int>();
		int[][] badges = instance.badges.ToArray();
		for (int i = 0; i < badges.Length; i++)
		{
			indexes.Add(badges[i][0]);
		}
		return indexes.ToArray();
	}
	public static int[] GetEquippedBadgeIDs()
	{
		if (instance.badges.ToArray().Length == 0)
		{
			return pausemenu != null ? new int[0] : new int[] { -1 };
		}
		List<int> equipped = new List<int>();
		int[][] badges = instance.badges.ToArray();
		for (int i = 0; i < badges.Length; i++)
		{
			// Returns positions in the badge list, not badge ids.
			if (badges[i][1] > -2)
			{
				equipped.Add(i);
			}
		}
		return equipped.ToArray();
	}
	static int[] GetLibraryOrder(int id)
	{
		int[] indexes = new int[librarylimit[id]];
		for (int i = 0; i < indexes.Length; i++)
		{
			indexes[i] = libraryorder[id,i];
		}
		return indexes;
	}

	static int[] GetOverralQuests()
	{
		List<int> indexes = new List<int>();
		int[] quests = instance.boardquests[1].ToArray();
		for (int i = 0; i < quests.Length; i++)
		{
			if (quests[i] != 0)
			{
				indexes.Add(quests[i]);
			}
		}
		quests = instance.boardquests[2].ToArray();
		for (int i = 0; i < quests.Length; i++)
		{
			if (quests[i] != 0)
			{
				// Quests from list 2 are negated so they can be told apart from list 1. Zero
				// entries in both lists are skipped.
				indexes.Add(-quests[i]);
			}
		}
		return indexes.ToArray();
	}
	public static Vector3[] GetPartyPos(bool inorder = false)
	{
		List<Vector3> poss = new List<Vector3>();
		if (inorder)
		{
			for (int i = 0; i < 3; i++)
			{
				// Looks up entities -4 to -6 and skips missing ones, so the array can be shorter
				// than three.
				EntityControl npc = MainManager.GetEntity(-(4 + i));
				if (npc != null)
				{
					poss.Add(npc.transform.position);
				}
			}
		}
		else
		{
			for (int i = 0; i < instance.playerdata.Length; i++)
			{
				poss.Add(instance.playerdata[i].entity.transform.position);
			}
		}
		return poss.ToArray();
	}
	public static void DestroyPlayers(bool remake, bool inorder)
	{
		// Positions are read before the entities are destroyed, so new players are placed where
		// the old ones stood.
		Vector3[] oldpos = GetPartyPos(inorder);
		for (int i = 0; i < instance.playerdata.Length; i++)
		{
			Destroy(instance.playerdata[i].entity.gameObject);
		}
		if (remake)
		{
			MainManager.SetPlayers((oldpos));
		}
	}

	public static Vector3 MultiplyVector(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

    public static void PlaySoundAt(string sound, float volume, Vector3 position) {

        AudioSource.PlayClipAtPoint (Resources.Load<AudioClip> ("Audio/Sounds/" + sound), position, GetSoundDistance (position) * volume * soundvolume);
        
    }

    /// <summary>
    /// returns a array with elements that follow a pattern defined by the ammount parameter, default= 0
    /// 
    /// <param name="startat">where the array starts</param>
    /// <param name="ammount">the size of the array</param>
    /// </summary>
    public static int[] GradualFill(int startat, int ammount)
    {

        int[] array = new int[ammount];

        for(int i = 0; i < ammount; i += 1)
        {

            array[i] = startat + i;

        }

        return array;

    }

    /// <summary>
    /// same as above, but default starting point
    /// </summary>
    public static int[] GradualFill(int ammount)
    {
        return GradualFill(0, ammount);
    }


    public static int[] GetSettings()
    {
        List<int> indexes = new List<int>();
        indexes.AddRange(new int[]
        {
            0,
            1,
            2,
            21,
            19,
            20,
            3,
            4,
            6,
            7,
            8,
            9,
            11,
            10,
            16,
            12,
            13,
            17,
            18,
            14,
            15
        });
        // Settings 12, 17 and 18 are only listed for certain vsync and joystick modes.
        if (pausemenu.vsyc == 1)
        {
            indexes.Remove(12);
        }
        if (pausemenu.joystick < 3 || pausemenu.joystick > 4)
        {
            indexes.Remove(17);
        }
        if (pausemenu.joystick != 5)
        {
            indexes.Remove(18);
        }
        return indexes.ToArray();
    }


    // return ids of controllers for repectice slot
    public static string[] Controllers() {
        string[] controllers = Input.GetJoystickNames ();
        List<string> controllist = new List<string> ();
        for (int i = 0; i < controllers.Length; i++) {
            // Skips names shorter than two characters, such as the empty names given for
            // disconnected slots.
            if (controllers [i].Length > 1) {
                controllist.Add (controllers [i]);
            }
        }
        return controllist.ToArray ();
        
    }

    public static int[] SamiraMissing(){
        //gets all missing pages
        int[][] pages = instance.samiramusics.ToArray();
        List<int>missingpage = new List<int> ();
        for(int i = 0; i < pages.Length; i ++){
            // A page count below 1 marks the page missing, and its index is returned.
            if (pages [i] [1] < 1) {
                missingpage.Add (i);
            }
        }

        return missingpage.ToArray ();
    }

}
