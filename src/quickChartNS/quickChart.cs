/*
 * Draws a line chart of one or two series of long values into a GDI+ bitmap and returns it. A
 * caller creates an instance with a size, sets options through write-only properties, supplies
 * Values (and optionally ValuesB and Texts), then calls Draw. Draw can also paint only the frame
 * (border, grid cells, axes) and keep it as a background. Later Draw calls then copy that
 * background and paint only the data, labels, header and watermark onto the copy. Colours, fonts,
 * line width, cell size and some flags are static fields, so every instance shares them, and each
 * constructor resets them to their defaults.
 */
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace quickChartNS
{
    class quickChart
    {
        /// <summary>
        /// The image returned by the last Draw. The instance keeps the same reference, so Dispose
        /// frees the caller's image.
        /// </summary>
        private Bitmap bitmap;
        /// <summary>
        /// Graphics for the current Draw; innerDispose releases it at the end of each draw and
        /// before Draw throws.
        /// </summary>
        private Graphics graph;

        /// <summary>
        /// Main series; its length sets how many points and labels Draw produces.
        /// </summary>
        private long[] dataArray;
        /// <summary>
        /// Optional second series; Draw treats a null array as length 0 and then draws one line
        /// only.
        /// </summary>
        private long[] dataArrayB;
        /// <summary>
        /// One label per point of dataArray, used in place of the numbers when showTexts is set.
        /// </summary>
        private string[] textArray;
        /// <summary>
        /// Background image, either passed to Draw or built by Draw(true); while reUseBitmap is set
        /// each Draw paints on a copy of it.
        /// </summary>
        private Bitmap bg;

        /// <summary>
        /// Defaults kept when the constructor gets a non-positive width or height.
        /// </summary>
        private int Width = 512;
        private int Height = 256;
        /// <summary>
        /// Outer margins; the axes and grid sit a further BCS pixels inside them.
        /// </summary>
        private int TopDownSpace = 45;
        private int LeftRightSpace = 45;


        /// <summary>
        /// These pens and fonts are built from the static colours and font settings, and the
        /// setters below rebuild them when those settings change.
        /// </summary>
        private Pen pen_CellPen = new Pen(bgCellColor);
        private Pen pen_BorderColor = new Pen(borderColor);
        private Pen pen_fillColor = new Pen(fillColor,lineWidth);
        private Pen pen_fillColorB = new Pen(fillColorB, lineWidth);
        /// <summary>
        /// The legend font is always 8pt in the family current at construction; the header font
        /// setters do not rebuild it.
        /// </summary>
        private Font font_legendText = new Font(fontFamily, 8f);
        private Font font_headerText = new Font(fontFamily, fontSize, fontStyle);

        /// <summary>
        /// Static settings: every instance reads and writes the same values, and each constructor
        /// resets them.
        /// </summary>
        private static float lineWidth = 1f;
        private static bool independentLines = false;
        /// <summary>
        /// Grid spacing in pixels, also used as the small offsets around the plot area.
        /// </summary>
        private static int BCS = 5; // BackgroundCellSize
        private static float fontSize = 8f;
        private static string fontFamily = "Arial";
        private static FontStyle fontStyle = FontStyle.Regular;
        /// <summary>
        /// -1 lets Draw take the scale top from the data; any value of 0 or more replaces that
        /// maximum.
        /// </summary>
        private static int forceHighestValue = -1;
        private static bool HighQuality = true;

        private static Color bgColor = Color.White;
        private static Color borderColor = Color.Black;
        private static Color bgCellColor = Color.Gainsboro;
        private static Brush fillColor = Brushes.SteelBlue;
        private static Brush fillColorB = Brushes.Orange;
        private static Brush textColor = Brushes.Black;
        private static Brush waterMarkColor = Brushes.Silver;
        private static Brush headerColor = Brushes.Black;

        //actual flags below
        private bool showTexts = false;
        /// <summary>
        /// Labels every point instead of only the first, middle and last.
        /// </summary>
        private bool showAllTexts = false;
        private bool withBGCells = true;
        private bool horizontalLines = false;
        private bool verticalLines = false;
        private bool drawBorder = true;
        /// <summary>
        /// Starts each line with a segment from the origin; when off, Draw moves the x origin left
        /// by BCS.
        /// </summary>
        private bool drawFromNull = true;
        private string headerText = "";
        private string waterMark = "";
        /// <summary>
        /// Suppresses all point labels, axis labels and the High/Low line; Draw sets it itself
        /// whenever a second series is drawn.
        /// </summary>
        private bool noText = false;
        private bool drawArrows = true;
        private bool arrowLineEnd = true;

        /// <summary>
        /// Pixel format for fresh bitmaps; a copy of bg keeps the format of bg.
        /// </summary>
        private PixelFormat pf = PixelFormat.Format16bppRgb555;

        /// <summary>
        /// Rendering settings copied onto the Graphics in Draw; SetQualityLevel overwrites all four
        /// together.
        /// </summary>
        private InterpolationMode interpolationMode = InterpolationMode.Default;
        private CompositingQuality compositingQuality = CompositingQuality.Default;
        private SmoothingMode smoothingMode = SmoothingMode.HighSpeed;
        private PixelOffsetMode pixelOffsetMode = PixelOffsetMode.HighSpeed;

        /// <summary>
        /// When set, Draw copies bg instead of clearing a fresh bitmap and skips the border, grid
        /// and axes.
        /// </summary>
        private bool reUseBitmap = false;

        /// <summary>
        /// quality levels: 
        /// 1 - low;
        /// 2 - medium;
        /// 3 - good;
        /// 4 - HQ;
        /// 0 or something else - low quality
        /// </summary>
        public int SetQualityLevel
        {
            // Level 1 and any unlisted value give the same fastest settings; only level 4 changes
            // interpolation to bicubic.
            set
            {
                switch (value)
                {
                    case 1:
                        interpolationMode = InterpolationMode.Low;
                        compositingQuality = CompositingQuality.HighSpeed;
                        smoothingMode = SmoothingMode.HighSpeed;
                        pixelOffsetMode = PixelOffsetMode.HighSpeed;
                        break;

                    case 2:
                        interpolationMode = InterpolationMode.Default;
                        compositingQuality = CompositingQuality.Default;
                        smoothingMode = SmoothingMode.HighQuality;
                        pixelOffsetMode = PixelOffsetMode.HighSpeed;
                        break;

                    case 3:
                        interpolationMode = InterpolationMode.Default;
                        compositingQuality = CompositingQuality.Default;
                        smoothingMode = SmoothingMode.HighQuality;
                        pixelOffsetMode = PixelOffsetMode.HighQuality;
                        break;

                    case 4:
                        interpolationMode = InterpolationMode.HighQualityBicubic;
                        compositingQuality = CompositingQuality.HighQuality;
                        smoothingMode = SmoothingMode.HighQuality;
                        pixelOffsetMode = PixelOffsetMode.HighQuality;
                        break;
                    default:
                        interpolationMode = InterpolationMode.Low;
                        compositingQuality = CompositingQuality.HighSpeed;
                        smoothingMode = SmoothingMode.HighSpeed;
                        pixelOffsetMode = PixelOffsetMode.HighSpeed;
                        break;
                }
            }
        }

        /// <summary>
        /// Draw colors: 16bit, 24bit or 32bit
        /// </summary>
        public string SetDrawColors
        {
            // Only the exact strings "24bit" and "32bit" are matched; anything else, including
            // other casing, gives 16-bit RGB555.
            set
            {
                switch (value)
                {
                    case "24bit":
                        pf = PixelFormat.Format24bppRgb;
                        break;
                    case "32bit":
                        pf = PixelFormat.Format32bppRgb;
                        break;
                    default:
                        pf = PixelFormat.Format16bppRgb555;
                        break;
                }
            }
        }

        public bool SetHighQuality
        {
            set
            {
                HighQuality = value;
            }
        }

        /// <summary>
        /// Static, so it changes the grid for every instance; 0 makes the grid-count division in
        /// Draw throw whenever a grid option is on.
        /// </summary>
        public int BackgroundCellSize
        {
            set
            {
                BCS = value;
            }
        }

        /// <summary>
        /// Sets the top of the vertical scale, which also becomes the printed highest value; data
        /// above it is drawn above the top of the grid.
        /// </summary>
        public int ForceHighestValue
        {
            set
            {
                forceHighestValue = value;
            }
        }

        /// <summary>
        /// When set, ValuesB gets its own scale instead of sharing the maximum with Values.
        /// </summary>
        public bool IndependentLines
        {
            set
            {
                independentLines = value;
            }
        }

        public string WaterMark
        {
            set
            {
                waterMark = value;
            }
        }

        /// <summary>
        /// ColorTranslator.FromHtml accepts "#RRGGBB" style strings and colour names, and throws on
        /// text it cannot parse.
        /// </summary>
        public string SetWaterMarkColor
        {
            set
            {
                waterMarkColor = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml(value));
            }
        }

        public string SetLineColor
        {
            set
            {
                // The pen is rebuilt so the new brush takes effect at the current line width.
                fillColor = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml(value));
                pen_fillColor = new Pen(fillColor, lineWidth);
            }
        }

        public string SetBLineColor
        {
            set
            {
                fillColorB = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml(value));
                pen_fillColorB = new Pen(fillColorB, lineWidth);
            }
        }

        public string SetTextColor
        {
            set
            {
                textColor = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml(value));
            }
        }

        public string SetHeadercolor
        {
            set
            {
                headerColor = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml(value));
            }
        }

        /// <summary>
        /// The old cell pen is disposed before the replacement is made from the new colour.
        /// </summary>
        public string SetCellColor
        {
            set
            {
                bgCellColor = System.Drawing.ColorTranslator.FromHtml(value);
                pen_CellPen.Dispose();
                pen_CellPen = new Pen(bgCellColor);
            }
        }

        public string SetBorderColor
        {
            set
            {
                borderColor = System.Drawing.ColorTranslator.FromHtml(value);
                pen_BorderColor.Dispose();
                pen_BorderColor = new Pen(borderColor);
            }
        }

        /// <summary>
        /// Used only when Draw clears a fresh bitmap, so it has no effect while a background is
        /// being reused.
        /// </summary>
        public string SetBackgroundColor
        {
            set
            {
                bgColor = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }

        /// <summary>
        /// Stores the array reference as given; Draw reads it at draw time, so later changes to the
        /// array show up in the next chart.
        /// </summary>
        public long[] Values
        {
            set
            {
                dataArray = value;
            }
        }

        public long[] ValuesB
        {
            set
            {
                dataArrayB = value;
            }
        }

        /// <summary>
        /// With ShowTexts on and ShowAllTexts off, Draw throws unless this has exactly as many
        /// entries as Values.
        /// </summary>
        public string[] Texts
        {
            set
            {
                textArray = value;
            }
        }

        /// <summary>
        /// Switches point labels from the numeric values to the Texts entries.
        /// </summary>
        public bool ShowTexts
        {
            set
            {
                showTexts = value;
            }
        }

        public bool ShowAllTexts
        {
            set
            {
                showAllTexts = value;
            }
        }

        /// <summary>
        /// Any one of the three grid flags makes Draw run the grid loop; cells draw both
        /// directions.
        /// </summary>
        public bool DrawBackgroundCells
        {
            set
            {
                withBGCells = value;
            }
        }

        public bool DrawHorizontalLines
        {
            set
            {
                horizontalLines = value;
            }
        }

        public bool DrawVerticalLines
        {
            set
            {
                verticalLines = value;
            }
        }

        public bool DrawFullBorder
        {
            set
            {
                drawBorder = value;
            }
        }

        /// <summary>
        /// Both data pens are disposed and rebuilt with the current brushes at the new width.
        /// </summary>
        public float LineWidth
        {
            set
            {
                lineWidth = value;
                pen_fillColor.Dispose();
                pen_fillColor = new Pen(fillColor, lineWidth);
                pen_fillColorB.Dispose();
                pen_fillColorB = new Pen(fillColorB, lineWidth);
            }
        }

        public string Header
        {
            set
            {
                headerText = value;
            }
        }

        /// <summary>
        /// The header font is rebuilt from the three static font settings each time one of them
        /// changes.
        /// </summary>
        public float HeaderFontSize
        {
            set
            {
                fontSize = value;
                font_headerText.Dispose();
                font_headerText= new Font(fontFamily, fontSize, fontStyle);
            }
        }

        public string HeaderFontFamily
        {
            set
            {
                fontFamily = value;
                font_headerText.Dispose();
                font_headerText = new Font(fontFamily, fontSize, fontStyle);
            }
        }

        /// <summary>
        /// Matching ignores case, and only one style applies at a time; unknown text gives Regular.
        /// </summary>
        public string HeaderFontStyle
        {
            set
            {
                switch(value.ToLower())
                {
                    case "bold":
                        fontStyle = FontStyle.Bold;
                        break;
                    case "italic":
                        fontStyle = FontStyle.Italic;
                        break;
                    case "strikeout":
                        fontStyle = FontStyle.Strikeout;
                        break;
                    case "underline":
                        fontStyle = FontStyle.Underline;
                        break;
                    default:
                        fontStyle = FontStyle.Regular;
                        break;
                }
                font_headerText.Dispose();
                font_headerText = new Font(fontFamily, fontSize, fontStyle);
            }
        }

        /// <summary>
        /// Also widens the usable x range by BCS/2 in Draw when on.
        /// </summary>
        public bool DrawFromNull
        {
            set
            {
                drawFromNull = value;
            }
        }

        /// <summary>
        /// Draw clears showTexts and showAllTexts at its start while this is set.
        /// </summary>
        public bool ShowNoTexts
        {
            set
            {
                noText = value;
            }
        }

        /// <summary>
        /// Outer margin above and below the plot; it changes the grid, the axes and the vertical
        /// scale.
        /// </summary>
        public int topdownSpace
        {
            set
            {
                TopDownSpace = value;
            }
        }

        public int leftrightSpace
        {
            set
            {
                LeftRightSpace = value;
            }
        }

        /// <summary>
        /// Toggles the arrow-tipped axis lines, drawn only when a fresh frame is painted.
        /// </summary>
        public bool DrawArrows
        {
            set
            {
                drawArrows = value;
            }
        }

        /// <summary>
        /// Puts an arrow head on the final segment of each data line.
        /// </summary>
        public bool ArrowLineEnd
        {
            set
            {
                arrowLineEnd = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="W">Width</param>
        /// <param name="H">Height</param>

        public quickChart(int W, int H)
        {
            //resetting default values

            if (W > 0) Width = W;
            // Width and height stay at 512 by 256 when a non-positive size is passed.
            if (H > 0) Height = H;
            try
            { bitmap.Dispose(); }
            catch
            { } //sometimes its failing to dispose

            //locals
            TopDownSpace = 45;
            // The static settings are reset here, so constructing a new instance discards option
            // changes made through any other instance.
            LeftRightSpace = 45;
            lineWidth = 1f;
            BCS = 5; // BackgroundCellSize
            fontSize = 8f;
            fontFamily = "Arial";
            fontStyle = FontStyle.Regular;

            bgColor = System.Drawing.Color.White;
            borderColor = System.Drawing.Color.Black;
            bgCellColor = System.Drawing.Color.Gainsboro;
            fillColor = Brushes.SteelBlue;
            fillColorB = Brushes.Orange;
            textColor = Brushes.Black;
            waterMarkColor =  Brushes.Silver;
            headerColor = Brushes.Black;

            // Pens and fonts are recreated from the reset values so they match the defaults.
            pen_CellPen = new Pen(bgCellColor);
            pen_BorderColor = new Pen(borderColor);
            pen_fillColor = new Pen(fillColor,lineWidth);
            pen_fillColorB = new Pen(fillColorB, lineWidth);
            font_legendText = new Font(fontFamily, 8f);
            font_headerText = new Font(fontFamily, fontSize, fontStyle);

            independentLines = false;
            forceHighestValue = -1;
            showTexts = false;
            showAllTexts = false;
            withBGCells = true;
            horizontalLines = false;
            verticalLines = false;
            drawBorder = true;
            drawFromNull = true;
            headerText = "";
            waterMark = "";
            noText = false;
            drawArrows = true;
            arrowLineEnd = true;
            HighQuality = true;
            
        }

        /// <summary>
        /// With generateBG set, only the frame is drawn, stored as bg and returned; otherwise the
        /// full chart is drawn. A non-null background becomes bg and switches later calls to
        /// painting on copies of it.
        /// </summary>
        public Bitmap Draw(bool generateBG=false, Bitmap background = null)
        {
            if (noText)
            {
                showTexts = false;
                showAllTexts = false;
            }
            // In background mode a missing data array leaves this at 100 so the empty-data check
            // passes; otherwise a null array becomes 0 and Draw throws.
            int dataArrayL = 100;
            try
            {
                dataArrayL = dataArray.GetLength(0);
            }
            catch
            {
                if (!generateBG)
                    dataArrayL = 0;
            }

            // The length rule applies only when Texts are shown for the first, middle and last
            // points alone.
            if (showTexts && !showAllTexts)
            {
                if (textArray.GetLength(0) != dataArrayL)
                {
                    this.innerDispose();
                    throw new Exception("Data and text array length is not match.");
                }
            }

            // The Graphics is released before throwing, as in the length check above.
            if (dataArrayL==0)
            {
                this.innerDispose();
                throw new Exception("Data array is empty!");     
            }

            // A passed background turns reUseBitmap on, and only a background-only call turns it
            // off again, so later calls keep starting from bg.
            if (background != null)
            {
                bg = background;
                reUseBitmap = true;
            }
            
            // A fresh bitmap at the chart size, or a copy of bg so the stored background itself is
            // never painted on.
            if (!reUseBitmap)
            {
                bitmap = new Bitmap(Width, Height, this.pf);
            }
            else
            {
                bitmap = new Bitmap(bg);
                reUseBitmap = true;
            }

            // Background mode always starts from fresh blank bitmaps, whatever was set up above,
            // and draws them in full.
            if (generateBG)
            {
                reUseBitmap = false;
                bitmap.Dispose();
                bitmap = new Bitmap(Width, Height, this.pf);
                bg = new Bitmap(Width, Height, this.pf);
            }

            graph = Graphics.FromImage(bitmap);
                
            // Only a fresh bitmap is cleared, since clearing a copy of bg would erase the
            // background.
            if (!reUseBitmap)
                graph.Clear(bgColor);

            // These four settings come from SetQualityLevel and apply to every shape and string
            // drawn below.
            graph.InterpolationMode = interpolationMode;
            graph.CompositingQuality = compositingQuality;
            graph.SmoothingMode = smoothingMode;
            graph.PixelOffsetMode = pixelOffsetMode;

            if (!reUseBitmap)
            {
                // The rectangle ends at Width-1 and Height-1 so its right and bottom edges fall
                // inside the bitmap.
                if (drawBorder)
                    graph.DrawRectangle(pen_BorderColor, 0, 0, Width - 1, Height - 1);
            }

            // x2Space and y2Space used for drawing single lines
            int x2Space = LeftRightSpace + BCS;
            // With defaults, x2Space and y2Space are both 45 + 5 = 50, the left and top edges of
            // the grid, and y2Coordinate is 256 - 45 = 211.
            int y2Space = TopDownSpace + BCS;

            // second Y line
            int y2Coordinate = Height - TopDownSpace;

            // highestValue and lowestValue collect the data range; drawHeight and drawBottom map
            // values to pixels.
            long highestValue, lowestValue;
            int drawHeight, drawBottom;
            SizeF waterMarkSize;

            // drawing background and basement
            if (!reUseBitmap)
            {
                if ((withBGCells) || (horizontalLines) || (verticalLines))
                {
                    // With defaults colCount = 422 / 5 - 1 = 83 and rowCount = 166 / 5 - 1 = 32,
                    // so vertical lines run x 50 to 460 and horizontal lines y 50 to 205.
                    int colCount = (Width - LeftRightSpace * 2) / BCS - 1;
                    int rowCount = (Height - TopDownSpace * 2) / BCS - 1;
                    int bmBottom = y2Coordinate - BCS;
                    int bmRight = Width - LeftRightSpace - BCS;
                    int bmTemp = 0;

                    // One loop serves both directions up to the larger count, and each line is drawn
                    // only while i is below its own count.
                    for (int i = 0; i < Math.Max(colCount, rowCount); i++)
                    {
                        // The offset of line i from the grid's top-left corner, shared by both
                        // directions.
                        bmTemp = i * BCS;
                        if ((verticalLines) || withBGCells)
                            if (i < colCount)
                                graph.DrawLine(pen_CellPen, x2Space + bmTemp, y2Space, x2Space + bmTemp, bmBottom);

                        if ((horizontalLines) || withBGCells)
                            if (i < rowCount)
                                graph.DrawLine(pen_CellPen, x2Space, y2Space + bmTemp, bmRight, y2Space + bmTemp);
                    }

                }

                // The shared border pen gets its caps set for each axis and reset afterwards,
                // because the same pen draws the plain border on later calls.
                if (drawArrows)
                {
                    pen_BorderColor.StartCap = LineCap.ArrowAnchor;
                    // The start point is the top end, so the start cap puts the arrow at the top.
                    graph.DrawLine(pen_BorderColor, x2Space, TopDownSpace, x2Space, y2Coordinate); // Y1, Arrow at top
                    pen_BorderColor.StartCap = LineCap.NoAnchor;

                    pen_BorderColor.EndCap = LineCap.ArrowAnchor;
                    // The x axis sits at Height - y2Space, 206 by default, which matches
                    // drawBottom, so zero values lie on it; the arrow is at the right end.
                    graph.DrawLine(pen_BorderColor, LeftRightSpace, Height - y2Space, Width - LeftRightSpace, Height - y2Space);
                    pen_BorderColor.EndCap = LineCap.NoAnchor;
                }
            }

            // In background-only mode the result is stored as bg and returned. The caller gets the
            // same object as bg, and disposing it breaks later reuse through new Bitmap(bg).
            if (generateBG)
            {
                reUseBitmap = true;
                bg.Dispose();
                bg = bitmap;
                graph.Dispose();
                return bitmap;
            }

            //drawing highest, lowest values
            highestValue = 0;
            // Starts at the largest long so the first data value always becomes the lowest.
            lowestValue = Int64.MaxValue;
            // Vertical pixels for the range zero to highestValue: 256 - 90 - 10 = 156 with
            // defaults.
            drawHeight = Height - (TopDownSpace * 2) - (BCS * 2);
            // Pixel row for the value zero: 211 + 5 - 10 = 206 with defaults, so the highest value
            // lands on y 50, the top of the grid.
            drawBottom = y2Coordinate + BCS - BCS * 2;
            // Without the origin segment the first point moves one cell left, closer to the y
            // axis.
            if (!drawFromNull)
                x2Space -= BCS;
            if (dataArrayL > 0)
            {
                // finding highest&lowest datapoints
                int Wtemp = Width - (LeftRightSpace * 2) - (BCS * 2) + BCS;
                // Wtemp is the horizontal span for the points: 512 - 90 - 10 + 5 = 417, then 415
                // after the BCS/2 cut when drawFromNull is on.
                if (drawFromNull)
                    Wtemp -= BCS / 2;
                int dataArrayBL = 0;
                // A null second series leaves its length at 0.
                try
                {
                    dataArrayBL = dataArrayB.GetLength(0);
                }
                catch { }
                float pointMultiplier = 0f;
                // Both series share one x step taken from the longer one; with 100 points and a
                // span of 415 the step is 4.15, and a 50-point series then fills only the left
                // half.
                if (dataArrayBL > dataArrayL)
                    pointMultiplier = (float)Wtemp / dataArrayBL;
                else
                    pointMultiplier = (float)Wtemp / dataArrayL;

                // Scans Values for its range; the scale still runs from zero, and lowestValue is
                // only printed.
                for (int i = 0; i < dataArrayL; i++)
                {
                    if (highestValue < dataArray[i]) highestValue = dataArray[i];
                    if (lowestValue > dataArray[i]) lowestValue = dataArray[i];
                }

                // Shared scale: the second series widens the range, and labels are turned off
                // because they could belong to either line.
                if ((dataArrayBL > 0) && (!independentLines))
                { 
                    for (int i = 0; i < dataArrayBL; i++)
                    {
                        if (highestValue < dataArrayB[i]) highestValue = dataArrayB[i];
                        if (lowestValue > dataArrayB[i]) lowestValue = dataArrayB[i];
                    }
                    // These fields stay changed after Draw returns, so later calls on this
                    // instance keep labels off until the setters change them.
                    noText = true;
                    showAllTexts = false;
                }

                // A forced value replaces the maximum found in the data.
                if (forceHighestValue > -1) highestValue = forceHighestValue;
                // When all values are 0 or below, the divisor becomes 1 so the scaling below never
                // divides by zero.
                if (highestValue < 1) highestValue = 1;

                float lineX = 0;
                float lineY = 0;
                float lineYp = 0;
                // Labels go one cell below the zero row, 211 with defaults.
                float textY = drawBottom + BCS;
                int oneMarker = 0;
                // Without showAllTexts only this middle point and the last are labelled, for example
                // index 50 of 100.
                if (!noText)
                    oneMarker = dataArrayL / 2;

                //draw starting point

                string markerText = "";
                // Half the label width, used to centre each label under its point.
                float halfText = 0;


                // Point i sits at x2Space + step * (i + 1): with 100 points the first is at 54.15
                // and the last at 465.
                for (int i = 0; i < dataArrayL; i++)
                {
                    // A value of 100 with a highest of 200 maps to 206 - 0.5 * 156 = 128; negative
                    // values land below the zero row.
                    lineY = drawBottom - (float)dataArray[i] / highestValue * drawHeight;
                    if (showTexts)
                        markerText = textArray[i];
                    else
                        markerText = dataArray[i].ToString();

                    if (!noText)
                        halfText = graph.MeasureString(markerText, font_legendText).Width / 2;

                    // The label's left edge, so its centre falls on the point; computed only when
                    // labels can be drawn.
                    if (!noText)
                        lineX = (x2Space + (pointMultiplier * (i + 1))) - halfText;

                    // draw drawings:)
                   
                    if (i == 0)
                    {
                        // The first segment runs from one cell left of x2Space on the zero row up
                        // to the first point.
                        if(drawFromNull)
                            graph.DrawLine(pen_fillColor, x2Space - BCS,drawBottom,(x2Space + pointMultiplier), lineY);
                        if(!noText)
                            graph.DrawString(markerText, font_legendText, textColor, lineX, textY);
                    }
                    else
                    {
                        
                        // Labels every point; the middle and last checks below still run as well.
                        if (showAllTexts)
                            graph.DrawString(markerText, font_legendText, textColor, lineX, textY);

                        if (!noText)
                        {
                            if ((oneMarker == i) && (!noText))
                                graph.DrawString(markerText, font_legendText, textColor, lineX, textY);
                        }
                        // The arrow cap is set before the last segment is drawn, so only that
                        // segment gets it.
                        if (i == dataArrayL - 1)
                        {
                            if (arrowLineEnd)
                                pen_fillColor.EndCap = LineCap.ArrowAnchor;
                            if (!noText)
                                graph.DrawString(markerText, font_legendText, textColor, lineX, textY);
                        }
                       

                        // Each segment joins the previous point (lineYp) to this one, so index 0
                        // draws no segment of its own.
                        graph.DrawLine(pen_fillColor, x2Space + (pointMultiplier * (i)), lineYp, x2Space + (pointMultiplier * (i + 1)), lineY);
                    }

                    // Keeps this point's height as the start of the next segment.
                    lineYp = lineY;

               }
               // The pens stay for the next Draw, so their end arrows are taken off again.
               pen_fillColor.EndCap = LineCap.NoAnchor;

               // Independent scale: the second series gets its own maximum, and labels are turned
               // off after the first line has already been labelled.
               if ((dataArrayBL > 0) && (independentLines))
               {
                   noText = true;
                   showAllTexts = false;
                   highestValue = 0;
                   lowestValue = 10000000;
                   for (int i = 0; i < dataArrayBL; i++)
                   {
                       if (highestValue < dataArrayB[i]) highestValue = dataArrayB[i];
                       if (lowestValue > dataArrayB[i]) lowestValue = dataArrayB[i];
                   }
                   // A forced maximum applies to the second scale as well.
                   if (forceHighestValue > -1) highestValue = forceHighestValue;
               }

                // Same guard as for the first series, keeping the divisor at 1 or more.
                if (highestValue < 1) highestValue = 1;

                lineY = 0;
                lineYp = 0;
                for (int i = 0; i < dataArrayBL; i++)
                {
                    // Same mapping as the first line, with the x step shared so both lines align
                    // point for point.
                    lineY = drawBottom - (float)dataArrayB[i] / highestValue * drawHeight;

                    
                     if (i == 0)
                     {
                         if (drawFromNull)
                             graph.DrawLine(pen_fillColorB, x2Space - BCS, drawBottom, (x2Space + pointMultiplier), lineY);
                     }
                     else
                     {
                        if (i == dataArrayBL - 1)
                        {
                            if (arrowLineEnd)
                                pen_fillColorB.EndCap = LineCap.ArrowAnchor;
                        }

                        graph.DrawLine(pen_fillColorB, x2Space + (pointMultiplier * (i)), lineYp, x2Space + (pointMultiplier * (i + 1)), lineY);
                     }

                     lineYp = lineY;

                 }
                // The cap is removed because the pen is kept for later Draw calls.
                pen_fillColorB.EndCap = LineCap.NoAnchor;
            }

            // drawing header text
            graph.DrawString(headerText, font_headerText, headerColor, x2Space, BCS);

            // drawing highest,lowest text
            if ((highestValue > 0) && (!noText))
            {
                // The highest value is right-aligned against the left margin at the top of the
                // grid, y 40 with defaults.
                graph.DrawString(highestValue.ToString() + " - ", font_legendText, textColor, (LeftRightSpace - graph.MeasureString(highestValue.ToString() + " - ", font_legendText).Width), TopDownSpace - BCS);
                // The mid label is half the highest, truncated: a highest of 7 shows 3.
                graph.DrawString(Math.Truncate(Convert.ToDouble(highestValue) / 2d).ToString() + " - ", font_legendText, textColor, (LeftRightSpace - graph.MeasureString(Math.Truncate(Convert.ToDouble(highestValue) / 2d).ToString() + " - ", font_legendText).Width), TopDownSpace + (drawHeight / 2) - BCS);
                // The zero label is centred vertically on the zero row.
                graph.DrawString("0 - ", font_legendText, textColor, (LeftRightSpace - graph.MeasureString("0 - ", font_legendText).Width), drawBottom - graph.MeasureString("0 - ", font_legendText).Height / 2);

                // The High/Low line sits below the header at BCS * 3 + fontSize, 15 + 8 = 23 with
                // defaults; it is skipped whenever a second series was drawn, because that turns
                // noText on.
                graph.DrawString("High: " + highestValue.ToString() + " / Low: " + lowestValue.ToString(), font_legendText, textColor, x2Space, BCS * 3 + fontSize);
            }
            
            // The watermark is measured so it can be right-aligned inside the right margin and
            // placed one cell above the bottom edge.
            waterMarkSize = graph.MeasureString(waterMark, font_legendText);
            graph.DrawString(waterMark, font_legendText, waterMarkColor, Width - waterMarkSize.Width - LeftRightSpace, Height - waterMarkSize.Height - BCS);
                

            // Only the Graphics is released after every full draw; pens and fonts stay for the next
            // Draw, and the returned bitmap is not released.
            this.innerDispose();
                // The returned image is the same object the instance keeps in bitmap.
                return bitmap;
             
        }


        /// <summary>
        /// Releases only the Graphics; pens, fonts and bitmaps stay.
        /// </summary>
        private void innerDispose()
        {
            if (graph != null)
                graph.Dispose();
        }

        /// <summary>
        /// Pens, fonts and the bitmap are freed here. The bitmap is the same object Draw returned,
        /// so this also disposes the caller's image.
        /// </summary>
        public void Dispose()
        {
            // The pens and fonts are not recreated, so Draw cannot be used again after this.
            pen_CellPen.Dispose();
            pen_BorderColor.Dispose();
            pen_fillColor.Dispose();

            font_legendText.Dispose();
            font_headerText.Dispose();

            bitmap.Dispose();
        }

    }
}
