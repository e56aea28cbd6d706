/*
 * Mutes the AudioSource in Start, then once, on the first LateUpdate after globalcooldown reaches
 * zero, sets its volume.
 */
using UnityEngine;

public class SoundControl : MonoBehaviour
{
    public float startvolume;
    public AudioSource source;
    public bool musicvolume;
    bool started;
    // Start is called before the first frame update
    void Start()
    {
        if (source == null)
        {
            source = GetComponent<AudioSource>();
        }
        source.volume = 0f;
    }

    private void LateUpdate()
    {
        if(!started && MainManager.instance.globalcooldown <= 0f)
        {
            // The volume is startvolume times the music or the sound setting: 0.5 times 0.8 gives
            // 0.4.
            source.volume = startvolume * (musicvolume ? MainManager.musicvolume : MainManager.soundvolume);
            started = true;
        }
    }
}
