/*
 * Keeps the document's selection as a pixel mask plus a list of closed outline polygons that are
 * traced back out of that mask. In the mask, a blue value of 255 means selected. The rectangle,
 * ellipse, lasso and magic-wand entry points first create the mask or commit any pending move.
 * Next they paint the new shape onto the mask as a replace, add, subtract or XOR step, and then
 * GetGraphicPath retraces the outlines with GetOutline and GetPathFromPoint. A drag is split into
 * two calls: MoveSelection only records a view-space offset and repaints, and
 * MoveSelectionCompleted turns that offset into whole image pixels and moves the polygons. Draw
 * renders the polygons scaled by the zoom and shifted by the pending drag offset.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using MyLib.Pix32;
using Brilator.Painter.UI.WPFCtrl;
using Brilator.Painter.Tools;
using Brilator.Painter.Properties;
using System.Windows.Forms;

namespace Brilator.Painter.Framework
{
  /// <summary>
  /// 绘图框架
  /// </summary>
  public class SelectionManager
  {
    /// <summary>
    /// Supplies the canvas, document size, paint window and work surface that every drawing,
    /// tracing and repaint call goes through; only the constructor sets it.
    /// </summary>
    private Workspace workspace;

    /// <summary>
    /// 类型选择
    /// </summary>
    #region SelectType
    /// <summary>
    /// 钢笔种类选择
    /// </summary>
    public SelectPenTypeDialog PenTypeSelection { set { spt = value; } }

    /// <summary>
    /// The pen selection type 
    /// </summary>
    private SelectPenTypeDialog spt;

    /// <summary>
    /// 是否是增选择区
    /// </summary>
    private bool _isAdd = false;

    /// <summary>
    /// 是否是减选择区
    /// </summary>
    private bool _isSubstract = false;

    /// <summary>
    /// 是否是异或选择区
    /// </summary>
    private bool _isXOR = false;
    #endregion

    /// <summary>
    /// 遮片
    /// </summary>
    private SelectionMask _mask;

    /// <summary>
    /// Blue value of a fully selected mask pixel; the code compares sums of two or four such values
    /// against multiples of it to test whether neighbouring pixels are all selected.
    /// </summary>
    private const int ALL_NUMBER_OF_COLOR = 255;
    /// <summary>
    /// Gets or sets the mask.
    /// </summary>
    /// <value>The mask.</value>
    public SelectionMask Mask
    {
      get { return _mask; }
      // A null assignment is ignored, so once a mask exists this property keeps returning it.
      set
      {
        if (value != null)
        {
          _mask = value;
        }
      }
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public void Dispose()
    {
      if (_mask != null) _mask.Dispose();
    }

    /// <summary>
    /// Gets all selected paths and corresponding points.
    /// </summary>  
    public List<GraphicsPath> AllSelectedPath
    {
      get
      {
        return allSelectedPath;
      }
      // Assigning null stores a fresh empty list, so together with the field initializer the
      // getter never yields null.
      set
      {
        if (value != null)
        {
          allSelectedPath = value;
        }
        else
        {
          allSelectedPath = new List<GraphicsPath>();
        }
      }

    }

    /// <summary>
    /// Draw the gdi+ path
    /// </summary>
    private GraphicsPath selectedPath = new GraphicsPath();

    /// <summary>
    /// Shared scratch matrix: Draw builds translate-then-scale, MoveSelection scale-then-translate,
    /// and MoveSelectionCompleted a pure translate, each after a Reset.
    /// </summary>
    private Matrix mx = new Matrix();
    /// <summary>
    /// Zoom passed to the last Draw call; it converts the view-space drag offsets in deltaX and
    /// deltaY back to image pixels.
    /// </summary>
    private float zoom = 1.00f;
    private const int MASK_INFLATE = 2;

    /// <summary>
    /// Pending drag offset in view units (image pixels times zoom), set by MoveSelection and
    /// cleared by MoveSelectionCompleted and SelectNone.
    /// </summary>
    private float deltaX;
    private float deltaY;


    private bool visible;
    /// <summary>
    /// Gets or sets a value indicating whether visible.
    /// </summary>
    /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
    public bool Visible
    {
      get { return visible; }
      set
      {
        // Setting the same value returns early, so no repaint is requested.
        if (visible == value) return;
        visible = value;
        // Invalidate does nothing while the selection is empty, so hiding or showing an empty
        // selection repaints nothing.
        Invalidate();
      }
    }


    /// <summary>
    /// Closed polygons in image coordinates traced from the mask; GetGraphicPath rebuilds the whole
    /// list after every mask change.
    /// </summary>
    private List<GraphicsPath> allSelectedPath = new List<GraphicsPath>();


    /// <summary>
    /// SelectNone sets this to empty, and IsEmpty and IsSelectionEmpty treat the selection as empty
    /// only while it is empty.
    /// </summary>
    Rectangle bounds;
    /// <summary>
    /// Eight neighbour offsets as {dx, dy} with y growing downward, ordered clockwise from east: E,
    /// SE, S, SW, W, NW, N, NE; GetPathFromPoint turns clockwise by raising the index.
    /// </summary>
    private int[,] Direction = new int[, ]{{1,0},{1,1},{0,1},{-1,1}, 
						                  {-1,0},{-1,-1},{0,-1},{1,-1}};

    private float tolerance = 20f;
    /// <summary>
    /// FillStart copies this into the flood-fill filter before each magic-wand fill.
    /// </summary>
    private bool antialias = true;
    /// <summary>
    /// Colour that FloodFill writes into the target surface; MagicSelect sets white to add to the
    /// selection and black to remove from it.
    /// </summary>
    private Color maskColor = Color.White;

    /// <summary>
    /// Flood-fill filter reused across magic-wand calls; after Apply, its DirtyRectangle bounds the
    /// pixels it touched, which limits both the mask copy and the repaint.
    /// </summary>
    private FloodFillFilter filter = new FloodFillFilter();

    private float degreeOfCanvasRotate;


    /// <summary>
    /// Size of the mask, outline and tempXor surfaces; InitMask sets it, and SelectNone changes it
    /// when the document size has changed.
    /// </summary>
    private int _width;
    private int _height;

    /// <summary>
    /// Polygons returned by GetOutline, held only while GetGraphicPath converts them and set to
    /// null afterwards.
    /// </summary>
    private List<Point[]> path;

    /// <summary>
    /// Seed pixels for tracing, rebuilt by GetGraphicPath from the existing polygon vertices, the
    /// first point of selectedPath with its four neighbours, and selected pixels on the edges of
    /// the update rectangle.
    /// </summary>
    private List<PointF> pathStartPoint = new List<PointF>();

    /// <summary>
    /// 选择区域类型
    /// </summary>
    public ESelectionType SelectionType { get; set; }

    /// <summary>
    /// Gets or sets the selected path.
    /// </summary>
    /// <value>The selected path.</value>
    public GraphicsPath SelectedPath
    {
      get { return selectedPath; }
      set
      {
        // The old path's area is invalidated before the swap and the new one after it, so both
        // outlines get repainted.
        this.Invalidate();
        // The value is cloned, so the caller keeps ownership of its own path; a null value throws
        // from Clone.
        selectedPath = (GraphicsPath)value.Clone();
        this.Invalidate();
      }
    }

    /// <summary>
    /// Gets the bounds.
    /// </summary>
    /// <value>The bounds.</value>
    public Rectangle Bounds
    {
      get
      {
        // A temporary selection reports its single path's bounds, truncated to integers, with no
        // drag offset applied.
        if (this.SelectionType == ESelectionType.TempSelection)
        {
          return Rectangle.Truncate(selectedPath.GetBounds());
        }
        else
        {
          // Otherwise the result is the union of all traced polygons, shifted by the pending drag
          // offset converted to image pixels: deltaX 30 at zoom 2 moves it 15 pixels right. An
          // empty list gives an empty rectangle plus that offset.
          Rectangle temp = Rectangle.Empty;
          foreach (GraphicsPath gp in allSelectedPath)
          {
            // The first path seeds the union because Rectangle.Union with Rectangle.Empty would
            // stretch the result to the origin; (0,0,0,0) combined with (10,10,5,5) gives
            // (0,0,15,15).
            if (temp.IsEmpty)
            {
              temp = Rectangle.Truncate(gp.GetBounds());
            }
            else
            {
              temp = Rectangle.Union(Rectangle.Truncate(gp.GetBounds()), temp);
            }
          }
          temp.Offset((int)(deltaX / zoom), (int)(deltaY / zoom));
          return temp;
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is empty.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
    /// </value>
    public bool IsEmpty
    {
      get
      {
        // selectedPath counts as degenerate when its bounds are empty or under 2 pixels in either
        // size. Only then do the traced paths and the bounds field decide; any larger selectedPath
        // makes the selection non-empty.
        RectangleF bounds = this.selectedPath.GetBounds();
        if (bounds.IsEmpty || selectedPath.GetBounds().Width < 2 || selectedPath.GetBounds().Height < 2)
        {
          if (allSelectedPath.Count == 0 && this.bounds.IsEmpty)
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is selection empty.
    /// no selection region is empty
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is selection empty; otherwise, <c>false</c>.
    /// </value>
    public bool IsSelectionEmpty
    {
      get
      {
        // Unlike IsEmpty, this ignores selectedPath and looks only at the traced polygons and the
        // bounds field.
        if (allSelectedPath.Count == 0 && bounds.IsEmpty)
        {
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Gets or sets the selection matrix, include rotation matrix,flip matrix and so on.
    /// </summary>
    /// <value>The selection matrix.</value>
    public Matrix SelectionMatrix { get; set; }


    private Point[] polygon;

    /// <summary>
    /// Total whole-pixel offset of committed moves since the last retrace or sync;
    /// MoveSelectionCompleted adds to it and passes it to the mask's SetMoveMask.
    /// </summary>
    private int allDeltaX = 0;
    /// <summary>
    /// Gets or sets the moving offset delta X
    /// </summary>
    /// <value>The moving offset delta X.</value>
    public int AllDeltaX
    {
      get { return allDeltaX; }
      set { allDeltaX = value; }
    }

    private int allDeltaY = 0;

    /// <summary>
    /// Gets or sets all delta Y.
    /// </summary>
    /// <value>All delta Y.</value>
    public int AllDeltaY
    {
      get { return allDeltaY; }
      set { allDeltaY = value; }
    }

    /// <summary>
    /// Area last invalidated for a moving selection; MoveSelection repaints it before computing the
    /// next one, and Draw widens it with every outline it paints.
    /// </summary>
    private Rectangle tempMove = Rectangle.Empty;

    /// <summary>
    /// No mask is created here; InitMask builds the mask and its two scratch surfaces on the first
    /// selection.
    /// </summary>
    internal SelectionManager(Workspace workspace)
    {
      this.workspace = workspace;
    }

    private void Invalidate()
    {
      if (!IsEmpty)
      {
        Rectangle update = Bounds;
        // Grows the area by the bounds field's size plus a margin of 5 × max(zoom, 1/zoom) on each
        // side; zoom 2 and zoom 0.5 both give a margin of 10.
        update.Inflate(bounds.Width + (int)(5f * (zoom > 1f ? zoom : 1f / zoom)),
          bounds.Height + (int)(5f * (zoom > 1f ? zoom : 1f / zoom)));
        // Only the corner is mapped into view coordinates; width and height stay in image units.
        PointF pt = workspace.Canvas.PaintWindow.ImageToView(update.Location);
        update.Location = new Point((int)pt.X, (int)pt.Y);
        workspace.Canvas.PaintWindow.Invalidate(update);
      }
    }

    /// <summary>
    /// Selects the none.
    /// </summary>
    public void SelectNone()
    {
      // Repaints before clearing, because after the reset IsEmpty would make Invalidate skip the
      // old outline.
      Invalidate();
      selectedPath.Reset();
      if (allSelectedPath != null) allSelectedPath.Clear();

      if (_mask != null)
      {
        // If the document was resized, the mask is reset to the new size. The outline surface is
        // dropped and GetOutline recreates it on demand, while tempXor is rebuilt at once at the
        // new size.
        if (_width != workspace.Canvas.Document.Width || _height != workspace.Canvas.Document.Height)
        {
          _width = workspace.Canvas.Document.Width;
          _height = workspace.Canvas.Document.Height;
          _mask.Reset(_width, _height);

          if (outline != null)
          {
            outline.Dispose();
            outline = null;
          }

          if (tempXor != null)
          {
            tempXor.Dispose();
            tempXor = null;
          }
          tempXor = new MemorySurface(_width, _height);
        }
        else
        {
          _mask.Reset();
        }
      }

      deltaX = 0f;
      deltaY = 0f;
      allDeltaX = 0;
      allDeltaY = 0;

      bounds = Rectangle.Empty;

      // Returns to path mode and ends any drag, so the next MoveSelection starts fresh.
      SelectionType = ESelectionType.PathSelection;
      isMoving = false;
    }

    /// <summary>
    /// Selects all.
    /// </summary>
    public void SelectAll()
    {
      // Replaces the polygons with one rectangle covering the whole document; selectedPath and the
      // move offsets are left as they were.
      allSelectedPath.Clear();
      GraphicsPath temp = new GraphicsPath();
      temp.Reset();
      temp.AddRectangle(new Rectangle(Point.Empty, workspace.Canvas.Document.Size));
      allSelectedPath.Add(temp);
      // InitMask only creates a mask when none exists; the fills below then mark every pixel of
      // both mask surfaces as selected.
      InitMask();

      if (this._mask != null)
      {
        _mask.MaskSurface.Fill(Pixel.FromColor(Color.White));
        _mask.SrcMaskSurface.Fill(Pixel.FromColor(Color.White));
      }
      Invalidate();
    }

    /// <summary>
    /// Inverses the selection.
    /// </summary>
    public void InverseSelection()
    {
      // Needs an existing mask. SyncSection runs before Inverse so that the flip works on the
      // committed state.
      if (_mask == null) return;
      _mask.SyncSection();
      _mask.Inverse();
      
      // isInverse makes GetOutline scan every pixel of the rectangle for seeds instead of using
      // pathStartPoint, because inverting creates outlines that the old seeds cannot reach.
      isInverse = true;
      GetGraphicPath(new Rectangle(Point.Empty, workspace.Canvas.Document.Size));

      workspace.Canvas.PaintWindow.Invalidate();
    }

    /// <summary>
    /// Converts to stroke.
    /// </summary>
    public void ConvertToStroke()
    {
      // A text layer under edit must be turned into a bitmap layer first; if the user answers No,
      // nothing is stroked.
      if (this.workspace.Canvas.IsTextLayerEdit())
      {
        DialogResult result = CommonLib.UI.MessageWindow.Show(Resources.TextNotEdit, Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

        if (result == DialogResult.Yes)
        {
          this.workspace.Canvas.Document.SetCurrentLayerToBitmapLayer();
        }
        else
        {
          return;
        }
      }

      if (Visible && !IsEmpty)
      {
        // spt must have been supplied through PenTypeSelection before this runs, since it is used
        // without a null check.
        spt.ShowDialog();
      }

      if (allSelectedPath.Count > 0 && spt.IsReturnOk)
      {
        Rectangle updateRegion = Rectangle.Empty;

        using (Bitmap b = workspace.WorkSurface.CreateWrapperBitmap())
        using (Graphics g = Graphics.FromImage(b))
        {
          // The marching outline is hidden while the brush paints and shown again after the edit
          // ends.
          Visible = false;
          workspace.BeginEdit();
          // Each traced polygon becomes one brush stroke that visits every path point in order at
          // full pressure, bracketed by BeginStroke and EndStroke.
          foreach (GraphicsPath tempPath in allSelectedPath)
          {
            workspace.Canvas.Tools.PaintbrushManager.BeginStroke(workspace);
            foreach (PointF point in tempPath.PathPoints)
            {
              PenState pState = new PenState();
              pState.X = point.X;
              pState.Y = point.Y;
              pState.Pressure = 1f;
              workspace.Canvas.Tools.PaintbrushManager.StrokePoint(workspace, pState);
            }
            updateRegion = Rectangle.Union(updateRegion, Rectangle.Ceiling(tempPath.GetBounds()));
            workspace.Canvas.Tools.PaintbrushManager.EndStroke(workspace);
          }
          // The work surface is touched with the image-space region first; the region is then
          // padded by 10 pixels and moved into view coordinates for the window repaint.
          workspace.Touch(updateRegion);
          updateRegion.Inflate(10, 10);
          PointF pt = workspace.Canvas.PaintWindow.ImageToView(updateRegion.Location);
          updateRegion.Location = new Point((int)pt.X, (int)pt.Y);
          workspace.Canvas.PaintWindow.Invalidate(updateRegion);
          workspace.Update();

          workspace.EndEdit();
          // Restarts the outline update timer that MoveSelection stops.
          workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
          Visible = true;
        }
      }
    }

    /// <summary>
    /// Initializes the mask.
    /// </summary>
    private void InitMask()
    {
      // Creates the mask, outline and tempXor surfaces together at document size; does nothing
      // when a mask already exists.
      if (_mask == null)
      {
        _width = workspace.Canvas.Document.Width;
        _height = workspace.Canvas.Document.Height;
        _mask = new SelectionMask(_width, _height);
        outline = new MemorySurface(_width, _height);
        tempXor = new MemorySurface(_width, _height);
      }
    }


    /// <summary>
    /// Initializes the mask.
    /// </summary>
    /// <param name="width">The width of the mask.</param>
    /// <param name="height">The height of the mask.</param>
    private void InitMask(int width, int height)
    {
      // Same lazy creation as the overload above, but at an explicit size.
      if (_mask == null)
      {
        _width = width;
        _height = height;
        _mask = new SelectionMask(_width, _height);
        outline = new MemorySurface(_width, _height);
        tempXor = new MemorySurface(_width, _height);
      }
    }

    /// <summary>
    /// 是否是增选择区
    /// </summary>
    public bool IsAdd
    {
      get { return _isAdd; }
      set { _isAdd = value; }
    }

    /// <summary>
    /// 是否是减选择区
    /// </summary>
    public bool IsSubstract
    {
      get { return _isSubstract; }
      set { _isSubstract = value; }
    }

    /// <summary>
    /// 是否是异或选区
    /// </summary>
    public bool IsXOR
    {
      get { return _isXOR; }
      set { _isXOR = value; }
    }

    /// <summary>
    /// Adds the rectangle selection.
    /// </summary>
    /// <param name="rect">The rect.</param>
    public void AddRectangleSelection(Rectangle rect)
    {
      // The first selection creates and clears the mask; later ones call SyncSelection so any
      // committed move is folded in before new pixels are drawn.
      if (_mask == null)
      {
        InitMask();
        _mask.Reset();
      }
      else
      {
        SyncSelection();//同步mask选区
      }

      // With no existing polygons the new shape replaces the selection, whatever the mode flags
      // say.
      if (allSelectedPath.Count == 0)
      {
        _mask.Reset();
        DrawRectangleMask(rect, Color.White);

        return;
      }
      else if (_isXOR)
      {
        DrawXorRectangleMask(rect);

        return;
      }
      else if (_isAdd == true)
      {
        DrawRectangleMask(rect, Color.White);
      }
      else if (_isSubstract == true)
      {
        DrawRectangleMask(rect, Color.Black);
      }
    }

    /// <summary>
    /// Scratch surface the size of the mask that holds only the newly drawn shape, white on black,
    /// for the XOR combine.
    /// </summary>
    private MemorySurface tempXor;

    /// <summary>
    /// Draws the with XOR mask.
    /// </summary>
    /// <param name="rect">The rect.</param>
    private void DrawXorRectangleMask(Rectangle rect)
    {
      if (tempXor == null)
      {
        tempXor = new MemorySurface(_width, _height);
      }

      // tempXor is cleared to black and the new shape painted white on it, leaving only the new
      // shape for the combine step.
      DrawShape(rect, Color.White, tempXor, true);

      Rectangle UpdateRegion;

      // The combine and retrace cover the new rectangle joined with the current selection, padded
      // by one pixel so edge pixels are included.
      if (!Bounds.IsEmpty)
      {
        UpdateRegion = Rectangle.Union(rect, Bounds);
      }
      else
      {
        UpdateRegion = rect;
      }

      UpdateRegion.Inflate(1, 1);

      DrawXORShapOnMask(UpdateRegion, Color.Black);
      GetGraphicPath(UpdateRegion);

      workspace.Invalidate(UpdateRegion);
    }

    /// <summary>
    /// 绘制异或选择区
    /// </summary>
    /// <param name="update">要更新的矩阵</param>
    /// <param name="color">绘制颜色</param>
    private unsafe void DrawXORShapOnMask(Rectangle update, Color color)
    {
      int x, y;
      int xorColor;
      int maskColor;

      // The loop limits are clamped to the mask size at the high end and to zero at the low end,
      // so a region that reaches past the document is cut to it.
      int height = (update.Y + update.Height) > _height ? _height : (update.Y + update.Height);
      int width = (update.X + update.Width) > _width ? _width : (update.X + update.Width);

      for (y = update.Y > 0 ? update.Y : 0; y < height; y++)
      {
        Pixel* maskP = (this._mask.MaskSurface) [y];
        for (x = update.X > 0 ? update.X : 0; x < width; x++)
        {
          maskColor = maskP[x].B;

          xorColor = (this.tempXor) [y][x].B;

          // A pixel keeps its value only when both the mask and the new shape hold 255 (sum 510).
          // Otherwise it is set to the given colour: mask 255 plus shape 0 sums to 255, so that
          // pixel becomes black.
          if (maskColor + xorColor != ALL_NUMBER_OF_COLOR + ALL_NUMBER_OF_COLOR)
          {
            maskP[x] = Pixel.FromColor(color);
          }
        }
      }
    }

    /// <summary>
    /// Draws the selection.
    /// </summary>
    /// <param name="rect">The rect.</param>
    private void DrawShape(Rectangle rect, Color color, MemorySurface bmpS, bool isClear)
    {
      // Paints onto the surface through a wrapping Bitmap. Both fill and outline are drawn so that
      // the edge pixels are covered as well.
      using (Bitmap b = bmpS.CreateWrapperBitmap())
      using (Graphics g = System.Drawing.Graphics.FromImage(b))
      {
        // isClear first wipes the whole surface to black, which is how the XOR path gets a
        // shape-only surface.
        if (isClear) g.Clear(Color.Black);

        SolidBrush br = new SolidBrush(color);

        Pen p = new Pen(color);
        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        // The shape is chosen by the exact type of the current tool: a rectangle or an ellipse.
        // With any other tool nothing is drawn.
        if (this.workspace.Canvas.CurrentTool.GetType() == typeof(RectangleSelectTool))
        {
          g.FillRectangle(br, rect);
          g.DrawRectangle(p, rect);
        }
        else if (this.workspace.Canvas.CurrentTool.GetType() == typeof(EllipseSelectTool))
        {
          g.FillEllipse(br, rect);
          g.DrawEllipse(p, rect);
        }

        br.Dispose();
        p.Dispose();
      }
    }

    /// <summary>
    /// Draws the shape path.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="color">The color.</param>
    /// <param name="bmpS">The BMP S.</param>
    /// <param name="isClear">if set to <c>true</c> [is clear].</param>
    private void DrawShapePath(GraphicsPath path, Color color, MemorySurface bmpS, bool isClear)
    {
      // Same as DrawShape, but fills and outlines an arbitrary path, which is how lasso shapes
      // reach the mask.
      using (Bitmap b = bmpS.CreateWrapperBitmap())
      using (Graphics g = System.Drawing.Graphics.FromImage(b))
      {
        if (isClear) g.Clear(Color.Black);

        SolidBrush br = new SolidBrush(color);

        Pen p = new Pen(color);

        g.FillPath(br, path);
        g.DrawPath(p, path);

        br.Dispose();
        p.Dispose();
      }
    }

    /// <summary>
    /// Draws the xor path mask.
    /// </summary>
    /// <param name="path">The path.</param>
    private void DrawXorPathMask(GraphicsPath path)
    {
      // Lasso variant of the XOR step: it works the same way as the rectangle version, but takes
      // its bounds from the path and repaints through InTimeInvalidate.
      if (tempXor == null) tempXor = new MemorySurface(_width, _height);

      DrawShapePath(path, Color.White, tempXor, true);

      Rectangle UpdateRegion;

      if (!Bounds.IsEmpty)
      {
        // Ceiling rounds the path's fractional bounds outward so no partly covered pixel is left
        // out.
        UpdateRegion = Rectangle.Union(Rectangle.Ceiling(path.GetBounds()), Bounds);
      }
      else
      {
        UpdateRegion = Rectangle.Ceiling(path.GetBounds());
      }

      UpdateRegion.Inflate(1, 1);

      this.DrawXORShapOnMask(UpdateRegion, Color.Black);
      this.GetGraphicPath(UpdateRegion);

      workspace.Canvas.PaintWindow.InTimeInvalidate();
    }

    /// <summary>
    /// Draws the rectangle mask.
    /// </summary>
    /// <param name="rect">The rect.</param>
    /// <param name="color">The color.</param>
    private void DrawRectangleMask(Rectangle rect, Color color)
    {
      // Draws straight onto the mask without clearing it, so white adds pixels to the selection
      // and black removes them.
      DrawShape(rect, color, _mask.MaskSurface, false);

      Rectangle UpdateRegion;

      if (!Bounds.IsEmpty)
      {
        UpdateRegion = Rectangle.Union(rect, Bounds);
      }
      else
      {
        UpdateRegion = rect;
      }

      // A one-pixel pad so the retrace also sees the boundary pixels just outside the union.
      UpdateRegion.Inflate(1, 1);
      this.GetGraphicPath(UpdateRegion);
      workspace.Invalidate(UpdateRegion);
    }

    /// <summary>
    /// 绘制椭圆遮片
    /// </summary>
    public void AddEllipseSelection(Rectangle rect)
    {
      if (_mask == null)
      {
        InitMask();
        _mask.Reset();
      }
      else
      {
        SyncSelection();//同步mask选区
      }

      if (allSelectedPath.Count == 0)
      {
        _mask.Reset();
        DrawEllipseMask(rect, Color.White);

        return;
      }
      else if (_isXOR)
      {
        // Ellipses share the rectangle XOR routine; DrawShape draws an ellipse there when the
        // ellipse tool is current.
        DrawXorRectangleMask(rect);

        return;
      }
      else if (_isAdd == true)
      {
        DrawEllipseMask(rect, Color.White);
      }
      else if (_isSubstract == true)
      {
        DrawEllipseMask(rect, Color.Black);
      }
    }

    /// <summary>
    /// Draws the ellipse mask.
    /// </summary>
    /// <param name="rect">The rect.</param>
    /// <param name="color">The color.</param>
    private void DrawEllipseMask(Rectangle rect, Color color)
    {
      // Same as DrawRectangleMask except that the update region is not padded.
      DrawShape(rect, color, _mask.MaskSurface, false);

      Rectangle UpdateRegion;

      if (!Bounds.IsEmpty)
      {
        UpdateRegion = Rectangle.Union(rect, Bounds);
      }
      else
      {
        UpdateRegion = rect;
      }

      this.GetGraphicPath(UpdateRegion);
      workspace.Invalidate(UpdateRegion);
    }

    /// <summary>
    /// 绘制套索遮片
    /// </summary>
    public void AddLassoSelection(GraphicsPath path)
    {
      // Follows the same mask setup and mode order as AddRectangleSelection, drawing a filled path
      // instead of a rectangle.
      if (_mask == null)
      {
        InitMask();
        _mask.Reset();
      }
      else
      {
        SyncSelection();
      }

      if (allSelectedPath.Count == 0)
      {
        _mask.Reset();
        DrawLassoMask(path, Color.White);

        return;
      }
      else if (_isXOR)
      {
        DrawXorPathMask(path);

        return;
      }
      else if (_isAdd == true)
      {
        DrawLassoMask(path, Color.White);
      }
      else if (_isSubstract == true)
      {
        DrawLassoMask(path, Color.Black);
      }
    }

    /// <summary>
    /// Draws the lasso mask.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="color">The color.</param>
    private void DrawLassoMask(GraphicsPath path, Color color)
    {
      DrawShapePath(path, color, _mask.MaskSurface, false);

      Rectangle UpdateRegion;

      if (!Bounds.IsEmpty)
      {
        UpdateRegion = Rectangle.Union(Rectangle.Ceiling(path.GetBounds()), Bounds);
      }
      else
      {
        UpdateRegion = Rectangle.Ceiling(path.GetBounds());
      }

      this.GetGraphicPath(UpdateRegion);
      workspace.Invalidate(UpdateRegion);
    }

    /// <summary>
    /// Magics the select.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    public void MagicSelect(int x, int y)
    {
      // Mask setup matches the shape selections. Below, maskColor is chosen first, and then the
      // fill goes either into tempXor for XOR or straight into the mask.
      if (_mask == null)
      {
        InitMask();
        _mask.Reset();
      }
      else
      {
        SyncSelection();//同步mask选区
      }

      // If polygons exist and no mode flag is set, maskColor keeps its previous value and neither
      // fill branch runs, so GetGraphicPath gets an empty rectangle.
      if (allSelectedPath.Count == 0)
      {
        maskColor = Color.White;
        _mask.Reset();
      }
      else if (_isAdd == true || _isXOR == true)
      {
        maskColor = Color.White;
      }
      else if (_isSubstract == true)
      {
        maskColor = Color.Black;
      }

      Rectangle UpdateRegion = Rectangle.Empty;

      if ((_isXOR == true) && allSelectedPath.Count != 0)
      {
        this.FillStart();
        // tempXor is cleared to black so that, after the flood, only the newly filled region is
        // white before the combine.
        tempXor.Fill(Pixel.FromColor(Color.Black));
        FloodFill(x, y, tempXor);
        if (!Bounds.IsEmpty)
        {
          UpdateRegion = Rectangle.Union(filter.DirtyRectangle, Bounds);
        }
        else
        {
          UpdateRegion = filter.DirtyRectangle;
        }
        // The one-pixel pad lets the combine and the retrace reach the edge of the union.
        UpdateRegion.Inflate(1, 1);
        this.DrawXORShapOnMask(UpdateRegion, Color.Black);
      }
      else if (_isAdd == true || IsSubstract == true || allSelectedPath.Count == 0)
      {
        this.FillStart();
        this.FloodFill(x, y, _mask.MaskSurface);

        if (!Bounds.IsEmpty)
        {
          UpdateRegion = Rectangle.Union(filter.DirtyRectangle, Bounds);
        }
        else
        {
          UpdateRegion = filter.DirtyRectangle;
        }
      }

      // Retraces the outlines inside the changed area and repaints it; FloodFill has set isMagic,
      // so the trace scans the area for seeds.
      this.GetGraphicPath(UpdateRegion);
      workspace.Invalidate(UpdateRegion);
    }

    /// <summary>
    /// Gets or sets the tolerance.
    /// </summary>
    /// <value>The tolerance.</value>
    public float Tolerance
    {
      // The public value is a fraction 0..1; the field holds it as a percentage (0..100).
      get { return tolerance / 100f; }
      set { tolerance = value * 100f; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="SelectionManager"/> is antialias.
    /// </summary>
    /// <value><c>true</c> if antialias; otherwise, <c>false</c>.</value>
    public bool Antialias
    {
      get { return antialias; }
      set { antialias = value; }
    }

    /// <summary>
    /// Fills the start.
    /// </summary>
    private void FillStart()
    {
      // Ensures the scratch surfaces exist, then copies the current antialias and tolerance
      // settings into the filter.
      InitMask();
      filter.Antialias = antialias;
      // tolerance holds a 0..100 value, and the filter receives it divided by 100. For example,
      // the default 20 becomes 0.2.
      filter.Tolerance = tolerance / 100f;
    }

    /// <summary>
    /// Floods the fill.
    /// </summary>
    /// <param name="x">The x.</param>
    /// <param name="y">The y.</param>
    private unsafe void FloodFill(int x, int y, MemorySurface mask)
    {
      // The filter runs on the part of the work surface at the selected layer's ZeroPoint, with
      // the document's size, and writes its result into a temporary document-sized surface.
      using (MemorySurface temp = new MemorySurface(workspace.Canvas.Document.Size))
      {
        filter.SeedPoint = new Point(x, y);
        Surface selectedSurf = workspace.WorkSurface.SubSurface
          (new Rectangle(workspace.Canvas.Document.SelectedLayer.ZeroPoint, workspace.Canvas.Document.Size));
        filter.Apply(selectedSurf, temp);
        // Only the filter's dirty rectangle is copied, which keeps the loop to the filled area.
        int right = filter.DirtyRectangle.X + filter.DirtyRectangle.Width;
        int bottom = filter.DirtyRectangle.Y + filter.DirtyRectangle.Height;

        Pixel* tempSurP;
        Pixel* maskSurP;
        for (int j = filter.DirtyRectangle.Y; j < bottom; j++)
        {
          tempSurP = (temp)[j];
          maskSurP = (mask)[j];
          for (int i = filter.DirtyRectangle.X; i < right; i++)
          {
            // Any pixel with non-zero alpha counts, so antialiased partial edge pixels are fully
            // added to or removed from the selection.
            if (tempSurP[i].A > 0)
            {
              maskSurP[i] = Pixel.FromColor(maskColor);
            }
          }
        }

        // Marks the next GetOutline to scan the whole area for seeds, because a flood fill can
        // create outlines that no existing seed reaches.
        isMagic = true;
      }
    }

    /// <summary>
    /// Copy of the mask in which interior pixels are blackened, so only boundary pixels stay white.
    /// Each traced boundary is then blackened as well, so it is not traced twice.
    /// </summary>
    MemorySurface outline;

    /// <summary>
    /// Gets the outline.
    /// 追踪每个选区，生成的bounds不止一个
    /// </summary>
    /// <returns></returns>
    private unsafe List<Point[]> GetOutline(Rectangle rect)
    {
      List<Point[]> pathToReturn = new List<Point[]>();

      if (_mask != null)
      {

        if (outline == null)
        {
          outline = new MemorySurface(_width, _height);
        }

        // Both surfaces are locked while the copy, the interior removal and the tracing run.
        lock (outline)
        {
          lock (_mask.MaskSurface)
          {
            outline.CopyFrom(_mask.MaskSurface);
            Color blackColor = Color.Black;

            int width = (rect.X + rect.Width + 1) > _width ? _width : (rect.X + rect.Width + 1);
            int height = (rect.Y + rect.Height + 1) > _height ? _height : (rect.Y + rect.Height + 1);
            // The row range starts at max(rect.Y, 1) and stops before height - 1, so jj - 1 and jj
            // + 1 stay inside the mask. For rect (0,0,10,10) on a 100×100 mask, height is 11 and
            // rows 1 to 9 are checked.
            Parallel.For(rect.Y > 0 ? rect.Y : 1, height - 1,
              (jj) =>
              {
                Parallel.For(rect.X > 0 ? rect.X : 1, width - 1,
                  (ii) =>
                  {
                    // A pixel whose four direct neighbours are all 255 is interior and is
                    // blackened, leaving only the white boundary.
                    if ((_mask.MaskSurface) [jj - 1][ii].B + (_mask.MaskSurface) [jj][ii - 1].B
                       + (_mask.MaskSurface) [jj][ii + 1].B + (_mask.MaskSurface) [jj + 1][ii].B 
                       == ALL_NUMBER_OF_COLOR + ALL_NUMBER_OF_COLOR + ALL_NUMBER_OF_COLOR + ALL_NUMBER_OF_COLOR)
                    {
                      outline[jj][ii] = Pixel.FromColor(blackColor);
                    }
                  }
                );
              }
            );

            List<Point> polygon = new List<Point>();

            // Seeded mode: tracing starts only from stored seeds that still show a white boundary
            // pixel. If there are no seeds and neither flag is set, nothing is traced and an empty
            // list is returned.
            if (pathStartPoint.Count > 0 && (isMagic == false) && isInverse == false)
            {
              foreach (PointF point in pathStartPoint)
              {
                if (point.Y >= 0 && point.X >= 0 && point.Y < outline.Height && point.X < outline.Width)
                {
                  if (outline[(int)point.Y][(int)point.X].B == ALL_NUMBER_OF_COLOR)
                  {
                    polygon.AddRange(this.GetPathFromPoint(point));

                    foreach (Point tempPoint in polygon)
                    {
                      // Blackening the traced pixels stops later seeds on the same boundary from
                      // producing a duplicate polygon.
                      outline.Scan0[tempPoint.Y * outline.Stride + tempPoint.X] = Pixel.FromColor(blackColor);
                    }

                    pathToReturn.Add(polygon.ToArray());
                    polygon.Clear();
                  }
                }
              }
            }
            else if (isMagic == true || isInverse == true)
            {
              // Scan mode: every white pixel met row by row starts a new trace. Both flags are
              // cleared afterwards, so the next retrace uses seeds again.
              for (int i = (rect.Y > 0 ? rect.Y : 0); i < height; i++)
              {
                Pixel* pixel_ptr = outline[i];

                for (int j = (rect.X > 0 ? rect.X : 0); j < width; j++)
                {
                  if (pixel_ptr[j].B == ALL_NUMBER_OF_COLOR)
                  {
                    polygon.AddRange(this.GetPathFromPoint(new PointF(j, i)));

                    foreach (Point tempPoint in polygon)
                    {
                      outline.Scan0[tempPoint.Y * outline.Stride + tempPoint.X] = Pixel.FromColor(blackColor);
                    }

                    pathToReturn.Add(polygon.ToArray());
                    polygon.Clear();
                  }
                }
              }

              isMagic = false;
              isInverse = false;
            }
          }
        }
      }
      return pathToReturn;
    }

    /// <summary>
    /// Gets the outline from point.
    /// </summary>
    /// <param name="tpoint">The start point.</param>
    /// <returns></returns>
    private unsafe List<Point> GetPathFromPoint(PointF tpoint)
    {
      // Boundary following over the white pixels of outline, starting with d at east; the start
      // pixel is added to the result at once.
      bool complete = false;

      int d = 0;
      Point first = new Point((int)tpoint.X, (int)tpoint.Y);
      Point p = new Point((int)tpoint.X, (int)tpoint.Y);
      List<Point> tempOutline = new List<Point>();
      tempOutline.Add(first);

      int tempCount = 0;
      bool tempJudge = false;
      bool tempBreak = false;

      // The number of points is capped at the surface's pixel count; a trace that grows past it is
      // discarded and an empty list is returned.
      int maxOutlinePoints = outline.Width * outline.Height;

      while (!complete && !tempJudge)
      {
        tempBreak = false;
        tempCount = 0;
        while (!tempBreak)
        {
          // A neighbour off the mask is skipped by turning one step clockwise.
          if (p.Y + Direction[d, 1] < 0 || p.Y + Direction[d, 1] > _height - 1 || p.X + Direction[d, 0] < 0 || p.X + Direction[d, 0] > _width - 1)
          {
            d++;
            if (d == 8)
            {
              d = 0;
            }
          }
          else if (outline[p.Y + Direction[d, 1]][p.X + Direction[d, 0]].B == ALL_NUMBER_OF_COLOR)
          {
            tempBreak = true;

            p = new Point(p.X + Direction[d, 0], p.Y + Direction[d, 1]);

            // Reaching the start pixel closes the loop, so the start pixel appears again as the
            // last point.
            if (p.X == first.X && p.Y == first.Y)
            {
              complete = true;
            }
            if (tempOutline.Count > maxOutlinePoints)
            {
              tempJudge = true;
              tempOutline.Clear();
              break;
            }
            else
            {
              tempOutline.Add(p);
            }

            // After each step the search direction backs up two steps counter-clockwise: after
            // moving east (d = 0) the next search starts north (d = 6), which keeps the walk
            // hugging the boundary.
            d--;
            if (d == -1) d = 8 - 1;

            d--;
            if (d == -1) d = 8 - 1;
          }
          else
          {
            d++;
            if (d == 8)
            {
              d = 0;
            }
          }

          // Fourteen probes from one pixel cover all eight neighbours, so no white neighbour
          // remains and tracing stops. An isolated pixel returns just itself, and GetGraphicPath
          // later drops it.
          if (++tempCount == 14)
          {
            tempJudge = true;
            break;
          }
        }
      }
      return tempOutline;
    }

    /// <summary>
    /// Determines whether the specified pen state is inside.
    /// </summary>
    /// <param name="penState">State of the pen.</param>
    /// <returns>
    /// 	<c>true</c> if the specified pen state is inside; otherwise, <c>false</c>.
    /// </returns>
    public bool IsInside(PenState penState)
    {
      // Coordinates outside the mask, or a missing mask, count as outside. Coordinates are
      // truncated to integers for the lookup.
      if (_mask == null ||
        penState.X >= _width ||
        penState.X < 0 ||
        penState.Y >= _height ||
        penState.Y < 0)
        return false;


      bool returnValue;
      {
        lock (_mask)
        {
          // Only a pixel with blue exactly 255 counts as inside; partially selected values do not.
          returnValue = (_mask.GetPixel((int)penState.X, (int)penState.Y).B == ALL_NUMBER_OF_COLOR);
        }
      }

      return returnValue;
    }

    /// <summary>
    /// Set by FloodFill and InverseSelection, cleared by GetOutline after a full scan; they switch
    /// the tracer from seeded mode to scan mode.
    /// </summary>
    bool isMagic = false;
    bool isInverse = false;

    /// <summary>
    /// Gets the graphic path. this path will be used when move it
    /// </summary>
    /// <param name="rect">The rect.</param>
    public unsafe void GetGraphicPath(Rectangle rect)
    {
      // The mask must already exist, because Mask.MaskSurface is read without a null check.
      pathStartPoint.Clear();
      if (allSelectedPath.Count > 0)
      {
        foreach (GraphicsPath tempPath in allSelectedPath)
        {
          foreach (PointF pt in tempPath.PathPoints)
          {
            // Vertices of the current polygons that lie strictly inside the mask become seeds.
            if (pt.X > 0 && pt.X < Mask.MaskSurface.Width && pt.Y > 0 && pt.Y < Mask.MaskSurface.Height)
            {
              pathStartPoint.Add(new Point((int)pt.X, (int)pt.Y));
            }
          }
        }
      }

      {
        {
          {
            {
              {
                {
                  if (selectedPath.PointCount > 0)
                  {
                    // When selectedPath has points, its first point becomes a seed. Selected
                    // pixels along the edges of the rectangle are added too, so that shapes cut by
                    // the rectangle's border are found.
                    pathStartPoint.Add(new Point((int)selectedPath.PathPoints[0].X,
                      (int)selectedPath.PathPoints[0].Y));

                    // The far edges are the rectangle's bottom and right coordinates, or the last
                    // mask row and column when those would reach past them. For rect (10,10,20,20)
                    // on 100×100, rows 10 and 30 and columns 10 and 30 are sampled.
                    int maskHeight = (rect.Y + rect.Height) >= Mask.MaskSurface.Height ?
                      Mask.MaskSurface.Height - 1 : (rect.Y + rect.Height);
                    int maskWidth = (rect.X + rect.Width) >= Mask.MaskSurface.Width ?
                      Mask.MaskSurface.Width - 1 : (rect.X + rect.Width);
                    int hy = rect.Y < 0 ? 0 : rect.Y;
                    int wx = rect.X < 0 ? 0 : rect.X;

                    for (int i = rect.X < 0 ? 0 : rect.X; i < maskWidth; i++)
                    {
                      if (Mask.MaskSurface[hy][i].B == ALL_NUMBER_OF_COLOR)
                      {
                        pathStartPoint.Add(new Point(i, hy));
                      }
                      if (Mask.MaskSurface[maskHeight][i].B == ALL_NUMBER_OF_COLOR)
                      {
                        pathStartPoint.Add(new Point(i, maskHeight));
                      }
                    }

                    for (int i = rect.Y < 0 ? 0 : rect.Y; i < maskHeight; i++)
                    {
                      if (Mask.MaskSurface[i][wx].B == ALL_NUMBER_OF_COLOR)
                      {
                        pathStartPoint.Add(new Point(wx, i));
                      }
                      if (Mask.MaskSurface[i][maskWidth].B == ALL_NUMBER_OF_COLOR)
                      {
                        pathStartPoint.Add(new Point(maskWidth, i));
                      }
                    }

                    // Adds the four direct neighbours of selectedPath's first point, clamped to
                    // the mask, in case the point itself sits just off the boundary.
                    pathStartPoint.Add(new Point(((int)selectedPath.PathPoints[0].X - 1) < 0 ?
                      0 : (int)selectedPath.PathPoints[0].X - 1, (int)selectedPath.PathPoints[0].Y));
                    pathStartPoint.Add(new Point(((int)selectedPath.PathPoints[0].X + 1) >= _width ?
                      (int)selectedPath.PathPoints[0].X : (int)selectedPath.PathPoints[0].X + 1, (int)selectedPath.PathPoints[0].Y));
                    pathStartPoint.Add(new Point((int)selectedPath.PathPoints[0].X,
                      (int)selectedPath.PathPoints[0].Y - 1 < 0 ? 0 : (int)selectedPath.PathPoints[0].Y - 1));
                    pathStartPoint.Add(new Point((int)selectedPath.PathPoints[0].X, ((int)selectedPath.PathPoints[0].Y + 1) > _height ?
                      _height - 1 : (int)selectedPath.PathPoints[0].Y + 1));
                  }

                  path = GetOutline(rect);
                  // The traced polygons replace the old list completely.
                  allSelectedPath.Clear();

                  foreach (Point[] small in path)
                  {
                    GraphicsPath gp = new GraphicsPath();
                    // Traces with two points or fewer cannot form a polygon and are skipped.
                    if (small.Length > 2)
                    {
                      gp.AddPolygon(small);
                      allSelectedPath.Add(gp);
                    }
                  }
                  // A fresh trace matches the mask exactly, so the move offsets are zeroed.
                  // SyncSection and SetMoveMask then receive that zero state.
                  allDeltaX = allDeltaY = 0;

                  _mask.SyncSection();
                  _mask.SetMoveMask(allDeltaX, allDeltaY);
                  // Starts the move repaint area from the new bounds.
                  tempMove = this.Bounds;
                  path.Clear();
                  path = null;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills the selections region with color.
    /// </summary>
    /// <param name="color">The color.</param>
    public void Fill(Pixel color)
    {
      if (IsEmpty) return;

      // The fill goes through the mask inside Bounds, offset by the selected layer's ZeroPoint.
      workspace.WorkSurface.Fill(color, _mask.MaskSurface, Bounds, workspace.Canvas.Document.SelectedLayer.ZeroPoint);

      workspace.Invalidate(Bounds);
      this.Invalidate();
    }

    /// <summary>
    /// 擦除选择区域
    /// </summary>
    public void Clear()
    {
      if (IsEmpty) return;

      // Passes the mask and bounds to the workspace, which does the erase.
      workspace.Clear(_mask.MaskSurface, Bounds);
    }

    /// <summary>
    /// 创建选择区的位图
    /// </summary>
    /// <returns>位图</returns>
    public unsafe MemorySurface CreateSelectedSurface()
    {
      if (IsEmpty || _mask == null) return null;

      // The result is sized to Bounds. The copy offset of -(Bounds + layer ZeroPoint) lands the
      // top-left corner of Bounds at (0,0).
      MemorySurface temp = new MemorySurface(Bounds.Size);

      temp.CopyFrom(workspace.WorkSurface,new Point(-(Bounds.X + workspace.Canvas.Document.SelectedLayer.ZeroPoint.X), 
        -(Bounds.Y + workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y)));

      int x = Bounds.X;
      int y = Bounds.Y;
      int width = Bounds.Width;
      int height = Bounds.Height;
      Pixel pixnull = new Pixel(0, 0, 0, 0);

      Parallel.For(0, height,
        (j) =>
        {
          Parallel.For(0, width,
            (i) =>
            {
              // Any pixel whose mask value is not exactly 255 becomes fully transparent, so only
              // fully selected pixels survive.
              if (this._mask.MaskSurface[j + y][i + x].B != ALL_NUMBER_OF_COLOR)
              {
                temp[i, j] = pixnull;
              }
            }
          );
        }
      );

      return temp;
    }

    /// <summary>
    /// Draws the specified g.
    /// </summary>
    /// <param name="g">The g.</param>
    /// <param name="zoom">The zoom.</param>
    /// <param name="degree">The degree.</param>
    public void Draw(Graphics g, float zoom, float degree)
    {
      if (IsEmpty) return;

      // Records the zoom so that later moves and Bounds can convert view offsets; the rotation
      // degree is stored but not used for drawing here.
      mx.Reset();
      this.zoom = zoom;
      degreeOfCanvasRotate = degree;

      // With GDI+'s default prepend order, Scale applies before Translate, so a point maps to
      // point × zoom + delta: (10,5) at zoom 2 with deltaX 30 and deltaY 0 becomes (50,10).
      mx.Translate(deltaX, deltaY);

      mx.Scale(zoom, zoom);

      GraphicsPath gp = (GraphicsPath)selectedPath.Clone();

      gp.Transform(mx);

      // selectedPath is drawn only in TempSelection mode; the traced polygons below are drawn in
      // every mode.
      if (this.SelectionType == ESelectionType.TempSelection)
      {
        DrawingUtil.DrawSelectionPath(g, Color.Black, gp);
      }

      if (gp != null)
      {
        gp.Dispose();
        gp = null;
      }

      for (int i = 0; i < allSelectedPath.Count; i++)
      {
        if (gp != null)
        {
          gp.Dispose();
        }

        gp = (GraphicsPath)allSelectedPath[i].Clone();
        gp.Transform(mx);

        DrawingUtil.DrawSelectionPath(g, Color.Black, gp);
        // The area grows in view units with each painted outline, so the next MoveSelection can
        // repaint everything that was drawn.
        tempMove = Rectangle.Union(Rectangle.Ceiling(gp.GetBounds()),tempMove);
      }

      if (gp != null)
      {
        gp.Dispose();
        gp = null;
      }
    }

    bool isMoving = false;

    /// <summary>
    /// Gets a value indicating whether this instance is moving.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance is moving; otherwise, <c>false</c>.
    /// </value>
    public bool IsMoving
    {
      get { return isMoving; }
    }

    /// <summary>
    /// Moves the selection.
    /// </summary>
    /// <param name="deltaX">The delta X.</param>
    /// <param name="deltaY">The delta Y.</param>
    /// <param name="isFast">是否对速度要求很高</param>
    public void MoveSelection(float deltaX, float deltaY, bool isFast)
    {
      // Only sets the flag and repaints; MoveSelectionCompleted commits the offset.
      isMoving = true;

      GraphicsPath gp;

      if (isFast)
      {
        // Fast mode repaints the paint window directly at the old area, with its corner mapped to
        // view coordinates and a margin of 10.
        PointF pt = workspace.Canvas.PaintWindow.ImageToView(tempMove.Location);
        Rectangle updateRegion = new Rectangle((int)pt.X, (int)pt.Y, tempMove.Width, tempMove.Height);
        updateRegion.Inflate(10, 10);
        workspace.Canvas.PaintWindow.Invalidate(updateRegion);
      }
      else
      {
        workspace.Invalidate(tempMove);
      }
      tempMove = Rectangle.Empty;
      // The outline update timer stays stopped during the drag; MoveSelectionCompleted restarts
      // it.
      workspace.Canvas.PaintWindow.SelectionUpdateTimer.Stop();

      // Only deltaX is cast, so the image offset is truncated before scaling: 7.8 at zoom 1.5
      // becomes 7 × 1.5 = 10.5.
      this.deltaX = (int)deltaX * zoom;
      this.deltaY = (int)deltaY * zoom;

      mx.Reset();
      // With prepend order, Translate applies before Scale, so the bounds computed below are
      // (point + delta) × zoom in view units.
      mx.Scale(zoom, zoom);
      mx.Translate((int)deltaX, (int)deltaY);
      
      for (int i = 0; i < allSelectedPath.Count; i++)
      {
        gp = (GraphicsPath)allSelectedPath[i].Clone();
        gp.Transform(mx);
        tempMove = Rectangle.Union(Rectangle.Ceiling(gp.GetBounds()),tempMove);
      }

      tempMove.Inflate(10, 10);

      if (isFast)
      {
        // tempMove is in view units, so its corner is divided by zoom back into image coordinates
        // before ImageToView maps it.
        PointF pt = workspace.Canvas.PaintWindow.ImageToView(new Point((int)(tempMove.X / zoom), (int)(tempMove.Y / zoom)));
        Rectangle updateRegion = new Rectangle((int)pt.X, (int)pt.Y, tempMove.Width, tempMove.Height);
        workspace.Canvas.PaintWindow.Invalidate(updateRegion);
      }
      else
      {
        workspace.Invalidate(tempMove);
      }
    }


    /// <summary>
    /// Moves the selection completed.
    /// </summary>
    public void MoveSelectionCompleted(bool isUpdateMask)
    {
      isMoving = false;
      if (_mask == null)
        return;

      // This converts the view offset back to the whole image pixels that MoveSelection moved,
      // rounding so a fractional zoom does not lose a pixel.
      int tempdeltaX = (int)System.Math.Round(deltaX / zoom);
      int tempdeltaY = (int)System.Math.Round(deltaY / zoom);

      // The rounded image-pixel offset is added to the running total; for deltaX 10.5 at zoom 1.5
      // that adds 7.
      allDeltaX += tempdeltaX;
      allDeltaY += tempdeltaY;

      // The mask is moved only on request; otherwise it keeps the accumulated offset until a later
      // SetMoveMask or sync.
      if (isUpdateMask)
      {
        _mask.SetMoveMask(allDeltaX, allDeltaY);
      }

      // Polygons are translated in place by whole pixels, and the pending view offset is cleared
      // so Bounds and Draw stop adding it.
      if (deltaX != 0 || deltaY != 0)
      {
        mx.Reset();
        mx.Translate((float)(tempdeltaX), (float)(tempdeltaY));

        deltaX = 0;
        deltaY = 0;

        for (int i = 0; i < allSelectedPath.Count; i++)
        {
          allSelectedPath[i].Transform(mx);
        }
      }
      // Bounds now has no pending offset, so the repaint area matches where the polygons actually
      // are.
      tempMove = Bounds;
      workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
    }

    /// <summary>
    /// 同步选区
    /// </summary>
    public void SyncSelection()
    {
      if (_mask == null)
        return;

      // Bounds includes any pending drag offset, so a selection dragged partly off the canvas
      // falls outside the mask.
      Rectangle rect = Bounds;
      //保证矩阵参数的正确性,为异或选区作准备
      if (rect.X + rect.Width > _width || rect.Y + rect.Height > _height || rect.X < 0 || rect.Y < 0)
      {
        // In that case the mask source is reset and the outlines are retraced over the bounds
        // padded by one pixel.
        _mask.ResetSrc();
        rect.Inflate(1, 1);
        GetGraphicPath(rect);
      }

      // The mask state is committed, and the offsets are zeroed because the mask and polygons now
      // agree.
      _mask.SyncSection();

      allDeltaX = allDeltaY = 0;
    }
  }
}
