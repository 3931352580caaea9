/*
 * Reveals a string on a UILabel one character at a time, timed by real time rather than scaled
 * time. Play resets the state, and Update wraps the text with the label's font on the first
 * started frame and then advances it, with longer pauses after sentence punctuation and newlines.
 * When the label grows past the allowed number of lines, it is shifted up one line.
 * OnAnimationDone fires once the whole text is shown.
 */
using System.Linq;
using UnityEngine;
 
[AddComponentMenu("NGUI/Examples/Typewriter Effect")]
[RequireComponent(typeof(UILabel))]
public class TypewriterEffect : IgnoreTimeScale
{
    public int LinesUntillNewLine = 3;
    public int charsPerSecond = 40;
    public delegate void animationDoneDelegate();
    public animationDoneDelegate OnAnimationDone;

    private UILabel _mLabel;
    private string _mText;
    private int _mOffset = 0;
    private float _mNextChar = 0f;
    private bool _isStarted;
    private string _text = string.Empty;
    private int _linesUp;
    private Vector3 _startPosition;

    void Awake()
    {
        _startPosition = transform.localPosition;
    }

    void Update()
    {
        // Returns while the game is paused, even though the timing below uses real time.
        if(Time.timeScale == 0.0f)
        {
            return;
        }
        UpdateRealTimeDelta();
        float time = realTime;

        if (_isStarted)
        {
            if (_mLabel == null)
            {
                _mLabel = GetComponent<UILabel>();
            }            
            // Play sets _mText to empty, so wrapping runs once per Play. The line width is divided
            // by the label's x scale before it is passed to the font.
            if(_mText == string.Empty)
            {
                _mText = _mLabel.font.WrapText(_text, _mLabel.lineWidth / _mLabel.transform.localScale.x, 0);
            }

            if(_mOffset < _mText.Length)
            {
                if (_mNextChar <= time)
                {
                    charsPerSecond = Mathf.Max(1, charsPerSecond);

                    // Periods are pauses
                    // New lines are longer pauses
                    float delay = 1f / charsPerSecond;
                    char c = _mText[_mOffset];

                    // Example: at 40 characters per second the base delay is 0.025 s; after '.',
                    // '\n', '!' or '?' it becomes 0.1 s.
                    if (c == '.' || c == '\n' || c == '!' || c == '?')
                        delay *= 4f;

                    _mNextChar = time + delay;
                    _mLabel.text = _mText.Substring(0, ++_mOffset);
                    // Each line beyond LinesUntillNewLine plus the lines already scrolled moves
                    // the label up by its y scale plus the font's vertical spacing, and raises the
                    // threshold by one.
                    if (_mLabel.relativeSize.y > LinesUntillNewLine + _linesUp)
                    {
                        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + transform.localScale.y + _mLabel.font.verticalSpacing, _startPosition.z);
                        _linesUp++;
                    }
                }
            }else
            {
                _isStarted = false;
                _text = string.Empty;
                if (OnAnimationDone != null)
                {
                    OnAnimationDone();
                }
            }            
        }
    }

    /// <summary>
    /// Leaves the position and offset as they are; a later Play resets both.
    /// </summary>
    public void Stop()
    {
        _isStarted = false;
        if(_mLabel != null)
        {
            _mLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Restores the position captured in Awake and clears the wrapped text so that the next Update
    /// rewraps the new string.
    /// </summary>
    public void Play(string text)
    {
        transform.localPosition = _startPosition;
        _linesUp = 0;
        _isStarted = true;
        _mText = string.Empty;
        _text = text;
        _mOffset = 0;
        _mNextChar = 0.0f;
    }
}
