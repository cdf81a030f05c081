/*
 * Lays out and draws one credits panel: a background texture scaled to screen height plus a few
 * words, scrolling right to left across the screen. The constructor splits the text on spaces and
 * precomputes each word's rect relative to the panel, either as a centered grid of three or four
 * words or as a single centered row in list mode. Render, GetXOffset and Finished use the same
 * formula to turn a 0..1 scroll position into the panel's x, so they stay consistent; SetXOffset
 * shifts that formula and UpdateListPosition moves the words vertically after construction.
 */
using UnityEngine;

public class CreditsEntry
{
    /// <summary>
    /// The gap between neighbouring words is twice X_OFFSET in the grid and X_OFFSET in a list row;
    /// Y_OFFSET is each grid row's distance from the panel's center.
    /// </summary>
    private const int X_OFFSET = 10;
    private const int Y_OFFSET = 30;
    /// <summary>
    /// Row height used when list entries are stacked.
    /// </summary>
    public const int Y_OFFSET_LIST = 35;

    private string[] _words;
    /// <summary>
    /// Word rects relative to the panel's left edge; x gets the panel's current x added when drawn,
    /// y is used as is.
    /// </summary>
    public Rect[] _positions;
    private Color[] _colors;
    private GUIStyle _style;
    private Texture _bg;
    private float _xOffset;
    private bool _renderBackground = true;
    private Rect _bgRect;

    /// <summary>
    /// Slot index: the panel starts _number background widths to the right of the screen's right
    /// edge.
    /// </summary>
    private int _number;

    private bool _list;

    public CreditsEntry(string text, int number, Color[] colors, GUIStyle style, Texture bg, bool list)
    {
        _style = style;
        _colors = colors;
        _bg = bg;
        _number = number;
        _list = list;

        int height = Screen.height;
        // Keeps the texture's aspect ratio at full screen height, e.g. a 1024x512 texture on a
        // 720-pixel-high screen becomes 1440 wide.
        int width = Mathf.RoundToInt((float)height / (float)_bg.height * (float)_bg.width);
        _bgRect = new Rect(_number * width + Screen.width, 0, width, height);

        // Empty text leaves _words and _positions null; Render then draws only the background, and
        // UpdateListPosition must not be called.
        if (text == string.Empty) return;

        int i = 0;
        // Word count is spaces plus one, so doubled, leading or trailing spaces yield empty words.
        for (int j = 0; j < text.Length; ++j)
            if (text.Substring(j, 1) == " ") ++i;

        _words = new string[i + 1];

        int k = 0;
        // k carries the read position between calls, each call consuming one word and the space
        // after it.
        for (int z = 0; z < _words.Length; ++z)
            _words[z] = GetNextWord(text, ref k);

        _positions = new Rect[_words.Length];
        // Center of the panel in its own coordinates.
        Vector2 center = new Vector2(_bgRect.width * 0.5f, _bgRect.height * 0.5f);

        if (!_list)
        {
            // Words 0 and 1 form a row above the center and words 2 and 3 a row below; each pair
            // is centered, e.g. widths 100 and 60 put word 0 at center-90 and word 1 at center+30,
            // ending at center+90. Word counts other than three or four keep default rects.
            if (_words.Length == 4)
            {
                _positions[0] = new Rect(center.x, center.y, 0, 0);
                _positions[1] = new Rect(center.x, center.y, 0, 0);
                _positions[2] = new Rect(center.x, center.y, 0, 0);
                _positions[3] = new Rect(center.x, center.y, 0, 0);


                Vector2 s1 = style.CalcSize(new GUIContent(_words[0]));
                Vector2 s2 = style.CalcSize(new GUIContent(_words[1]));

                _positions[0].width = s1.x;
                _positions[0].height = s1.y;
                _positions[1].width = s2.x;
                _positions[1].height = s2.y;

                _positions[0].x -= s1.x * 0.5f + s2.x * 0.5f + X_OFFSET;
                _positions[0].y -= Y_OFFSET + s1.y * 0.5f;
                _positions[1].x += s1.x * 0.5f - s2.x * 0.5f + X_OFFSET;
                _positions[1].y -= Y_OFFSET + s2.y * 0.5f;

                s1 = style.CalcSize(new GUIContent(_words[2]));
                s2 = style.CalcSize(new GUIContent(_words[3]));

                _positions[2].width = s1.x;
                _positions[2].height = s1.y;
                _positions[3].width = s2.x;
                _positions[3].height = s2.y;

                _positions[2].x -= s1.x * 0.5f + s2.x * 0.5f + X_OFFSET;
                _positions[2].y += Y_OFFSET - s1.y * 0.5f;
                _positions[3].x += s1.x * 0.5f - s2.x * 0.5f + X_OFFSET;
                _positions[3].y += Y_OFFSET - s2.y * 0.5f;
            }
            else if (_words.Length == 3)
            {
                // Word 0 is centered alone on the upper row; words 1 and 2 form a centered pair on
                // the lower row, as in the four-word case.
                _positions[0] = new Rect(center.x, center.y, 0, 0);
                _positions[1] = new Rect(center.x, center.y, 0, 0);
                _positions[2] = new Rect(center.x, center.y, 0, 0);

                Vector2 s1 = style.CalcSize(new GUIContent(_words[0]));
                Vector2 s2 = style.CalcSize(new GUIContent(_words[1]));
                Vector2 s3 = style.CalcSize(new GUIContent(_words[2]));

                _positions[0].width = s1.x;
                _positions[0].height = s1.y;

                _positions[1].width = s2.x;
                _positions[1].height = s2.y;

                _positions[2].width = s3.x;
                _positions[2].height = s3.y;

                _positions[0].x -= s1.x * 0.5f;
                _positions[0].y -= Y_OFFSET + s1.y * 0.5f;

                _positions[1].x -= s2.x * 0.5f + s3.x * 0.5f + X_OFFSET;
                _positions[1].y += Y_OFFSET - s2.y * 0.5f;
                _positions[2].x += s2.x * 0.5f - s3.x * 0.5f + X_OFFSET;
                _positions[2].y += Y_OFFSET - s3.y * 0.5f;

            }
        }
        else
        {
            // List rows start just below the screen's vertical middle; UpdateListPosition later
            // shifts each row into the stack.
            center.y = Screen.height * 0.5f + Y_OFFSET_LIST;

            Vector2[] sizes = new Vector2[_positions.Length];
            Vector2 fullSize = Vector2.zero;
            for (int j = 0; j < _positions.Length; ++j)
            {
                _positions[j] = new Rect(center.x, center.y, 0, 0);
                sizes[j] = style.CalcSize(new GUIContent(_words[j]));
                _positions[j].width = sizes[j].x;
                _positions[j].height = sizes[j].y;
                fullSize.x += sizes[j].x;
            }

            // Starts half the row width, gaps included, left of center, so the row is centered:
            // widths 40 and 60 give -55, putting the words at -55 and -5 and ending at +55.
            float off = -fullSize.x * 0.5f - (_positions.Length - 1) * X_OFFSET * 0.5f;

            for (int j = 0; j < _positions.Length; ++j)
            {
                _positions[j].x += off;
                off += sizes[j].x + X_OFFSET;
            }
        }
    }

    private string GetNextWord(string t, ref int s)
    {
        // Returns the characters from s up to the next space or the end and leaves s just past
        // that space.
        string ret = string.Empty;

        for (int i = s; i < t.Length; ++i)
        {
            s = i;
            string c = t.Substring(s, 1);
            if (c != " ") ret += c;
            else
            {
                ++s;
                return ret;
            }
        }

        ++s;
        return ret;
    }

    public void SetRenderBackground(bool r)
    {
        _renderBackground = r;
    }

    public void UpdateListPosition(int n, int extra)
    {
        for (int i = 0; i < _positions.Length; ++i)
        {
            // Row n moves down by n rows, and the whole stack moves up by half of extra rows to
            // center it.
            _positions[i].y += n * Y_OFFSET_LIST - extra * Y_OFFSET_LIST * 0.5f;
        }
    }

    public void SetXOffset(float x)
    {
        _xOffset = x;
    }

    public float GetXOffset(float pos)
    {
        // Same x as Render computes, turned into how far the panel's right edge lies beyond the
        // screen's right edge; zero or less is when Finished returns true.
        float x = -(_bgRect.width + Screen.width) * pos + _number * _bgRect.width+ Screen.width+ _xOffset;
        return -(Screen.width - (x + _bgRect.width));
    }

    public void Render(float pos)
    {
        // At pos 0 the panel begins _number widths past the right edge; each unit of pos moves it
        // left by one panel width plus one screen width, so for slot 0 it is fully off the left
        // side at pos 1.
        _bgRect.x = -(_bgRect.width + Screen.width) * pos + _number * _bgRect.width+ Screen.width+ _xOffset;

        // Coordinates are truncated to whole pixels for both background and text.
        if (_renderBackground && _bg != null) GUI.DrawTexture(new Rect((int)_bgRect.x, (int)_bgRect.y, (int)_bgRect.width, (int)_bgRect.height), _bg);

        if (_words == null) return;

        for (int j = 0; j < _words.Length; ++j)
        {
            // The shared style's text color is overwritten for each word before drawing it.
            _style.normal.textColor = _colors[j];
            GUI.Label(new Rect((int)(_positions[j].x + _bgRect.x), (int)_positions[j].y, (int)_positions[j].width, (int)_positions[j].height), _words[j], _style);
        }
    }

    public bool Finished(float pos)
    {
        // Example: screen width 1280, panel width 1440, slot 0, no offset: the right edge reaches
        // the screen edge when 2720 * pos >= 1440, pos about 0.53, about 7.4 seconds at
        // CREDITS_TIME 14.
        float x = -(_bgRect.width + Screen.width) * pos + _number * _bgRect.width+ Screen.width+ _xOffset;

        return x + _bgRect.width <= Screen.width;
    }

}
