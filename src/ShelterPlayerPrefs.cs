using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// The game's preferences and progress: ints, floats and strings in separate tables, kept in one
/// JSON file in the persistent data folder. Loaded on first use; a missing or unreadable file gives
/// empty prefs. Changes reach the file only through Save.
/// </summary>
public class ShelterPlayerPrefs
{
	#region Constants and Statics
	private const string FILE_NAME = "shelter_prefs.json";
	private const string INTS = "ints";
	private const string FLOATS = "floats";
	private const string STRINGS = "strings";

	private static ShelterPlayerPrefs _prefs;

	/// <summary>
	/// One instance per data folder: a different persistentDataPath loads the prefs again from
	/// there.
	/// </summary>
	public static ShelterPlayerPrefs Get
	{
		get
		{
			if(_prefs == null || _prefs._folder != Application.persistentDataPath)
			{
				_prefs = new ShelterPlayerPrefs(Application.persistentDataPath);
			}

			return _prefs;
		}
	}
	#endregion

	#region Members
	private string _folder;

	// JSON numbers come back as doubles, so ints and floats are converted when read.
	private Hashtable _ints;
	private Hashtable _floats;
	private Hashtable _strings;
	#endregion

	private ShelterPlayerPrefs(string folder)
	{
		_folder = folder;

		Hashtable data = null;

		try
		{
			if(File.Exists(FilePath))
			{
				// Decode reports a malformed text itself and returns null.
				data = JSON.Load(FilePath);
			}
		}
		catch(System.Exception e)
		{
			Debug.LogError("Could not read " + FilePath + ": " + e.Message);
		}

		_ints = ReadTable(data, INTS, typeof(double));
		_floats = ReadTable(data, FLOATS, typeof(double));
		_strings = ReadTable(data, STRINGS, typeof(string));
	}

	private string FilePath
	{
		get
		{
			return Path.Combine(_folder ?? string.Empty, FILE_NAME);
		}
	}

	/// <summary>
	/// Values of the wrong kind are dropped, so a damaged file cannot break a later Get.
	/// </summary>
	private static Hashtable ReadTable(Hashtable data, string name, System.Type type)
	{
		Hashtable table = new Hashtable();
		Hashtable stored = data != null ? data[name] as Hashtable : null;

		if(stored != null)
		{
			foreach(DictionaryEntry entry in stored)
			{
				if(entry.Value != null && entry.Value.GetType() == type)
				{
					table[entry.Key] = entry.Value;
				}
			}
		}

		return table;
	}

	#region Ints
	public int GetInt(string key)
	{
		return GetInt(key, 0);
	}

	public int GetInt(string key, int defaultValue)
	{
		return _ints.ContainsKey(key) ? System.Convert.ToInt32(_ints[key]) : defaultValue;
	}

	public void SetInt(string key, int value)
	{
		_ints[key] = value;
	}

	/// <summary>
	/// Looks at the ints only.
	/// </summary>
	public bool HasKeyInt(string key)
	{
		return _ints.ContainsKey(key);
	}
	#endregion

	#region Floats
	public float GetFloat(string key, float defaultValue)
	{
		return _floats.ContainsKey(key) ? System.Convert.ToSingle(_floats[key]) : defaultValue;
	}

	public void SetFloat(string key, float value)
	{
		_floats[key] = value;
	}
	#endregion

	#region Strings
	public string GetString(string key, string defaultValue)
	{
		return _strings.ContainsKey(key) ? (string)_strings[key] : defaultValue;
	}

	public void SetString(string key, string value)
	{
		_strings[key] = value;
	}
	#endregion

	/// <summary>
	/// Writes the three tables to the file, creating the data folder if needed. A failed write is
	/// reported, not thrown.
	/// </summary>
	public void Save()
	{
		Hashtable data = new Hashtable();
		data[INTS] = _ints;
		data[FLOATS] = _floats;
		data[STRINGS] = _strings;

		try
		{
			if(!string.IsNullOrEmpty(_folder))
			{
				Directory.CreateDirectory(_folder);
			}

			JSON.Save(FilePath, data);
		}
		catch(System.Exception e)
		{
			Debug.LogError("Could not write " + FilePath + ": " + e.Message);
		}
	}
}
