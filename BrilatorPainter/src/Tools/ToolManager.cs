/*
 * Creates and owns the drawing tools and looks them up by type. The constructor builds the tools
 * that need only the layer panel and color picker. BindToolCtrl adds the text, curve, transform
 * and magic wand tools, which need toolbox, property and menu controls, and binds their tool
 * strips. Until BindToolCtrl runs, GetTool returns null for those types and TransformTool is null.
 * Dispose releases the brush manager and every listed tool.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Brilator.Painter.Framework;
using Brilator.Painter.History;
using Brilator.Painter.Painting;
using Brilator.Painter.UI;
using Brilator.Painter.UI.WPFCtrl;
using MyLib;
using MyLib.Pix32;
using MyLib.UI;

namespace Brilator.Painter.Tools
{
    public class ToolManager : IDisposable
    {
        #region Readonly Fields
        private PaintbrushManager paintbrushManager;
        /// <summary>
        /// List order is the search order of GetTool; the order of creation differs from the order
        /// of insertion.
        /// </summary>
        private List<DrawingTool> tools = new List<DrawingTool>();
        private PaintbrushTool paintbrushTool;
        private MoveToolV2 moveTool;
        private HandTool handTool;
        private TextTool textTool;
        private FillTool fillTool;
        private GradientTool gradientTool;
        private TransformTool transformTool;
        #endregion

        #region Constructors
        public ToolManager(LayerPanelCtrl layerPanel, ColorPickerCtrl colorPickerCtrl)
        {
            paintbrushManager = new PaintbrushManager();

            //Create all tools.
            paintbrushTool = new PaintbrushTool(paintbrushManager, layerPanel);

            moveTool = new MoveToolV2(layerPanel);
            tools.Add(moveTool);
            tools.Add(paintbrushTool);
            tools.Add(new RectangleSelectTool());
            tools.Add(new EyedropperTool(colorPickerCtrl));
            tools.Add(new PolygonLassoSelectTool());
            tools.Add(new BaseGraphicsTool(layerPanel));
            handTool = new HandTool();
            fillTool = new FillTool(layerPanel);
            gradientTool = new GradientTool(layerPanel);

            tools.Add(handTool);
            tools.Add(fillTool);
            tools.Add(gradientTool);
            tools.Add(new LassoSelectTool());
            tools.Add(new EllipseSelectTool());
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Must be called once after construction; a second call would add another instance of each
        /// tool created here. The dialog is created here and returned to the caller through spt.
        /// </summary>
        public void BindToolCtrl(ToolBoxCtrl toolBoxCtrl, PropertyCtrl propertyCtrl, ColorPickerCtrl colorPickerCtrl, LayerPanelCtrl layerPanel, MenuCtrl mentCtrl, ref SelectPenTypeDialog spt)
        {
            this.paintbrushManager.BindToolStrip(toolBoxCtrl, propertyCtrl, colorPickerCtrl);


            textTool = new TextTool(layerPanel);
            tools.Add(textTool);

            spt = new SelectPenTypeDialog(toolBoxCtrl, paintbrushManager);

            tools.Add(new CurveTool(paintbrushManager, layerPanel, toolBoxCtrl, mentCtrl,ref spt));
            transformTool = new TransformTool(layerPanel, toolBoxCtrl, mentCtrl);
            tools.Add(transformTool);

            tools.Add(new MagicWandTool(propertyCtrl));

            moveTool.BindToolStrip(mentCtrl);
            textTool.BindToolStrip(propertyCtrl);
            fillTool.BindToolStrip(propertyCtrl);
        }
        public PaintbrushManager PaintbrushManager
        {
            get { return paintbrushManager; }
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            paintbrushManager.Dispose();
            // Each tool is disposed once, including those also kept in named fields, because the
            // named fields point to the same objects as the list.
            foreach (DrawingTool tool in tools)
            {
                tool.Dispose();
            }
            tools.Clear();
        }
        #endregion

        #region Other Members

        public MoveToolV2 MoveTool
        {
            get { return moveTool; }
        }
        public TransformTool TransformTool
        {
            get { return transformTool; }
        }
        public HandTool HandTool
        {
            get { return handTool; }
        }
        public PaintbrushTool PaintbrushTool
        {
            get { return paintbrushTool; }
        }
        /// <summary>
        /// Matches the exact runtime type, so asking for a base type finds no subclass; returns the
        /// first match or null.
        /// </summary>
        public DrawingTool GetTool(Type type)
        {
            foreach (DrawingTool tool in tools)
            {
                if (tool.GetType() == type)
                    return tool;
            }
            return null;
        }

        #endregion
    }
    
}
