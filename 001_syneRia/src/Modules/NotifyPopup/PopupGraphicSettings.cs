/*
 * Holds optional appearance overrides for one popup. A colour left at Color.Empty or a font left
 * null counts as not set, and the Is...Overriden methods report which fields a caller changed, so
 * the rest can come from the user's settings. The background style is an enum with no empty value,
 * so its setter records a separate flag.
 */
using System.Drawing;

namespace syneRia.Modules.NotifyPopup
{
	/// <summary>
	/// Defines the appearance of a popup,
	/// the fields not being set of this object,
	/// are normally using the user settings
	/// for a given module
	/// </summary>
	public class PopupGraphicSettings
	{
		private Color _titleColor;
		private Font _titleFont;
		private Color _textColor;
		private Font _textFont;
		private Color _backgroundColor1;
		private Color _backgroundColor2;
		private PopupBackgroundStyle _backgroundStyle;
		/// <summary>
		/// Needed because _backgroundStyle starts as Flat (0): without the flag, an explicit Flat
		/// could not be told apart from no choice. Once set, it stays true.
		/// </summary>
		private bool _backgroundStyleSet=false;

		public Color TitleColor
		{
			get
			{
				return _titleColor;
			}
			set
			{
				_titleColor=value;
			}
		}
		public Font TitleFont
		{
			get
			{
				return _titleFont;
			}
			set
			{
				_titleFont=value;
			}
		}
		public Color TextColor
		{
			get
			{
				return _textColor;
			}
			set
			{
				_textColor=value;
			}
		}
		public Font TextFont
		{
			get
			{
				return _textFont;
			}
			set
			{
				_textFont=value;
			}
		}
		public Color BackgroundColor1
		{
			get
			{
				return _backgroundColor1;
			}
			set
			{
				_backgroundColor1=value;
			}
		}
		public Color BackgroundColor2
		{
			get
			{
				return _backgroundColor2;
			}
			set
			{
				_backgroundColor2=value;
			}
		}
		public PopupBackgroundStyle BackgroundStyle
		{
			get
			{
				return _backgroundStyle;
			}
			set
			{
				_backgroundStyle=value;
				_backgroundStyleSet=true;
			}
		}
		


		public PopupGraphicSettings()
		{
			this._titleColor=Color.Empty;
			this._titleFont=null;
			this._textColor=Color.Empty;
			this._textFont=null;
			this._backgroundColor1=Color.Empty;
			this._backgroundColor2=Color.Empty;
		}

		public bool IsTitleColorOverriden()
		{
			// Equality with Color.Empty compares more than the ARGB value, so
			// Color.FromArgb(0,0,0,0) still counts as an override; assigning Color.Empty back
			// clears it.
			return this._titleColor!=Color.Empty;
		}
		public bool IsTitleFontOverriden()
		{
			return this._titleFont!=null;
		}
		public bool IsTextColorOverriden()
		{
			return this._textColor!=Color.Empty;
		}
		public bool IsTextFontOverriden()
		{
			return this._textFont!=null;
		}
		public bool IsBackgroundColor1Overriden()
		{
			return this._backgroundColor1!=Color.Empty;
		}
		public bool IsBackgroundColor2Overriden()
		{
			return this._backgroundColor2!=Color.Empty;
		}
		public bool IsBackgroundStyleOverriden()
		{
			return this._backgroundStyleSet;
		}
	}
}
