/*
 * A drop-down color editor in which a color wheel, a swatch grid, a text box, the system color
 * dialog and a random button all feed one current color, kept as the TempColor of colorRectangle1.
 * Every route ends in SetCurrentColor, which drops alpha, stores the color and re-renders the text
 * box in the format chosen by the two format buttons. The rectangle also keeps an earlier
 * SelectedColor that a click on its left half brings back. The grid works as a palette: left click
 * loads a cell, right click stores the current color into it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace MyLib.Pix32.UI
{
    [Obfuscation( Exclude = true, ApplyToMembers = false )]
    class ColorPickerControl : UserControl
    {
        /// <summary>
        /// Disposed in Dispose when the control is disposed.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private HslColorPicker hslColorPicker1;
        internal ColorGrid colorGrid1;
        private ColorRectangle colorRectangle1;
        private TextBox textBoxWebColor;
        private Panel panel1;
        private Label label1;
        private ColorDialog colorDialog1;
        private Label label3;
        private Button buttonClose;
        private ToolStrip toolStrip1;
        private ToolStripButton buttonSystemDialog;
        private ToolStripButton buttonRandom;
        private ToolStripButton buttonWebFormat;
        private ToolStripButton buttonDecimalFormat;
        private ToolStripSeparator toolStripSeparator1;



        /// <summary>
        /// Reads from and writes through colorRectangle1, so it holds no color field of its own;
        /// the setter also pushes the value to the HSL picker.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.colorRectangle1.TempColor;
            }
            set
            {
                this.SetCurrentColor( value, true );
            }
        }

        public ColorPickerControl()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent, which creates colorGrid1.
            this.colorGrid1.Colors.Resize( 48 );
        }

        /// <summary>
        /// Records the color as the old SelectedColor and also makes it the current color, so both
        /// halves of the rectangle start equal.
        /// </summary>
        public void SetOldColor( Color color )
        {
            this.colorRectangle1.SelectedColor = color;
            this.Color = color;
        }

        /// <summary>
        /// updatehsl is false when the HSL picker itself raised the change, so that picker is not
        /// written back to.
        /// </summary>
        void SetCurrentColor( Color c, bool updatehsl )
        {
            // Rebuilding from R, G, B gives an opaque color, so any alpha in the input is lost.
            c = Color.FromArgb( c.R, c.G, c.B );
            this.colorRectangle1.TempColor = c;
            if( updatehsl )
            {
                this.hslColorPicker1.Color = c;
            }
            UpdateColorText();
        }

        void UpdateColorText()
        {
            Color c = this.Color;
            string s;
            if( this.buttonWebFormat.Checked )
                s = ColorSpace.ToHtml( c );
            else
                s = string.Format( "{0}, {1}, {2}", c.R, c.G, c.B );
            textBoxWebColor.Text = s;
        }

        /// <summary>
        /// In decimal mode, text such as "12, 34, 56" goes through the invariant Color converter
        /// and gives R=12, G=34, B=56; if conversion throws, the current color is returned
        /// unchanged.
        /// </summary>
        Color ParseColorText( string text )
        {
            if( buttonWebFormat.Checked )
                return ColorSpace.FromHtml( text );

            Color c = this.Color;
            try
            {
                c = (Color)TypeDescriptor.GetConverter( typeof( Color ) ).ConvertFromInvariantString( text );
            }
            catch { } // ignore invalid inputs..
            return c;
        }


        void textBoxWebColor_KeyDown( object sender,KeyEventArgs e )
        {
            if( e.KeyCode == Keys.Return )
            {
                Color = ParseColorText( textBoxWebColor.Text );
                // Clears focus from the text box once Return has applied the text.
                this.ActiveControl = null;
            }
        }

        void textBoxWebColor_Leave( object sender,EventArgs e )
        {
            Color = ParseColorText( textBoxWebColor.Text );
        }

        void hslColorPicker1_ColorPicked( object sender,EventArgs e )
        {
            SetCurrentColor( this.hslColorPicker1.Color, false );
        }

        void colorGrid1_MouseDown( object sender,MouseEventArgs e )
        {
            if( e.Button == MouseButtons.Left )
            {
                // HotIndex below zero means the pointer is over no cell, so nothing is loaded.
                if( this.colorGrid1.HotIndex >= 0 )
                {
                    this.Color = this.colorGrid1.HotEntry.Color;
                }
            }
            else if( e.Button == MouseButtons.Right )
            {
                if( this.colorGrid1.HotIndex >= 0 )
                {
                    this.colorGrid1.HotEntry.Color = this.Color;
                }
                // Refresh and RaiseChanged run even when no cell was hit.
                this.colorGrid1.Refresh();
                this.colorGrid1.Colors.RaiseChanged();
            }
        }

        private void buttonClose_Click( object sender,EventArgs e )
        {
            ToolStripDropDown dropdown = this.Parent as ToolStripDropDown;
            dropdown.Close();
        }

        /// <summary>
        /// Only the left half restores the old color: with a width of 60, a click at X 20 is under
        /// 30 and restores it, while a click at X 40 does nothing.
        /// </summary>
        private void colorRectangle1_Click( object sender,EventArgs e )
        {
            if( this.colorRectangle1.PointToClient( Control.MousePosition ).X < colorRectangle1.Width / 2 )
            {
                this.Color = this.colorRectangle1.SelectedColor;
            }
        }

        private void buttonSystemDialog_Click( object sender,EventArgs e )
        {
            colorDialog1.Color = this.Color;
            // The current color stays unchanged if the dialog is cancelled.
            if( colorDialog1.ShowDialog( this ) == DialogResult.OK )
            {
                this.Color = colorDialog1.Color;
            }
        }

        private void buttonRandom_Click( object sender,EventArgs e )
        {
            // The three-argument FromArgb makes the random color fully opaque.
            this.Color = Color.FromArgb( MathX.Random( 256 ), MathX.Random( 256 ), MathX.Random( 256 ) );
        }

        private void buttonFormat_Click( object sender,EventArgs e )
        {
            ToolStripButton[] buttons = new ToolStripButton[]
            {
                this.buttonWebFormat,
                this.buttonDecimalFormat,
            };
            // Makes the two format buttons act like radio buttons: only the clicked one stays
            // checked.
            foreach( ToolStripButton button in buttons )
            {
                button.Checked = ( button == sender );
            }
            UpdateColorText();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ColorPickerControl ) );
            this.textBoxWebColor = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.buttonWebFormat = new System.Windows.Forms.ToolStripButton();
            this.buttonDecimalFormat = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.buttonSystemDialog = new System.Windows.Forms.ToolStripButton();
            this.buttonRandom = new System.Windows.Forms.ToolStripButton();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.colorGrid1 = new MyLib.Pix32.UI.ColorGrid();
            this.colorRectangle1 = new MyLib.Pix32.UI.ColorRectangle();
            this.hslColorPicker1 = new MyLib.Pix32.UI.HslColorPicker();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // textBoxWebColor
            // 
            resources.ApplyResources( this.textBoxWebColor, "textBoxWebColor" );
            this.textBoxWebColor.Name = "textBoxWebColor";
            this.textBoxWebColor.Leave += new System.EventHandler( this.textBoxWebColor_Leave );
            this.textBoxWebColor.KeyDown += new System.Windows.Forms.KeyEventHandler( this.textBoxWebColor_KeyDown );
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add( this.toolStrip1 );
            this.panel1.Controls.Add( this.label3 );
            this.panel1.Controls.Add( this.textBoxWebColor );
            this.panel1.Controls.Add( this.colorGrid1 );
            this.panel1.Controls.Add( this.colorRectangle1 );
            this.panel1.Controls.Add( this.hslColorPicker1 );
            resources.ApplyResources( this.panel1, "panel1" );
            this.panel1.Name = "panel1";
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources( this.toolStrip1, "toolStrip1" );
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.buttonWebFormat,
            this.buttonDecimalFormat,
            this.toolStripSeparator1,
            this.buttonSystemDialog,
            this.buttonRandom} );
            this.toolStrip1.Name = "toolStrip1";
            // 
            // buttonWebFormat
            // 
            this.buttonWebFormat.Checked = true;
            this.buttonWebFormat.CheckState = System.Windows.Forms.CheckState.Checked;
            this.buttonWebFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources( this.buttonWebFormat, "buttonWebFormat" );
            this.buttonWebFormat.Name = "buttonWebFormat";
            this.buttonWebFormat.Click += new System.EventHandler( this.buttonFormat_Click );
            // 
            // buttonDecimalFormat
            // 
            this.buttonDecimalFormat.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources( this.buttonDecimalFormat, "buttonDecimalFormat" );
            this.buttonDecimalFormat.Name = "buttonDecimalFormat";
            this.buttonDecimalFormat.Click += new System.EventHandler( this.buttonFormat_Click );
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources( this.toolStripSeparator1, "toolStripSeparator1" );
            // 
            // buttonSystemDialog
            // 
            this.buttonSystemDialog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources( this.buttonSystemDialog, "buttonSystemDialog" );
            this.buttonSystemDialog.Name = "buttonSystemDialog";
            this.buttonSystemDialog.Click += new System.EventHandler( this.buttonSystemDialog_Click );
            // 
            // buttonRandom
            // 
            this.buttonRandom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources( this.buttonRandom, "buttonRandom" );
            this.buttonRandom.Name = "buttonRandom";
            this.buttonRandom.Click += new System.EventHandler( this.buttonRandom_Click );
            // 
            // label3
            // 
            resources.ApplyResources( this.label3, "label3" );
            this.label3.Name = "label3";
            // 
            // buttonClose
            // 
            this.buttonClose.FlatAppearance.BorderColor = System.Drawing.Color.SlateGray;
            resources.ApplyResources( this.buttonClose, "buttonClose" );
            this.buttonClose.ForeColor = System.Drawing.Color.White;
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler( this.buttonClose_Click );
            // 
            // label1
            // 
            resources.ApplyResources( this.label1, "label1" );
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // colorDialog1
            // 
            this.colorDialog1.AnyColor = true;
            this.colorDialog1.FullOpen = true;
            // 
            // colorGrid1
            // 
            this.colorGrid1.CellSize = 15;
            this.colorGrid1.CellSpacing = 0;
            this.colorGrid1.ForeColor = System.Drawing.Color.Silver;
            resources.ApplyResources( this.colorGrid1, "colorGrid1" );
            this.colorGrid1.Name = "colorGrid1";
            this.colorGrid1.MouseDown += new System.Windows.Forms.MouseEventHandler( this.colorGrid1_MouseDown );
            // 
            // colorRectangle1
            // 
            this.colorRectangle1.Editable = false;
            this.colorRectangle1.ForeColor = System.Drawing.Color.SlateGray;
            resources.ApplyResources( this.colorRectangle1, "colorRectangle1" );
            this.colorRectangle1.Name = "colorRectangle1";
            this.colorRectangle1.SelectedColor = System.Drawing.Color.Black;
            this.colorRectangle1.Click += new System.EventHandler( this.colorRectangle1_Click );
            // 
            // hslColorPicker1
            // 
            this.hslColorPicker1.BackColor = System.Drawing.Color.SlateGray;
            resources.ApplyResources( this.hslColorPicker1, "hslColorPicker1" );
            this.hslColorPicker1.Name = "hslColorPicker1";
            this.hslColorPicker1.ColorPicked += new System.EventHandler( this.hslColorPicker1_ColorPicked );
            // 
            // ColorPickerControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.SlateGray;
            this.Controls.Add( this.buttonClose );
            this.Controls.Add( this.panel1 );
            this.Controls.Add( this.label1 );
            this.MaximumSize = new System.Drawing.Size( 408, 188 );
            this.Name = "ColorPickerControl";
            resources.ApplyResources( this, "$this" );
            this.panel1.ResumeLayout( false );
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout( false );
            this.toolStrip1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

        }
        #endregion
    }
}
