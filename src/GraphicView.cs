/*
 * Draws a Graphic as a grid of enlarged squares and reports which of its pixels lies under the
 * mouse. The Graphic is split into elements of width by height pixels, laid out row by row in a
 * fixed number of columns. Each source pixel becomes a PixelSize square, filled with the
 * foreground or background color or the highlight color. Mouse moves are converted to GraphicPixel
 * values by MouseToPixel, and OnMousePixelTransition is raised when the pixel changes. The last
 * known pixel is kept in mousePixelPosition, which the painting and mouse handlers share.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace TachyonLink
{
    public partial class GraphicView : UserControl
    {
        private Graphic _graphic;
        /// <summary>
        /// Last pixel under the cursor; it starts at pixel (0,0) of element 0 and becomes
        /// GraphicPixel.Invalid once the mouse leaves the control.
        /// </summary>
        private GraphicPixel			mousePixelPosition	= new GraphicPixel(0, 0, 0);

        /// <summary>
        /// Edge length in screen pixels of one drawn source pixel; the PixelSize setter keeps it at
        /// 3 or more.
        /// </summary>
        private int     _pixelSize          = 10;
        private Color   _pixelGridColor;
        private Color   _elementGridColor;
        private bool	_drawPixelGrid;
        private bool	_drawElementGrid;


        [Description ("Graphic object which is currently displayed")]
        [Category ("Data")]
        public Graphic DisplayedGraphic
        {
            get { return _graphic; }
            // Assigning a new graphic repaints the whole control.
            set { _graphic = value; Invalidate (); }
        }

        [Description ("Foreground (Active) color")]
        [Category ("Appearance")]
        public Color ForegroundColor {
            // This is a plain auto property, so a new color shows only at the next paint.
            get;
            set;
        }

        [Description ("Background (blank) color")]
        [Category ("Appearance")]
        public Color BackgroundColor {
            get;
            set;
        }

        [Description ("Background (blank) color")]
        [Category ("Appearance")]
        public Color HighlightColor {
            get;
            set;
        }

        [Description ("Color of pixel grid")]
        [Category ("Appearance")]
        public Color PixelGridColor {
            get { return _pixelGridColor; }
            set { _pixelGridColor = value; Invalidate(); }
        }

        [Description ("Color of element grid")]
        [Category ("Appearance")]
        public Color ElementGridColor {
            get { return _elementGridColor; }
            set { _elementGridColor = value; Invalidate(); }
        }

        [Description ("Highlight pixel under mouse cursor")]
        [Category ("Behavior")]
        public bool HighlightMouse {
            get;
            set;
        }

        [Description ("Draw Pixel Grid")]
        [Category ("Appearance")]
        public bool DrawPixelGrid
        {
            get { return _drawPixelGrid; }
            set { _drawPixelGrid = value; Invalidate(); }
        }

        [Description ("Draw Element Grid")]
        [Category ("Appearance")]
        public bool DrawElementGrid
        {
            get { return _drawElementGrid; }
            set { _drawElementGrid = value; Invalidate(); }
        }

        [Description ("Draw Element Grid")]
        [Category ("Appearance")]
        public int PixelSize
        {
            get { return _pixelSize; }
            // Values below 3 are raised to 3, so setting 1 stores 3. The control repaints only
            // when the stored size actually changes.
            set { int i = System.Math.Max (3, value); if (_pixelSize != i) { _pixelSize = i; Invalidate(); } }
        }


        public GraphicPixel MousePixelPosition
        {
            get { return mousePixelPosition; }
			// Derived controls may replace the tracked pixel without raising
			// OnMousePixelTransition.
			protected set { mousePixelPosition = value; }
        }

        [Browsable (true)]
        [Description ("Event triggered when mouse cursor moves from one pixel to another on the graphic")]
        [Category ("Mouse")]
        public OnMousePixelTransition_d OnMousePixelTransition
        {
            // Raised from OnMouseMove and OnMouseLeave. It is skipped when null.
            get;
            set;
        }

        /// <summary>
        /// The pixel now under the cursor comes first, then the one it left. Either may be
        /// GraphicPixel.Invalid.
        /// </summary>
        public delegate void OnMousePixelTransition_d (GraphicPixel newPixel, GraphicPixel oldPixel);


        public GraphicView()
        {
            InitializeComponent();
        }

        protected override void OnPaint (PaintEventArgs e)
        {
            base.OnPaint (e);

            if (DisplayedGraphic != null)
            {
                Brush colorActive = new SolidBrush (ForegroundColor);
                Brush colorDisable = new SolidBrush (BackgroundColor);
                Brush colorHighlight = new SolidBrush (HighlightColor);
                int row = 0;
				int column = 0;
				// Bounds of one element in its own pixel coordinates, reused for every element.
				Rectangle rect = new Rectangle (0, 0, DisplayedGraphic.width, DisplayedGraphic.height);

                // Elements are drawn in index order, while column and row track where the current
                // tile sits on screen.
                for (int element = 0 ; element < DisplayedGraphic.elements ; element++) {
					for (int posY = rect.Top ; posY < rect.Bottom ; posY++) {
						for (int posX = rect.Left ; posX < rect.Right ; posX++) {
                            Brush brush = DisplayedGraphic.GetPixel (new GraphicPixel (posX, posY, element)) == 1 ? colorActive : colorDisable;
                            if (HighlightMouse && posX == mousePixelPosition.x && posY == mousePixelPosition.y && element == mousePixelPosition.element) {
                                brush = colorHighlight;
                            }

                            // Each tile is offset by whole tiles. With width 8, height 8, PixelSize 10 and 4
                            // columns, tile 5 sits at column 1, row 1. Its pixel (2,3) then fills
                            // x=(2+8)*10=100, y=(3+8)*10=110.
                            Rectangle r = new Rectangle ((posX + DisplayedGraphic.width * column) * PixelSize, (posY + DisplayedGraphic.height * row) * PixelSize, PixelSize, PixelSize);
                            // Only the part of a square inside the area being repainted is filled;
                            // squares wholly outside it come out empty and are skipped.
                            r.Intersect (e.ClipRectangle);
                            if (!r.IsEmpty) {
                                e.Graphics.FillRectangle (brush, r);
                            }
                        }
                    }

                    // The tile position moves right after each element and wraps at the column
                    // count. With 4 columns, element 4 goes to column 0, row 1.
                    column++;
                    if (column >= DisplayedGraphic.columns) {
                        column = 0;
                        row++;
                    }
                }
                // The brushes are needed only for the fill pass; the grid passes create their own
                // pens.
                colorActive.Dispose();
                colorDisable.Dispose();
                colorHighlight.Dispose();

				// Grid lines are cut to the total drawn width and height so they stop at the
				// bitmap edge.
				int drawnWidth  = DisplayedGraphic.width    * DisplayedGraphic.columns * PixelSize;
				int drawnHeight = DisplayedGraphic.height   * DisplayedGraphic.Rows()  * PixelSize;

                if (DrawPixelGrid) {
					Pen pen = new Pen (PixelGridColor);
                    // One vertical line per pixel boundary, both outer edges included. With width
                    // 8 and 4 columns that gives 33 lines, at x = 0, 10, ... 320 for PixelSize 10.
                    for (int xx = 0 ; xx <= DisplayedGraphic.columns * DisplayedGraphic.width ; xx++) {
						int posX = xx * PixelSize;
						// A line is drawn only when its x lies within the repaint area, edges
						// inclusive.
						if (e.ClipRectangle.Left <= posX && e.ClipRectangle.Right >= posX) {
                            // The line is limited to the part of the repaint area that overlaps
                            // the drawn height. If nothing overlaps, the check below skips it.
                            int lineTop = System.Math.Max (0, e.ClipRectangle.Top);
                            int lineBottom = System.Math.Min (drawnHeight, e.ClipRectangle.Bottom);
                            if (lineBottom > lineTop) {
                                e.Graphics.DrawLine (pen, posX, lineTop, posX, lineBottom);
                            }
                        }
                    }

                    for (int yy = 0 ; yy <= DisplayedGraphic.Rows() * DisplayedGraphic.height ; yy++) {
						int posY = yy * PixelSize;
						if (e.ClipRectangle.Top <= posY && e.ClipRectangle.Bottom >= posY) {
                            int lineLeft = System.Math.Max (0, e.ClipRectangle.Left);
                            int lineRight = System.Math.Min (drawnWidth, e.ClipRectangle.Right);
                            if (lineRight > lineLeft) {
                                e.Graphics.DrawLine (pen, lineLeft, posY, lineRight, posY);
                            }
                        }
                    }
                    pen.Dispose();
                }

                // Element borders use a 2-pixel pen and fall only on tile edges. For width 8 and
                // PixelSize 10 these are every 80 screen pixels.
                if (DrawElementGrid) {
					Pen pen = new Pen (ElementGridColor);
					pen.Width = 2;

					for (int xx = 0 ; xx <= DisplayedGraphic.columns ; xx++) {
						int posX = xx * DisplayedGraphic.width * PixelSize;
						if (e.ClipRectangle.Left <= posX && e.ClipRectangle.Right >= posX) {
                            int lineTop = System.Math.Max (0, e.ClipRectangle.Top);
                            int lineBottom = System.Math.Min (drawnHeight, e.ClipRectangle.Bottom);
                            if (lineBottom > lineTop) {
                                e.Graphics.DrawLine (pen, posX, lineTop, posX, lineBottom);
                            }
                        }
                    }

					for (int yy = 0 ; yy <= DisplayedGraphic.Rows() ; yy++) {
						int posY = yy * DisplayedGraphic.height * PixelSize;
						if (e.ClipRectangle.Top <= posY && e.ClipRectangle.Bottom >= posY) {
                            int lineLeft = System.Math.Max (0, e.ClipRectangle.Left);
                            int lineRight = System.Math.Min (drawnWidth, e.ClipRectangle.Right);
                            if (lineRight > lineLeft) {
                                e.Graphics.DrawLine (pen, lineLeft, posY, lineRight, posY);
                            }
                        }
                    }
                    pen.Dispose();
                }
            }
        }

        /// <summary>
        /// Works out the pixel under the cursor and acts only when it differs from the stored one.
        /// </summary>
        protected override void OnMouseMove (MouseEventArgs e)
        {
            base.OnMouseMove (e);

            if (DisplayedGraphic == null) {
                return;
            }

            GraphicPixel newPixel = MouseToPixel (e.Location);
            if (newPixel != mousePixelPosition) {
                // Handlers run before the stored position is updated, so MousePixelPosition still
                // returns the old pixel during the call.
                OnMousePixelTransition?.Invoke (newPixel, MousePixelPosition);

                if (HighlightMouse) {
                    // Both the old and the new square are invalidated, so the next paint removes
                    // the old highlight and draws the new one.
                    InvalidatePixel (MousePixelPosition);
                    InvalidatePixel (newPixel);
                }

                mousePixelPosition = newPixel;
            }
        }

        /// <summary>
        /// Reports a move to GraphicPixel.Invalid and clears the highlight, so that a later entry
        /// is always seen as a change.
        /// </summary>
        protected override void OnMouseLeave (System.EventArgs e)
        {
            base.OnMouseLeave (e);

            if (DisplayedGraphic == null) {
                return;
            }

            GraphicPixel newPixel = GraphicPixel.Invalid;
            OnMousePixelTransition?.Invoke (newPixel, mousePixelPosition);
            if (HighlightMouse) {
                InvalidatePixel (MousePixelPosition);
            }

            mousePixelPosition = newPixel;

        }
        /// <summary>
        /// Converts control coordinates to a pixel in an element. For example, point (125,37) with
        /// PixelSize 10 gives pixel (12,3). With width and height 8 that is tile column 1 and row
        /// 0, local pixel (4,3), and with 4 columns it is element 1.
        /// </summary>
        public GraphicPixel MouseToPixel (Point mousePosition)
        {
            if (DisplayedGraphic == null) {
                return GraphicPixel.Invalid;
            }

			// Calculate pixel position in the entire image
			int pixelX = mousePosition.X / PixelSize;
            // Integer division drops the part of the square, so every point inside one square maps
            // to the same pixel.
            int pixelY = mousePosition.Y / PixelSize;

            // Calculate the X, Y position in the current element
            int elementX = pixelX / DisplayedGraphic.width;
            int elementY = pixelY / DisplayedGraphic.height;
            pixelX = pixelX % DisplayedGraphic.width;
            pixelY = pixelY % DisplayedGraphic.height;

            // Calculate the element in this position
            int element = DisplayedGraphic.columns * elementY + elementX;

            // Points right of the last column, or in the unfilled part of the last row, are
            // outside every element.
            if (elementX >= DisplayedGraphic.columns || element >= DisplayedGraphic.elements) {
                return GraphicPixel.Invalid;
            }

            return new GraphicPixel (pixelX, pixelY, element);
        }

        /// <summary>
        /// This is the inverse of MouseToPixel: it returns the screen square of a pixel, using the
        /// element's row and column from the graphic. DisplayedGraphic must not be null.
        /// </summary>
        public Rectangle PixelToRect (GraphicPixel pixel)
        {
			DisplayedGraphic.GetRowAndColumn (pixel.element, out int row, out int col);
            return new Rectangle ((pixel.x + col * DisplayedGraphic.width) * PixelSize, (pixel.y + row * DisplayedGraphic.height) * PixelSize, PixelSize, PixelSize);
        }

        public void InvalidatePixel (GraphicPixel pixel)
        {
            // Invalid pixels, such as the one stored after the mouse leaves, are ignored, so no
            // area is repainted for them.
            if (pixel.IsValidPixel) {
                Invalidate (PixelToRect (pixel));
            }
        }

        /// <summary>
        /// Writes the value into the displayed graphic and repaints only that one square. A graphic
        /// must already be assigned.
        /// </summary>
        public void SetPixel (GraphicPixel pixel, int value)
        {
            DisplayedGraphic.SetPixel (pixel, value);
            InvalidatePixel (pixel);
        }
    }
}
