using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GAudio : MonoBehaviour
{
	/// <summary>
	/// Clip table & list.
	/// </summary>
	private Hashtable clipPoolTable;
	private ArrayList clipPoolKeyList;


	/// <summary>
	/// BGM source.
	/// </summary>
	private AudioSource bgmSource;
	private string bgmPlaying;


	/// <summary>
	/// SFX source pool list.
	/// </summary>
	private ArrayList sfxPoolList;
	private ArrayList sfxPlayingList;
	private Hashtable sfxLoopTable;
	private ArrayList sfxLoopList;
	private Hashtable sfxCoolDownTable;


	/// <summary>
	/// Fade time.
	/// </summary>
	float fadeOutTime = 0;
	float fadeOutTimeCount = 0;


	/// <summary>
	/// Event listener.
	/// </summary>
	private GameObject bgmListener = null;
	private string bgmCallback = null;
	private int bgmPlayCount = 0;


	/// <summary>
	/// Volume.
	/// </summary>
	private float bgmVolume;
	private float sfxVolume;


	/// <summary>
	/// The manager.
	/// </summary>
	private static GAudio manager;


	#region API
	/// <summary>
	/// Preload the specified key.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static void PreloadClip(string key)
	{
		_audio().getClip(key);
	}
	/// <summary>
	/// Determines whether this instance is BGM playing the specified key.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is BGM playing the specified key; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static Boolean IsBGMPlaying(string key = null)
	{
		// With no key this reports whether any BGM is playing.
		if (key == null) return _audio().bgmSource.isPlaying;
		if (key == _audio().bgmPlaying) return _audio().bgmSource.isPlaying;
		return false;
	}
	/// <summary>
	/// Plays the BGM.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static void PlayBGM(String key)
	{
		_audio().bgmSource.Stop();
		_audio().bgmSource.clip = _audio().getClip(key);
        _audio().bgmSource.volume = _audio().bgmVolume;
		_audio().bgmSource.loop = true;
		_audio().bgmSource.Play();
		_audio().fadeOutTime = 0;
		_audio().bgmPlaying = key;
	}
	/// <summary>
	/// Plays the BGM.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='times'>
	/// Times.
	/// </param>
	public static void PlayBGM(String key, int times, GameObject listener, string callback)
	{
		_audio().bgmPlayCount = times;
		_audio().bgmListener = listener;
		_audio().bgmCallback = callback;
		_audio().bgmSource.Stop();
		_audio().bgmSource.clip = _audio().getClip(key);
        _audio().bgmSource.volume = _audio().bgmVolume;
		_audio().bgmSource.loop = false;
		_audio().bgmSource.Play();
		_audio().fadeOutTime = 0;
		_audio().bgmPlaying = key;
	}
	/// <summary>
	/// Stops the BGM.
	/// </summary>
	public static void StopBGM(float fadeTime = 0)
	{
		if (fadeTime <= 0) {
			_audio().bgmSource.Stop();
			_audio().bgmSource.clip = null;
			_audio().fadeOutTime = 0;
			_audio().bgmPlaying = null;
			_audio().bgmPlayCount = 0;
			_audio().bgmListener = null;
		} else {
			_audio().musicFadeOut(fadeTime);
		}
	}
	/// <summary>
	/// Plays the SF.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	public static void PlaySFX(string key, bool loop = false)
	{
		// Only one loop per key can run; a second Add with the same key would throw.
		if (loop && _audio().sfxLoopTable.Contains(key)) return;
		AudioSource source = _audio().getSFXSource();
		source.clip = _audio().getClip(key);
		source.volume = _audio().sfxVolume;
		source.loop = loop;
		if (loop == true) {
			_audio().sfxLoopTable.Add(key, source);
			_audio().sfxLoopList.Add(key);
		}
		source.Play();
	}
	/// <summary>
	/// Plays the SF.
	/// </summary>
	/// <param name='clip'>
	/// Clip.
	/// </param>
	public static void PlaySFX(AudioClip clip)
	{
		AudioSource source = _audio().getSFXSource();
		source.clip = clip;
		source.volume = _audio().sfxVolume;
		source.Play();
	}
	/// <summary>
	/// Plays the SF.
	/// </summary>
	/// <param name='key'>
	/// Key.
	/// </param>
	/// <param name='cd'>
    /// Cool down.
	/// </param>
	public static void PlaySFX(string key, float cd)
	{
		// Real time since startup ignores Time.timeScale, so the cooldown keeps running while the
		// game is paused. The first call for a key always plays.
		float now = Time.realtimeSinceStartup;
		if (_audio().sfxCoolDownTable.Contains (key)) {
			float lastTime = (float)_audio().sfxCoolDownTable[key];
			if (now - lastTime >= cd) {
				_audio().sfxCoolDownTable[key] = now;
				PlaySFX(key);
			}
		} else {
			_audio().sfxCoolDownTable.Add(key, now);
			PlaySFX(key);
		}
	}
	/// <summary>
	/// Stops the loop S.
	/// </summary>
	public static void StopLoopSFX(string key)
	{
		AudioSource source = (AudioSource)_audio().sfxLoopTable[key];
		if (source != null) {
			source.Stop();
			source.clip = null;
			source.loop = false;
			// The source leaves the playing list before going back to the pool, so Update cannot
			// also return it and the pool never holds it twice.
			_audio().sfxPlayingList.Remove(source);
			_audio().sfxLoopTable.Remove(key);
			_audio().sfxLoopList.Remove(key);
			_audio().sfxPoolList.Add(source);
		}
	}
	/// <summary>
	/// Stops the loop S.
	/// </summary>
	public static void StopAllLoopSFX()
	{
		while (_audio().sfxLoopList.Count > 0) {
			// Each call removes the key at index 0, so the list shrinks until empty.
			StopLoopSFX((string)_audio().sfxLoopList[0]);
		}
	}
	/// <summary>
	/// Sets the BGM volume.
	/// </summary>
	public static void SetBGMVolume(float volume)
	{
		_audio().bgmVolume = volume;
		_audio().bgmSource.volume = volume;
	}
	/// <summary>
	/// Gets the BGM volume.
	/// </summary>
	public static float GetBGMVolume()
	{
		return _audio().bgmVolume;
	}
	/// <summary>
	/// Sets the SF volume.
	/// </summary>
	public static void SetSFXVolume(float volume)
	{
		// Only sources now playing are updated; pooled ones get the volume when next played.
		_audio().sfxVolume = volume;
		for (int i = 0; i < _audio().sfxPlayingList.Count; i++) {
			AudioSource source = (AudioSource)_audio().sfxPlayingList[i];
			source.volume = volume;
		}
	}
	/// <summary>
	/// Gets the SF volume.
	/// </summary>
	public static float GetSFXVolume()
	{
		return _audio().sfxVolume;
	}
	#endregion


	#region Private Method
	/// <summary>
	/// Init GAudio.
	/// </summary>
	private static GAudio _audio()
	{
		// Created on first use and kept across scene loads; every static call goes through here.
		if (manager == null) {
			GameObject obj = new GameObject("_GAudioManager");
			DontDestroyOnLoad(obj);
			manager = obj.AddComponent<GAudio>();
			manager.init();
		}
		return manager;
	}
	private void init()
	{
		clipPoolTable = new Hashtable();
		clipPoolKeyList = new ArrayList();
		bgmSource = createSource();
		bgmSource.loop = true;
		bgmPlaying = null;
        bgmVolume = 1f;
        bgmSource.volume = bgmVolume;
		sfxVolume = 1;
		sfxPoolList = new ArrayList();
		sfxPlayingList = new ArrayList();
		for (int i = 0; i < 10; i++) {
			AudioSource source = createSource();
			source.loop = false;
			source.volume = sfxVolume;
			sfxPoolList.Add(source);
		}
		sfxLoopTable = new Hashtable();
		sfxLoopList = new ArrayList();
		fadeOutTime = 0;
		sfxCoolDownTable = new Hashtable();
	}
	private void Update()
	{
		for (int i = 0; i < sfxPlayingList.Count; i++) {
			AudioSource source = (AudioSource)sfxPlayingList[i];
			if (source.isPlaying == false) {
				source.clip = null;
				source.loop = false;
				sfxPlayingList.Remove(source);
				sfxPoolList.Add(source);
				// Remove shifts later entries down by one, so the index steps back to visit the
				// entry that moved into this slot.
				i--;
			}
		}
		if (fadeOutTime > 0) {
			fadeOutTimeCount -= Time.deltaTime;
			if (fadeOutTimeCount <= 0) fadeOutTimeCount = 0;
            // Volume falls linearly from bgmVolume to zero; with fadeTime 2 and 0.5 seconds passed
            // it is 0.75 times bgmVolume. The clamp above lets the zero check below trigger.
            bgmSource.volume = bgmVolume * fadeOutTimeCount / fadeOutTime;
			if (fadeOutTimeCount == 0) {
				bgmSource.Stop();
				bgmSource.clip = null;
				fadeOutTime = 0;
				fadeOutTimeCount = 0;
				bgmPlaying = null;
				bgmPlayCount = 0;
				bgmListener = null;
			}
		}
		// A counted BGM plays without looping. Each time it stops, the count drops by one and it
		// replays, so times 3 plays the clip three times before the callback receives the key. A
		// fade or an immediate stop zeroes the count, so no callback fires then.
		if (bgmSource.isPlaying == false && bgmPlayCount > 0) {
			bgmPlayCount--;
			if (bgmPlayCount <= 0) {
				// The listener and callback are copied and cleared before SendMessage. A callback
				// that starts another counted PlayBGM therefore keeps its new listener instead of
				// having it wiped.
				GameObject listener = bgmListener;
				string callback = bgmCallback;
				bgmListener = null;
				bgmCallback = null;
				if (listener != null) {
					listener.SendMessage(callback, bgmPlaying, SendMessageOptions.DontRequireReceiver);
				}
			} else {
				bgmSource.Play();
			}
		}
	}
	private void musicFadeOut(float time)
	{
		fadeOutTime = time;
		fadeOutTimeCount = fadeOutTime;
	}
	/// <summary>
	/// The clip cache is kept in most-recently-used order. A hit moves the key to the end, and an
	/// 11th distinct key evicts the key at the front.
	/// </summary>
	private AudioClip getClip(string key)
	{
		if (clipPoolTable.Contains(key)) {
			clipPoolKeyList.Remove(key);
			clipPoolKeyList.Add(key);
			return (AudioClip)clipPoolTable[key];
		} else {
			AudioClip clip = Resources.Load(key) as AudioClip;
			clipPoolTable.Add(key, clip);
			clipPoolKeyList.Add(key);
			if (clipPoolKeyList.Count > 10) {
				string removeKey = (string)clipPoolKeyList[0];
				clipPoolKeyList.RemoveAt(0);
				clipPoolTable.Remove(removeKey);
			}
			return clip;
		}
	}
	/// <summary>
	/// Takes the oldest free source, or creates a new one when all are busy. New sources join the
	/// pool once done, and nothing here destroys them, so the pool only grows.
	/// </summary>
	private AudioSource getSFXSource()
	{
		AudioSource source = null;
		if (sfxPoolList.Count > 0) {
			source = (AudioSource)sfxPoolList[0];
			sfxPoolList.RemoveAt(0);
		} else {
			source = createSource();
			source.loop = false;
		}
		sfxPlayingList.Add(source);
		return source;
	}
	private AudioSource createSource()
	{
		GameObject obj = new GameObject("AudioSource");
		obj.transform.parent = this.transform;
		return obj.AddComponent<AudioSource>();
	}
	#endregion
}
