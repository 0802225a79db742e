/*
 * Plays the game's sound effects through one shared instance that owns an AudioSource per Sounds
 * value, all on a GameObject that survives scene loads. Initialize, or the first PlaySound, loads
 * every clip from Resources. PlaySound then plays the chosen source only while the play-sounds
 * setting is on.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager 
{
	private static SoundManager shared;

	private Dictionary<Sounds, AudioSource> sounds;
	private GameObject sfxObject;
	private bool playSounds;

	void LoadSound(Sounds sound, string file) 
	{
		AudioSource s = (AudioSource)sfxObject.AddComponent(typeof(AudioSource));
		// The source is marked to survive scene loads along with its GameObject.
		Object.DontDestroyOnLoad(s);
		s.clip = (AudioClip)Resources.Load(file, typeof(AudioClip));
		sounds.Add(sound, s);
	}

	void LoadSounds() 
	{
		playSounds = Rummy500.SettingsAccessLayer.GetPlaySounds();
		sounds = new Dictionary<Sounds, AudioSource>();
		sfxObject = new GameObject();
		Object.DontDestroyOnLoad(sfxObject);
		
		LoadSound(Sounds.ButtonTap, "ButtonTap");
		LoadSound(Sounds.CardFlip, "CardFlip");
		LoadSound(Sounds.CardSlide, "CardSlide");
		LoadSound(Sounds.DealingCards, "DealingCards");
		LoadSound(Sounds.Lost, "Lost");
		LoadSound(Sounds.PieceMove, "PieceMove");
		LoadSound(Sounds.SndGin, "SndGin");
		LoadSound(Sounds.SndKnock, "SndKnock");
		LoadSound(Sounds.SndPlayerPass, "SndPlayerPass");
		LoadSound(Sounds.Won, "Won");
	}

	void _PlaySound(Sounds sound) 
	{
		if (playSounds) 
		{
			// A Sounds value that LoadSounds did not add throws KeyNotFoundException here.
			sounds[sound].Play();
		}
	}
	
	public static void Initialize() 
	{	
		if(shared == null)
		{
			shared = new SoundManager();
			shared.LoadSounds();
		}
	}

	/// <summary>
	/// Requires Initialize or PlaySound to have run first, because shared is dereferenced without a
	/// check.
	/// </summary>
	public static void UpdatePlaySounds() 
	{
		shared.playSounds = Rummy500.SettingsAccessLayer.GetPlaySounds();
	}
	
	public static void PlaySound(Sounds sound) 
	{	
		if(shared == null) 
		{
			shared = new SoundManager();
			shared.LoadSounds();
		}
		
		shared._PlaySound(sound);
	}
}
