using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One in every scene: fades out and loads levels, and keeps the progress (the level reached and
/// the cubs' size and hunger) in ShelterPlayerPrefs, giving it back to the cubs of the next level.
/// </summary>
public class SaveManager : MonoBehaviour
{
	#region Constants and Statics
	private const float FADE_TIME = 2.0f;

	private const string CURRENT_LEVEL = "currentlevel";
	private const string FIRST_LEVEL = "01_Forest";
	private const string CUB_COUNT = "cubs";			// -1: no cubs saved, the level keeps its own
	private const string CUB_SIZE = "cub_size_";
	private const string CUB_HUNGER = "cub_hunger_";

	private static SaveManager _saveManager;
	public static SaveManager Get
	{
		get
		{
			return _saveManager;
		}
	}
	#endregion

	#region Serialized Members
	public Texture _white;		// Menus draw sliders and toggles with it
	#endregion

	#region Members
	private Color _loadingColor = Color.white;
	private string _nextLevel;
	private float _fadeTimer;
	private float _lastTime;
	private bool _loading;
	private bool _cubsApplied;
	#endregion

	private void Awake()
	{
		_saveManager = this;
	}

	public void SetLoadingColor(Color c)
	{
		_loadingColor = c;
	}

	#region Loading
	public void FadeToLevel(string level)
	{
		FadeToLevel(level, false);
	}

	/// <summary>
	/// Saves the progress unless dontSave is set (menus, new game, continue). A second call during
	/// the fade is ignored.
	/// </summary>
	public void FadeToLevel(string level, bool dontSave)
	{
		if(_nextLevel != null)
			return;

		if(!dontSave)
		{
			SaveProgress(level);
		}

		_nextLevel = level;
		_fadeTimer = 0.0f;
		_lastTime = Time.realtimeSinceStartup;

		TutorialManager.Get.FadeToWhite(FADE_TIME);

		if(AudioManager.Get != null)
		{
			AudioManager.Get.FadeOut(FADE_TIME);
		}
	}

	public void LoadImmediate(string level)
	{
		Time.timeScale = 1.0f;
		Application.LoadLevel(level);
	}

	private void Update()
	{
		if(_nextLevel == null || _loading)
			return;

		// Real time, since the pause menu's exit leaves Time.timeScale at 0.
		float deltaTime = Time.realtimeSinceStartup - _lastTime;
		_lastTime = Time.realtimeSinceStartup;

		// Holds still with the TutorialManager's fade, so the load waits for the screen.
		if(MenuBase.Paused && !TutorialManager.PAUSE_ECXEPTION)
			return;

		_fadeTimer += deltaTime;

		if(_fadeTimer >= FADE_TIME)
		{
			_loading = true;
			Time.timeScale = 1.0f;
			Application.LoadLevel(_nextLevel);
		}
	}

	/// <summary>
	/// The level loads at the end of the frame, so the screen is covered from then on.
	/// </summary>
	private void OnGUI()
	{
		if(!_loading)
			return;

		GUI.color = _loadingColor;
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _white);
		GUI.color = Color.white;
	}
	#endregion

	#region Progress
	/// <summary>
	/// A new game starts at the first level with the cubs it places itself.
	/// </summary>
	public void ResetSave()
	{
		ShelterPlayerPrefs.Get.SetString(CURRENT_LEVEL, FIRST_LEVEL);
		ShelterPlayerPrefs.Get.SetInt(CUB_COUNT, -1);
		ShelterPlayerPrefs.Get.Save();
	}

	/// <summary>
	/// The cubs still registered with the mother are saved in registration order.
	/// </summary>
	private void SaveProgress(string level)
	{
		ShelterPlayerPrefs.Get.SetString(CURRENT_LEVEL, level);

		if(PlayerPhysics.Get != null)
		{
			List<PlayerChild> cubs = PlayerPhysics.Get.Children;

			ShelterPlayerPrefs.Get.SetInt(CUB_COUNT, cubs.Count);

			for(int i = 0; i < cubs.Count; i++)
			{
				ShelterPlayerPrefs.Get.SetFloat(CUB_SIZE + i, cubs[i].Size);
				ShelterPlayerPrefs.Get.SetFloat(CUB_HUNGER + i, cubs[i].TimeSinceFed);
			}
		}

		ShelterPlayerPrefs.Get.Save();
	}

	/// <summary>
	/// Runs once, in the first LateUpdate: by then every cub has had its Start and registered with
	/// the mother. Cubs past the saved count were lost in earlier levels.
	/// </summary>
	private void LateUpdate()
	{
		if(_cubsApplied)
			return;

		_cubsApplied = true;

		int count = ShelterPlayerPrefs.Get.GetInt(CUB_COUNT, -1);

		if(PlayerPhysics.Get == null || count < 0)
			return;

		// A copy, since DeregisterChild removes the cub from the mother's list.
		List<PlayerChild> cubs = new List<PlayerChild>(PlayerPhysics.Get.Children);

		for(int i = 0; i < cubs.Count; i++)
		{
			if(i < count)
			{
				cubs[i].SetChildValues(ShelterPlayerPrefs.Get.GetFloat(CUB_SIZE + i, cubs[i].Size), ShelterPlayerPrefs.Get.GetFloat(CUB_HUNGER + i, cubs[i].TimeSinceFed));
			}
			else
			{
				cubs[i].DeregisterChild();
			}
		}
	}
	#endregion
}
