/*
 * Finds every concrete Effect subclass in this assembly that has a public parameterless
 * constructor, creates one instance of each and keeps them in a lazily built shared list. The two
 * menu builders sort that list in place by category and then name. They add one item per effect,
 * with separators between categories, and store the effect in the item's Tag. The Tag is later
 * turned back into a fresh instance of the same type. Int32ParameterControl shows one
 * Int32Parameter on a slider and writes the slider value back to it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using MyLib.Pix32;
using MyLib.Pix32.Properties;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// エフェクトを管理するクラス
    /// </summary>
    static public class EffectManager
    {
        /// <summary>
        /// Null until Effects is first read; the menu builders read Effects first so this field is
        /// filled before they use it directly.
        /// </summary>
        private static List<Effect> effects;
        public static IList<Effect> Effects
        {
            get
            {
                if (effects == null)
                {
                    BuildEffectList();
                }

                return effects;
            }

        }
        static void BuildEffectList()
        {
            // Elapsed time in milliseconds from Environment.TickCount.
            int elapsed = Environment.TickCount;

            effects = new List<Effect>();
            Assembly asm = Assembly.GetExecutingAssembly();
            ConstructorInfo info;

            // Only non-abstract types deriving from Effect qualify, and of those only ones with a
            // public parameterless constructor, because Activator.CreateInstance below calls that
            // constructor.
            foreach (Type t in asm.GetTypes())
            {
                if (t.IsSubclassOf(typeof(Effect))
                    && !t.IsAbstract)
                {
                    info = t.GetConstructor(Type.EmptyTypes);

                    if (info != null)
                    {
                        effects.Add(Activator.CreateInstance(t) as Effect);
                    }
                }
            }

            elapsed = Environment.TickCount - elapsed;

            Console.WriteLine("Effect searching time: {0}", elapsed);
        }
        public static void BuildEffectMenu(ToolStripMenuItem rootItem, EventHandler clickHandler)
        {
            // With no effects the menu is left untouched; this read of Effects also builds the
            // list if needed, so the effects field used below is not null.
            if (Effects.Count == 0) { return; }

            // Sorts the shared list itself, so Effects keeps this category-then-name order
            // afterwards; equal categories fall back to name, e.g. (Noise, MonoNoise) and (Noise,
            // ColorNoise) come out ColorNoise then MonoNoise.
            effects.Sort(delegate(Effect x, Effect y)
            {
                int compare = x.Category.CompareTo(y.Category);

                if (compare == 0)
                {
                    compare = x.Name.CompareTo(y.Name);
                }

                return compare;
            });

            // Starting from the first effect's category means no separator goes above the first
            // group; with categories A, A, B the items come out A, A, separator, B.
            string category = effects[0].Category;

            foreach (Effect ef in effects)
            {
                // カテゴリが変わったらセパレーターを追加する
                if (ef.Category != category)
                {
                    rootItem.DropDownItems.Add(new ToolStripSeparator());
                    category = ef.Category;
                }

                string name = ef.Name;

                // パラメータを持つならば、名前の後ろに"..."をつける。
                if (ef.Parameters.Count > 0)
                {
                    name += "...";
                }

                ToolStripMenuItem menuItem = new ToolStripMenuItem(name, null, clickHandler);
                menuItem.Tag = ef;

                rootItem.DropDownItems.Add(menuItem);
            }

        }

        /// <summary>
        /// Same sorting and grouping as BuildEffectMenu but for a WPF Menu; when isOEM is true only
        /// effects whose IsOEM flag is set get items, otherwise all effects do.
        /// </summary>
        public static void BuildEffectMenuWPF(System.Windows.Controls.Menu rootItem, System.Windows.RoutedEventHandler clickHandler, bool isOEM)
        {
            if (Effects.Count == 0) { return; }

            effects.Sort(delegate(Effect x, Effect y)
            {
                int compare = x.Category.CompareTo(y.Category);

                if (compare == 0)
                {
                    compare = x.Name.CompareTo(y.Name);
                }

                return compare;
            });

            string category = effects[0].Category;

            System.Windows.Controls.MenuItem menuItem;
            string name;

            if (isOEM)
            {
                foreach (Effect ef in effects)
                {
                    if (ef.IsOEM)
                    {
                        // カテゴリが変わったらセパレーターを追加する
                        if (ef.Category != category)
                        {
                            rootItem.Items.Add(new System.Windows.Controls.Separator());
                            category = ef.Category;
                        }

                        name = ef.Name;

                        // パラメータを持つならば、名前の後ろに"..."をつける。
                        if (ef.Parameters.Count > 0)
                        {
                            name += "...";
                        }

                        menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Click += clickHandler;
                        menuItem.Header = name;
                        menuItem.Tag = ef;

                        rootItem.Items.Add(menuItem);
                    }
                }
            }
            else
            {
                foreach (Effect ef in effects)
                {
                    // カテゴリが変わったらセパレーターを追加する
                    if (ef.Category != category)
                    {
                        rootItem.Items.Add(new System.Windows.Controls.Separator());
                        category = ef.Category;
                    }

                    name = ef.Name;

                    // パラメータを持つならば、名前の後ろに"..."をつける。
                    if (ef.Parameters.Count > 0)
                    {
                        name += "...";
                    }

                    menuItem = new System.Windows.Controls.MenuItem();
                    menuItem.Click += clickHandler;
                    menuItem.Header = name;
                    menuItem.Tag = ef;

                    rootItem.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// メニューアイテムからエフェクトを取得
        /// </summary>
        public static Effect GetEffectFromMenuItem(ToolStripMenuItem menuItem)
        {
            // For an item made by BuildEffectMenu, Tag holds a shared list instance; the result is
            // a new instance of that type from its parameterless constructor, so it starts with
            // that type's default parameter values.
            Effect e = (Effect)menuItem.Tag;

            // tagプロパティは使い回しているので、新しくインスタンスを作らなければならない。
            return Activator.CreateInstance(e.GetType()) as Effect;
        }

        public static Effect GetEffectFromMenuItemWPF(System.Windows.Controls.MenuItem menuItem)
        {
            Effect e = (Effect)menuItem.Tag;

            // tagプロパティは使い回しているので、新しくインスタンスを作らなければならない。
            return Activator.CreateInstance(e.GetType()) as Effect;
        }
    }

    /// <summary>
    /// Int32パラメータの入力コントロール
    /// </summary>
    class Int32ParameterControl : BaseParameterControl
    {
        #region Field

        /// <summary>
        /// Gives the control a usable parameter before Parameter is assigned, because
        /// UpdateValueLabel and the mouse-up handler read it and the setter ignores null.
        /// </summary>
        Int32Parameter parameter = new Int32Parameter("Name", 0, 100, 50);

        private System.ComponentModel.IContainer components = null;
        private Label labelName;
        private Label labelValue;
        private MyLib.UI.SliderBar sliderBar1;

        #endregion

        #region Property

        public Int32Parameter Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                // A null value leaves the current parameter and the slider unchanged.
                if (value == null) { return; }

                // The control keeps a reference, not a copy, so slider changes are written
                // straight into the caller's Int32Parameter.
                parameter = value;

                labelName.Text = parameter.Name;
                sliderBar1.Minimum = parameter.Minimum;
                sliderBar1.Maximum = parameter.Maximum;
                sliderBar1.Value = parameter.Value;

                UpdateValueLabel();
            }
        }

        #endregion
        public Int32ParameterControl()
        {
            InitializeComponent();
        }
        void UpdateValueLabel()
        {
            // Value is stored scaled by 10^DecimalPlaces; e.g. Value 150 with DecimalPlaces 2
            // gives 150 / 100.0 and shows 1.5, while DecimalPlaces 0 shows the integer as is.
            labelValue.Text = (parameter.Value / Math.Pow(10, parameter.DecimalPlaces)).ToString();
        }
        private void sliderBar1_ValuePicked(object sender, EventArgs e)
        {
            
        }

        private void sliderBar1_MouseUp(object sender, MouseEventArgs e)
        {
            // The value is committed only when the mouse is released, and an unchanged value
            // returns here so OnValuePicked is not reached.
            if (parameter.Value == sliderBar1.Value) { return; }

            parameter.Value = sliderBar1.Value;
            UpdateValueLabel();

            OnValuePicked();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the name label top left, the value label at x 160 and the slider below, and wires
        /// the slider's two events.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelName = new Label();
            this.labelValue = new Label();
            this.sliderBar1 = new MyLib.UI.SliderBar();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new Point(16, 4);
            this.labelName.Name = "labelName";
            this.labelName.Size = new Size(35, 13);
            this.labelName.TabIndex = 1;
            this.labelName.Text = "Name";
            // 
            // labelValue
            // 
            this.labelValue.AutoSize = true;
            this.labelValue.Location = new Point(160, 4);
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new Size(34, 13);
            this.labelValue.TabIndex = 2;
            this.labelValue.Text = "Value";
            // 
            // sliderBar1
            // 
            this.sliderBar1.Location = new Point(8, 24);
            this.sliderBar1.Name = "sliderBar1";
            this.sliderBar1.Size = new Size(264, 8);
            this.sliderBar1.TabIndex = 3;
            this.sliderBar1.ValuePicked += new EventHandler(this.sliderBar1_ValuePicked);
            this.sliderBar1.MouseUp += new MouseEventHandler(this.sliderBar1_MouseUp);
            // 
            // Int32ParameterControl
            // 
            this.Controls.Add(this.sliderBar1);
            this.Controls.Add(this.labelValue);
            this.Controls.Add(this.labelName);
            this.Name = "Int32ParameterControl";
            this.Size = new Size(280, 40);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
