/*
 * Paints a popup's content panel by hand. It draws a one-pixel frame, a background in one of three
 * styles, an optional icon at the top left, an optional bold title beside or above it, and body
 * text below. Brushes and fonts are created in the constructor and rebuilt when colours, style or
 * size change, because the gradient brushes are tied to the control's size. Title and text
 * positions are measured during paint and cached. A size change, new content or a new font clears
 * those caches, so the next paint measures again. Content is set through Initialise, which also
 * requests a repaint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Text;

namespace syneRia.Modules.NotifyPopup.Gui.Controls
{
	/// <summary>
	/// Summary description for CtrlContainer.
	/// </summary>
	public class CtrlContainer : Control
	{
		#region Constants

		/// <summary>
		/// Border pen width; the background is filled inside it, from 1 to Width - 2 and Height -
		/// 2.
		/// </summary>
		private static int _outsideRectangleWidth = 1;
		/// <summary>
		/// Margin between the frame and the content on every side, and also the icon's offset from
		/// the corner.
		/// </summary>
		private static int _virtualBorderWidth = 8;
		/// <summary>
		/// Gap between the icon and the title, and between the header row and the body text.
		/// </summary>
		private static int _virtualControlBorderWidth = 8;
		/// <summary>
		/// Height reserved for the header row and width reserved for the icon. The icon is drawn at
		/// its own size, so the layout only fits icons up to 32 pixels.
		/// </summary>
		private static int _iconSize = 32;

		#endregion

        #region Variables

		private Pen _outsideRectanglePen;
        private Color _outsideRectangleColor = Color.Black;

		/// <summary>
		/// Flat and FullGradient use only brush 1. Combine uses all three: brush 1 for the header,
		/// brush 2 for the body and brush 3 for the gradient band between them.
		/// </summary>
		private Brush _backgroundBrush1;
		private Brush _backgroundBrush2;
		private Brush _backgroundBrush3;
		private Color _backgroundColor1 = Color.FromArgb(236, 245, 255);
		private Color _backgroundColor2 = Color.FromArgb(245, 250, 255);

		private Color _titleColor = Color.Black;
		/// <summary>
		/// The -1 values are placeholders until the first measurement; the four numbers are read
		/// only while _titleInfoCached is true.
		/// </summary>
		private bool _titleInfoCached = false;
		private int _cacheTitleTop = -1;
		private int _cacheTitleLeft = -1;
		private int _cacheTitleHeight = -1;
		private int _cacheTitleWidth = -1;

		private Color _textColor = Color.Black;
		private bool _textInfoCached = false;
		private int _cacheTextTop = -1;
		private int _cacheTextHeight = -1;
		private int _cacheTextWidth = -1;

		/// <summary>
		/// A null icon, title or text means that part is not drawn. Whether a title or icon is
		/// present also decides whether a header row is laid out.
		/// </summary>
		private Bitmap _icon = null;
		private string _title = null;
		private string _text = null;

		private PopupBackgroundStyle _backgroundStyle = PopupBackgroundStyle.Combine;
		
        #endregion

        #region Constructors and destructors

		public CtrlContainer()
		{
			initDrawing();
		}

        #endregion

        #region Methods
		
        #region Private methods
		
        /// <summary>
        /// Runs from the constructor, so pens, brushes and fonts exist before the first paint; the
        /// title font is a bold copy of the 9 point text font.
        /// </summary>
        private void initDrawing()
		{
			_outsideRectanglePen = new Pen(_outsideRectangleColor, _outsideRectangleWidth);
			refreshBackgroundBrushes();
			_textBrush = new SolidBrush(_textColor);
			_titleBrush = new SolidBrush(_titleColor);
			_textFont = new Font("Tahoma", 9f);
			_titleFont = new Font(_textFont, FontStyle.Bold);
		}

		/// <summary>
		/// These three handlers re-raise a child control's click, double-click and mouse-up as this
		/// control's own events.
		/// </summary>
		private void subControl_Click(Object owner, EventArgs e)
		{
			OnClick(e);
		}

		private void subControl_DoubleClick(Object owner, EventArgs e)
		{
			OnDoubleClick(e);
		}

		private void subControl_MouseUp(Object owner, MouseEventArgs e)
		{
			OnMouseUp(e);
		}

		private void setIcon(Bitmap icon)
		{
			_icon = icon;
		}

		private void setTitle(string title)
		{
			_title = title;
		}

		private void setText(string text)
		{
			_text = text;
		}

		private void refreshBackgroundBrushes()
		{
			// The brushes made before are released; they are null only on the first call.
			if (_backgroundBrush1 != null) _backgroundBrush1.Dispose();
			if (_backgroundBrush2 != null) _backgroundBrush2.Dispose();
			if (_backgroundBrush3 != null) _backgroundBrush3.Dispose();
			switch (_backgroundStyle)
			{
				case PopupBackgroundStyle.Flat:
					_backgroundBrush1 = new SolidBrush(_backgroundColor1);
					_backgroundBrush2 = null;
					_backgroundBrush3 = null;
					break;
				case PopupBackgroundStyle.FullGradient:
					_backgroundBrush1 = new LinearGradientBrush(new Rectangle(1, 1, Width - 2, Height - 2), _backgroundColor1, _backgroundColor2, 90, false);
					_backgroundBrush2 = null;
					_backgroundBrush3 = null;
					break;
				case PopupBackgroundStyle.Combine:
					_backgroundBrush1 = new SolidBrush(_backgroundColor1);
					_backgroundBrush2 = new SolidBrush(_backgroundColor2);
					// The band rectangle matches the strip that OnPaint fills with brush 3: y = 8
					// + 32 + 5 = 45, 4 pixels high. The 90 degree gradient therefore runs from
					// colour 1 at y 45 to colour 2 at y 48.
					_backgroundBrush3 = new LinearGradientBrush(new Rectangle(1, _virtualBorderWidth + _iconSize + 5, Width - 2, 4), _backgroundColor1, _backgroundColor2, 90, false);
					break;
			}
		}

        #endregion

        #region Protected methods
		
		/// <summary>
		/// Gradient rectangles depend on Width and Height, and text wrapping depends on Width, so
		/// both the brushes and the layout caches are renewed.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			refreshBackgroundBrushes();
			_textInfoCached = false;
			_titleInfoCached = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			
			g.DrawRectangle(_outsideRectanglePen, 0, 0, Width - 1, Height - 1);
			switch (_backgroundStyle)
			{
				case PopupBackgroundStyle.Flat:
					g.FillRectangle(_backgroundBrush1, 1, 1, Width - 2, Height - 2);
					break;
				case PopupBackgroundStyle.FullGradient:
					g.FillRectangle(_backgroundBrush1, 1, 1, Width - 2, Height - 2);
					break;
				case PopupBackgroundStyle.Combine:
					// With neither title nor icon there is no header row, so Combine paints no
					// background at all and leaves the control's own background showing.
					if ((_title != null) || (_icon != null))
					{
						// For a control 152 pixels high, the header fills rows 1 to 44 and the
						// gradient band fills rows 45 to 48. The body starts at row 49 with height
						// 152 - 8 - 32 - 10 = 102, ending at row 150 just inside the frame.
						g.FillRectangle(_backgroundBrush1, 1, 1, Width - 2, _virtualBorderWidth + _iconSize + 4);
						g.FillRectangle(_backgroundBrush2, 1, _virtualBorderWidth + _iconSize + 9, Width - 2, Height - _virtualBorderWidth - _iconSize - 10);
						g.FillRectangle(_backgroundBrush3, 1, _virtualBorderWidth + _iconSize + 5, Width - 2, 4);
					}
					break;
			}

			// Icon
			if (_icon != null)
			{
				// Drawn at the margin corner (8, 8) at the bitmap's own width and height.
				g.DrawImage(_icon, _virtualBorderWidth, _virtualBorderWidth, _icon.Width, _icon.Height);
			}

        	// Title
			g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
			if (_title != null)
			{
				if (!_titleInfoCached)
				{
					// Title wrap width. Without an icon it is the full inner width, Width - 16;
					// with one it is the space right of the icon and gap, e.g. 152 - 16 - 32 - 8 =
					// 96.
					int w = (_icon == null) ? Width - 2 * _virtualBorderWidth: Width - 2 * _virtualBorderWidth - _iconSize - _virtualControlBorderWidth;
					SizeF sizeTitle = g.MeasureString(_title, _titleFont, w, StringFormat.GenericDefault);
					// A title no taller than the icon is centred on the icon row, e.g. a height of
					// 14 gives a top of 8 + (32 - 14) / 2 = 17. A taller title starts at the
					// margin.
					_cacheTitleTop = (int)((sizeTitle.Height <= _iconSize) ? _virtualBorderWidth + (_iconSize - sizeTitle.Height) / 2 : _virtualBorderWidth);
					// Centred across the whole control when there is no icon, otherwise centred
					// within the wrap width starting at x = 8 + 32 + 8 = 48.
					_cacheTitleLeft = (int)((_icon == null) ? (Width - sizeTitle.Width) / 2 : _virtualBorderWidth + _iconSize + _virtualControlBorderWidth + (w - sizeTitle.Width) / 2);
					// The casts truncate the measured float sizes, so one pixel is added to keep
					// the drawing rectangle from being smaller than the measured text.
					_cacheTitleHeight = (int)sizeTitle.Height + 1;
					_cacheTitleWidth = (int)sizeTitle.Width + 1;
					_titleInfoCached = true;
				}
				g.DrawString(_title, _titleFont, _titleBrush, new RectangleF(_cacheTitleLeft, _cacheTitleTop, _cacheTitleWidth, _cacheTitleHeight), StringFormat.GenericDefault);
			}

			if (_text != null)
			{
				if (!_textInfoCached)
				{
					SizeF sizeText = g.MeasureString(_text, _textFont, Width - 2 * _virtualBorderWidth, StringFormat.GenericDefault);
					// Body text starts below the header row, at 8 + 32 + 8 = 48, when a title or
					// icon exists; otherwise it starts at the top margin.
					int top = ((_title != null) || (_icon != null)) ? _virtualBorderWidth + _iconSize + _virtualControlBorderWidth : _virtualBorderWidth;
					int textAreaHeight = Height - _virtualBorderWidth - top;
					// Text shorter than its area is centred vertically. For a height of 152 the
					// area is 152 - 8 - 48 = 96, so text 30 pixels high starts at 48 + 33 = 81.
					// Longer text starts at the top of the area.
					_cacheTextTop = (int)(top + ((sizeText.Height < textAreaHeight) ? (textAreaHeight - sizeText.Height) / 2 : 0));
					_cacheTextWidth = (int)sizeText.Width;
					// As for the title, one pixel more so the last line is not clipped.
					_cacheTextHeight = (int)sizeText.Height + 1;
					_textInfoCached = true;
				}
				// Drawn at the same inner width it was measured with, so it wraps the same way.
				g.DrawString(_text, _textFont, _textBrush, new RectangleF(_virtualBorderWidth, _cacheTextTop, Width - 2 * _virtualBorderWidth, _cacheTextHeight), StringFormat.GenericDefault);
			}

			base.OnPaint(e);
		}

        #endregion

        #region Public methods

		/// <summary>
		/// The shorter overloads pass null for the missing icon and title.
		/// </summary>
		public void Initialise(string text)
		{
			Initialise(null, null, text);
		}

		public void Initialise(string title, string text)
		{
			Initialise(null, title, text);
		}

		/// <summary>
		/// Replacing content resets the layout caches, so the new title and text are measured
		/// again on the next paint.
		/// </summary>
		public void Initialise(Bitmap icon, string title, string text)
		{
			setIcon(icon);
			setTitle(title);
			setText(text);
			_titleInfoCached = false;
			_textInfoCached = false;
			Invalidate();
		}

        #endregion

        #endregion

        #region Properties

		private Brush _textBrush;
		/// <summary>
		/// Color.Empty and unchanged values are ignored; the new brush is used from the next paint
		/// on. TextColor follows the same rule.
		/// </summary>
		public Color TitleColor
		{
			set
			{
				if ((value != Color.Empty) && (_titleColor != value))
				{
					_titleColor = value;
					_titleBrush = new SolidBrush(_titleColor);
				}
			}
			get
			{
				return _titleColor;
			}
		}

		private Brush _titleBrush;
		private Font _titleFont;
		/// <summary>
		/// Null is ignored; a new font clears only the title layout cache.
		/// </summary>
		public Font TitleFont
		{
			set
			{
				if ((value != null) && (_titleFont != value))
				{
					_titleFont = value;
					_titleInfoCached = false;
				}
			}
			get
			{
				return _titleFont;
			}
		}

		public Color TextColor
		{
			set
			{
				if ((value != Color.Empty) && (_textColor != value))
				{
					_textColor = value;
					_textBrush = new SolidBrush(_textColor);
				}
			}
			get
			{
				return _textColor;
			}
		}

		private Font _textFont;
		public Font TextFont
		{
			set
			{
				if ((value != null) && (_textFont != value))
				{
					_textFont = value;
					_textInfoCached = false;
				}
			}
			get
			{
				return _textFont;
			}
		}

		/// <summary>
		/// Any colour change rebuilds the background brushes. Color.Empty is ignored here but
		/// accepted by BackgroundColor2.
		/// </summary>
		public Color BackgroundColor1
		{
			set
			{
				if ((value != Color.Empty) && (_backgroundColor1 != value))
				{
					_backgroundColor1 = value;
					refreshBackgroundBrushes();
				}
			}
			get
			{
				return _backgroundColor1;
			}
		}

		public Color BackgroundColor2
		{
			set
			{
				if (_backgroundColor2 != value)
				{
					_backgroundColor2 = value;
					refreshBackgroundBrushes();
				}
			}
			get
			{
				return _backgroundColor2;
			}
		}

		/// <summary>
		/// Switching style rebuilds the brushes, since each style uses a different set.
		/// </summary>
		public PopupBackgroundStyle BackgroundStyle
		{
			set
			{
				if (_backgroundStyle != value)
				{
					_backgroundStyle = value;
					refreshBackgroundBrushes();
				}
			}
			get
			{
				return _backgroundStyle;
			}
		}

        #endregion
	}
}
