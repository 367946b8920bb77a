/*
 * A WPF control that draws up to six data series from a shared list of GraphPoint samples as a
 * right-aligned, time-stamped line chart, with value labels, axis titles and an optional legend.
 * OnRender calls UpdateDraw. UpdateDraw collects the newest visible samples and their value range,
 * and DrawIt picks a value step, lays out the grid, draws clipped line segments and time marks,
 * then the labels. Layout fields such as chart_x, chart_width, gridwidth, gridheight and yorigin
 * are shared by all drawing methods. They are set by Grid_SizeChangedCalc and corrected by
 * RedrawGrid mid-draw, so the drawing order matters. Mouse drag and wheel change IndexOffset and
 * zoom and then request a redraw, and Update shifts a scrolled-back view.
 */
namespace LoggerGraphControl
{
    using System;
    using System.Windows.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for GraphControl.xaml
    /// </summary>
    public partial class GraphControl : UserControl, INotifyPropertyChanged
    {
        private GraphInterval interval;
        public GraphInterval Interval {
            get { return interval; }
            set { interval = value; }
        }

        /// <summary>
        /// Last valid index into zooms, which has eight entries.
        /// </summary>
        public const int zoom_max = 7;

        /// <summary>
        /// Time-per-pixel factors. gridwidth is divided by zooms[zoom], and time marks fall every
        /// 10 * zooms[zoom] time units, so marks stay the same pixel distance apart at every zoom.
        /// </summary>
        public double[] zooms = { 1, 2, 3, 6, 12, 30, 60, 120};
        /// <summary>
        /// Index into zooms, kept within 0..zoom_max by OnMouseWheel.
        /// </summary>
        public int zoom;

        private String label_XAxis = "";
        private String label_YAxis = "";

        /// <summary>
        /// X and Y titles drawn by DrawAxisTitles. Setting them does not trigger a redraw.
        /// </summary>
        public string L_XAxis {
            get { return label_XAxis; }
            set { label_XAxis = value; }
        }

        public string L_YAxis {
            get { return label_YAxis; }
            set { label_YAxis = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies bindings, which resolve against this control because the constructor makes it
        /// its own DataContext.
        /// </summary>
        public void RaisePropertyChanged(string propName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        bool dragResetEnabled = false;
        /// <summary>
        /// Set by Update to true whenever the rounded IndexOffset is nonzero, that is while the
        /// view is scrolled back from the newest sample.
        /// </summary>
        public bool DragResetEnabled {
            get { return dragResetEnabled; }
            set {
                dragResetEnabled = value;
                RaisePropertyChanged("DragResetEnabled");
            }
        }

        /// <summary>
        /// Pixel margins around the axis text. They also set the legend band height and the
        /// distances between text rows.
        /// </summary>
        private int _xAxisTextOffset = 10;
        private int _yAxisTextOffset = 10;

        // Labels
        private List<string> _PointName = new List<string>(){ "1", "2", "3", "4", "5", "6" };
        /// <summary>
        /// Names appear in the legend. An index of 6 or more is ignored, and a negative index makes
        /// the List indexer throw.
        /// </summary>
        public void SetPointName(int index, String name)
        {
            if (index < 6)
            {
                _PointName[index] = name;
            }
        }

        // Units

        public delegate string GetUnitStringDelegate();
        /// <summary>
        /// Optional. When set, its text is appended to every Y-axis value label and, in
        /// parentheses, to the Y-axis title.
        /// </summary>
        public GetUnitStringDelegate GetUnitString;
        public delegate float UnitsFormatDelegate(float value);
        /// <summary>
        /// Optional conversion into display units. It is applied to the range in UpdateDraw and to
        /// each plotted value in DrawIt, so the scale and the lines agree.
        /// </summary>
        public UnitsFormatDelegate UnitsFormat;
        public delegate float UnitsFormatDiffDelegate(float value);
        public UnitsFormatDiffDelegate UnitsFormatDiff;

        // data
        private List<GraphPoint> graphpoints;

        /// <summary>
        /// Read directly on every render. The last element is drawn at the right edge, so samples
        /// are expected oldest first with ascending PointTime.
        /// </summary>
        public List<GraphPoint> GraphPoints
        {
            get { return graphpoints; }
            set { graphpoints = value; }
        }

        private bool updateGraph;
        /// <summary>
        /// Checked and then cleared by Update. Setting it raises PropertyChanged, but Update clears
        /// it through the field without an event.
        /// </summary>
        public bool UpdateGraph
        {
            get { return updateGraph; }
            set {
                updateGraph = value;
                RaisePropertyChanged("UpdateGraph");
            }
        }

        float[] _PointMax;
        float[] _PointMin;
        /// <summary>
        /// Only enabled series count toward the value range, are drawn, and are listed in the
        /// legend.
        /// </summary>
        bool[] _PointEnabled;
        Brush[] _PointColour;

        /// <summary>
        /// Number of samples collected by the last UpdateDraw.
        /// </summary>
        int graph_buffer_size;
        /// <summary>
        /// How many samples back from the newest one the right edge sits. It is fractional during a
        /// drag and rounded wherever it selects samples; 0 is the live view.
        /// </summary>
        double IndexOffset;
        /// <summary>
        /// X position of the last mouse point in a left-button drag, and 0 when no drag is running.
        /// While nonzero, DrawIt keeps the previous vertical scale.
        /// </summary>
        double touchx;
        /// <summary>
        /// Pixel row where value 0 is drawn. A value v lands at yorigin - v * gridheight /
        /// heightscale.
        /// </summary>
        int yorigin;
        int yorigin_n_1;
        int heightscale_n_1;
        /// <summary>
        /// Left edge of the plot area, to the right of the rotated Y title, the value labels and
        /// their margins.
        /// </summary>
        int chart_x;
        int chart_height;
        int chart_width;
        int legend_height;
        /// <summary>
        /// Pixels per unit of PointTime difference. Sample x positions come from timestamps, while
        /// the drawing loops step one gridwidth per sample.
        /// </summary>
        double gridwidth;
        /// <summary>
        /// Pixel distance between horizontal grid lines, which represents heightscale value units.
        /// </summary>
        int gridheight;
        int gridheight_n_1;
        /// <summary>
        /// X position of the newest sample, on the right edge of the plot.
        /// </summary>
        int gridxorigin;
        int y_axis_text_width;
        int y_axis_text_width_n_1;
        int y_axis_label_height;
        int text_height;
        int right_border;

        public GraphControl()
        {
            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;
            InitializeComponent();

            // Every redraw request here goes through Application.Current.Dispatcher, so an
            // Application object must exist even when the control is hosted without one.
            if (Application.Current == null)
                new Application(); // create Application object first, if it doesn't yet exist 

            // ActualWidth and ActualHeight are still 0 here, so chart_height and chart_width come
            // out negative and OnRender draws nothing until they are recalculated.
            Grid_SizeChangedCalc(null, null);
            // chart_x is set only here and in RedrawGrid. Grid_SizeChangedCalc reads it for
            // gridxorigin, so the call above used 0.
            chart_x = y_axis_text_width + _yAxisTextOffset * 2 + y_axis_label_height;

            yorigin_n_1 = yorigin;
            IndexOffset = 0;
            touchx = 0;
            graph_buffer_size = 0;

            // Value step per grid line used until DrawIt first chooses one.
            heightscale = 1;
            heightscale_n_1 = heightscale;

            _PointMax = new float[6];
            _PointMin = new float[6];
            _PointEnabled = new bool[6];
            _PointColour = new Brush[6];
            // All six series start enabled. Colours are fixed per index below.
            for (int ii = 0; ii < 6; ii++)
            {
                _PointMax[ii] = 1e38f;
                _PointMin[ii] = -1e38f;
                _PointEnabled[ii] = true;
            }
                
            _PointColour[0] = Brushes.Red;
            _PointColour[1] = Brushes.Orange;
            _PointColour[2] = Brushes.Yellow;
            _PointColour[3] = Brushes.Lime;
            _PointColour[4] = Brushes.LightBlue;
            _PointColour[5] = Brushes.Magenta;
            
            y_axis_text_width = 0;
            y_axis_text_width_n_1 = 0;

            DragResetEnabled = false;
        }
         
        /// <summary>
        /// Takes effect on the next render; no redraw is requested here. Indexes of 6 or more are
        /// ignored, and negative ones throw.
        /// </summary>
        public void EnablePoint(int index)
        {
            if (index < 6)
            {
                _PointEnabled[index] = true;
            }
        }

        public void DisablePoint(int index)
        {
            if (index < 6)
            {
                _PointEnabled[index] = false;
            }
        }

        // only will work if on Dispatcher thread
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Skips drawing until the layout gives a plot of more than 50 by 50 pixels, such as
            // before the first real size is known.
            if ((chart_height > 50) && (chart_width > 50)) // Safety Zone!
                UpdateDraw(drawingContext);
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Derives grid and plot geometry from the measured width of a time label in the current
        /// font. For example, a label 50 px wide gives gridwidth 10 at zoom 0, with marks every 10
        /// units, and gridwidth 10/6 at zoom 3, with marks every 60 units. Both give 100 px between
        /// marks.
        /// </summary>
        private void Grid_SizeChangedCalc(object sender, SizeChangedEventArgs e)
        {
            // calc the grid width based on the sensor text
            string sensor_example = "00:00:00";
            FormattedText textsize_text = GetFormattedText(sensor_example);
            gridwidth = (float)textsize_text.Width * 2f / 10f / zooms[zoom];
            right_border = (int)(textsize_text.Width / 4 + 1);
            text_height = (int)(textsize_text.Height);
            gridheight = text_height * 2;
            gridheight_n_1 = gridheight;
            // Leaves room below the plot for the time labels, the X title, the margins, 2 px at
            // the top and the legend band.
            chart_height = (int)(this.ActualHeight) - text_height * 2 - _xAxisTextOffset * 2 - 2 - legend_height;
            // Integer division snaps the default zero line to a whole grid step near mid-height.
            // For example, height 300 and step 28 give 300/28=10, then /2=5, then *28=140.
            yorigin = chart_height / gridheight / 2 * gridheight;
            // Uses the label width measured by the last RedrawGrid, so the width settles over
            // successive renders.
            chart_width = (int)(this.ActualWidth) - y_axis_text_width - right_border - _yAxisTextOffset * 2 - y_axis_label_height;
            gridxorigin = chart_x + chart_width - 1;
        }

        /// <summary>
        /// Recalculates the layout and then redraws. Dispatcher.Invoke runs InvalidateVisual
        /// synchronously on the UI thread.
        /// </summary>
        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Grid_SizeChangedCalc(sender, e);
            Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
        }

        protected void UpdateDraw(DrawingContext drawingContext)
        {
            // OnMouseWheel only flags a zoom change, and gridwidth for the new zoom is computed
            // here before it is used.
            if (zoom_changed)
            {
                Grid_SizeChangedCalc(null, null);
                zoom_changed = false;
            }

            // Number of sample steps that fit across the control. The loop below runs to <=, so it
            // may collect one extra sample.
            int sensor_count = (int) ((this.ActualWidth) / gridwidth);
            graph_buffer_size = 0;

            float minvalue = 1e38F;
            float maxvalue = -1e38F;

            List<GraphPoint> graph_buffer = new List<GraphPoint>();

            {
                for (int counter = 0; counter <= sensor_count; counter++)
                {
                    // Stops early when the list runs out of older samples, or when there is no
                    // list at all.
                    if ((graphpoints == null) || ((counter + Round(IndexOffset)) >= graphpoints.Count)) {
                        break;
                    }

                    // Entry 0 of the buffer is the newest visible sample. For example, with Count
                    // 100 and an offset of 5, counter 0 takes index 94, counter 1 takes 93, and so
                    // on.
                    graph_buffer.Add(graphpoints[graphpoints.Count - 1 - counter - Round(IndexOffset)]);
                    graph_buffer_size++;

                    for (int ii = 0; ii < 6; ii++)
                    {
                        // Only values that are enabled, have status "OK" and are not NaN set the
                        // range; the same test decides what is drawn.
                        if (_PointEnabled[ii] && string.Equals(graph_buffer[counter].Status[ii], "OK") && !Single.IsNaN(graph_buffer[counter].PointValue[ii]))
                        {
                            maxvalue = Math.Max(graph_buffer[counter].PointValue[ii], maxvalue);
                            minvalue = Math.Min(graph_buffer[counter].PointValue[ii], minvalue);
                        }
                    }
                }
            }

            // No valid value was found, so a range of -1..1 gives the scale calculation a positive
            // span.
            if (maxvalue < minvalue) {
                // reset to some valid values
                maxvalue = 1.0f;
                minvalue = -1.0f;
            }

            if (UnitsFormat != null)
            {
                maxvalue = UnitsFormat(maxvalue);
                minvalue = UnitsFormat(minvalue);
            }

            // With no samples, the grid and labels are still drawn using the last scale, inside a
            // grey frame instead of the white one.
            if (graph_buffer_size > 0) {
                DrawIt(drawingContext, graph_buffer, minvalue, maxvalue);
            } else {
                RedrawGrid(drawingContext);
                drawingContext.DrawRectangle(null, new Pen(Brushes.LightGray, 3), new Rect(chart_x, 2, chart_width, chart_height));
                DrawYAxisLabels(drawingContext);
                DrawAxisTitles(drawingContext);
            }

            DrawLegend(drawingContext);
        }

        private int heightscale;
        private void DrawIt(DrawingContext drawingContext, List<GraphPoint> graph_buffer, float minvalue, float maxvalue)
        {
            double r_edge = gridxorigin - (gridwidth * (graph_buffer_size-1));

            // heightscale 

            if ((int) touchx == 0)
            {
                // The scale is recalculated only when no drag is running, so the axis does not
                // jump while the user drags. The first loop walks candidate steps 1, 2, 5, 10, 20,
                // 50, 100 and so on. A range of 15 stops at 20. A range of 3 stops at base 5 with
                // range raised to 5 and heightscale left at 1.
                float range = maxvalue - minvalue;
                int[] baseNumber = { 1, 2, 5 };
                float[] divNumber = { 2.0f, 2.0f, 2.5f };
                int power = 1;
                int baseNumberCount = 0;

                heightscale = baseNumber[baseNumberCount]; // min starting height
                while (true) {
                    if (range < baseNumber[baseNumberCount]) {
                        range = baseNumber[baseNumberCount];
                        break;
                    } else if (range <= baseNumber[baseNumberCount] * power) {
                        heightscale = baseNumber[baseNumberCount] * power;
                        break;
                    }
                    baseNumberCount++;
                    if (baseNumberCount >= 3) {
                        power*=10;
                        baseNumberCount = 0;
                    }
                }
            
                // yscale fit to data
                gridheight = (int)(heightscale / range * (chart_height - text_height));

                // gridheight first maps heightscale to the full plot height less one text line.
                // This loop then walks down the 1-2-5 steps while each grid line stays at least
                // two text heights apart. For example, with range 15, step 20, 260 px and
                // text_height 14: 346 px becomes 173 for 10, 86 for 5, 34 for 2, and stops because
                // 17 < 28.
                while (true) {
                    int n_heightscale = (int) (heightscale / divNumber[baseNumberCount]);
                    int n_gridheight = (int) (gridheight / divNumber[baseNumberCount]);

                    if (n_heightscale <= 0 || n_gridheight < (2 * text_height)) {
                        break;
                    }
                    heightscale = n_heightscale;
                    gridheight = n_gridheight;

                    baseNumberCount--;
                    if (baseNumberCount < 0) {
                        power /= 10;
                        baseNumberCount = 2;
                    }
                }

                //catch small grids
                while ((chart_height - text_height) / gridheight < 3) {
                    // Ensures at least three grid steps fit. For example, 260/100 gives 2, so the
                    // step shrinks to 86, where 260/86 gives 3.
                    gridheight--;
                }

                float cal;
                // Puts the midpoint of the data range at mid-height. For example, min 10, max 30,
                // step 5, gridheight 40 and chart_height 300 give cal 160 and yorigin 310, so
                // value 20 is drawn at 310-160=150.
                cal = (maxvalue + minvalue) / 2;
                cal = cal / heightscale * gridheight;
                yorigin = (chart_height / 2) + (int)(cal);
                // Grid lines sit at yorigin minus whole steps, so the top one is at yorigin %
                // gridheight. Nudging yorigin keeps that line at least half a text height below
                // the top, so its centred label is not clipped. Abs covers a negative yorigin,
                // since C# remainders take the dividend's sign.
                while (Math.Abs(yorigin % gridheight) < (text_height / 2 + 1)) {
                    yorigin++;
                }
            }

            // RedrawGrid recalculates chart_x and chart_width from the label widths, so it must
            // run before the frame, clipping, marks and legend use them.
            RedrawGrid(drawingContext);

            drawingContext.DrawRectangle(null, new Pen(Brushes.White, 3), new Rect(chart_x, 2, chart_width, chart_height));

            // Truncated to int so it compares equal with the truncated timex below on the oldest
            // sample.
            r_edge = (int)(gridxorigin - (gridwidth * (graph_buffer_size - 1)));

            int timecounter;

            // graph drawing
            timecounter = 0;

            // Walks from the newest sample at the right edge leftwards, one gridwidth per buffered
            // sample, with timecounter indexing the buffer.
            for (double timex = gridxorigin; timex >= r_edge; timex -= gridwidth)
            {
                if (timecounter >= graph_buffer.Count)
                    break;
                
                // The x offset comes from the timestamp difference to the newest sample, not from
                // the sample index, so time gaps show as horizontal gaps.
                double first_time = (int)(graph_buffer[0].PointTime - graph_buffer[timecounter].PointTime) * gridwidth;

                // A grey vertical mark at every nonzero timestamp that is a multiple of 10 *
                // zooms[zoom], provided it lies inside the plot.
                if ((graph_buffer[timecounter].PointTime % (10 * zooms[zoom]) == 0) && (graph_buffer[timecounter].PointTime != 0) && ((gridxorigin - first_time) >= chart_x))
                { 
                    // this is a vertical time mark;
                    drawingContext.DrawLine(new Pen(Brushes.LightGray, 1), new Point(gridxorigin - first_time, 2), new Point(gridxorigin - first_time, chart_height + 2));
                }

                // Every sample except the oldest is joined to the next older one. The oldest
                // sample has no neighbour and gets a stub in the else branch.
                if ((int)timex != (int)r_edge) 
                {
                    double second_time = (int)(graph_buffer[0].PointTime - graph_buffer[timecounter + 1].PointTime) * gridwidth;

                    // Runs from the highest series down, so series 0 is drawn last and ends up on
                    // top. A segment needs both ends valid, so a NaN or non-OK sample leaves a
                    // gap.
                    for (int jj = 5; jj >= 0; jj--)
                    {
                        // draw point
                        if (_PointEnabled[jj] 
                            && string.Equals(graph_buffer[timecounter].Status[jj], "OK")
                            && string.Equals(graph_buffer[timecounter + 1].Status[jj], "OK")
                            && !Single.IsNaN(graph_buffer[timecounter].PointValue[jj])
                            && !Single.IsNaN(graph_buffer[timecounter + 1].PointValue[jj]))
                        {
                            if (UnitsFormat == null) {
                                // Pixel rows follow yorigin - value * gridheight / heightscale.
                                // For example, yorigin 310, value 30, gridheight 40 and step 5
                                // give row 70. TrimmedLine clips the segment to the plot.
                                TrimmedLine(drawingContext, gridxorigin - first_time, yorigin - (int)(((graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale)), gridxorigin - second_time, yorigin - (int)(((graph_buffer[timecounter + 1].PointValue[jj]) * gridheight / heightscale)), _PointColour[jj]);
                            } else {
                                TrimmedLine(drawingContext, gridxorigin - first_time, yorigin - (int)((UnitsFormat(graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale)), gridxorigin - second_time, yorigin - (int)((UnitsFormat(graph_buffer[timecounter + 1].PointValue[jj]) * gridheight / heightscale)), _PointColour[jj]);
                            }
                        }
                    }
                } 
                else
                {
                    // only draw a point if still enough space left 
                    if ((gridxorigin - first_time) >= chart_x)
                    {
                        // A one-pixel horizontal stub marks the oldest sample, so a single-sample
                        // buffer still shows a point.
                        for (int jj = 5; jj >= 0; jj--)
                        {
                            // draw point
                            if (_PointEnabled[jj] 
                                && string.Equals(graph_buffer[timecounter].Status[jj], "OK")
                                && !Single.IsNaN(graph_buffer[timecounter].PointValue[jj]))
                            {
                                if (UnitsFormat == null) {
                                    drawingContext.DrawLine(new Pen(_PointColour[jj], 1), new Point(gridxorigin - first_time, yorigin - (graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale), new Point(gridxorigin - first_time - 1, yorigin - (graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale));
                                } else {
                                    drawingContext.DrawLine(new Pen(_PointColour[jj], 1), new Point(gridxorigin - first_time, yorigin - (UnitsFormat(graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale)), new Point(gridxorigin - first_time - 1, yorigin - (UnitsFormat(graph_buffer[timecounter].PointValue[jj]) * gridheight / heightscale)));
                                }
                            }
                        }
                    }
                }
                timecounter++;
            }

            // x axis
            timecounter = 0;
            
            double labelwidth = 10 * gridwidth; // the width between the labels
            double textpoint = gridxorigin - labelwidth / 2;
            
            for (double timex = gridxorigin; timex >= r_edge; timex -= gridwidth)
            {
                if (timecounter >= graph_buffer.Count)
                    break;
                
                // Same x offset as in the drawing loop, used to match labels to their marks.
                int xpoint = (int)((graph_buffer[0].PointTime - graph_buffer[timecounter].PointTime) * gridwidth);
                
                if ((graph_buffer[timecounter].PointTime % (10 * zooms[zoom]) == 0) && (graph_buffer[timecounter].PointTime != 0) && ((gridxorigin - xpoint) >= chart_x))
                {
                    // this is a sensor time mark;
                    string timestamp;
                    // PointTime is read as seconds since the Unix epoch, with no time zone
                    // conversion, and shown as HH:mm:ss.
                    DateTime time = new DateTime(1970, 1, 1).AddSeconds(graph_buffer[timecounter].PointTime);
                    timestamp = string.Format("{0:HH:mm:ss}", time); 

                    // text
                    FormattedText timeformatted = GetFormattedText(timestamp);
                    // Half the label width plus one pixel, used to centre the label.
                    UInt32 textwidth = (UInt32)(timeformatted.Width / 2 + 1);

                    // text display
                    textpoint = gridxorigin - xpoint - labelwidth / 2;

                    if (textpoint < chart_x)
                    {
                        // The position reduces to gridxorigin - xpoint - textwidth, which centres
                        // the label under its mark, one margin below the plot.
                        drawingContext.DrawText(timeformatted, new Point(chart_x + labelwidth / 2 - (chart_x - textpoint) - textwidth, chart_height + _xAxisTextOffset));
                    }
                    else
                    {
                        drawingContext.DrawText(timeformatted, new Point(chart_x + labelwidth / 2 - (chart_x - textpoint) - textwidth, chart_height + _xAxisTextOffset));
                    }
                    
                }
                timecounter++;
            }

            // Drawn after the lines so the text stays on top.
            DrawYAxisLabels(drawingContext);
            DrawAxisTitles(drawingContext);

            yorigin_n_1 = yorigin;
            heightscale_n_1 = heightscale;
            gridheight_n_1 = gridheight;
            y_axis_text_width_n_1 = y_axis_text_width;
        }

        /// <summary>
        /// Centres the X title under the time labels. The Y title is drawn rotated -90 degrees,
        /// reading bottom to top, at the left edge and centred on the plot height.
        /// </summary>
        private void DrawAxisTitles(DrawingContext drawingContext)
        {
            // x axis title
            string x_title = L_XAxis;
            FormattedText x_title_text = GetFormattedText(x_title);

            // x axis
            drawingContext.DrawText(x_title_text, new Point(chart_x + (chart_width) / 2 - x_title_text.Width / 2, chart_height + _xAxisTextOffset * 2 + x_title_text.Height));
            
            // y axis
            string y_title = L_YAxis;
            if (GetUnitString != null)
                y_title += " (" + GetUnitString() + ")";
            FormattedText y_title_text = GetFormattedText(y_title);
            // Measured during drawing, so RedrawGrid and Grid_SizeChangedCalc use the value from
            // the previous render; it is 0 before the first one.
            y_axis_label_height = (int)y_title_text.Height;

            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.Angle = -90;
            drawingContext.PushTransform(rotateTransform);
            // In the rotated frame, this point maps to x 0 and y chart_height/2 + width/2, so the
            // text runs upward and its midpoint sits at mid-height.
            drawingContext.DrawText(y_title_text, new Point(-(chart_height / 2 + y_title_text.Width / 2), 0));
            drawingContext.Pop();
        }

        /// <summary>
        /// Used both for drawing and for measuring layout, so changes to FontName or Fontsize
        /// change the grid geometry.
        /// </summary>
        public FormattedText GetFormattedText(string text)
        {
            return new FormattedText(
                 text,
                 System.Globalization.CultureInfo.CurrentCulture,
                 FlowDirection.LeftToRight,
                 new Typeface(FontName),
                 Fontsize,
                 Brushes.White);
        }

        /// <summary>
        /// First walks from yorigin down to the lowest grid line above the bottom edge, lowering
        /// the value by one step per line, then labels each line upward. For example, yorigin 150,
        /// step 40 px, heightscale 5 and chart_height 300 give labels from -15.0 at row 270 up to
        /// 15.0 at row 30.
        /// </summary>
        private void DrawYAxisLabels(DrawingContext drawingContext)
        {
            string heightvalue;
            float heighttext = 0;
            int heightline = yorigin;
            while ((heightline + gridheight) < (chart_height - 1))
            {
                heightline += gridheight;
                heighttext -= heightscale;
            }

            // Handles a zero line at or below the bottom edge by moving up until the line is
            // inside the plot.
            while (heightline >= (chart_height - 1))
            {
                heightline -= gridheight;
                heighttext += heightscale;
            }

            while (heightline >= 0)
            {
                if (GetUnitString != null) {
                    heightvalue = string.Format("{0:F1}{1}", heighttext, GetUnitString());
                } else {
                    heightvalue = string.Format("{0:F1}", heighttext);
                }

                FormattedText stringtext = GetFormattedText(heightvalue);
                UInt32 stringsize = (UInt32)(stringtext.Height / 2 + 1);

                if (heightline - (gridheight / 2) < 0)
                {
                    // The label is shifted up by half its height, which centres it on the grid
                    // line.
                    drawingContext.DrawText(stringtext, new Point(_yAxisTextOffset + y_axis_label_height, heightline - stringsize));
                } 
                else
                {
                    drawingContext.DrawText(stringtext, new Point(_yAxisTextOffset + y_axis_label_height, heightline - stringsize));
                }

                heightline -= gridheight;
                heighttext += heightscale;
            }
        }

        /// <summary>
        /// Besides drawing, this sizes the value-label column from the labels on the lowest and
        /// highest grid lines, and resets chart_x and chart_width from it. Everything drawn after
        /// it in the frame depends on those values.
        /// </summary>
        private void RedrawGrid(DrawingContext drawingContext)
        {
            // redraw the gridlines

            string heightvalue;
            int heightline;
            float heighttext = 0;

            heightline = yorigin;

            while ((heightline + gridheight) < chart_height - 1)
            {
                heightline += gridheight;
                heighttext -= heightscale;
            }

            while (heightline >= (chart_height - 1))
            {
                heightline -= gridheight;
                heighttext += heightscale;
            }

            // Value and row of the lowest grid line inside the plot.
            float lowtext = heighttext;
            int lowline = heightline;

            // determine the maximum number size
            y_axis_text_width = 0;
            {
                if (GetUnitString != null)
                {
                    heightvalue = string.Format("{0:F1}{1}", lowtext, GetUnitString());
                }
                else
                {
                    heightvalue = string.Format("{0:F1}", lowtext);
                }

                FormattedText stringtext = GetFormattedText(heightvalue);
                y_axis_text_width = (int)(stringtext.Width);
                // Climbs to the topmost grid line at or below row 0 to measure the highest label.
                while ((lowline - gridheight) >= 0)
                {
                    lowline -= gridheight;
                    lowtext += heightscale;
                }

                if (GetUnitString != null)
                {
                    heightvalue = string.Format("{0:F1}{1}", lowtext, GetUnitString());
                }
                else
                {
                    heightvalue = string.Format("{0:F1}", lowtext);
                }
                
                stringtext = GetFormattedText(heightvalue);

                int lowtextwidth = (int)(stringtext.Width);
                y_axis_text_width = lowtextwidth > y_axis_text_width ? lowtextwidth : y_axis_text_width;

                chart_width = (int)(this.ActualWidth) - y_axis_text_width - right_border - _yAxisTextOffset * 2 - y_axis_label_height;
                chart_x = y_axis_text_width + _yAxisTextOffset * 2 + y_axis_label_height;
            }

            // horizontal gridlines
            heightline = yorigin;

            // Draws the zero line and every grid step above it, down to row 2.
            while (heightline >= 2)
            {
                drawingContext.DrawLine(new Pen(Brushes.LightGray, 1), new Point(chart_x, heightline), new Point(chart_x + chart_width - 1, heightline));
                heightline -= gridheight;
            }
        }

        /// <summary>
        /// Clips a segment to the plot rectangle. A segment fully inside is drawn as is, and one
        /// with both ends past the same edge is dropped. Otherwise the ends are moved onto the left
        /// and right edges, then the top and bottom, by interpolating along the line.
        /// </summary>
        private void TrimmedLine(DrawingContext drawingContext, double x0, double y0, double x1, double y1, Brush colour)
        {
            // top and bottom are y trims
            // left and right are x trims

            int top = 2;
            int bottom = chart_height - 1;
            int left = chart_x;
            int right = chart_x + chart_width - 1;

            if ((y0 >= top) && 
                (y0 <= bottom) && 
                (y1 >= top) && 
                (y1 <= bottom) && 
                (x0 >= left) && 
                (x0 <= right) && 
                (x1 >= left) && 
                (x1 <= right))
            {
                drawingContext.DrawLine(new Pen(colour, 1), new Point(x0, y0), new Point(x1, y1));
                return;
            }

            if ((y0 < top && y1 < top) || 
                (y0 > bottom && y1 > bottom) ||
                (x0 < left && x1 < left) ||
                (x0 > right && x1 > right))
            {
               return;
            }

            double tempx0 = x0;
            double tempy0 = y0;
            double tempx1 = x1;
            double tempy1 = y1;

            // A vertical segment cannot be interpolated in x; it is only rejected here.
            if (tempx0 == tempx1)
            {
                if (tempx0 < left)
                    return;
            } else if (tempx0 < tempx1)
            {
                if (tempx0 < left)
                {
                    // For example, from (0,100) to (20,200) with left 10, the start moves to
                    // (10,150).
                    tempy0 = Interp(tempx0, tempy0, tempx1, tempy1, left);
                    tempx0 = left;    
                }

                if (tempx0 == tempx1)
                {
                    if (tempx0 > right)
                        return;
                } else if (tempx1 > right)
                {
                    tempy1 = Interp(tempx0, tempy0, tempx1, tempy1, right);
                    tempx1 = right;
                }
            } else
            {   // tempx0 > tempx1
                if (tempx1 < left)
                {
                    tempy1 = Interp(tempx0, tempy0, tempx1, tempy1, left);
                    tempx1 = left;
                }

                if (tempx0 == tempx1)
                {
                    if (tempx0 > right)
                        return;
                } else if (tempx0 > right)
                {
                    tempy0 = Interp(tempx0, tempy0, tempx1, tempy1, right);
                    tempx0 = right;
                }
            }

            if (tempy0 == tempy1)
            {
                if (tempy0 < top)
                    return;
            } else if (tempy0 < tempy1)
            {
                if (tempy0 < top)
                {
                    // Arguments are swapped relative to the x pass, so Interp returns the x
                    // coordinate where the line meets the given row.
                    tempx0 = Interp(tempy0, tempx0, tempy1, tempx1, top);
                    tempy0 = top;
                }

                if (tempy0 == tempy1)
                {
                    if (tempy0 > bottom)
                        return;
                } else if (tempy1 > bottom)
                {
                    tempx1 = Interp(tempy0, tempx0, tempy1, tempx1, bottom);
                    tempy1 = bottom;
                }
            } else
            {   // tempy0 > tempy1
                if (tempy1 < top)
                {
                    tempx1 = Interp(tempy0, tempx0, tempy1, tempx1, top);
                    tempy1 = top;
                }

                if (tempy0 == tempy1)
                {
                    if (tempy0 > bottom)
                        return;
                } else if (tempy0 > bottom)
                {
                    tempx0 = Interp(tempy0, tempx0, tempy1, tempx1, bottom);
                    tempy0 = bottom;
                }
            }

            drawingContext.DrawLine(new Pen(colour, 1), new Point(tempx0, tempy0), new Point(tempx1, tempy1));
        }

        /// <summary>
        /// Evaluates the straight line through (a0,b0) and (a1,b1) at a. Callers call it only when
        /// a0 and a1 differ.
        /// </summary>
        private double Interp(double a0, double b0, double a1, double b1, double a)
        {
            double m = (b1 - b0) / (a1 - a0);
            double c = b0 - m * a0;
            return m * a + c;
        }

        public void Update()
        {
            // When the view is scrolled back, the offset grows by one, so the view stays on the
            // same samples if one point was appended since the last call. This branch requests no
            // redraw.
            if ((UpdateGraph == true) && (Round(IndexOffset) != 0))
            {
                IndexOffset += 1;
            } else if ((UpdateGraph == true) && ((int)touchx != 0) && (Round(IndexOffset) == 0))
            {
                // During a drag at the live view, the offset also grows by one. It is zeroed if
                // the pending mouse movement, in samples, would take it below 0.
                IndexOffset += 1;
                Point current_mousepos = Mouse.GetPosition(this);
                double adjust_x = (current_mousepos.X - touchx) / gridwidth;
                if ((IndexOffset + adjust_x) < 0)
                    IndexOffset = 0;
            } else if ((UpdateGraph == true) && (Round(IndexOffset) == 0))
            {
                // In the live view with no drag, the control just redraws to show the new data.
                Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
            }

            if (Round(IndexOffset) != 0)
            {
                DragResetEnabled = true;
            } else
            {
                DragResetEnabled = false;
            }

            // Clears the flag through the field, so no PropertyChanged is raised for it.
            updateGraph = false;
        }

        private string fontname = "Arial";
        public string FontName {
            get { return fontname; }
            // Grid geometry is derived from measured text, so a font change recalculates the
            // layout and redraws.
            set {
                fontname = value;
                Grid_SizeChanged(this, null);
            }
        }

        private bool legend_enabled;
        public bool LegendEnabled {
            get { return legend_enabled; }
            set {
                legend_enabled = value;
                // Reserves a band of one text line plus two margins, for example 14 + 20 = 34 px.
                // It uses text_height at the moment of setting, so a later font change does not
                // resize the band.
                if (legend_enabled)
                    legend_height = text_height + 2 * _xAxisTextOffset;
                else
                    legend_height = 0;
                Grid_SizeChanged(this, null);
            }
        }

        private int fontsize = 12;
        public int Fontsize {
            get { return fontsize; }
            set {
                fontsize = value;
                Grid_SizeChanged(this, null);
            }
        }

        /// <summary>
        /// Spaces the names of the enabled series evenly across the plot width. Their combined text
        /// width, plus a 20 px marker and a 5 px gap each, is subtracted, and the rest is split
        /// into legend_count + 1 gaps. For example, width 500, 60 px of names and 3 series give
        /// (500 - 135) / 4 = 91.
        /// </summary>
        void DrawLegend(DrawingContext drawingContext)
        {
            if (!legend_enabled)
                return;
            
            string legendnames = "";
            int legend_count = 0;

            for (int ii = 0; ii < 6; ii++)
            {
                if (_PointEnabled[ii])
                {
                    legendnames += _PointName[ii];
                    legend_count++;
                }
            }

            FormattedText textformatted = GetFormattedText(legendnames);

            int markerlength = 20;
            int markerspacing = 5;
            bool showLineMarker = true;
            int fillablespace = (int)textformatted.Width;
            if (showLineMarker)
            {
                fillablespace += (markerlength + markerspacing) * legend_count;
            }
            
            int legendspacing = (chart_width - fillablespace) / (legend_count + 1);
            int legendstart = chart_x + legendspacing;

            for (int ii = 0; ii < 6; ii++) {
                if (_PointEnabled[ii])
                {
                    Brush textColour = _PointColour[ii];
                    if (showLineMarker)
                    {
                        // Draws a 3 px line in the series colour. The name then turns white,
                        // because the marker already shows the colour.
                        drawingContext.DrawLine(new Pen(_PointColour[ii], 3), new Point(legendstart, (this.ActualHeight) - text_height / 2 - _yAxisTextOffset), new Point(legendstart + markerlength, (this.ActualHeight) - text_height / 2 - _yAxisTextOffset));
                        legendstart += (markerlength + markerspacing);
                        textColour = System.Windows.Media.Brushes.White;
                    }
                    FormattedText textpiece = new FormattedText(_PointName[ii], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontName), Fontsize, textColour); 
                    drawingContext.DrawText(textpiece, new Point(legendstart, (this.ActualHeight) - text_height - _yAxisTextOffset));
                    legendstart += legendspacing + (int)textpiece.Width;
                }
            }
        }

        /// <summary>
        /// Returns to the live view, ends any drag so autoscaling resumes, and redraws.
        /// </summary>
        public void Reset()
        {
            IndexOffset = 0;
            touchx = 0;
            Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 0.5 gives 0, 1.5 gives 2 and 2.5 gives 2.
        /// </summary>
        private int Round(double value)
        {
            return (int)(Math.Round(value));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Starts a drag by recording the pointer X. It is ignored with fewer than three
            // samples, since dragging keeps at least three in view. A press at x below 1 reads as
            // no drag.
            if (graphpoints != null && e.ChangedButton == MouseButton.Left) {
                if (graphpoints.Count < 3)
                    return;
                Point current_mousepos = e.GetPosition(this);
                touchx = current_mousepos.X;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (graphpoints != null && graphpoints.Count > 0 && e.LeftButton == MouseButtonState.Pressed)
            {
                Point current_mousepos = e.GetPosition(this);
                // Converts the pixels moved into samples. For example, 35 px right at gridwidth 10
                // adds 3.5, and dragging right shows older data.
                double adjust_x = (current_mousepos.X - touchx) / gridwidth;
                touchx = current_mousepos.X;

                double new_indexoffset = IndexOffset + adjust_x;
                
                // Offset Count - 3 leaves indexes 2, 1 and 0 visible, so at least three samples
                // remain on screen.
                if (Round(new_indexoffset) > graphpoints.Count - 3)
                    new_indexoffset = graphpoints.Count - 3;

                if (Round(new_indexoffset) < 0)
                    new_indexoffset = 0;

                IndexOffset = new_indexoffset;

                Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (graphpoints != null && e.ChangedButton == MouseButton.Left) {
                // A drag that ends at or past the live edge snaps back to the live view.
                if (Round(IndexOffset) <= 0) {
                    Reset();
                }

                // Ends the drag, so the next DrawIt recalculates the vertical scale.
                touchx = 0;
                Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving the control with the button held counts as a release and ends the drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                OnMouseUp(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
            }
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Entering with the button held starts a new drag from the entry point.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                OnMouseDown(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
            }
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Set by OnMouseWheel; the new gridwidth is computed lazily in UpdateDraw or on the next
        /// wheel notch.
        /// </summary>
        private bool zoom_changed = false;

        /// <summary>
        /// Zooms about the pointer. It finds the sample under the pointer, scales gridwidth by
        /// old/new factor, and picks the offset that keeps that sample under the pointer. For
        /// example, at gridwidth 10, offset 0 and 100 px from the right edge, the sample is 10.
        /// Zooming in from factor 2 (width 5) to factor 1 (width 10) turns sample 20 into offset
        /// 10. Ignored while any button is held.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            if ((e.LeftButton != MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {
                Point current_mousepos = e.GetPosition(this);

                // A notch not yet drawn has left gridwidth at the width of an older zoom.
                if (zoom_changed)
                {
                    Grid_SizeChangedCalc(null, null);
                    zoom_changed = false;
                }

                double sensorwidth = gridwidth;
                
                double new_indexoffset = IndexOffset + (chart_x + chart_width - current_mousepos.X) / sensorwidth;
                sensorwidth *= zooms[zoom];

                // Scrolling down moves to a larger factor, so more time fits in the plot; the
                // index stays within 0..zoom_max.
                if (e.Delta < 0)
                {
                    zoom += 1;
                    if (zoom > zoom_max)
                        zoom = zoom_max;
                }
                else
                if (e.Delta > 0)
                {
                    zoom -= 1;
                    if (zoom < 0)
                        zoom = 0;
                }

                zoom_changed = true;

                sensorwidth /= zooms[zoom];

                double adjust_x = new_indexoffset - (chart_x + chart_width - current_mousepos.X) / sensorwidth;

                // Uses the same Count - 3 limit as dragging.
                if (graphpoints != null && Round(adjust_x) > graphpoints.Count - 3)
                    adjust_x = graphpoints.Count - 3;

                // An offset that rounds to 0 or below snaps to the live view. For example, zooming
                // out with the pointer near the right edge gives a negative offset.
                if (Round(adjust_x) <= 0) {
                    Reset();
                } else {
                    IndexOffset = adjust_x;
                }

                Application.Current.Dispatcher.Invoke(this.InvalidateVisual);
            }
            base.OnMouseWheel(e);
        }
    }
}
