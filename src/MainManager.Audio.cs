using System.Collections;
using UnityEngine;

public partial class MainManager : MonoBehaviour
{
    #region Sounds
    /// <summary>
    /// Plays Audio/Sounds/{sound}. Channel -1 takes the first free general channel; a channel
    /// number plays on that source, cutting what it played. The channel used is kept in
    /// lastsoundid so a looping sound can be stopped later by id.
    /// </summary>
    public static AudioSource PlaySound(string sound, int channel = -1, float pitch = 1, float volume = 1, bool loop = false)
    {
        return PlaySound(Resources.Load<AudioClip>("Audio/Sounds/" + sound), channel, pitch, volume, loop);
    }

    public static AudioSource PlaySound(string sound, float volume)
    {
        return PlaySound(sound, -1, 1, volume);
    }

    public static AudioSource PlaySound(AudioClip clip, int channel = -1, float pitch = 1, float volume = 1, bool loop = false)
    {
        if (channel < 0)
        {
            channel = FreeSoundChannel();
        }
        AudioSource source = sounds[channel];
        source.Stop();
        source.clip = clip;
        source.pitch = pitch;
        source.loop = loop;
        // The volume follows the sound setting, or the live slider while the pause menu is open,
        // the same way PlayBleep does for dialogue.
        source.volume = volume * ((pausemenu == null) ? soundvolume : pausemenu.svolume);
        source.Play();
        lastsoundid = channel;
        return source;
    }

    /// <summary>
    /// Channels 1 and 4 to 10 are addressed by number (exp pool, loops, menu sounds), so -1 never
    /// takes them. When every general channel is busy, the one that has played longest is reused.
    /// </summary>
    static int FreeSoundChannel()
    {
        int oldest = -1;
        for (int i = 0; i < sounds.Length; i++)
        {
            if (i == 1 || (i >= 4 && i <= 10))
            {
                continue;
            }
            if (!sounds[i].isPlaying)
            {
                return i;
            }
            if (oldest == -1 || sounds[i].time > sounds[oldest].time)
            {
                oldest = i;
            }
        }
        return oldest;
    }

    /// <summary>
    /// Stops the sound on a channel, or fades it out at fadespeed volume per frame.
    /// </summary>
    public static void StopSound(int id, float fadespeed = 0)
    {
        sounds[id].loop = false;
        if (fadespeed > 0)
        {
            instance.StartCoroutine(FadeSound(sounds[id], fadespeed));
        }
        else
        {
            sounds[id].Stop();
        }
    }

    /// <summary>
    /// Stops (or fades) every channel that plays the clip with this name.
    /// </summary>
    public static void StopSound(string name, float fadespeed = 0)
    {
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i].isPlaying && sounds[i].clip != null && sounds[i].clip.name == name)
            {
                StopSound(i, fadespeed);
            }
        }
    }

    /// <summary>
    /// The bleep command that gives a text the voice of this entity, for example "|bleep,3,1.2|".
    /// </summary>
    public static string GetBleep(EntityControl entity)
    {
        return "|bleep," + entity.dialoguebleepid + "," + entity.bleeppitch + "|";
    }
    #endregion

    #region Music
    /// <summary>
    /// Started by ChangeMusic, which has already stored the id in musicids. The playing track on
    /// music[id] fades down at fadespeed per frame, then the new clip starts and fades up to the
    /// music volume. A null clip only fades out. The same clip still playing is only brought back
    /// to full volume. seamless swaps the clip at once and keeps the playback time, for variants
    /// of one track. musicresume, when set, is the time the new track resumes from.
    /// </summary>
    static IEnumerator SwitchMusic(AudioClip musicclip, float fadespeed, int id, bool seamless)
    {
        // The first step runs inside StartCoroutine, before ChangeMusic stores the returned
        // Coroutine in musiccoroutine; a null set there would be overwritten, so wait a frame.
        yield return null;
        AudioSource source = music[id];
        bool same = musicclip != null && source.clip != null && source.isPlaying && source.clip.name == musicclip.name;

        if (seamless && musicclip != null)
        {
            float time = source.time;
            source.clip = musicclip;
            source.loop = true;
            source.Play();
            source.time = Mathf.Min(time, musicclip.length);
            source.volume = musicvolume;
            musiccoroutine = null;
            yield break;
        }

        if (!same)
        {
            while (source.isPlaying && source.volume > 0)
            {
                source.volume -= TieFramerate(fadespeed);
                yield return null;
            }
            source.Stop();
            source.volume = 0;
            if (musicclip == null)
            {
                source.clip = null;
                musiccoroutine = null;
                yield break;
            }
            source.clip = musicclip;
            source.loop = true;
            source.Play();
            if (musicresume > -1)
            {
                source.time = Mathf.Min(musicresume, musicclip.length);
                musicresume = -1;
            }
        }

        while (source.volume < musicvolume)
        {
            source.volume = Mathf.Min(source.volume + TieFramerate(fadespeed), musicvolume);
            yield return null;
        }
        musiccoroutine = null;
    }
    #endregion
}
