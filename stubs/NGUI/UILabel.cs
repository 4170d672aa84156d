// Stands in for the NGUI UI toolkit: a text widget. Text wraps at the widget's width and the height follows it.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget {
	/// <summary>
	/// The inline codes of the toolkit's markup: colours, [-], bold/italic/underline/strike, sub/sup, [c], url.
	/// </summary>
	private static readonly Regex markup = new Regex( @"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuc]|/?sub|/?sup|url=[^\]]*|/url)\]" );

	[SerializeField] private string mText = "";
	[SerializeField] private int mFontSize = 16;
	[SerializeField] private int spacingY = 0;

	private List<string> printedLines = new List<string>();
	private Vector2 mPrintedSize = Vector2.zero;
	private bool processed = false;

	public string text {
		get { return mText; }
		set {
			if( value == null ) {
				value = "";
			}
			if( mText != value ) {
				mText = value;
				processed = false;
				ProcessText();
			}
		}
	}

	public int fontSize {
		get { return mFontSize; }
		set {
			if( mFontSize != value ) {
				mFontSize = Mathf.Max( 1, value );
				processed = false;
				ProcessText();
			}
		}
	}

	/// <summary>
	/// Width and height of the text as printed.
	/// </summary>
	public Vector2 printedSize {
		get {
			ProcessText();
			return mPrintedSize;
		}
	}

	private float GlyphWidth { get { return mFontSize * 0.5f; } }
	private float LineHeight { get { return mFontSize + spacingY; } }

	/// <summary>
	/// Lays the visible text out in lines: breaks at new lines, and wraps words at the widget's width.
	/// The height then follows the lines.
	/// </summary>
	private void ProcessText() {
		if( processed ) {
			return;
		}
		processed = true;
		printedLines = new List<string>();
		string visible = markup.Replace( mText, "" );
		int maxChars = Mathf.Max( 1, Mathf.FloorToInt( mWidth / GlyphWidth ) );
		float widest = 0f;
		if( visible.Length > 0 ) {
			foreach( string paragraph in visible.Split( '\n' ) ) {
				foreach( string line in Wrap( paragraph, maxChars ) ) {
					printedLines.Add( line );
					widest = Mathf.Max( widest, line.Length * GlyphWidth );
				}
			}
		}
		mPrintedSize = new Vector2( widest, printedLines.Count * LineHeight );
		int h = Mathf.CeilToInt( mPrintedSize.y );
		if( h > 0 ) {
			mHeight = h;
		}
	}

	private static List<string> Wrap( string paragraph, int maxChars ) {
		List<string> lines = new List<string>();
		StringBuilder line = new StringBuilder();
		foreach( string word in paragraph.Split( ' ' ) ) {
			string w = word;
			int needed = line.Length == 0 ? w.Length : line.Length + 1 + w.Length;
			if( needed > maxChars && line.Length > 0 ) {
				lines.Add( line.ToString() );
				line.Length = 0;
			}
			while( w.Length > maxChars ) {
				lines.Add( w.Substring( 0, maxChars ) );
				w = w.Substring( maxChars );
			}
			if( line.Length > 0 ) {
				line.Append( ' ' );
			}
			line.Append( w );
		}
		lines.Add( line.ToString() );
		return lines;
	}

	public override Bounds CalculateBounds() {
		ProcessText();
		return base.CalculateBounds();
	}

	/// <summary>
	/// Sizes the widget to its printed text.
	/// </summary>
	public override void MakePixelPerfect() {
		ProcessText();
		int w = Mathf.CeilToInt( mPrintedSize.x );
		int h = Mathf.CeilToInt( mPrintedSize.y );
		SetDimensions( w > 0 ? w : mWidth, h > 0 ? h : mHeight );
		base.MakePixelPerfect();
	}

	/// <summary>
	/// The url of the [url=...] link printed under the given world position, or null.
	/// </summary>
	public string GetUrlAtPosition( Vector3 worldPos ) {
		ProcessText();
		int index = GetCharacterIndexAtPosition( worldPos );
		if( index < 0 ) {
			return null;
		}
		// Walks the raw text, counting visible characters, to find the links around that character.
		int visibleIndex = 0;
		string openUrl = null;
		int i = 0;
		while( i < mText.Length ) {
			Match m = markup.Match( mText, i );
			if( m.Success && m.Index == i ) {
				if( m.Value.StartsWith( "[url=" ) ) {
					openUrl = m.Value.Substring( 5, m.Value.Length - 6 );
				}
				else if( m.Value == "[/url]" ) {
					openUrl = null;
				}
				i += m.Length;
				continue;
			}
			if( visibleIndex == index ) {
				return openUrl;
			}
			visibleIndex++;
			i++;
		}
		return null;
	}

	/// <summary>
	/// Index into the visible text of the character at the position, or -1 when the position is off the text.
	/// Lines start at the widget's top-left corner.
	/// </summary>
	private int GetCharacterIndexAtPosition( Vector3 worldPos ) {
		Vector3 local = transform.InverseTransformPoint( worldPos );
		float x = local.x + mWidth * 0.5f;
		float y = mHeight * 0.5f - local.y;
		if( x < 0f || y < 0f ) {
			return -1;
		}
		int line = Mathf.FloorToInt( y / LineHeight );
		if( line >= printedLines.Count ) {
			return -1;
		}
		int column = Mathf.FloorToInt( x / GlyphWidth );
		if( column >= printedLines[line].Length ) {
			return -1;
		}
		// Lines were split at a break or a space, each of which took one visible character.
		int index = 0;
		string visible = markup.Replace( mText, "" );
		for( int l = 0; l < line; l++ ) {
			index += printedLines[l].Length;
			if( index < visible.Length && ( visible[index] == '\n' || visible[index] == ' ' ) ) {
				index++;
			}
		}
		return index + column;
	}
}
