using UnityEngine;

/// <summary>
/// Links a battle entity to a partner (the two halves of a paired enemy): while both stand, the
/// entity keeps facing its partner. SetUp with one entity unlinks it.
/// </summary>
public class VenusBattle : MonoBehaviour
{
	public EntityControl entity;
	public EntityControl partner;

	public void SetUp(EntityControl entity)
	{
		this.entity = entity;
		partner = null;
	}

	public void SetUp(EntityControl partner, EntityControl entity)
	{
		this.entity = entity;
		this.partner = partner;
	}

	void LateUpdate()
	{
		if (entity != null && partner != null && partner != entity && !partner.iskill && !entity.forcemove && !entity.overrideflip)
		{
			entity.FaceTowards(partner.transform.position);
		}
	}
}
