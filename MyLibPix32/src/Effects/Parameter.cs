/*
 * Defines named effect settings: the abstract Parameter holds a name and a shallow Clone,
 * Int32Parameter adds an integer value with a minimum, maximum and decimal-place count, and
 * ColorParamter holds a Color. Effects create these as fields and add them to their Parameters
 * list.
 */
using System;
using System.Drawing;
using MyLib.Pix32;

namespace MyLib.Pix32.Effects
{
    /// <summary>
    /// パラメータの抽象クラス
    /// </summary>
    public abstract class Parameter : ICloneable
    {
        #region Field

        private string name = "";
        #endregion

        #region Property

        /// <summary>
        /// パラメータ名
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        #endregion

        #region ctor
        public Parameter(string name)
        {
            this.name = name;
        }
        #endregion

        /// <summary>
        /// 浅いclone
        /// </summary>
        public virtual object Clone()
        {
            // MemberwiseClone copies fields as they are; the subclasses here hold only ints, a
            // string and a Color, so a clone can be changed without affecting the original.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Int32値用のパラメータクラス
    /// </summary>
    public class Int32Parameter : Parameter
    {
        #region Field

        private int minimum;
        private int maximum;
        private int value;
        private int decimalPlaces;

        #endregion

        #region Property

        /// <summary>
        /// None of these setters re-check the constructor's rules, so Minimum, Maximum and Value
        /// can each be set to any int, including a Value outside the range.
        /// </summary>
        public int Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
            }
        }

        public int Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
            }
        }

        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }

        /// <summary>
        /// 小数点以下の桁数
        /// </summary>
        public int DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }
            set
            {
                decimalPlaces = value;
            }
        }

        #endregion
        /// <summary>
        /// Fields are assigned before the checks, but a failed check throws so no object is
        /// returned. min equal to max is accepted; e.g. (name, 0, 100, 150) throws on value, and
        /// decimalPlaces below 0 throws last.
        /// </summary>
        public Int32Parameter(string name, int min, int max, int value, int decimalPlaces)
            : base(name)
        {
            minimum = min;
            maximum = max;
            this.value = value;

            if (min > max)
            {
                throw new ArgumentException("min must be less than max.", "min");
            }

            if (value < min || value > max)
            {
                throw new ArgumentException("value must be between min and max.", "value");
            }

            this.decimalPlaces = decimalPlaces;

            if (decimalPlaces < 0)
            {
                throw new ArgumentException("decimalPlaces must be equal to or greater than 0.", "decimalPlaces");
            }
        }

        /// <summary>
        /// Uses DecimalPlaces 0, so Value is shown as a whole number.
        /// </summary>
        public Int32Parameter(string name, int min, int max, int value)
            : this(name, min, max, value, 0)
        {
        }
    }

    /// <summary>
    /// 色パラメータ
    /// </summary>
    public class ColorParamter : Parameter
    {
        #region Field
        Color color;
        #endregion

        #region Property
        public Color Value
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }
        #endregion

        /// <summary>
        /// No checks; any Color is accepted.
        /// </summary>
        public ColorParamter(string name, Color color)
            : base(name)
        {
            this.color = color;
        }
    }

}
