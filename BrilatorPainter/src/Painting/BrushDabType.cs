namespace Brilator.Painter.Painting
{
    /// <summary>
    /// 可用画笔的种类
    /// </summary>
    public enum BrushDabType
    {
        /// <summary>
        /// 基本涂抹
        /// </summary>
        Basic,
        /// <summary>
        /// 粒子点图像着色
        /// </summary>
        Grainy,
        /// <summary>
        /// 像素喷枪
        /// </summary>
        PixelAirbrush,
        /// <summary>
        /// 喷枪
        /// </summary>
        Airbrush,
        /// <summary>
        /// 毛笔   
        /// </summary>
        Bristle,
        /// <summary>
        /// 着色图像
        /// </summary>
        Image,
        /// <summary>
        /// 捕获图像着色
        /// </summary>
        Captured,
        /// <summary>
        /// 模糊
        /// </summary>
        Blur,
        /// <summary>
        /// 锐化
        /// </summary>
        Sharpen,
        /// <summary>
        /// 渐暗
        /// </summary>
        Burn,
        /// <summary>
        /// 渐亮
        /// </summary>
        Dodge,
        /// <summary>
        /// 水彩的扩散效果
        /// </summary>
        JustAddWater,
        /// <summary>
        /// The following kinds are listed without a description.
        /// </summary>
        CartoonFill,
        Textured,
        Clone,
        Smudge,
        /// <summary>
        /// The image brush's other choice beside Captured (the "Image" radio button of the brush
        /// dialog), so it is the coloured image dab.
        /// </summary>
        Default = Image
    }
}
