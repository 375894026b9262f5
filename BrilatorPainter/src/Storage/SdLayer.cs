/*
 * Serializable layer snapshots in three levels. The base level holds position, visibility,
 * opacity, blend mode and names, the bitmap level adds the layer's pixels, and the text level adds
 * content, text rectangle and font. Each constructor copies from a live layer and chains to its
 * base. Each RestoreTo writes the stored values back into a layer. Blend modes are stored as
 * strings through a static lookup table.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MyLib.Pix32;
using Brilator.Painter.Framework;

namespace Brilator.Painter.Storage
{
    [Obfuscation(Exclude = true)]
    [Serializable]
    public class SdLayer
    {
        public string Name;
        public string DisplayName;
        public int Left;
        public int Top;
        public bool Visible;
        public bool IsOpaqueLayer;
        public Point startPoint;
        public Point zeroPoint;
        public Size allSize;
        public float Opacity;
        public string BlendMode;

        /// <summary>
        /// Maps the four supported blend modes to their stored strings. The constructor indexes
        /// this table directly, so a layer whose mode is missing here throws KeyNotFoundException.
        /// </summary>
        static Dictionary<BlendMode, string> blendModeDict;

        static SdLayer()
        {
            blendModeDict = new Dictionary<BlendMode, string>();
            blendModeDict[MyLib.Pix32.BlendMode.Normal] = "Normal";
            blendModeDict[MyLib.Pix32.BlendMode.Multiply] = "Multiply";
            blendModeDict[MyLib.Pix32.BlendMode.Screen] = "Screen";
            blendModeDict[MyLib.Pix32.BlendMode.Overlay] = "Overlay";
        }

        public SdLayer(Layer layer)
        {
            Name = layer.LayerId;
            Left = layer.Location.X;
            Top = layer.Location.Y;
            Visible = layer.Visible;
            IsOpaqueLayer = layer.IsOpaqueLayer;
            Opacity = layer.Opacity;
            BlendMode = blendModeDict[layer.BlendMode];
            DisplayName = layer.LayerName;
            startPoint = layer.StartPoint;
            zeroPoint = layer.ZeroPoint;
            allSize = layer.AllSize;
        }

        public void RestoreTo(Layer layer)
        {
            layer.LayerId = this.Name;
            layer.Location = new Point(Left, Top);
            layer.Visible = Visible;
            layer.IsOpaqueLayer = IsOpaqueLayer;
            layer.Opacity = Opacity;
            layer.BlendMode = MyLib.Pix32.BlendMode.Normal;
            // The mode starts as Normal and the table is then searched by value. A stored string
            // with no match, including null, leaves Normal; for example, "Overlay" restores
            // BlendMode.Overlay.
            foreach (KeyValuePair<BlendMode, string> kvp in blendModeDict)
            {
                if (kvp.Value == BlendMode)
                {
                    layer.BlendMode = kvp.Key;
                    break;
                }

            }
            // A null DisplayName keeps the layer's current name.
            if (DisplayName != null) layer.LayerName = DisplayName;
            layer.StartPoint = startPoint;
            layer.ZeroPoint = zeroPoint;
            layer.AllSize = allSize;
        }
    }

    [Obfuscation(Exclude = true)]
    [Serializable]
    public class SdBitmapLayer : SdLayer
    {
        public Bitmap Bitmap = null;

        public SdBitmapLayer(BitmapLayer layer)
            : base(layer)
        {
            this.Bitmap = layer.Surface.ToBitmap();
        }

        public void RestoreTo(BitmapLayer layer)
        {
            base.RestoreTo(layer);
            // Base properties are restored first. The stored bitmap is then locked read-only only
            // for the duration of Assign.
            using (BitmapSurface s = BitmapSurface.LockBits(Bitmap, ImageLockMode.ReadOnly))
            {
                layer.Assign(s);
            }
        }
    }

    [Obfuscation(Exclude = true)]
    [Serializable]
    public class SdTextLayer : SdBitmapLayer
    {
        string content = "";
        private Font _textFont;
        Rectangle textRect = Rectangle.Empty;

        public SdTextLayer(TextLayer layer)
            : base(layer)
        {
            content = layer.Content;
            textRect = layer.TextRect;
            // The font is cloned so the snapshot owns its own Font instead of sharing the layer's.
            _textFont = (Font)(layer.TextFont.Clone());
        }

        public void RestoreTo(TextLayer layer)
        {
            layer.Content = content;
            layer.TextRect = textRect;
            // The text fields are set before the inherited restore copies the base properties and
            // pixels. The stored Font instance itself is handed to the layer.
            layer.TextFont = _textFont;

            base.RestoreTo(layer);
        }
    }
}
