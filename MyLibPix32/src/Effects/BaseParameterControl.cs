using System;
using System.Windows.Forms;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// Base class of the input controls of effect parameters.
    /// </summary>
    class BaseParameterControl : UserControl
    {
        /// <summary>
        /// Raised when the user has picked a new parameter value.
        /// </summary>
        public event EventHandler ValuePicked;

        protected void OnValuePicked()
        {
            if (ValuePicked != null)
            {
                ValuePicked(this, EventArgs.Empty);
            }
        }
    }
}
