using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Interop;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Represents an object that applies bitmap effects to a Surface.
    /// </summary>
    public abstract class Effect
    {
        /// <summary>
        /// Defaults to the type name and is replaced only by a non-empty value.
        /// </summary>
        private string name;
        private string category;
		/// <summary>
		/// Set to true by the built-in effects.
		/// </summary>
		public bool IsOEM;

        /// <summary>
        /// Gets or sets the Name property for this effect.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }

            protected set
            {
                // Null or empty names are ignored, so the previous name is kept.
                if (value == null || value == "")
                {
                    return;
                }

                name = value;
            }
        }

        /// <summary>
        /// Gets or sets the Category property for this effect.
        /// </summary>
        public string Category
        {
            get
            {
                return category;
            }

            protected set
            {
                // Same rule as Name: the category stays at Misc unless a non-empty value is given.
                if (value == null || value == "")
                {
                    return;
                }

                category = value;
            }
        }



		/// <summary>
		/// The order in which effects add parameters is the order exposed through Parameters.
		/// </summary>
		List<Parameter> parameters = new List<Parameter>();
        /// <summary>
        /// Gets the Parameters collection for this effect.
        /// </summary>
        public IList<Parameter> Parameters
        {
            get
            {
                return parameters;
            }
        }

        /// <summary>
        /// Initializes a new instance of the Effect class.
        /// </summary>
        public Effect()
        {
            name = this.GetType().Name;
            category = Pix32.Properties.Resources.Misc;
        }

        /// <summary>
        /// Renders the effect to the given destination surface.
        /// </summary>
        /// <param name="src">Surface containing the source image data.</param>
		/// <param name="srcOffset">Offset into the source surface</param>
		/// <param name="dst">Surface to render the resultant image to</param>
		/// <param name="dstDirtyRect">Area of the destination surface to render</param>
		abstract
		public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect);

		/// <summary>
		/// The GPU kernels work on whole surfaces from Scan0, so they are used only while OpenCL is on
		/// and the call covers the whole of two same-sized surfaces with no source offset.
		/// </summary>
		protected static bool CanUseGpu(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect)
		{
			return Filter.Is_Use_Ocl && srcOffset.IsEmpty && src.Size == dst.Size && dstDirtyRect == dst.Bounds;
		}

		/// <summary>
		/// The default does nothing, so an effect that does not override this overload leaves dst
		/// untouched when a selection is used.
		/// </summary>
		virtual
		public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds)
		{
		}

		/// <summary>
		/// No effect shown overrides this overload; the default does nothing.
		/// </summary>
		virtual
		public void Apply(Surface src, Point srcOffset, Surface dst, Rectangle dstDirtyRect, MemorySurface selectionMask, Rectangle selectionBounds, Point zero)
		{
		}

		/// <summary>
		/// Returns true without a dialog when there are no parameters, after one preview call.
		/// Otherwise it returns the dialog result.
		/// </summary>
		public bool RunParameterDialog (System.Windows.Forms.IWin32Window owner, EventHandler previewChange)
		{
			EffectWindow dlg = CreateParameterDialog ();
			if (dlg == null)
			{
				previewChange (this, EventArgs.Empty);
				return (true);
			}
			// Trailing dots, as in a menu label like "Blur...", are removed from the title.
			dlg.Title = Name.TrimEnd (new char[] {'.'});
			dlg.ParameterChanged += previewChange;
			WindowInteropHelper wih = new WindowInteropHelper (dlg);
			// Makes the WPF dialog owned by the WinForms window so it stays modal on top of it.
			wih.Owner = owner.Handle;
			// ShowDialog returns bool?; the cast throws if it returns null.
			return (bool) dlg.ShowDialog ();
		}

		virtual
		protected EffectWindow CreateParameterDialog ()
		{
			// Effects with no parameters get no dialog.
			if (parameters.Count == 0)
				return (null);

			return new EffectWindow (this);
		}
    }
}
