/*
 * Describes one menu line: its text laid out as separate centred pieces, its colours, and an
 * optional slider or toggle stored in preferences. The constructors measure each piece with the
 * shared GUIStyle and place the row around basePos. MenuBase reads _positions for hit testing and
 * calls Activate, SetSliderPos and Render. Selection and highlight state are written by MenuBase
 * and only read here for colouring. A registered callback takes precedence over toggle behaviour.
 */
using UnityEngine;

public class MenuEntry
{
	public enum EntryType
	{
		NORMAL,
		SLIDER,
		TOGGLE
	}

	public delegate void MenuEntryActivate(MenuBase mb, MenuEntry me);

	private const float HIGHLIGHT = 0.65f;

	const float OFFSET = 210.0f;
	const float WIDTH = 200.0f;
	const float HEIGHT = 5.0f;
	const float SIZE = 12.0f;

	public bool _selectable;
	public bool _selected;

	public bool _lightable;
	public bool _highLighted;

	private EntryType _type;

	public Rect[] _positions;

	private string[] _words;
	private Color[] _colors;

	private GUIStyle _style;

	private int[] _values;

	internal string _playerPref = string.Empty;

	internal Texture _texture;

	private float _slider = 0.5f;
	private int _sliderParts = 1;
	private bool _toggle;
	private bool _sliderIsInt;

	private MenuEntryActivate _activate;

	public MenuEntry(string text, Color[] colors, Vector2 basePos, GUIStyle style, bool split, bool selectable)
	{
		_selectable = selectable;

		_style = style;
		
		_colors = colors;

		// Unsplit text is one piece centred on basePos on both axes.
		if(!split)
		{
			_words= new string[] { text };
			_positions = new Rect[_words.Length];
			_positions[0] = new Rect(basePos.x, basePos.y, 0.0f, 0.0f);
			
			Vector2 delta = _style.CalcSize(new GUIContent(_words[0]));
			
			_positions[0].width = delta.x;
			_positions[0].height = delta.y;
			
			_positions[0].x -= delta.x * 0.5f;
			_positions[0].y -= delta.y * 0.5f;
		}
		else
		{
			int spaces = 0;

			for(int i = 0; i < text.Length; i++)
			{
				if(text.Substring(i, 1) == " ")
				{
					spaces++;
				}
			}

			// Split mode makes each non-space character its own piece, so a title can cycle
			// colours per letter.
			_words = new string[text.Length - spaces];

			for(int i = 0; i < _words.Length; i++)
			{
				_words[i] = GetNextLetter(text.Replace(" ", string.Empty), i);
			}

			_positions = new Rect[_words.Length];
			
			float width = 0.0f;
			
			for(int i = 0; i < _words.Length; i++)
			{
				if(i == 0)
				{
					_positions[i] = new Rect(basePos.x, basePos.y, 0.0f, 0.0f);
				}
				else
				{
					// Letters are laid left to right with a 15 px gap.
					_positions[i] = new Rect(_positions[i-1].x + _positions[i-1].width + 15.0f, basePos.y, 0.0f, 0.0f);
				}
				
				Vector2 delta = _style.CalcSize(new GUIContent(_words[i]));
				
				_positions[i].width = delta.x;
				_positions[i].height = delta.y;
				
				width += delta.x;
			}
			
			for(int i = 0; i < _positions.Length; i++)
			{
				// Every letter shifts left by half the summed widths plus half of n gaps. For
				// example, letters 20 and 30 px wide give a shift of 25 + 15 = 40. They then sit
				// at basePos.x − 40 and basePos.x − 5.
				_positions[i].x -= width * 0.5f + _positions.Length * 15* 0.5f;
				_positions[i].y -= _positions[i].height * 0.5f;
			}
		}
	}

	public MenuEntry(string text, Color[] colors, Vector2 basePos, GUIStyle style)
	{
		_selectable = false;

		_style = style;
		
		_colors = colors;
		
		char separator = char.Parse(" ");
		
		// Splits on spaces into words placed 25 px apart. Each word adds its width, truncated to
		// an integer, plus 25 to the row width used for centring. Words are not centred
		// vertically.
		_words = text.Split(separator);
		
		_positions = new Rect[_words.Length];
		
		int width = 0;
		
		for(int i = 0; i < _positions.Length; i++)
		{
			if(i == 0)
			{
				_positions[i] = new Rect(basePos.x, basePos.y, 0.0f, 0.0f);
			}
			else
			{
				_positions[i] = new Rect(_positions[i-1].x + _positions[i-1].width + 25.0f, basePos.y, 0.0f, 0.0f);
			}
			
			Vector2 delta = _style.CalcSize(new GUIContent(_words[i]));
			
			_positions[i].width = delta.x;
			_positions[i].height = delta.y;
			
			width += (int)delta.x + 25;
		}
		
		for(int i = 0; i < _positions.Length; i++)
		{
			_positions[i].x -= width * 0.5f;
		}
	}

	public bool UseSlider
	{
		get
		{
			return _type == EntryType.SLIDER;
		}
	}

	public int[] Values
	{
		get
		{
			return _values;
		}
		set
		{
			_values = value;
		} 
	}

	public void SetSliderInt()
	{
		_sliderIsInt = true;
	}

	public void SetSlider(Texture t, string pref)
	{
		SetSlider(t, pref, 1);
	}

	public void SetSlider(Texture t, string pref, int parts)
	{
		_type = EntryType.SLIDER;
		_texture = t;
		_playerPref = pref;
		_sliderParts = parts;
	}

	public void SetSliderPos(float f)
	{
		if(_sliderParts <= 1)
		{
			_slider = Mathf.Clamp01(f);
		}
		else
		{
			// With more than one part, the value snaps to the nearest 1/parts. For example, with 4
			// parts and f = 0.6, Round(2.4) = 2 gives 0.5.
			_slider = Mathf.Clamp01(Mathf.Round(f * _sliderParts)/_sliderParts);
		}

		// The stored value is scaled by parts, so 0.5 with 4 parts saves 2. An empty pref name
		// leaves the slider unsaved.
		if(_playerPref != string.Empty)
		{
			if(!_sliderIsInt)
			{
				SettingsMenu.SetPref(_playerPref, _slider * _sliderParts);
			}
			else
			{
				SettingsMenu.SetIntPref(_playerPref, (int)(_slider * _sliderParts));
			}
		}
	}

	public void SetToggle(Texture t, string pref)
	{
		_type = EntryType.TOGGLE;
		_texture = t;
		_playerPref = pref;
		// The initial state is read from preferences, where a missing key counts as off.
		_toggle = ShelterPlayerPrefs.Get.GetInt(_playerPref, 0) == 1;
	}

	private string GetNextLetter(string t, int s)
	{
		while(s < t.Length)
		{
			// Callers pass text with spaces removed, so this returns the character at index s.
			if(t.Substring(s, 1) != " ")
			{
				return t.Substring(s, 1);
			}
			s++;
		}
		return string.Empty;
	}

	public void Render()
	{
		Render(1.0f);
	}

	public void Render(float alpha)
	{
		for(int i = 0; i < _words.Length; i++)
		{
			// Colours cycle by piece index, so a single colour applies to every piece.
			int index = i % _colors.Length;
			// The style can be shared between entries, as MainMenu shows, so the text colour is
			// set again before each label. Selected overrides highlighted, which overrides the
			// entry's own colour.
			_style.normal.textColor =_selected? new Color(1.0f, 1.0f, 1.0f, alpha) : _highLighted ? new Color(HIGHLIGHT, HIGHLIGHT, HIGHLIGHT, alpha) : new Color(_colors[index].r, _colors[index].g, _colors[index].b, alpha);
			GUI.Label(_positions[i], _words[i], _style);
		}

		if(UseSlider)
		{
			RenderSlider(alpha);
		}
		else if(_type == EntryType.TOGGLE)
		{
			RenderToggle(alpha);
		}
	}

	private void RenderSlider(float alpha)
	{
		// The control's centre is 210 px right of the screen centre, at the vertical middle of the
		// first piece.
		Vector2 origin = new Vector2(Screen.width * 0.5f + OFFSET, _positions[0].y + _positions[0].height * 0.5f - HEIGHT * 0.5f);
		
		// For example, at _slider = 0.25 the filled part is 50 px, the rest 150 px, and the 12 px
		// knob is centred on the boundary between them.
		Rect before = new Rect(origin.x - WIDTH * 0.5f, origin.y - HEIGHT * 0.5f, Mathf.Lerp(0, WIDTH, _slider), HEIGHT);
		Rect after = new Rect(origin.x - WIDTH * 0.5f + Mathf.Lerp(0, WIDTH, _slider), origin.y - HEIGHT * 0.5f, WIDTH - Mathf.Lerp(0, WIDTH, _slider), HEIGHT);
		Rect midDag = new Rect(origin.x - WIDTH * 0.5f - SIZE * 0.5f + Mathf.Lerp(0, WIDTH, _slider), origin.y - SIZE * 0.5f, SIZE, SIZE);
		
		Color hightlightColor = Color.white;
		hightlightColor.a = alpha;

		Color normalColor = _colors[0];
		normalColor.a = alpha;
		
		GUI.color = _selected? hightlightColor:normalColor;
		GUI.DrawTexture(before, _texture);
		GUI.color = normalColor;
		GUI.DrawTexture(after, _texture);
		GUI.color = _selected? hightlightColor:normalColor;
		GUI.DrawTexture(midDag, _texture);
		GUI.color = Color.white;
	}

	public Rect GetSliderRect()
	{
		Vector2 origin = new Vector2(Screen.width * 0.5f + OFFSET, _positions[0].y + _positions[0].height * 0.5f - HEIGHT * 0.5f);
		// The hit area is 25 px tall, wider in reach than the 5 px track that is drawn.
		return new Rect(origin.x - WIDTH * 0.5f, origin.y - 12.5f, WIDTH, 25.0f);
	}

	private void RenderToggle(float alpha)
	{
		// The box sits at the left end of the slider track position.
		Vector2 origin = new Vector2(Screen.width * 0.5f + OFFSET -WIDTH * 0.5f, _positions[0].y + _positions[0].height * 0.5f - HEIGHT * 0.5f);

		Color hightlightColor = Color.white;
		hightlightColor.a = alpha;
		
		Color normalColor = _colors[0];
		normalColor.a = alpha;

		if(_toggle)
		{
			Rect dag = new Rect(origin.x - SIZE * 0.5f, origin.y - SIZE * 0.5f, SIZE, SIZE);
			GUI.color = _selected? hightlightColor:normalColor;
			GUI.DrawTexture(dag, _texture);

			GUI.color = Color.white;
		}
		else
		{
			// When the toggle is off, only a 2 px outline of the 12 px box is drawn.
			Rect top = new Rect(origin.x - SIZE * 0.5f, origin.y - SIZE * 0.5f, SIZE, 2.0f);
			Rect right = new Rect(origin.x + SIZE*0.5f - 2.0f, origin.y - SIZE * 0.5f, 2.0f, SIZE);
			Rect bot = new Rect(origin.x - SIZE * 0.5f, origin.y + SIZE * 0.5f - 2.0f, SIZE, 2.0f);
			Rect left = new Rect(origin.x - SIZE * 0.5f, origin.y - SIZE * 0.5f, 2.0f, SIZE);

			GUI.color = _selected? hightlightColor:normalColor;
			GUI.DrawTexture(top, _texture);
			GUI.DrawTexture(right, _texture);
			GUI.DrawTexture(bot, _texture);
			GUI.DrawTexture(left, _texture);
			
			GUI.color = Color.white;
		}

	}

	public void RegisterCallback(MenuEntryActivate mea)
	{
		_activate = mea;
	}

	public void Activate(MenuBase mb)
	{
		if(_activate != null)
		{
			// An entry with a callback never flips its own toggle state.
			_activate(mb, this);
		}
		else if(_type == EntryType.TOGGLE)
		{
			_toggle = !_toggle;

			if(_playerPref != string.Empty)
			{
				SettingsMenu.SetIntPref(_playerPref, _toggle?1:0);
			}
		}
	}
}
