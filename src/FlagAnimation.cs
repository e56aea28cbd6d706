using UnityEngine;

public class FlagAnimation : MonoBehaviour {
	public int[] flags;
	public string[] anims;
	
	Animator anim;
	
	bool found = false;
	int id = -2;
	
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		found = false;
		// Later entries take priority; an entry of -1 is skipped.
		for(int i=flags.Length-1;i>=0;i--)
		{
			if(flags[i]>-1 && MainManager.instance.flags[flags[i]])
			{
				
				if(id!=i)
				{
					anim.Play(anims[i]);
				}
				id=i;
				found = true;
				
				break;
			}
		}
		
		// Play anims[0] only once after markers stop matching; -2 marks the default state.
		if(!found && id>-2)
		{
			//default fallback
			anim.Play(anims[0]);
			id=-2;
		}
	}
}
