/*
 * Plays a uniformly chosen clip from clips on the assigned source, by default whenever the object
 * is enabled; clips must hold at least one entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomAudioPlayer : MonoBehaviour
{
    public AudioSource source;
    public List<AudioClip> clips;
    public bool playOnEnable = true;

    public void PlayRandom()
    {
        source.clip = clips[Random.Range(0, clips.Count)];
        source.Play();
    }
    
    void OnEnable()
    {
        if (playOnEnable)
        {
            PlayRandom();
        }
    }

}
