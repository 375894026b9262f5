/*
 * Converts a live Document into a serializable snapshot and writes such a snapshot back into a
 * Document. The constructor copies size, resolution, selected index, six custom colors, each layer
 * and any stencil with nonzero content. RestoreTo sets the resolution, appends the restored layers
 * in their stored order, applies the colors, and either copies the stored stencil or masks the
 * document's stencil.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using Brilator.Painter.Framework;
using MyLib.Pix32;

namespace Brilator.Painter.Storage
{
    [Obfuscation(Exclude = true)]
    [Serializable]
    public class SdDocument
    {
        public const int LatestVersion = 1;

        public int Version = LatestVersion;
        public int Width = 0;
        public int Height = 0;
        public int DpiX = 96;
        public int DpiY = 96;
        public int SelectedLayerIndex = 0;
        public Color[] colors = new Color[6];
        public SdLayer[] Layers = null;

        /// <summary>
        /// Because the field is optional, a stream without it still loads and leaves Stencil null,
        /// which RestoreTo handles by masking.
        /// </summary>
        [OptionalField(VersionAdded = 2)]
        public Bitmap Stencil;

        public SdDocument(Document doc)
        {
            this.Width = doc.Width;
            this.Height = doc.Height;
            this.DpiX = doc.DpiX;
            this.DpiY = doc.DpiY;

            this.SelectedLayerIndex = doc.SelectedIndex;

            this.Layers = new SdLayer[doc.Layers.Count];

            for (int i = 0; i < this.Layers.Length; i++)
            {
                // Text layers are tested first and every other layer is cast to BitmapLayer, so
                // the snapshot at each index matches the live layer's kind.
                if (doc.Layers[i] is TextLayer)
                {
                    this.Layers[i] = new SdTextLayer((TextLayer)doc.Layers[i]);
                }
                else
                {
                    this.Layers[i] = new SdBitmapLayer((BitmapLayer)doc.Layers[i]);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                this.colors[i] = doc.CusColor[i];
            }

            // An all-zero stencil is not stored, so Stencil stays null in that case.
            if (!doc.StencilSurface.IsAllZero())
            {
                this.Stencil = doc.StencilSurface.ToBitmap();
            }
        }

        public void RestoreTo(Document doc)
        {
            doc.DpiX = DpiX;
            doc.DpiY = DpiY;

            // SdTextLayer derives from SdBitmapLayer, so it must be tested first or text layers
            // would restore as plain bitmap layers. Each layer is added to doc.Layers before its
            // values are restored.
            foreach (SdLayer sdlayer in Layers)
            {
                if (sdlayer is SdTextLayer)
                {
                    TextLayer textlayer = new TextLayer(doc, sdlayer.IsOpaqueLayer);
                    doc.Layers.Add(textlayer);
                    ((SdTextLayer)sdlayer).RestoreTo(textlayer);
                }
                else if (sdlayer is SdBitmapLayer)
                {
                    BitmapLayer layer = new BitmapLayer(doc, sdlayer.IsOpaqueLayer);
                    doc.Layers.Add(layer);
                    ((SdBitmapLayer)sdlayer).RestoreTo(layer);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                // A null colors array, possible in a deserialized snapshot, sets all six custom
                // colors to transparent.
                if (colors == null)
                {
                    doc.CusColor[i] = Color.Transparent;
                }
                else

                {
                    doc.CusColor[i] = colors[i];
                }
            }

            if (Stencil != null)
            {
                // The stored bitmap stays locked read-only only while it is copied.
                using (var stencilSurface = BitmapSurface.LockBits(Stencil, ImageLockMode.ReadOnly))
                {
                    doc.StencilSurface.CopyFrom(stencilSurface);
                }
            }
            else
            {
                MyLib.Pix32.Stencil.MaskAll(doc.StencilSurface);
            }

        }
    }
}
