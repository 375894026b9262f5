/*
 * Owns the painter engine and a fixed set of preset paintbrushes, and connects them to the
 * toolbox, property and color-picker controls. The constructor builds the brush list in
 * ResetBrushes, and the order of its Add calls fixes the list indices that BindToolStrip stores in
 * the button Tags. SetCanvas must run before BindToolStrip, because BindToolStrip and the click
 * handlers dereference the canvas. When a toolbox radio button is checked, ToolBoxItem_Click and
 * SetPaintBrush read the button's Name and Tag. They either switch the canvas to a tool type or
 * make the tagged brush current, which raises CurrentPaintbrushChanged. Painting runs as
 * BeginStroke, StrokePoint calls and EndStroke; StrokePoint and EndStroke add the selected layer's
 * ZeroPoint on the way to the painter and subtract it from the dirty rectangle reported back to
 * the workspace.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Controls;
using Brilator.Painter.Framework;
using Brilator.Painter.Properties;
using Brilator.Painter.Tools;
using Brilator.Painter.UI.WPFCtrl;
using System.Collections.Generic;
using System;
using System.Windows;
using Canvas = Brilator.Painter.Framework.Canvas;

namespace Brilator.Painter.Painting
{
    /// <summary>
    /// Provides a centralized way to manage paintbrushes, the currently selected paintbrush and the painter engine.
    /// </summary>
    public sealed class PaintbrushManager : IDisposable
    {
        /// <summary>
        /// Document canvas supplied by SetCanvas. It is null until then, and BindToolStrip,
        /// DrawBezierCurves, IsSelectionTool and the toolbox click handlers all dereference it.
        /// </summary>
        private Canvas canvas;
        /// <summary>
        /// Preset brushes in the order ResetBrushes adds them. BindToolStrip reads fixed indices up
        /// to 25 from this list, so the add order is part of its contract. Dispose sets the field
        /// to null.
        /// </summary>
        private List<Paintbrush> brushes = new List<Paintbrush>();
        /// <summary>
        /// Pixel-level engine created once in the constructor and owned by this manager. Dispose
        /// disposes it.
        /// </summary>
        private PainterBase painter;
        /// <summary>
        /// Brush handed to the painter in BeginStroke. BeginStroke dereferences it without a null
        /// check, so a brush must have been made current before any stroke starts.
        /// </summary>
        private Paintbrush currentPaintbrush;
        /// <summary>
        /// One slot per BrushCategory, indexed by the enum's int value. ResetBrushes fills only the
        /// Brush and Eraser slots and nothing else in the class writes the array, so any other slot
        /// stays null.
        /// </summary>
        private Paintbrush [] selectedBrush = new Paintbrush [3];
        /// <summary>
        /// Toolbox button that most recently raised Checked, kept so that
        /// _propertyCtrl_paintBrushChanged can retag it and apply it again. It is null until some
        /// bound button has been checked.
        /// </summary>
        private RadioButton currentRadioButton;
        #region Event Handler

        /// <summary>
        /// Called when the value of the CurrentPaintbrush property changes.
        /// </summary>
        public event EventHandler CurrentPaintbrushChanged
        {
            // The explicit accessors route subscriptions to the private delegate field, so that
            // OnCurrentPaintbrushChanged can test that field for null and invoke it directly.
            add { CurrentPaintbrushChangedHandler += value; }
            remove { CurrentPaintbrushChangedHandler -= value; }

        }
        /// <summary>
        /// Multicast delegate behind the event. It is null while there are no subscribers.
        /// </summary>
        private EventHandler CurrentPaintbrushChangedHandler;
        #endregion
        #region Ctrl
        /// <summary>
        /// Set only by BindToolStrip. SetPaintBrush and the property-change handler push the chosen
        /// tool or brush into these controls, so toolbox events must not arrive before binding.
        /// </summary>
        private ToolBoxCtrl _toolBoxCtrl;
        private PropertyCtrl _propertyCtrl;
        private ColorPickerCtrl _colorPickerCtrl;
        #endregion



        /// <summary>
        /// Gets a list of Paintbrush objects held by this manager.
        /// </summary>
        public IList<Paintbrush> Paintbrushes
        {
            // Returns the live list rather than a copy, so a caller that adds, removes or reorders
            // entries shifts the indices BindToolStrip relies on. It returns null after Dispose.
            get { return brushes; }
        }

        /// <summary>
        /// Gets or sets the paintbrush currently selected for painting.
        /// </summary>
        public Paintbrush CurrentPaintbrush
        {
            get { return currentPaintbrush; }
            set
            {
                // The event is raised on every assignment, even when the same brush or null is
                // assigned again, so subscribers cannot treat a notification as proof that the
                // value changed.
                currentPaintbrush = value;
                OnCurrentPaintbrushChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets the Painter object associated with this manager. Painter is the core
        /// engine that paints on a pixel level.
        /// </summary>
        public PainterBase Painter
        {
            get { return this.painter; }
        }

        #region Methods

        /// <summary>
        /// Constructs a new instance of the PaintbrushManager class.
        /// </summary>
        public PaintbrushManager()
        {
            // Nothing else in the class assigns this field, so the Painter property returns the
            // same instance for the manager's whole lifetime.
            this.painter = new Painter();

            // Create the brush list
            ResetBrushes();
        }


        /// <summary>
        /// Disposes of this object and its resources.
        /// </summary>
        public void Dispose()
        {
            // The engine is disposed first, then each Paintbrush in the list, including the
            // bitmaps loaded for the captured-dab presets.
            this.painter.Dispose();
            foreach (Paintbrush bshBrush in brushes)
            {
                bshBrush.Dispose();
            }
            // From here on, Paintbrushes returns null.
            brushes = null;
        }


        /// <summary>
        /// set the Canvas 
        /// </summary>
        public void SetCanvas(Canvas docCanvas)
        {
            // Only stores the reference. It must be called before BindToolStrip, which assigns
            // canvas.ToolBox, and before any toolbox button is clicked.
            canvas = docCanvas;
        }



        /// <summary>
        /// Returns the selected Paintbrush for the specified BrushCategory.
        /// </summary>
        /// <param name="category">The BrushCategory to retrieve the Paintbrush for.</param>
        public Paintbrush GetSelectedPaintbrush(BrushCategory category)
        {
            // Plain array read. For a category whose int value is 0, 1 or 2, it returns that slot,
            // which is null unless ResetBrushes filled it. Any other value throws
            // IndexOutOfRangeException.
            return selectedBrush[(int)category];
        }

        /// <summary>
        /// Prepares the PaintbrushManager to perform a stroke on a Workspace object.
        /// </summary>
        /// <param name="workspace">The Workspace object that will be painted on.</param>
        public void BeginStroke(Workspace workspace)
        {
            // Erasers take the workspace's second color and every other category takes its main
            // color. This overwrites whatever Color the preset set in ResetBrushes, such as the
            // White given to the erasers.
            if (currentPaintbrush.Category == BrushCategory.Eraser)
            {
                currentPaintbrush.Color = workspace.SecondColor;
            }
            else
            {
                currentPaintbrush.Color = workspace.Color;
            }

            painter.PreserveAlpha = workspace.IsOpaqueLayer;

            // The mask is used only when the selection is both non-empty and visible. A hidden
            // selection paints as if nothing were selected.
            if (!workspace.Selection.IsEmpty && workspace.Selection.Visible)
            {
                painter.SelectionMask = workspace.Selection.Mask;
                Rectangle rect = workspace.Selection.Bounds;

                // Selection bounds are offset by the selected layer's ZeroPoint, the same offset
                // StrokePoint adds to pen positions. For example, bounds (10,20,50,40) with
                // ZeroPoint (100,5) become (110,25,50,40), and the size is kept.
                painter.SelectionBounds = new Rectangle(
                    rect.X + workspace.Canvas.Document.SelectedLayer.ZeroPoint.X,
                    rect.Y + workspace.Canvas.Document.SelectedLayer.ZeroPoint.Y,
                    rect.Width,
                    rect.Height);

                // ZeroPoint is assigned only in this branch, so without a visible selection the
                // painter keeps whatever value it held before this call.
                painter.ZeroPoint = workspace.Canvas.Document.SelectedLayer.ZeroPoint;
            }
            else
            {
                // Clearing both values stops a mask left from an earlier stroke from clipping this
                // one.
                painter.SelectionMask = null;
                painter.SelectionBounds = Rectangle.Empty;
            }


            // The surfaces and the freshly colored brush are all assigned before
            // painter.BeginStroke, so the stroke begins with this workspace's state rather than a
            // previous one.
            painter.CanvasSurface = workspace.WorkSurface;
            painter.OriginalSurface = workspace.OriginalSurface;
            painter.Paintbrush = currentPaintbrush;

            painter.BeginStroke();
        }


        /// <summary>
        /// Performs a single paint action at a specified point.
        /// </summary>
        /// <param name="composer">The Workspace to paint on.</param>
        /// <param name="penState">The state of the input device at the moment.</param>
        public void StrokePoint(Workspace composer, PenState penState)
        {
            // Pen coordinates get the selected layer's ZeroPoint added before they reach the
            // painter. For example, pen (30,40) with ZeroPoint (100,5) paints at (130,45), and the
            // pen pressure is passed through unchanged.
            painter.StrokePoint(penState.X + composer.Canvas.Document.SelectedLayer.ZeroPoint.X,
                                penState.Y + composer.Canvas.Document.SelectedLayer.ZeroPoint.Y,
                                penState.Pressure);

            // The painter's dirty rectangle is shifted back by the same ZeroPoint before Touch.
            // For example, a dirty X of 120 with ZeroPoint.X 100 touches X 20 on the workspace,
            // and the width and height stay the same.
            composer.Touch(new Rectangle(painter.DirtyRectangle.X - composer.Canvas.Document.SelectedLayer.ZeroPoint.X,
                                         painter.DirtyRectangle.Y - composer.Canvas.Document.SelectedLayer.ZeroPoint.Y,
                                         painter.DirtyRectangle.Width,
                                         painter.DirtyRectangle.Height));
        }


        /// <summary>
        /// Hands one curve to the painter from four pen states. Only each state's X and Y are
        /// passed, with no ZeroPoint offset, followed by a constant final argument of 1. No Touch
        /// call is made.
        /// </summary>
        public void DrawBezier(PenState penState1, PenState penState2, PenState penState3, PenState penState4)
        {
            this.painter.DrawBezierCurve(
                                     penState1.X, penState1.Y,
                                     penState2.X, penState2.Y,
                                     penState3.X, penState3.Y,
                                     penState4.X, penState4.Y,
                                     1);
        }

        /// <summary>
        /// Takes a flat array of Bezier points and gives the painter a translated copy. Unlike
        /// StrokePoint it calls no Touch on any workspace.
        /// </summary>
        public void DrawBezierCurves(PointF[] allBezier, float p)
        {
            // Curve points are in document coordinates; like StrokePoint, shift them into layer coordinates.
            var zero = canvas.Document.SelectedLayer.ZeroPoint;
            // This reads the canvas field, so SetCanvas must have run. Array.ConvertAll builds a
            // new array and leaves allBezier unchanged, and the final argument is the constant 1f.
            this.painter.DrawBezierCurves(Array.ConvertAll(allBezier, pt => new PointF(pt.X + zero.X, pt.Y + zero.Y)), 1f);
        }

        /// <summary>
        /// Ends a stroke and finalizes painting.
        /// </summary>
        /// <param name="composer">The Workspace that this Paintbrush is painting on.</param>
        public void EndStroke(Workspace composer)
        {
            // The painter finishes the stroke before its dirty rectangle is read, so Touch
            // receives the rectangle as it stands after EndStroke.
            painter.EndStroke();

            // Same ZeroPoint back-shift as in StrokePoint.
            composer.Touch(new Rectangle(painter.DirtyRectangle.X - composer.Canvas.Document.SelectedLayer.ZeroPoint.X,
                                         painter.DirtyRectangle.Y - composer.Canvas.Document.SelectedLayer.ZeroPoint.Y,
                                         painter.DirtyRectangle.Width,
                                         painter.DirtyRectangle.Height));
        }

        #endregion
        #region Handle Event
        /// <summary>
        /// Wires the three controls to the manager. It needs SetCanvas to have run first and the
        /// full list from ResetBrushes, since it reads brush indices up to 25. Tool buttons get a
        /// Type in their Tag and brush buttons get a Paintbrush, and SetPaintBrush depends on that
        /// split through each button's Name. Every bound button's Checked event goes to
        /// ToolBoxItem_Click.
        /// </summary>
        public void BindToolStrip(ToolBoxCtrl toolBoxCtrl, PropertyCtrl propertyCtrl, ColorPickerCtrl colorPickerCtrl)
        {
            _toolBoxCtrl = toolBoxCtrl;

            this.canvas.ToolBox = _toolBoxCtrl;
          
            _propertyCtrl = propertyCtrl;
            // The property control is given this manager's list object, whose entries are the same
            // Paintbrush objects tagged onto the brush buttons below.
            _propertyCtrl.paintBrushes = this.brushes;
             // Changes made in the property control come back through
             // _propertyCtrl_paintBrushChanged, which retags the last checked button.
             _propertyCtrl.paintBrushChanged +=new EventHandler( _propertyCtrl_paintBrushChanged);

            _colorPickerCtrl = colorPickerCtrl;
         
            _colorPickerCtrl.SetPaintbrush(canvas);

            // Selection, move, text and hand buttons carry a tool Type, which SetPaintBrush passes
            // to canvas.Tools.GetTool.
            toolBoxCtrl.RectangleSelection.Tag = typeof(Brilator.Painter.Tools.RectangleSelectTool);
            toolBoxCtrl.RectangleSelection.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.EllipseSelection.Tag = typeof(Brilator.Painter.Tools.EllipseSelectTool);
            toolBoxCtrl.EllipseSelection.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.LassoSelection.Tag = typeof(Brilator.Painter.Tools.LassoSelectTool);
            toolBoxCtrl.LassoSelection.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.PolygonSelection.Tag = typeof(Brilator.Painter.Tools.PolygonLassoSelectTool);
            toolBoxCtrl.PolygonSelection.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.MagicWand.Tag = typeof(Brilator.Painter.Tools.MagicWandTool);
            toolBoxCtrl.MagicWand.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.MoveButton.Tag = typeof(Brilator.Painter.Tools.MoveToolV2);
            toolBoxCtrl.MoveButton.Checked +=new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Text.Tag = typeof(Brilator.Painter.Tools.TextTool);
            toolBoxCtrl.Text.Checked +=new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Hand.Tag = typeof(Brilator.Painter.Tools.HandTool);
            toolBoxCtrl.Hand.Checked +=new RoutedEventHandler(ToolBoxItem_Click);
            //RetoucherTool
            toolBoxCtrl.Blur.Tag = brushes[21];
            // From here the retoucher buttons mix both kinds of Tag: Blur, Sharpen, Smudge, Dodge
            // and Burn carry list entries 21 to 25, while Fill and Gradient carry tool Types.
            toolBoxCtrl.Blur.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Sharpen.Tag = brushes[22];
            toolBoxCtrl.Sharpen.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Smudge.Tag = brushes[23];
            toolBoxCtrl.Smudge.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Fill.Tag = typeof(Brilator.Painter.Tools.FillTool);
            toolBoxCtrl.Fill.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Gradient.Tag = typeof(Brilator.Painter.Tools.GradientTool);
            toolBoxCtrl.Gradient.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            // Dodge takes index 25 and Burn index 24, the reverse of their order here. This
            // matches ResetBrushes, where Burn is added before Dodge.
            toolBoxCtrl.Dodge.Tag = brushes[25];
            toolBoxCtrl.Dodge.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Burn.Tag = brushes[24];
            toolBoxCtrl.Burn.Checked += new RoutedEventHandler(ToolBoxItem_Click);

            //Painting Tool
            toolBoxCtrl._2BPencil.Tag = brushes[3];
            // Painting buttons are tagged with list entries by index. Each index counts Add calls
            // in ResetBrushes, so index 3 is the fourth brush added, the 2B pencil preset.
            toolBoxCtrl._2BPencil.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.DigitalPencil.Tag = brushes[2];
            toolBoxCtrl.DigitalPencil.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.Pen.Tag = brushes[0];
            toolBoxCtrl.Pen.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.WritingBrush.Tag = brushes[12];
            toolBoxCtrl.WritingBrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.BristleBrush.Tag = brushes[9];
            toolBoxCtrl.BristleBrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.KindOfWaterColor.Tag = brushes[10];
            toolBoxCtrl.KindOfWaterColor.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.FeltPen.Tag = brushes[5];
            toolBoxCtrl.FeltPen.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.LeakyPen.Tag = brushes[1];
            toolBoxCtrl.LeakyPen.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.FineSprayAirbrush.Tag = brushes[6];
            toolBoxCtrl.FineSprayAirbrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.DigitalAirbrush.Tag = brushes[7];
            toolBoxCtrl.DigitalAirbrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.GraffitiAirbrush.Tag = brushes[8];
            toolBoxCtrl.GraffitiAirbrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.DryMedia.Tag = brushes[4];
            toolBoxCtrl.DryMedia.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.ImageHose.Tag = brushes[13];
            toolBoxCtrl.ImageHose.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.HatchBrush.Tag = brushes[15];
            toolBoxCtrl.HatchBrush.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            // Eyedropper and PenCurveTool sit among the brush buttons but carry tool Types, and
            // SetPaintBrush lists their names among the tool cases so the Tag is cast to Type.
            toolBoxCtrl.Eyedropper.Tag = typeof(Brilator.Painter.Tools.EyedropperTool);
            toolBoxCtrl.Eyedropper.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            // Hard and soft erasers are entries 19 and 18. Both were created with the Eraser
            // category, so BeginStroke gives them the workspace's second color.
            toolBoxCtrl.HardEraser.Tag = brushes[19];
            toolBoxCtrl.HardEraser.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.SoftEraser.Tag = brushes[18];
            toolBoxCtrl.SoftEraser.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.PenCurveTool.Tag = typeof(Brilator.Painter.Tools.CurveTool);
            toolBoxCtrl.PenCurveTool.Checked += new RoutedEventHandler(ToolBoxItem_Click);

            //Shapes
            toolBoxCtrl.EllipseTool.Tag = toolBoxCtrl.RectangleTool.Tag = typeof(Brilator.Painter.Tools.BaseGraphicsTool);
            // Both shape buttons share BaseGraphicsTool as their Tag. SetPaintBrush tells them
            // apart by Name and then sets TypeOfShape on the tool it fetched.
            toolBoxCtrl.EllipseTool.Checked += new RoutedEventHandler(ToolBoxItem_Click);
            toolBoxCtrl.RectangleTool.Checked += new RoutedEventHandler(ToolBoxItem_Click);

            // Checking the 2B pencil button last raises Checked if it was not already checked.
            // ToolBoxItem_Click then makes entry 3 the current brush and records the button in
            // currentRadioButton.
            toolBoxCtrl._2BPencil.IsChecked = true;

        }

        /// <summary>
        /// Applies an edit from the property control by replacing the last checked button's Tag
        /// with changedTool and running SetPaintBrush again. currentRadioButton must be non-null.
        /// changedTool must be a Type for buttons with tool names and a Paintbrush otherwise, or
        /// the cast in SetPaintBrush throws InvalidCastException.
        /// </summary>
        private void _propertyCtrl_paintBrushChanged(object sender, EventArgs e)
        {
            currentRadioButton.Tag = _propertyCtrl.changedTool;
            SetPaintBrush(currentRadioButton);
        }


      

        /// <summary>
        /// Returns whether the current tool is one of the selection tools.
        /// </summary>
        private bool IsSelectionTool()
        {
            // Compares exact runtime types, so a subclass of any of these five tools does not
            // count as a selection tool. canvas.CurrentTool must be non-null.
            return ((this.canvas.CurrentTool.GetType() == typeof(Brilator.Painter.Tools.RectangleSelectTool)) ||
                    (this.canvas.CurrentTool.GetType() == typeof(Brilator.Painter.Tools.EllipseSelectTool)) ||
                    (this.canvas.CurrentTool.GetType() == typeof(Brilator.Painter.Tools.LassoSelectTool)) ||
                    (this.canvas.CurrentTool.GetType() == typeof(Brilator.Painter.Tools.PolygonLassoSelectTool)) ||
                    (this.canvas.CurrentTool.GetType() == typeof(Brilator.Painter.Tools.MagicWandTool)));
        }

        /// <summary>
        /// Handle all ToolBoxItem_Click event
        /// </summary>
        private void ToolBoxItem_Click(object sender, RoutedEventArgs e)
        {
            RadioButton senderButton = (sender as RadioButton);
            // Remembered so that a later property-control change can be applied to this same
            // button.
            currentRadioButton = senderButton;
            this.canvas.PaintWindow.ClearOperateFlag();
            // The tool or brush is switched before the paint window takes focus and before the
            // selection check below.
            SetPaintBrush(senderButton);

            canvas.PaintWindow.Focus();
            // This runs after SetPaintBrush, so IsSelectionTool tests the newly chosen tool.
            // Switching to a non-selection tool while a visible, non-empty selection exists calls
            // SyncSelection.
            if (!IsSelectionTool() && !canvas.Workspace.Selection.IsEmpty && canvas.Workspace.Selection.Visible)
            {
                canvas.Workspace.Selection.SyncSelection();
            }
            if (senderButton.Name == "Hand")
            {
                this.canvas.PaintWindow.ClearOperateFlag();
                this.canvas.PaintWindow.IsMoving = true;
            }
            // Only a button whose Name is exactly "Eraser" leaves IsEraser untouched. Every other
            // button resets it to false, including any whose Name merely contains that word.
            if (senderButton.Name != "Eraser")
            {
                this.canvas.PaintWindow.IsEraser = false;
            }
            
        }

        /// <summary>
        /// Dispatches on the button's Name. The listed tool names cast Tag to Type and fetch that
        /// tool from canvas.Tools; the two shape names do the same and then set TypeOfShape. Every
        /// other name falls to default, which casts Tag to Paintbrush. A new button must therefore
        /// either be added to the tool cases or carry a Paintbrush Tag.
        /// </summary>
        private void SetPaintBrush(RadioButton senderButton){
             switch (senderButton.Name)
            {
                case "RectangleSelection":
                case "EllipseSelection":
                case "LassoSelection":
                case "PolygonSelection":
                case "MagicWand":
                case "MoveButton":
                case "Text":
                case "Fill":
                case "Gradient":
                case "Hand":
                case "GradientTool":
                case "Eyedropper":
                case "PenCurveTool":
                    canvas.CurrentTool = canvas.Tools.GetTool((Type)(senderButton.Tag));
                    _propertyCtrl.SetPaintbrush((Type)(senderButton.Tag));
                    break;
                case "RectangleTool":
                    // The as-cast on the next line yields null if GetTool returns anything other
                    // than a BaseGraphicsTool, and setting TypeOfShape would then throw.
                    canvas.CurrentTool = canvas.Tools.GetTool((Type)(senderButton.Tag));
                    (canvas.CurrentTool as BaseGraphicsTool).TypeOfShape = ShapeType.RectangleGraphic;
                    _propertyCtrl.SetPaintbrush((Type)(senderButton.Tag));
                    break;
                case "EllipseTool":
                    canvas.CurrentTool = canvas.Tools.GetTool((Type)(senderButton.Tag));
                    (canvas.CurrentTool as BaseGraphicsTool).TypeOfShape = ShapeType.EllipseGraphic;
                    _propertyCtrl.SetPaintbrush((Type)(senderButton.Tag));
                    break;
                default:
                    // Every brush paints through the single PaintbrushTool; only the brush object
                    // differs. Assigning CurrentPaintbrush raises CurrentPaintbrushChanged before
                    // the toolbox and property controls are updated.
                    canvas.CurrentTool = canvas.Tools.PaintbrushTool;
                    this.CurrentPaintbrush = (Paintbrush)senderButton.Tag;
                    _toolBoxCtrl.SetPaintbrush((Paintbrush)senderButton.Tag);
                    _propertyCtrl.SetPaintbrush((Paintbrush)senderButton.Tag);
                    break;
            }
        }
        /// <summary>
        /// Called when the property value of CurrentPaintbrush property changes.
        /// </summary>
        private void OnCurrentPaintbrushChanged(EventArgs e)
        {
            // Subscribers run synchronously inside the CurrentPaintbrush setter, in subscription
            // order.
            if (CurrentPaintbrushChangedHandler != null)
                CurrentPaintbrushChangedHandler(this, e);
        }
        #endregion Handle Event

        /// <summary>
        /// Builds the preset brushes. The order of the Add calls fixes each brush's index in the
        /// list, and BindToolStrip hard-codes those indices. Inserting, removing or reordering an
        /// Add shifts every later index and tags buttons with different brushes. Only the Brush and
        /// Eraser slots of selectedBrush are filled here.
        /// </summary>
        private void ResetBrushes()
        {
            // Called only from the constructor, where the list is still empty.
            brushes.Clear();


            Paintbrush bshPencil =
                new Paintbrush(true);
            bshPencil.Name = Resources.Pen;
            bshPencil.IconIndex = 1;
            bshPencil.TipType = BrushTipType.Flat;
            bshPencil.DabType = BrushDabType.Basic;
            bshPencil.Spacing = 0.12f;
            bshPencil.MinSpacing = 1.0f;
            bshPencil.Size = 3.3f;
            bshPencil.MinSizePercent = 0.0f;
            bshPencil.Flow = 0.6f;
            bshPencil.MinFlowPercent = 1.0f;
            // Index 0, tagged on the Pen button and the default brush for the Brush category.
            brushes.Add(bshPencil);
            selectedBrush[(int)BrushCategory.Brush] = bshPencil;

            Paintbrush bshWetInkPen = new Paintbrush();
            bshWetInkPen.Name = Resources.WetInkPen;
            bshWetInkPen.IconIndex = 28;
            bshWetInkPen.IsJitterTunable = true;
            bshWetInkPen.BlendType = BrushBlendType.Buildup;
            bshWetInkPen.TipType = BrushTipType.Watercolor;
            bshWetInkPen.DabType = BrushDabType.Basic;
            bshWetInkPen.Spacing = 0.04f;
            bshWetInkPen.MinSpacing = 0.8f;
            bshWetInkPen.Size = 25.0f;
            bshWetInkPen.MinSizePercent = 0.0f;
            bshWetInkPen.Flow = 0.13f;
            bshWetInkPen.MinFlowPercent = 1.0f;

            Paintbrush bshLeakyPen = new Paintbrush(true);
            bshLeakyPen.Name = Resources.LeakyPen;
            bshLeakyPen.IconIndex = 27;
            bshLeakyPen.IsJitterTunable = true;
            bshLeakyPen.TipType = BrushTipType.Flat;
            bshLeakyPen.DabType = BrushDabType.Basic;
            bshLeakyPen.Spacing = 3f;
            bshLeakyPen.Size = 12.0f;
            bshLeakyPen.MinSizePercent = 0.0f;
            bshLeakyPen.Flow = 1.0f;
            bshLeakyPen.MinFlowPercent = 1.0f;
            bshLeakyPen.Shatter = 0.1f;
            bshLeakyPen.SizeJitter = 0.7f;
            // Index 1, tagged on the LeakyPen button.
            brushes.Add(bshLeakyPen);


            Paintbrush bshDigitalPencil =
                new Paintbrush(true);
            bshDigitalPencil.Name = Resources.DigitalPencil;
            bshDigitalPencil.IconIndex = 25;
            bshDigitalPencil.TipType = BrushTipType.Dull;
            bshDigitalPencil.DabType = BrushDabType.Basic;
            bshDigitalPencil.BlendType = BrushBlendType.Cover;
            bshDigitalPencil.Spacing = 0.2f;
            bshDigitalPencil.Size = 3;
            bshDigitalPencil.MinSizePercent = 1.0f;
            bshDigitalPencil.Flow = 0.58f;
            bshDigitalPencil.MinFlowPercent = 0.0f;
            // Index 2, tagged on the DigitalPencil button.
            brushes.Add(bshDigitalPencil);


            Paintbrush BshPencil =
                new Paintbrush(true);
            BshPencil.Name = Resources._2BPencil;
            BshPencil.IconIndex = 2;
            BshPencil.IsGrainTunable = true;
            BshPencil.TipType = BrushTipType.Dull;
            BshPencil.DabType = BrushDabType.Grainy;
            BshPencil.Grain = 0.7f;
            BshPencil.Spacing = 0.2f;
            BshPencil.Size = 4f;
            BshPencil.MinSizePercent = 1.0f;
            BshPencil.Flow = 0.58f;
            BshPencil.MinFlowPercent = 0.0f;
            // Index 3, tagged on the 2B pencil button, the button BindToolStrip checks at the end
            // of binding.
            brushes.Add(BshPencil);

            Paintbrush bshDryMedia =
                new Paintbrush(true);
            bshDryMedia.Name = Resources.DryMedia;
            bshDryMedia.IconIndex = 11;
            bshDryMedia.IsGrainTunable = true;
            bshDryMedia.TipType = BrushTipType.Linear;
            bshDryMedia.DabType = BrushDabType.Grainy;
            bshDryMedia.Grain = 0.6f;
            bshDryMedia.Spacing = 0.2f;
            bshDryMedia.Size = 25.0f;
            bshDryMedia.MinSizePercent = 0.5f;
            bshDryMedia.Flow = 0.8f;
            bshDryMedia.MinFlowPercent = 0.3f;
            // Index 4, tagged on the DryMedia button.
            brushes.Add(bshDryMedia);


            Paintbrush bshFeltPen =
                new Paintbrush(true);
            bshFeltPen.Name = Resources.FeltPen;
            bshFeltPen.IconIndex = 3;
            bshFeltPen.TipType = BrushTipType.Dull;
            bshFeltPen.DabType = BrushDabType.Basic;
            bshFeltPen.Spacing = 0.12f;
            bshFeltPen.Size = 24.0f;
            bshFeltPen.MinSizePercent = 0.0f;
            bshFeltPen.Flow = 0.7f;
            bshFeltPen.MinFlowPercent = 0.0f;
            // Index 5, tagged on the FeltPen button.
            brushes.Add(bshFeltPen);


            Paintbrush bshFineSprayAirbrush =
                new Paintbrush(true);                       //细喷枪
            bshFineSprayAirbrush.Name = Resources.FineSprayAirbrush;
            bshFineSprayAirbrush.IconIndex = 22;
            bshFineSprayAirbrush.TipType = BrushTipType.Dull;
            bshFineSprayAirbrush.DabType = BrushDabType.PixelAirbrush;
            bshFineSprayAirbrush.Spacing = 0.12f;
            bshFineSprayAirbrush.Size = 76.0f;
            bshFineSprayAirbrush.MinSizePercent = 1.0f;
            bshFineSprayAirbrush.Flow = 0.3f;
            bshFineSprayAirbrush.MinFlowPercent = 0.0f;
            // Index 6, tagged on the FineSprayAirbrush button.
            brushes.Add(bshFineSprayAirbrush);

            Paintbrush bshDigitalAirbrush =
                new Paintbrush(true);                                          //数码喷枪
            bshDigitalAirbrush.Name = Resources.DigitalAirbrush;
            bshDigitalAirbrush.IconIndex = 26;
            bshDigitalAirbrush.TipType = BrushTipType.Linear;
            bshDigitalAirbrush.DabType = BrushDabType.Basic;
            bshDigitalAirbrush.Spacing = 0.1f;
            bshDigitalAirbrush.Size = 46.0f;
            bshDigitalAirbrush.MinSizePercent = 1.0f;
            bshDigitalAirbrush.Flow = 0.09f;
            bshDigitalAirbrush.MinFlowPercent = 0.0f;
            // Index 7, tagged on the DigitalAirbrush button.
            brushes.Add(bshDigitalAirbrush);


            Paintbrush bshGraffiti =                  //涂鸦喷枪
                new Paintbrush(true);
            bshGraffiti.Name = Resources.Graffiti;
            bshGraffiti.IconIndex = 4;
            bshGraffiti.TipType = BrushTipType.Flat;
            bshGraffiti.DabType = BrushDabType.PixelAirbrush;
            bshGraffiti.Spacing = 0.12f;
            bshGraffiti.Size = 32.0f;
            bshGraffiti.MinSizePercent = 0.0f;
            bshGraffiti.Flow = 0.7f;
            bshGraffiti.MinFlowPercent = 0.0f;
            // Index 8, tagged on the GraffitiAirbrush button.
            brushes.Add(bshGraffiti);


            Paintbrush bshCoarseSpray =
                new Paintbrush();
            bshCoarseSpray.Name = Resources.CoarseSpray;  //半色调喷枪
            bshCoarseSpray.IconIndex = 22;
            bshCoarseSpray.TipType = BrushTipType.Dull;
            bshCoarseSpray.DabType = BrushDabType.Airbrush;
            bshCoarseSpray.Spacing = 0.3f;
            bshCoarseSpray.Size = 36.0f;
            bshCoarseSpray.MinSizePercent = 1.0f;
            bshCoarseSpray.Flow = 1.0f;
            bshCoarseSpray.MinFlowPercent = 0.0f;
            bshCoarseSpray.Feature = 2.0f;
            bshCoarseSpray.FeatureSpacing = 2.0f;


            Paintbrush bshBristleBrush =
                new Paintbrush(true);                           //毛笔
            bshBristleBrush.Name = Resources.BristleBrush;
            bshBristleBrush.IconIndex = 9;
            bshBristleBrush.DabType = BrushDabType.Captured;
            bshBristleBrush.Spacing = 0.02f;
            bshBristleBrush.Size = 36.0f;
            bshBristleBrush.MinSizePercent = 1.0f;
            bshBristleBrush.Flow = 0.3f;
            bshBristleBrush.MinFlowPercent = 0.0f;
            // Manifest resource names join the default namespace, folder and file name. If the
            // name is not found, GetManifestResourceStream returns null and the Bitmap constructor
            // throws. The stream is left open, which GDI+ requires for a Bitmap built from a
            // stream.
            bshBristleBrush.DabImage = new Bitmap(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.bristle.png"));
            // Index 9, tagged on the BristleBrush button.
            brushes.Add(bshBristleBrush);


            Paintbrush bshWater =
                new Paintbrush(true); //水彩
            bshWater.Name = Resources.KindOfWaterColor;
            bshWater.IconIndex = 13;
            bshWater.DabType = BrushDabType.Captured;
            bshWater.Spacing = 0.03f;
            bshWater.Size = 36.0f;
            bshWater.MinSizePercent = 1.0f;
            bshWater.Flow = 0.2f;
            bshWater.MinFlowPercent = 0.0f;
            bshWater.AngleJitter = 180;
            bshWater.DabImage = new Bitmap(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.watercolor4.png"));

            // Index 10, tagged on the KindOfWaterColor button.
            brushes.Add(bshWater);


            Paintbrush bshCartoon =
            new Paintbrush();
            bshCartoon.Name = Resources.CartoonFill; //卡通填色
            bshCartoon.IconIndex = 30;
            bshCartoon.TipType = BrushTipType.Dull;
            bshCartoon.DabType = BrushDabType.CartoonFill;
            bshCartoon.Spacing = 0.12f;
            bshCartoon.Size = 36.0f;
            bshCartoon.MinSizePercent = 1.0f;
            bshCartoon.Flow = 1.0f;
            bshCartoon.MinFlowPercent = 1.0f;
            // BeginStroke overwrites only Color, never SecondColor, so this Black stays in effect
            // across strokes.
            bshCartoon.SecondColor = Color.Black;

            // Index 11.
            brushes.Add(bshCartoon);

            Paintbrush bshWritingBrush =                       //书法
                new Paintbrush(true);
            bshWritingBrush.Name = Resources.WritingBrush;
            bshWritingBrush.IconIndex = 24;
            bshWritingBrush.IsJitterTunable = false;
            bshWritingBrush.DabImageSource = BrushDabImageSource.Image;
            bshWritingBrush.DabType = BrushDabType.Captured;
            bshWritingBrush.Spacing = 0.02f;
            bshWritingBrush.Size = 36.0f;
            bshWritingBrush.MinSizePercent = 0.0f;
            bshWritingBrush.Flow = 1.0f;
            bshWritingBrush.MinFlowPercent = 0.0f;
            bshWritingBrush.AngleJitter = 0;
            bshWritingBrush.DabImage = new Bitmap(this.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.WritingBrush.png"));
            // Index 12, tagged on the WritingBrush button.
            brushes.Add(bshWritingBrush);


            Paintbrush bshGrass =        //草
                new Paintbrush(true);
            bshGrass.Name = Resources.Grass;
            bshGrass.IconIndex = 31;
            bshGrass.IsJitterTunable = true;
            bshGrass.DabImageSource = BrushDabImageSource.Image;
            bshGrass.DabType = BrushDabType.Captured;
            bshGrass.Spacing = 0.5f;
            bshGrass.Size = 64.0f;
            bshGrass.MinSizePercent = 0.5f;
            bshGrass.Flow = 1.0f;
            bshGrass.MinFlowPercent = 1.0f;
            bshGrass.AngleJitter = 20;
            bshGrass.VJitter = 0.6f;
            // Loaded from a file under the application's startup folder rather than from an
            // embedded resource. A missing file makes the Bitmap constructor throw, and GDI+ keeps
            // the file locked while the Bitmap is alive.
            bshGrass.DabImage = new Bitmap(System.Windows.Forms.Application.StartupPath + "\\Resources\\BrushImages\\001.png");
            bshGrass.DabImage.Tag = "001.png";
            // Index 13, the entry tagged on the ImageHose button.
            brushes.Add(bshGrass);


            Paintbrush bshImageHose =
                new Paintbrush();               //图片喷管
            bshImageHose.Name = Resources.ImageHose;
            bshImageHose.IconIndex = 31;
            bshImageHose.IsJitterTunable = true;
            bshImageHose.DabImageSource = BrushDabImageSource.Image;
            bshImageHose.DabType = BrushDabType.Captured;
            bshImageHose.Spacing = 0.5f;
            bshImageHose.Size = 64.0f;
            bshImageHose.MinSizePercent = 0.5f;
            bshImageHose.Flow = 1.0f;
            bshImageHose.MinFlowPercent = 1.0f;
            bshImageHose.AngleJitter = 20;
            bshImageHose.VJitter = 0.6f;
            // Builds a separate Bitmap from the same file as the preset above, so the two brushes
            // do not share one image object and each disposes its own.
            bshImageHose.DabImage = new Bitmap(System.Windows.Forms.Application.StartupPath + "\\Resources\\BrushImages\\001.png");
            bshImageHose.DabImage.Tag = "001.png";
            // Index 14.
            brushes.Add(bshImageHose);

            Paintbrush bshLightHatch =
                new Paintbrush(true);                           //阴影笔
            bshLightHatch.Name = Resources.LightHatchBrush;
            bshLightHatch.IconIndex = 14;
            bshLightHatch.TipType = BrushTipType.Flat;
            bshLightHatch.DabType = BrushDabType.Textured;
            bshLightHatch.DabImageSource = BrushDabImageSource.Pattern;
            // Percent25 and Percent50 are GDI+ hatch patterns with about a quarter and a half of
            // their pixels set. That difference is what separates this light preset from the heavy
            // one below.
            bshLightHatch.SetHatchDabImage(HatchStyle.Percent25);
            bshLightHatch.Spacing = 0.12f;
            bshLightHatch.MinSpacing = 1.0f;
            bshLightHatch.Size = 25.0f;
            bshLightHatch.MinSizePercent = 0.0f;
            bshLightHatch.Flow = 0.6f;
            bshLightHatch.MinFlowPercent = 1.0f;
            // Index 15, tagged on the HatchBrush button.
            brushes.Add(bshLightHatch);


            Paintbrush bshHeavyHatch =
                new Paintbrush(true);                   //散列笔
            bshHeavyHatch.Name = Resources.DarkHatchBrush;
            bshHeavyHatch.IconIndex = 15;
            bshHeavyHatch.TipType = BrushTipType.Flat;
            bshHeavyHatch.DabType = BrushDabType.Textured;
            bshHeavyHatch.DabImageSource = BrushDabImageSource.Pattern;
            bshHeavyHatch.SetHatchDabImage(HatchStyle.Percent50);
            bshHeavyHatch.Spacing = 0.12f;
            bshHeavyHatch.MinSpacing = 1.0f;
            bshHeavyHatch.Size = 25.0f;
            bshHeavyHatch.MinSizePercent = 0.0f;
            bshHeavyHatch.Flow = 0.6f;
            bshHeavyHatch.MinFlowPercent = 1.0f;
            // Index 16.
            brushes.Add(bshHeavyHatch);


            Paintbrush bshCloneBrush =
            new Paintbrush(true);               //复制笔
            bshCloneBrush.Name = Resources.CloneBrush;
            bshCloneBrush.IconIndex = 16;
            bshCloneBrush.TipType = BrushTipType.Linear;
            bshCloneBrush.DabType = BrushDabType.Clone;
            bshCloneBrush.Spacing = 0.12f;
            bshCloneBrush.MinSpacing = 1.0f;
            bshCloneBrush.Size = 25.0f;
            bshCloneBrush.MinSizePercent = 1.0f;
            bshCloneBrush.Flow = 0.6f;
            bshCloneBrush.MinFlowPercent = 0.0f;
            // Index 17.
            brushes.Add(bshCloneBrush);


            Paintbrush bshSoftEraser =
                new Paintbrush(true);
            bshSoftEraser.Name = Resources.SoftEraser;
            bshSoftEraser.IconIndex = 8;
            bshSoftEraser.Category = BrushCategory.Eraser;
            bshSoftEraser.TipType = BrushTipType.Linear;
            bshSoftEraser.DabType = BrushDabType.Basic;
            // BeginStroke replaces this White at the start of every stroke with the workspace's
            // second color, because the category above is Eraser.
            bshSoftEraser.Color = Color.White;
            bshSoftEraser.Spacing = 0.1f;
            bshSoftEraser.Size = 16.0f;
            bshSoftEraser.MinSizePercent = 1.0f;
            bshSoftEraser.Flow = 0.2f;
            bshSoftEraser.MinFlowPercent = 0.0f;
            bshSoftEraser.BlendType = BrushBlendType.Erase;
            // Index 18, tagged on the SoftEraser button and the default brush for the Eraser
            // category.
            brushes.Add(bshSoftEraser);
            selectedBrush[(int)BrushCategory.Eraser] = bshSoftEraser;


            Paintbrush bshHardEraser =
                new Paintbrush(true);
            bshHardEraser.Name = Resources.HardEraser;
            bshHardEraser.IconIndex = 6;
            bshHardEraser.Category = BrushCategory.Eraser;
            bshHardEraser.TipType = BrushTipType.Flat;
            bshHardEraser.DabType = BrushDabType.Basic;
            bshHardEraser.Color = Color.White;
            bshHardEraser.Spacing = 0.2f;
            bshHardEraser.MinSpacing = 1.0f;
            bshHardEraser.Size = 16.0f;
            bshHardEraser.MinSizePercent = 1.0f;
            bshHardEraser.Flow = 0.6f;
            bshHardEraser.MinFlowPercent = 1.0f;
            bshHardEraser.BlendType = BrushBlendType.Erase;
            // Index 19, tagged on the HardEraser button.
            brushes.Add(bshHardEraser);

            Paintbrush bshJustAddWater =
                new Paintbrush(true);                    //上水
            bshJustAddWater.Name = Resources.JustAddWater;
            bshJustAddWater.IconIndex = 29;
            bshJustAddWater.IsJitterTunable = true;
            bshJustAddWater.TipType = BrushTipType.Medium;
            bshJustAddWater.DabType = BrushDabType.JustAddWater;
            // This brush is in the Retoucher category, so BeginStroke overwrites this White with
            // the workspace's main color.
            bshJustAddWater.Color = Color.White;
            bshJustAddWater.Spacing = 0.25f;
            bshJustAddWater.MinSpacing = 1.0f;
            bshJustAddWater.Size = 16.0f;
            bshJustAddWater.MinSizePercent = 1.0f;
            bshJustAddWater.Flow = 1.0f;
            bshJustAddWater.MinFlowPercent = 0.0f;
            bshJustAddWater.Category = BrushCategory.Retoucher;
            // Index 20.
            brushes.Add(bshJustAddWater);


            Paintbrush bshBlur =
                new Paintbrush(true); //模糊笔刷
            bshBlur.Name = Resources.Blur;
            bshBlur.IconIndex = 17;
            bshBlur.TipType = BrushTipType.Linear;
            bshBlur.DabType = BrushDabType.Blur;
            bshBlur.Spacing = 0.2f;
            bshBlur.Size = 32.0f;
            bshBlur.MinSizePercent = 1.0f;
            bshBlur.Flow = 0.2f;
            bshBlur.MinFlowPercent = 0.0f;
            bshBlur.Category = BrushCategory.Retoucher;
            // Index 21, tagged on the Blur button.
            brushes.Add(bshBlur);


            Paintbrush bshSharpen =               //锐化
            new Paintbrush(true); 
            bshSharpen.Name = Resources.Sharpen;
            bshSharpen.IconIndex = 18;
            bshSharpen.TipType = BrushTipType.Linear;
            bshSharpen.DabType = BrushDabType.Sharpen;
            bshSharpen.Spacing = 0.3f;
            bshSharpen.Size = 32.0f;
            bshSharpen.MinSizePercent = 1.0f;
            bshSharpen.Flow = 0.2f;
            bshSharpen.MinFlowPercent = 0.0f;
            bshSharpen.Category = BrushCategory.Retoucher;
            // Index 22, tagged on the Sharpen button.
            brushes.Add(bshSharpen);

            Paintbrush bshSmudge =               //涂抹
            new Paintbrush(true);
            bshSmudge.Name = Resources.Smudge;
            bshSmudge.IconIndex = 21;
            bshSmudge.TipType = BrushTipType.Linear;
            bshSmudge.DabType = BrushDabType.Smudge;
            bshSmudge.Spacing = float.MinValue;
            bshSmudge.MinSpacing = 2.8f;
            bshSmudge.Size = 32.0f;
            bshSmudge.MinSizePercent = 1.0f;
            bshSmudge.Flow = 1.0f;
            bshSmudge.MinFlowPercent = 1.0f;
            bshSmudge.Category = BrushCategory.Retoucher;
            // Index 23, tagged on the Smudge button.
            brushes.Add(bshSmudge);

            Paintbrush bshBurn =               //加深
            new Paintbrush(true);  
            bshBurn.Name = Resources.Burn;
            bshBurn.IconIndex = 19;
            bshBurn.TipType = BrushTipType.Linear;
            bshBurn.DabType = BrushDabType.Burn;
            bshBurn.Spacing = 0.16f;
            bshBurn.Size = 32.0f;
            bshBurn.MinSizePercent = 1.0f;
            bshBurn.Flow = 0.2f;
            bshBurn.MinFlowPercent = 0.0f;
            bshBurn.Category = BrushCategory.Retoucher;
            // Index 24, tagged on the Burn button.
            brushes.Add(bshBurn);

            Paintbrush bshDodge =            //减低
            new Paintbrush(true);
            bshDodge.Name = Resources.Dodge;
            bshDodge.IconIndex = 20;
            bshDodge.TipType = BrushTipType.Linear;
            bshDodge.DabType = BrushDabType.Dodge;
            bshDodge.Spacing = 0.16f;
            bshDodge.Size = 32.0f;
            bshDodge.MinSizePercent = 1.0f;
            bshDodge.Flow = 0.2f;
            bshDodge.MinFlowPercent = 0.0f;
            bshDodge.Category = BrushCategory.Retoucher;
            // Index 25, tagged on the Dodge button and the highest index BindToolStrip reads.
            brushes.Add(bshDodge);
        }
    }
}
