using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Brilator.Painter.Framework;
using MyLib.Pix32;
using Brilator.Painter.UI;
using Brilator.Painter.UI.WPFCtrl;



namespace Brilator.Painter.Tools
{
    /// <summary>
    /// Shape工具
    /// </summary>
    public class BaseGraphicsTool : DrawingTool
    {
        /// <summary>
        /// Shape工具图层面板
        /// </summary>
        private LayerPanelCtrl layerPanel;

        /// <summary>
        /// Rotation matrix rebuilt on every pen move to turn the dragged rectangle about the start
        /// point.
        /// </summary>
        private Matrix mx = new Matrix();
        private Point startPoint = Point.Empty;
        Rectangle bounds = Rectangle.Empty;
        Rectangle refresh = Rectangle.Empty;
        private const int INFLATE_OFFSET = 10;
        private Color shapeOutlineColor = Color.Black;


        // current shape type
        private ShapeType typeOfShape;
       
        // used for holding the shape's path
        private GraphicsPath selectedPath;

       // used for holding the shape's rotation at the point of drawing
        private int rotDegree;

        // the following are used for drawing the shapes correctly onto the tmp layer with the correct rotation
        private double tempDegree;
        /// <summary>
        /// x0,y0 is the document centre, used as the pivot. xEnd,yEnd is the rotated pen-down
        /// point.
        /// </summary>
        private float x0, y0, xEnd, yEnd;
        private double cosDegree, sinDegree;

        private bool isDrawShapeLine;
        private bool isPenDown;
        /// <summary>
        /// Shape类型
        /// </summary>
        public ShapeType TypeOfShape
        {
            get { return typeOfShape; }
            set { typeOfShape = value; }
        }

        /// <summary>
        /// Shape代理构造
        /// </summary>
        /// <param name="layerPanel">Shape工具的图层面板</param>
        public BaseGraphicsTool(LayerPanelCtrl layerPanel)
        {
            this.layerPanel = layerPanel;
            typeOfShape = ShapeType.RectangleGraphic;
            selectedPath = new System.Drawing.Drawing2D.GraphicsPath();
        }

        /// <summary>
        /// 处理Shape工具工具优先工作的工作区
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化属性
        /// </summary>
        public override void OnActivate()
        {
            // set on activate as the rotation may have been changed
            rotDegree = -Workspace.Canvas.PaintWindow.Rotation;
            // The view rotation is negated and converted to radians. For example, a view rotation
            // of 90 gives -π/2.
            tempDegree = ((double)rotDegree * Math.PI) / 180;
            // Integer division drops a half pixel. A width of 101 gives a centre x of 50.
            x0 = Workspace.Canvas.Document.Width / 2;
            y0 = Workspace.Canvas.Document.Height / 2;
            cosDegree = Math.Cos(tempDegree);
            sinDegree = Math.Sin(tempDegree);
        }

        /// <summary>
        /// 使时起工作
        /// </summary>
        public override void OnDeactivate()
        {
           
        }

        /// <summary>
        /// 开始绘制形状
        /// </summary>
        /// <param name="e"></param>
        /// <param name="penState"></param>
        public override void OnPenDown(MouseEventArgs e, PenState penState)
        {
            // Only a left-button press starts a shape, and only when the workspace is editable.
            // Otherwise isPenDown stays false, and move and up are ignored.
            if (e.Button == MouseButtons.Left)
            {
                if (Workspace.CheckEditable() == true)
                {


                    // shape lines (while the user is defining the shape
                    // should be get a higher priority than image edits

                    isDrawShapeLine = true;

                    // initialise the shape values
                    if (typeOfShape == ShapeType.RectangleGraphic ||
                        typeOfShape == ShapeType.EllipseGraphic)
                    {

                        // The unrotated start point becomes the rectangle corner and the rotation
                        // pivot. The rotated copy in xEnd,yEnd is used only to measure the drag.
                        startPoint = penState.LocationPoint;

                        // adjust the point pos to compensate for rotation
                        xEnd = (int)((penState.LocationPoint.X - x0) * cosDegree + (penState.LocationPoint.Y - y0) * sinDegree + x0);
                        // This is the inverse rotation of the point about the document centre,
                        // taking it into the unrotated frame of the shape.
                        yEnd = (int)((penState.LocationPoint.Y - y0) * cosDegree - (penState.LocationPoint.X - x0) * sinDegree + y0);
                    }
                    isPenDown = true;
                }
            }
        }

        /// <summary>
        /// 移动鼠标绘制相应的形状
        /// </summary>
        /// <param name="e"></param>
        /// <param name="penState"></param>
        public override void OnPenMove(MouseEventArgs e, PenState penState)
        {
            //判断是否可以进行绘制行为
            if (isPenDown)
            {
                // The previous bounds are kept so that the area the old shape covered is repainted
                // too.
                refresh = bounds;


                if (typeOfShape == ShapeType.RectangleGraphic ||
                       typeOfShape == ShapeType.EllipseGraphic)
                {

                    // first adjust the co-ords to compensate for rotation...     
                    float newXEnd = (float)((penState.LocationPoint.X - x0) * cosDegree + (penState.LocationPoint.Y - y0) * sinDegree + x0);
                    float newYEnd = (float)((penState.LocationPoint.Y - y0) * cosDegree - (penState.LocationPoint.X - x0) * sinDegree + y0);

                    // now create bounds!
                    int width = (int)Math.Abs(xEnd - newXEnd);
                    int height = (int)Math.Abs(yEnd - newYEnd);


                    if ((Control.ModifierKeys & Keys.Shift) != 0)
                    {
                        // Holding Shift forces a square using the geometric mean of the sides. A
                        // 4x9 drag becomes 6x6.
                        width = height = (int)Math.Sqrt(width * height);
                    }

                    bounds = new Rectangle(
                        startPoint.X,
                        startPoint.Y,
                        (newXEnd > xEnd ? 1 : -1) * width,
                        (newYEnd > yEnd ? 1 : -1) * height);

                    bounds = DrawingUtil.GetPositiveSizedRectangle(bounds);

                    // refresh the layer window
                    Workspace.Invalidate(Rectangle.Round(selectedPath.GetBounds()));

                    // have to redraw each time
                    selectedPath.Reset();
                    // The path and matrix are rebuilt from scratch, so rotations do not pile up
                    // across moves.
                    mx.Reset();

                    // rotate around where we first put the mousedown
                    mx.RotateAt((float)rotDegree, startPoint);

                    // the rectangle created from the mouseDrag ops should be the correct location (because it uses all the 
                    // information from where we pointed, and because the rotation was applied whilst recording these mouse positions
                    // we already account for problems in this regard)
                    switch (typeOfShape)
                    {
                        case ShapeType.RectangleGraphic:
                            selectedPath.AddRectangle(bounds);
                            break;

                        case ShapeType.EllipseGraphic:
                            selectedPath.AddEllipse(bounds);
                            break;
                    }

                    refresh = Rectangle.Union(refresh, bounds);
                    selectedPath.Transform(mx);
                    // Doing the union both before and after the transform covers the unrotated and
                    // the rotated extents of the shape.
                    refresh = Rectangle.Union(refresh, bounds);
                    refresh = Rectangle.Union(refresh, Rectangle.Round(selectedPath.GetBounds()));

                    // prevent rotated shape drawlines consume lots of cpu
                    refresh.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);

                    FreshImage(refresh);

                    Workspace.Invalidate(refresh); // let the workspace know we're about to change the screen

                }

            }

        }

        /// <summary>
        /// 实时刷新绘制的界面
        /// </summary>
        /// <param name="rect"></param>
        private void FreshImage(Rectangle rect)
        {
            // Moves only the location into view coordinates. The size stays in image units.
            PointF realCanvasOffsetToScreen = Workspace.Canvas.PaintWindow.ImageToView(rect.Location);
            rect.Location = new System.Drawing.Point((int)(realCanvasOffsetToScreen.X), (int)(realCanvasOffsetToScreen.Y));
            Workspace.Canvas.PaintWindow.Invalidate(rect);
        }

        /// <summary>
        /// 松开鼠标完成形状绘制
        /// </summary>
        /// <param name="e"></param>
        /// <param name="penState"></param>
        public override void OnPenUp(MouseEventArgs e, PenState penState)
        {
            if (isPenDown)
            {

                isDrawShapeLine = false;
            
                // This must run while bounds still holds the last drag, because it does nothing
                // when bounds is empty.
                DrawAndFillShape(penState);

                refresh.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);
                FreshImage(refresh);

                // Clearing bounds stops DrawShape from drawing an outline once the shape has been
                // committed.
                bounds = Rectangle.Empty;

                isPenDown = false;
            }
          
        }

        /// <summary>
        /// 完成形状绘制和填充
        /// </summary>
        /// <param name="penState"></param>
        private void DrawAndFillShape(PenState penState)
        {
            // A click without any movement leaves bounds empty, so no fill happens.
            if (bounds != Rectangle.Empty)
                using (Bitmap src = Workspace.WorkSurface.CreateWrapperBitmap())
                {
                    using (Graphics g = Graphics.FromImage(src))
                    {
                        using (SolidBrush brush = new SolidBrush(Workspace.Color))
                        {
                            // BeginEdit comes before the fill and EndEdit after Touch, so the fill
                            // and its dirty region are committed as one edit.
                            Workspace.BeginEdit();

                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;

                            Rectangle drawBounds = bounds;
                            drawBounds.Location += (Size)(Workspace.Canvas.Document.SelectedLayer.ZeroPoint);
           

                            if (drawBounds.Width < 1)
                            {
                                drawBounds.Width = 1;
                            }

                            if (drawBounds.Height < 1)
                            {
                                drawBounds.Height = 1;
                            }

                            // The fill uses the rotated path, which is in document coordinates;
                            // it is shifted by ZeroPoint onto WorkSurface, as Touch shifts bounds.
                            g.TranslateTransform(Workspace.Canvas.Document.SelectedLayer.ZeroPoint.X, Workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y);
                            g.FillPath(brush, selectedPath);

                            bounds = Rectangle.Round(selectedPath.GetBounds());
                            // The dirty area is grown by INFLATE_OFFSET pixels so antialiased
                            // edges are included.
                            bounds.Inflate(INFLATE_OFFSET, INFLATE_OFFSET);

                            Workspace.Touch(bounds);
                            Workspace.EndEdit();
                        }
                    }
                }
        }

        /// <summary>
        /// Draws the outline preview, but only while a shape is being dragged and its bounds are
        /// not empty.
        /// </summary>
        public void DrawShape(Graphics g)
        {
            if (bounds != Rectangle.Empty)
                if (isDrawShapeLine)
                {
                    using (Pen shapeOutlinePen = new Pen(shapeOutlineColor))
                    {
                        using (SolidBrush shapeOutlineBrush = new SolidBrush(shapeOutlineColor))
                        {
                            Rectangle drawBounds = bounds;

                            if (drawBounds.Width < 1)
                            {
                                drawBounds.Width = 1;
                            }

                            if (drawBounds.Height < 1)
                            {
                                drawBounds.Height = 1;
                            }


                            g.DrawPath(shapeOutlinePen, selectedPath);

                        }
                    }

                }
        }

    }
}
