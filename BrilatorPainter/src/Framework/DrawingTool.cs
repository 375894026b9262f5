using System;
using System.Windows.Forms;
using Brilator.Painter.Storage;
using System.Drawing;

namespace Brilator.Painter.Framework{
    /// <summary>
    /// 表示用于对画布进行编辑操作的具体工具
    /// </summary>
    /// <example>此例演示绘图操作全过程：
    /// <code>
    /// Workspace.BeginEdit(); //开始编辑画布
    /// Workspace.WorkSurface.DrawSomething();
    /// Workspace.WorkSurface.DrawEllipse();
    /// if(Workspace.Canvas.SelectedLayer is BitmapLayer){ //如果已选择位图层
    ///		BitmapLayer layer = Workspace.Canvas.SelectedLayer as BitmapLayer;
    ///		Bitmap src = Workspace.WorkSurface.CreateWrapperBitmap() as Bitmap; 
    ///		Bitmap dst = layer.Surface.CreateWrapperBitmap() as Bitmap; 
    ///		using(Graphics g = Graphics.FromImage(dst)){ //创建绘图画面
    ///			g.DrawImage(src, Point.Empty); //在此进行具体绘制 }
    ///			src.UnlockBits(); //解锁工作画面上的位图
    ///			dst.UnlockBits(); //解锁当前图层上的位图 }
    /// Workspace.Touch(); //通知后台进行保存图片的操作
    /// Workspace.EndEdit(); //完成编辑画布
    /// </code>
    /// </example>
    public abstract class DrawingTool : IDisposable {
        #region Private Field
        /// <summary>
        /// Tools show the default cursor until a subclass sets another.
        /// </summary>
        private Cursor cursor = Cursors.Default;
        private Canvas canvas;
        #endregion

        #region Public Property

        public Canvas Canvas { //获得或设置使用工具的画布
            get { return canvas; }
            internal set { canvas = value; }
        }

        public Workspace Workspace { //获取使用这一工具的工作空间
            // Throws NullReferenceException while the tool has no canvas, meaning while Active is
            // false.
            get { return canvas.Workspace; }
        }

        public Cursor Cursor { //获取或设置鼠标光标图标
            get { return cursor; }
            protected set { cursor = value; }
        }

        public bool Active { //获取工具是否可用
            // A tool counts as active only while a canvas is assigned. The Canvas setter is
            // internal, so only this assembly can bind or unbind it.
            get { return this.canvas != null; }
        }

        /// <summary>
        /// Null means the tool has no options panel.
        /// </summary>
        public virtual Control OptionPanel{ //获取工具选项板
            get{ return null; }
        }
        #endregion

        #region Public Method
        /// <summary>
        /// 钢笔（前景色）在图板上移动
        /// </summary>
        /// <param name="e">窗体鼠标事件</param>
        /// <param name="penState">钢笔状态</param>
        public virtual void OnPenMove(MouseEventArgs e, PenState penState) { }
        /// <summary>
        /// 钢笔（前景色）按下图板
        /// </summary>
        /// <param name="e">窗体鼠标事件</param>
        /// <param name="penState">钢笔状态</param>
        public virtual void OnPenDown(MouseEventArgs e, PenState penState) { }
        /// <summary>
        /// 钢笔（前景色）弹起图板
        /// </summary>
        /// <param name="e">窗体鼠标事件</param>
        /// <param name="penState">钢笔状态</param>
        public virtual void OnPenUp(MouseEventArgs e, PenState penState) { }
        /// <summary>
        /// 鼠标滚轮滚动
        /// </summary>
        /// <param name="e">窗体鼠标事件</param>
        /// <param name="penState">钢笔状态</param>
        public virtual void OnMouseWheel(MouseEventArgs e, PenState penState) { }
        /// <summary>
        /// 鼠标移入图板
        /// </summary>
        public virtual void OnMouseEnter() { }
        /// <summary>
        /// 鼠标移出图板
        /// </summary>
        public virtual void OnMouseLeave() { }
        
        /// <summary>
        /// 鼠标双击图板
        /// </summary>
        /// <param name="e">窗体鼠标事件</param>
        /// <param name="penState">钢笔状态</param>
        public virtual void OnMouseDoubleClick(MouseEventArgs e, PenState penState) { }

        /// <summary>
        /// 方向键况下差分移动
        /// </summary>
        /// <param name="x">X轴差分移动量</param>
        /// <param name="y">Y轴差分移动量</param>
        public virtual void ArrowKeyDown(int x, int y) { }
        /// <summary>
        /// 工具选中
        /// </summary>
        public virtual void OnActivate() { } //激活
        /// <summary>
        /// 工具取消选中
        /// </summary>
        public virtual void OnDeactivate() { } //失活
        /// <summary>
        /// 在图板上绘制图形
        /// </summary>
        /// <param name="g">Graphics对象</param>
        public virtual void OnDrawOverlay(Graphics g) { }
        /// <summary>
        /// 响应层的可编辑属性的改变
        /// </summary>
        public virtual void OnEditableChanged() { } //可编辑属性改变
        /// <summary>
        /// 响应前景色/背景色的改变
        /// </summary>
        public virtual void OnColorChanged() { } //颜色改变
        /// <summary>
        /// 提交当前工具操作
        /// </summary>
        public virtual void CommitChanges() { } //提交
        
        #endregion
        #region dispose
        /// <summary>
        /// 释放由<see cref="DrawingTool"/>使用的所有资源
        /// </summary>
        public void Dispose() {
            // There is no finalizer here, so Dispose(false) is never reached from this class.
            this.Dispose(true);
        }

        /// <summary>
        /// 释放由<see cref="DrawingTool"/>使用的非托管资源
        /// </summary>
        /// <param name="disposing">通过finalizer：false</param>
        protected virtual void Dispose(bool disposing) { }
        #endregion
    }
}
