/*
 * Implements a magic-wand selection tool. A left click inside the canvas makes a tolerance-based
 * selection at that pixel, which replaces the current selection or combines with it. A click
 * inside an existing selection, with no add, subtract or XOR mode set, drags that selection
 * instead. Each press or arrow-key nudge first snapshots the selection's paths, mask and
 * accumulated offsets, and the release or nudge passes that snapshot to
 * Workspace.UndoRedoSelection. Tolerance and antialias are seeded into the property control from
 * the selection on first activation, then pushed back through MagicChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Forms;
using Brilator.Painter.UI.WPFCtrl;
using Brilator.Painter.Framework;
using MyLib.Pix32;

namespace Brilator.Painter.Tools
{
	internal class MagicWandTool : DrawingTool
	{
		public MagicWandTool(PropertyCtrl propertyCtrl) : base()
		{
			base.Cursor = new Cursor(base.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.MagicWand.cur"));



			this.moveCursor = new Cursor(base.GetType().Assembly.GetManifestResourceStream("Brilator.Painter.Resources.MoveSelection.cur"));



			this._propertyCtrl = propertyCtrl;



			this._propertyCtrl.MagicChanged += new EventHandler(this._propertyCtrl_MagicChanged);



			this.isInit = false;
		}

		private void _propertyCtrl_MagicChanged(object sender, EventArgs e)
		{
			Workspace.Selection.Antialias = this._propertyCtrl.MagicAntialias;



			// The control holds tolerance as a percentage and the selection as a fraction, so 50
			// becomes 0.5f; OnActivate converts the other way.
			Workspace.Selection.Tolerance = (float)this._propertyCtrl.MagicTolerance / 100f;
		}

		public override void OnPenDown(MouseEventArgs e, PenState penState)
		{
			if (e.Button == MouseButtons.Left && Workspace.CheckEditable())
			{
				this._oldAllDeltaX = Workspace.Selection.AllDeltaX;



				this._oldAllDeltaY = Workspace.Selection.AllDeltaY;



				// With no mask, _oldSrcMask is cleared so the undo record holds no mask.
				if (Workspace.Selection.Mask != null)
				{
					this._oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);
				}
				else
				{
					this._oldSrcMask = null;
				}



				this._oldAllSelectedPath.Clear();



				foreach (GraphicsPath path in Workspace.Selection.AllSelectedPath)
				{
					// Paths are cloned so the undo snapshot keeps its shape when the live
					// selection's paths are later cleared or changed.
					this._oldAllSelectedPath.Add((GraphicsPath)path.Clone());
				}



				// When the selection is hidden, the first click only shows it again and returns
				// before isPenDown is set, so the release records no undo step.
				if (!Workspace.Selection.Visible)
				{
					Workspace.Selection.Visible = true;



					if (!Workspace.Selection.IsEmpty)
					{
						Workspace.Canvas.PaintWindow.SelectionUpdateTimer.Start();
					}



					return;
				}
				else
				{
					// Move mode needs a click inside the selection with no combining mode; any
					// other click makes a new wand selection.
					this.isMoveMode = (Workspace.Selection.IsInside(penState) && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR);


					// A click outside the canvas selects nothing but still sets isPenDown,
					// letting the release record an undo step.
					if (!this.isMoveMode && penState.X >= 0f && penState.Y >= 0f && penState.X < (float)Workspace.Canvas.PaintWindow.CanvasSurface.Width && penState.Y < (float)Workspace.Canvas.PaintWindow.CanvasSurface.Height)
					{
						if (!Workspace.Selection.IsEmpty)
						{
							Workspace.Invalidate(Workspace.Selection.Bounds);
						}



						// With no combining mode the old selection is dropped so the wand result
						// replaces it; otherwise MagicSelect merges with it.
						if (!Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
						{
							Workspace.Selection.AllSelectedPath.Clear();



							Workspace.Selection.SelectNone();
						}



						Workspace.Selection.MagicSelect((int)penState.X, (int)penState.Y);
					}



					this.isPenDown = true;
				}
			}



			this.mouseDownPoint = penState.LocationPoint;
		}

		public override void OnPenMove(MouseEventArgs e, PenState penState)
		{
			if (this.isPenDown && this.isMoveMode && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
			{
				Workspace.Selection.MoveSelection(penState.X - this.mouseDownPoint.X, penState.Y - this.mouseDownPoint.Y, true);
			}



			if (Workspace.Selection.IsInside(penState))
			{
				Cursor.Current = this.moveCursor;
			}
		}

		public override void OnPenUp(MouseEventArgs e, PenState penState)
		{
			if (e.Button == MouseButtons.Left && this.isPenDown)
			{
				if (this.isMoveMode && !Workspace.Selection.IsAdd && !Workspace.Selection.IsSubstract && !Workspace.Selection.IsXOR)
				{
					// Deltas are truncated to int, so a release less than one pixel from the press
					// counts as a click. For example, a move of 0.7 gives 0, which clears the
					// selection instead of finishing a move.
					if ((int)(penState.X - this.mouseDownPoint.X) == 0 && (int)(penState.Y - this.mouseDownPoint.Y) == 0)
					{
						Workspace.Selection.SelectNone();
					}
					else
					{
						Workspace.Selection.MoveSelectionCompleted(true);
					}
				}



				this.isPenDown = false;
				Workspace.UndoRedoSelection(this._oldAllSelectedPath, this._oldSrcMask, this._oldAllDeltaX, this._oldAllDeltaY);
			}
		}

		public override void OnActivate()
		{
			// isInit lets the control load values from the selection only on first activation, so
			// later activations keep the user's settings.
			if (!this.isInit)
			{
				this._propertyCtrl.MagicTolerance = Workspace.Selection.Tolerance * 100f;



				this._propertyCtrl.MagicAntialias = Workspace.Selection.Antialias;



				this.isInit = true;
			}



			Workspace.Selection.SelectionType = ESelectionType.PathSelection;



			Workspace.Selection.Visible = true;



			Canvas.PaintWindow.SelectionUpdateTimer.Start();
		}

		public override void OnDeactivate()
		{
			Canvas.Status.Size = Size.Empty;
		}

		public override void ArrowKeyDown(int x, int y)
		{
			// Arrow keys shift a non-empty selection by (x, y) and record one undo step per key
			// press.
			if (!Workspace.Selection.Bounds.IsEmpty)
			{
				this._oldAllDeltaX = Workspace.Selection.AllDeltaX;



				this._oldAllDeltaY = Workspace.Selection.AllDeltaY;



				if (Workspace.Selection.Mask != null)
				{
					this._oldSrcMask = new MemorySurface(Workspace.Selection.Mask.SrcMaskSurface);
				}



				this._oldAllSelectedPath.Clear();



				foreach (GraphicsPath path in Workspace.Selection.AllSelectedPath)
				{
					this._oldAllSelectedPath.Add((GraphicsPath)path.Clone());
				}



				Workspace.Selection.MoveSelection((float)x, (float)y, true);



				Workspace.Selection.MoveSelectionCompleted(true);



				Workspace.UndoRedoSelection(this._oldAllSelectedPath, this._oldSrcMask, this._oldAllDeltaX, this._oldAllDeltaY);
			}



			Workspace.Update();
		}

		/// <summary>
		/// Set only by a press that reached the selection logic while the selection was visible;
		/// OnPenUp acts only when it is set.
		/// </summary>
		private bool isPenDown;

		private bool isMoveMode;

		private bool isInit;

		private Cursor moveCursor;

		/// <summary>
		/// Press position, used as the origin of drag offsets in OnPenMove and OnPenUp.
		/// </summary>
		private Point mouseDownPoint;

		private PropertyCtrl _propertyCtrl;

		private MemorySurface _oldSrcMask;

		private int _oldAllDeltaX;

		private int _oldAllDeltaY;

		/// <summary>
		/// Reused for every snapshot: cleared and refilled on each press or nudge.
		/// </summary>
		private List<GraphicsPath> _oldAllSelectedPath = new List<GraphicsPath>();
	}
}
