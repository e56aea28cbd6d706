/*
 * Spawns a particle prefab when a watched SpriteRenderer shows the target sprite, firing once per
 * switch to that sprite and reusing a still-living instance.
 */
using UnityEngine;

/// <summary>
/// Control spawn of particles from sprites
/// </summary>
public class SpriteParticleCaller : MonoBehaviour
{
    public Vector3 position;
    public SpriteRenderer renderer;
    public Sprite targetsprite;
    public GameObject particleprefab;
    public float timer;
    /// <summary>
    /// Values below zero skip the map lookup; otherwise the renderer is taken from this map entity,
    /// but only while it is still unset.
    /// </summary>
    public int mapentityid = -1;
    public bool onlyone;
    public bool relativeposition;
    public bool parented;

    private GameObject oldparticle;
    private bool generatedonce;
    private ParticleSystem part;

    void LateUpdate () {
        if (renderer == null && mapentityid > -1 && MainManager.map != null && MainManager.map.entities.Length > mapentityid && MainManager.map.entities[mapentityid] != null && MainManager.map.entities[mapentityid].sprite != null) {
            renderer = MainManager.map.entities[mapentityid].sprite;
        }

		if (renderer != null) {
			if (renderer.sprite == targetsprite && !generatedonce) {
				if (oldparticle == null) {
					// Spawned far above the scene, then moved to position.
					oldparticle = Instantiate (particleprefab, Vector3.up * 999f, Quaternion.Euler (-90f, 0f, 0f));
					if (parented) {
						oldparticle.transform.parent = transform;
					}
					if (relativeposition) {
						oldparticle.transform.localPosition = position;
					} else {
						oldparticle.transform.position = position;
					}
					part = oldparticle.GetComponent<ParticleSystem> ();
					oldparticle.transform.localScale = Vector3.one;
					
					// Values below -1 keep the particle; e.g. 2 destroys it after two seconds.
					if (timer > -1) {
						Destroy (oldparticle, timer);
					}
				} else {
                    // While the old instance lives, nothing spawns; onlyone restarts it from time
                    // zero.
                    if (onlyone && part != null) {
                        part.time = 0;
                        part.Play();
                    }
                }

				// Holds until the sprite changes away, so one appearance triggers once.
				generatedonce = true;
			} else {
				if (renderer.sprite != targetsprite) {
					generatedonce = false;
				}
			}
		}
    }
}
