namespace Brilator.Painter.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Brilator.Painter.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string _2BPencil {
            get {
                return ResourceManager.GetString("_2BPencil", resourceCulture);
            }
        }
        
        public static string About_Basic_LogoLabel {
            get {
                return ResourceManager.GetString("About_Basic_LogoLabel", resourceCulture);
            }
        }
        
        public static string About_HotlineLabel {
            get {
                return ResourceManager.GetString("About_HotlineLabel", resourceCulture);
            }
        }
        
        public static string About_InfoLabel {
            get {
                return ResourceManager.GetString("About_InfoLabel", resourceCulture);
            }
        }
        
        public static string About_LogoLabel {
            get {
                return ResourceManager.GetString("About_LogoLabel", resourceCulture);
            }
        }
        
        public static string About_OEMLogoLabel {
            get {
                return ResourceManager.GetString("About_OEMLogoLabel", resourceCulture);
            }
        }
        
        public static string About_ProLogoLabel {
            get {
                return ResourceManager.GetString("About_ProLogoLabel", resourceCulture);
            }
        }
        
        public static string About_STDLogoLabel {
            get {
                return ResourceManager.GetString("About_STDLogoLabel", resourceCulture);
            }
        }
        
        public static string About_Title {
            get {
                return ResourceManager.GetString("About_Title", resourceCulture);
            }
        }
        
        public static string About_VersionLabel {
            get {
                return ResourceManager.GetString("About_VersionLabel", resourceCulture);
            }
        }
        
        public static string About_WebsiteLabel {
            get {
                return ResourceManager.GetString("About_WebsiteLabel", resourceCulture);
            }
        }
        
        public static string AddPattern {
            get {
                return ResourceManager.GetString("AddPattern", resourceCulture);
            }
        }
        
        public static string AskResizeToFitClipboard {
            get {
                return ResourceManager.GetString("AskResizeToFitClipboard", resourceCulture);
            }
        }
        
        public static string BackgroundLayer {
            get {
                return ResourceManager.GetString("BackgroundLayer", resourceCulture);
            }
        }
        
        public static string Blur {
            get {
                return ResourceManager.GetString("Blur", resourceCulture);
            }
        }
        
        public static string BristleBrush {
            get {
                return ResourceManager.GetString("BristleBrush", resourceCulture);
            }
        }
        
        public static string Burn {
            get {
                return ResourceManager.GetString("Burn", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CartoonFill {
            get {
                return ResourceManager.GetString("CartoonFill", resourceCulture);
            }
        }
        
        public static string Check {
            get {
                return ResourceManager.GetString("Check", resourceCulture);
            }
        }
        
        public static string Checking {
            get {
                return ResourceManager.GetString("Checking", resourceCulture);
            }
        }
        
        public static string CloneBrush {
            get {
                return ResourceManager.GetString("CloneBrush", resourceCulture);
            }
        }
        
        public static string CoarseSpray {
            get {
                return ResourceManager.GetString("CoarseSpray", resourceCulture);
            }
        }
        
        public static string ColoringLayer {
            get {
                return ResourceManager.GetString("ColoringLayer", resourceCulture);
            }
        }
        
        public static string CopyText {
            get {
                return ResourceManager.GetString("CopyText", resourceCulture);
            }
        }
        
        public static string CurrentLayerInvisible {
            get {
                return ResourceManager.GetString("CurrentLayerInvisible", resourceCulture);
            }
        }
        
        public static string CurveTool {
            get {
                return ResourceManager.GetString("CurveTool", resourceCulture);
            }
        }
        
        public static string CustomPatternFolder {
            get {
                return ResourceManager.GetString("CustomPatternFolder", resourceCulture);
            }
        }
        
        public static string CutText {
            get {
                return ResourceManager.GetString("CutText", resourceCulture);
            }
        }
        
        public static string DarkHatchBrush {
            get {
                return ResourceManager.GetString("DarkHatchBrush", resourceCulture);
            }
        }
        
        public static string DataInvalid {
            get {
                return ResourceManager.GetString("DataInvalid", resourceCulture);
            }
        }
        
        public static string DelPatternIamgeFile {
            get {
                return ResourceManager.GetString("DelPatternIamgeFile", resourceCulture);
            }
        }
        
        public static string DigitalAirbrush {
            get {
                return ResourceManager.GetString("DigitalAirbrush", resourceCulture);
            }
        }
        
        public static string DigitalPencil {
            get {
                return ResourceManager.GetString("DigitalPencil", resourceCulture);
            }
        }
        
        public static string Dodge {
            get {
                return ResourceManager.GetString("Dodge", resourceCulture);
            }
        }
        
        public static string DrawEllipseTool {
            get {
                return ResourceManager.GetString("DrawEllipseTool", resourceCulture);
            }
        }
        
        public static string DrawRectangleTool {
            get {
                return ResourceManager.GetString("DrawRectangleTool", resourceCulture);
            }
        }
        
        public static string DryMedia {
            get {
                return ResourceManager.GetString("DryMedia", resourceCulture);
            }
        }
        
        public static string English {
            get {
                return ResourceManager.GetString("English", resourceCulture);
            }
        }
        
        public static string ExpiresDate {
            get {
                return ResourceManager.GetString("ExpiresDate", resourceCulture);
            }
        }
        
        public static string ExportSuccess {
            get {
                return ResourceManager.GetString("ExportSuccess", resourceCulture);
            }
        }
        
        public static string FeltPen {
            get {
                return ResourceManager.GetString("FeltPen", resourceCulture);
            }
        }
        
        public static string FileNotFound {
            get {
                return ResourceManager.GetString("FileNotFound", resourceCulture);
            }
        }
        
        public static string FineSprayAirbrush {
            get {
                return ResourceManager.GetString("FineSprayAirbrush", resourceCulture);
            }
        }
        
        public static string ForegroundColor {
            get {
                return ResourceManager.GetString("ForegroundColor", resourceCulture);
            }
        }
        
        public static string Graffiti {
            get {
                return ResourceManager.GetString("Graffiti", resourceCulture);
            }
        }
        
        public static string Grass {
            get {
                return ResourceManager.GetString("Grass", resourceCulture);
            }
        }
        
        public static string HardEraser {
            get {
                return ResourceManager.GetString("HardEraser", resourceCulture);
            }
        }
        
        public static string ImageHose {
            get {
                return ResourceManager.GetString("ImageHose", resourceCulture);
            }
        }
        
        public static string ImageTooLarge {
            get {
                return ResourceManager.GetString("ImageTooLarge", resourceCulture);
            }
        }
        
        public static string IsCanUseOCL {
            get {
                return ResourceManager.GetString("IsCanUseOCL", resourceCulture);
            }
        }
        
        public static string IsUpdate {
            get {
                return ResourceManager.GetString("IsUpdate", resourceCulture);
            }
        }
        
        public static string JustAddWater {
            get {
                return ResourceManager.GetString("JustAddWater", resourceCulture);
            }
        }
        
        public static string KindOfWaterColor {
            get {
                return ResourceManager.GetString("KindOfWaterColor", resourceCulture);
            }
        }
        
        public static string Layer {
            get {
                return ResourceManager.GetString("Layer", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_BlendMode {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_BlendMode", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Delete {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Delete", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Edit {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Edit", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Export {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Export", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Import {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Import", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Layers {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Layers", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_MergeDown {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_MergeDown", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_MoveDown {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_MoveDown", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_MoveUp {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_MoveUp", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Multiply {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Multiply", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_MultiplyText {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_MultiplyText", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_New {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_New", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Normal {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Normal", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_NormalText {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_NormalText", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Opacity {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Opacity", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Overlay {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Overlay", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_OverlayText {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_OverlayText", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_Screen {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_Screen", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_ScreenText {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_ScreenText", resourceCulture);
            }
        }
        
        public static string LayerPanelCtrl_TransformBitmap {
            get {
                return ResourceManager.GetString("LayerPanelCtrl_TransformBitmap", resourceCulture);
            }
        }
        
        public static string Layers {
            get {
                return ResourceManager.GetString("Layers", resourceCulture);
            }
        }
        
        public static string LeakyPen {
            get {
                return ResourceManager.GetString("LeakyPen", resourceCulture);
            }
        }
        
        public static string LightHatchBrush {
            get {
                return ResourceManager.GetString("LightHatchBrush", resourceCulture);
            }
        }
        
        public static string MenuCtrl_About {
            get {
                return ResourceManager.GetString("MenuCtrl_About", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Canvas {
            get {
                return ResourceManager.GetString("MenuCtrl_Canvas", resourceCulture);
            }
        }
        
        public static string MenuCtrl_ChangePaperTexture {
            get {
                return ResourceManager.GetString("MenuCtrl_ChangePaperTexture", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Clear {
            get {
                return ResourceManager.GetString("MenuCtrl_Clear", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Copy {
            get {
                return ResourceManager.GetString("MenuCtrl_Copy", resourceCulture);
            }
        }
        
        public static string MenuCtrl_CropToSelection {
            get {
                return ResourceManager.GetString("MenuCtrl_CropToSelection", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Cut {
            get {
                return ResourceManager.GetString("MenuCtrl_Cut", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Deselect {
            get {
                return ResourceManager.GetString("MenuCtrl_Deselect", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Edit {
            get {
                return ResourceManager.GetString("MenuCtrl_Edit", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Effects {
            get {
                return ResourceManager.GetString("MenuCtrl_Effects", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Exit {
            get {
                return ResourceManager.GetString("MenuCtrl_Exit", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Export2File {
            get {
                return ResourceManager.GetString("MenuCtrl_Export2File", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Export2ImageBrush {
            get {
                return ResourceManager.GetString("MenuCtrl_Export2ImageBrush", resourceCulture);
            }
        }
        
        public static string MenuCtrl_File {
            get {
                return ResourceManager.GetString("MenuCtrl_File", resourceCulture);
            }
        }
        
        public static string MenuCtrl_FlipHorizontal {
            get {
                return ResourceManager.GetString("MenuCtrl_FlipHorizontal", resourceCulture);
            }
        }
        
        public static string MenuCtrl_FlipVertical {
            get {
                return ResourceManager.GetString("MenuCtrl_FlipVertical", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Help {
            get {
                return ResourceManager.GetString("MenuCtrl_Help", resourceCulture);
            }
        }
        
        public static string MenuCtrl_HelpItem {
            get {
                return ResourceManager.GetString("MenuCtrl_HelpItem", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Invert {
            get {
                return ResourceManager.GetString("MenuCtrl_Invert", resourceCulture);
            }
        }
        
        public static string MenuCtrl_LanguageItem {
            get {
                return ResourceManager.GetString("MenuCtrl_LanguageItem", resourceCulture);
            }
        }
        
        public static string MenuCtrl_New {
            get {
                return ResourceManager.GetString("MenuCtrl_New", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Open {
            get {
                return ResourceManager.GetString("MenuCtrl_Open", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Paste {
            get {
                return ResourceManager.GetString("MenuCtrl_Paste", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Pattern_Show {
            get {
                return ResourceManager.GetString("MenuCtrl_Pattern_Show", resourceCulture);
            }
        }
        
        public static string MenuCtrl_PerspectiveTransformTool {
            get {
                return ResourceManager.GetString("MenuCtrl_PerspectiveTransformTool", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Redo {
            get {
                return ResourceManager.GetString("MenuCtrl_Redo", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Register {
            get {
                return ResourceManager.GetString("MenuCtrl_Register", resourceCulture);
            }
        }
        
        public static string MenuCtrl_ResetPaperTexture {
            get {
                return ResourceManager.GetString("MenuCtrl_ResetPaperTexture", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Resize {
            get {
                return ResourceManager.GetString("MenuCtrl_Resize", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Save {
            get {
                return ResourceManager.GetString("MenuCtrl_Save", resourceCulture);
            }
        }
        
        public static string MenuCtrl_SaveAs {
            get {
                return ResourceManager.GetString("MenuCtrl_SaveAs", resourceCulture);
            }
        }
        
        public static string MenuCtrl_SelectAll {
            get {
                return ResourceManager.GetString("MenuCtrl_SelectAll", resourceCulture);
            }
        }
        
        public static string MenuCtrl_SelectInverse {
            get {
                return ResourceManager.GetString("MenuCtrl_SelectInverse", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Stencil {
            get {
                return ResourceManager.GetString("MenuCtrl_Stencil", resourceCulture);
            }
        }
        
        public static string MenuCtrl_StencilFromAlpha {
            get {
                return ResourceManager.GetString("MenuCtrl_StencilFromAlpha", resourceCulture);
            }
        }
        
        public static string MenuCtrl_StencilFromIntensity {
            get {
                return ResourceManager.GetString("MenuCtrl_StencilFromIntensity", resourceCulture);
            }
        }
        
        public static string MenuCtrl_TransformTool {
            get {
                return ResourceManager.GetString("MenuCtrl_TransformTool", resourceCulture);
            }
        }
        
        public static string MenuCtrl_Undo {
            get {
                return ResourceManager.GetString("MenuCtrl_Undo", resourceCulture);
            }
        }
        
        public static string MenuCtrl_UseStencil {
            get {
                return ResourceManager.GetString("MenuCtrl_UseStencil", resourceCulture);
            }
        }
        
        public static string MergeTextLayer {
            get {
                return ResourceManager.GetString("MergeTextLayer", resourceCulture);
            }
        }
        
        public static string MessageBoxTitle {
            get {
                return ResourceManager.GetString("MessageBoxTitle", resourceCulture);
            }
        }
        
        public static string MustFillAllFields {
            get {
                return ResourceManager.GetString("MustFillAllFields", resourceCulture);
            }
        }
        
        public static string No_Need__Update {
            get {
                return ResourceManager.GetString("No_Need__Update", resourceCulture);
            }
        }
        
        public static string NoBoard {
            get {
                return ResourceManager.GetString("NoBoard", resourceCulture);
            }
        }
        
        public static string NoPressure {
            get {
                return ResourceManager.GetString("NoPressure", resourceCulture);
            }
        }
        
        public static string NoSourcePoint {
            get {
                return ResourceManager.GetString("NoSourcePoint", resourceCulture);
            }
        }
        
        public static string NotPopup {
            get {
                return ResourceManager.GetString("NotPopup", resourceCulture);
            }
        }
        
        public static string NoUpdate {
            get {
                return ResourceManager.GetString("NoUpdate", resourceCulture);
            }
        }
        
        public static string NoSyvoMexDisplayer {
            get {
                return ResourceManager.GetString("NoSyvoMexDisplayer", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string OpenPatternFile {
            get {
                return ResourceManager.GetString("OpenPatternFile", resourceCulture);
            }
        }
        
        public static string PasteText {
            get {
                return ResourceManager.GetString("PasteText", resourceCulture);
            }
        }
        
        public static string Pattern_Title {
            get {
                return ResourceManager.GetString("Pattern_Title", resourceCulture);
            }
        }
        
        public static string PatternFolder {
            get {
                return ResourceManager.GetString("PatternFolder", resourceCulture);
            }
        }
        
        public static string PatternSizeToLarge {
            get {
                return ResourceManager.GetString("PatternSizeToLarge", resourceCulture);
            }
        }
        
        public static string PatternTag {
            get {
                return ResourceManager.GetString("PatternTag", resourceCulture);
            }
        }
        
        public static string Pen {
            get {
                return ResourceManager.GetString("Pen", resourceCulture);
            }
        }
        
        public static string Pencil {
            get {
                return ResourceManager.GetString("Pencil", resourceCulture);
            }
        }
        
        public static string Popup_Update {
            get {
                return ResourceManager.GetString("Popup_Update", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_2BPencil {
            get {
                return ResourceManager.GetString("PropertyCtrl_2BPencil", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_AngleJitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_AngleJitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Antialias {
            get {
                return ResourceManager.GetString("PropertyCtrl_Antialias", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_BrightnessJitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_BrightnessJitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Brush {
            get {
                return ResourceManager.GetString("PropertyCtrl_Brush", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_BrushType {
            get {
                return ResourceManager.GetString("PropertyCtrl_BrushType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_CapturedType {
            get {
                return ResourceManager.GetString("PropertyCtrl_CapturedType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_DigitalAirbrush {
            get {
                return ResourceManager.GetString("PropertyCtrl_DigitalAirbrush", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_DigitalPencil {
            get {
                return ResourceManager.GetString("PropertyCtrl_DigitalPencil", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_EllipseSelect {
            get {
                return ResourceManager.GetString("PropertyCtrl_EllipseSelect", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_EraserType {
            get {
                return ResourceManager.GetString("PropertyCtrl_EraserType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Fill {
            get {
                return ResourceManager.GetString("PropertyCtrl_Fill", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_FineSprayAirbrush {
            get {
                return ResourceManager.GetString("PropertyCtrl_FineSprayAirbrush", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Flow {
            get {
                return ResourceManager.GetString("PropertyCtrl_Flow", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Graffiti {
            get {
                return ResourceManager.GetString("PropertyCtrl_Graffiti", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_HardEraser {
            get {
                return ResourceManager.GetString("PropertyCtrl_HardEraser", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_HueJitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_HueJitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_ImageSelection {
            get {
                return ResourceManager.GetString("PropertyCtrl_ImageSelection", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_ImageSpacing {
            get {
                return ResourceManager.GetString("PropertyCtrl_ImageSpacing", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_ImageType {
            get {
                return ResourceManager.GetString("PropertyCtrl_ImageType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_ImageType1 {
            get {
                return ResourceManager.GetString("PropertyCtrl_ImageType1", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Jitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_Jitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_LassoSelect {
            get {
                return ResourceManager.GetString("PropertyCtrl_LassoSelect", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_LassoType {
            get {
                return ResourceManager.GetString("PropertyCtrl_LassoType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_MinFlow {
            get {
                return ResourceManager.GetString("PropertyCtrl_MinFlow", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_MinSize {
            get {
                return ResourceManager.GetString("PropertyCtrl_MinSize", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_PaperEffect {
            get {
                return ResourceManager.GetString("PropertyCtrl_PaperEffect", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_PencilType {
            get {
                return ResourceManager.GetString("PropertyCtrl_PencilType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_PolygonLassoSelect {
            get {
                return ResourceManager.GetString("PropertyCtrl_PolygonLassoSelect", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Property {
            get {
                return ResourceManager.GetString("PropertyCtrl_Property", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_RectangleSelect {
            get {
                return ResourceManager.GetString("PropertyCtrl_RectangleSelect", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_SaturationJitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_SaturationJitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_SelectType {
            get {
                return ResourceManager.GetString("PropertyCtrl_SelectType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Shatter {
            get {
                return ResourceManager.GetString("PropertyCtrl_Shatter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Size {
            get {
                return ResourceManager.GetString("PropertyCtrl_Size", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_SizeJitter {
            get {
                return ResourceManager.GetString("PropertyCtrl_SizeJitter", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_SoftEraser {
            get {
                return ResourceManager.GetString("PropertyCtrl_SoftEraser", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_SpraygunType {
            get {
                return ResourceManager.GetString("PropertyCtrl_SpraygunType", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Text {
            get {
                return ResourceManager.GetString("PropertyCtrl_Text", resourceCulture);
            }
        }
        
        public static string PropertyCtrl_Tolerance {
            get {
                return ResourceManager.GetString("PropertyCtrl_Tolerance", resourceCulture);
            }
        }
        
        public static string RedoText {
            get {
                return ResourceManager.GetString("RedoText", resourceCulture);
            }
        }
        
        public static string ReDownload {
            get {
                return ResourceManager.GetString("ReDownload", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Height {
            get {
                return ResourceManager.GetString("ResizeWindow_Height", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Info1 {
            get {
                return ResourceManager.GetString("ResizeWindow_Info1", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Info2 {
            get {
                return ResourceManager.GetString("ResizeWindow_Info2", resourceCulture);
            }
        }
        
        public static string ResizeWindow_KeepRatio {
            get {
                return ResourceManager.GetString("ResizeWindow_KeepRatio", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Pixel {
            get {
                return ResourceManager.GetString("ResizeWindow_Pixel", resourceCulture);
            }
        }
        
        public static string ResizeWindow_ResizeCanvas {
            get {
                return ResourceManager.GetString("ResizeWindow_ResizeCanvas", resourceCulture);
            }
        }
        
        public static string ResizeWindow_ResizeImage {
            get {
                return ResourceManager.GetString("ResizeWindow_ResizeImage", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Title {
            get {
                return ResourceManager.GetString("ResizeWindow_Title", resourceCulture);
            }
        }
        
        public static string ResizeWindow_Width {
            get {
                return ResourceManager.GetString("ResizeWindow_Width", resourceCulture);
            }
        }
        
        public static string Restart2Apply {
            get {
                return ResourceManager.GetString("Restart2Apply", resourceCulture);
            }
        }
        
        public static string RightMenu_ConvertToSelection {
            get {
                return ResourceManager.GetString("RightMenu_ConvertToSelection", resourceCulture);
            }
        }
        
        public static string RightMenu_ConvertToStroke {
            get {
                return ResourceManager.GetString("RightMenu_ConvertToStroke", resourceCulture);
            }
        }
        
        public static string ScreenTooLow {
            get {
                return ResourceManager.GetString("ScreenTooLow", resourceCulture);
            }
        }
        
        public static string SddocFilter {
            get {
                return ResourceManager.GetString("SddocFilter", resourceCulture);
            }
        }
        
        public static string SelectionTooSmall {
            get {
                return ResourceManager.GetString("SelectionTooSmall", resourceCulture);
            }
        }
        
        public static string SelectLanguage {
            get {
                return ResourceManager.GetString("SelectLanguage", resourceCulture);
            }
        }
        
        public static string SelectPenType {
            get {
                return ResourceManager.GetString("SelectPenType", resourceCulture);
            }
        }
        
        public static string Sharpen {
            get {
                return ResourceManager.GetString("Sharpen", resourceCulture);
            }
        }
        
        public static string SimplifiedChinese {
            get {
                return ResourceManager.GetString("SimplifiedChinese", resourceCulture);
            }
        }
        
        public static string Smudge {
            get {
                return ResourceManager.GetString("Smudge", resourceCulture);
            }
        }
        
        public static string SoftEraser {
            get {
                return ResourceManager.GetString("SoftEraser", resourceCulture);
            }
        }
        
        public static string Star {
            get {
                return ResourceManager.GetString("Star", resourceCulture);
            }
        }
        
        public static string TextNotEdit {
            get {
                return ResourceManager.GetString("TextNotEdit", resourceCulture);
            }
        }
        
        public static string TextWindow_Clear {
            get {
                return ResourceManager.GetString("TextWindow_Clear", resourceCulture);
            }
        }
        
        public static string TextWindow_Close {
            get {
                return ResourceManager.GetString("TextWindow_Close", resourceCulture);
            }
        }
        
        public static string TextWindow_Submit {
            get {
                return ResourceManager.GetString("TextWindow_Submit", resourceCulture);
            }
        }
        
        public static string TextWindow_Title {
            get {
                return ResourceManager.GetString("TextWindow_Title", resourceCulture);
            }
        }
        
        public static string ThanksForRegister {
            get {
                return ResourceManager.GetString("ThanksForRegister", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_2BPencil {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_2BPencil", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Airbrush {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Airbrush", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_AlignLeft {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_AlignLeft", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_AlignRight {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_AlignRight", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_AngleJitter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_AngleJitter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Antialias {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Antialias", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Blur {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Blur", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Bold {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Bold", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_BrightnessJitter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_BrightnessJitter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Brush {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Brush", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Burn {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Burn", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Butterfly {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Butterfly", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Center {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Center", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_DigitalAirbrush {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_DigitalAirbrush", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_DigitalPencil {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_DigitalPencil", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Dodge {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Dodge", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_DryMedia {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_DryMedia", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_EllipseSelection {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_EllipseSelection", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Eraser {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Eraser", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Eyedropper {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Eyedropper", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_FeltPen {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_FeltPen", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Fill {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Fill", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_FineSprayAirbrush {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_FineSprayAirbrush", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Flow {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Flow", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Font {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Font", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_FontSize {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_FontSize", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Gradient {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Gradient", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Graffiti {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Graffiti", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Grass {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Grass", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Hand {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Hand", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_HardEraser {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_HardEraser", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Hatch {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Hatch", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_HatchBrush {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_HatchBrush", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_HueJitter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_HueJitter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_ImageHose {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_ImageHose", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Italic {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Italic", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_KindOfWaterColor {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_KindOfWaterColor", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Lasso {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Lasso", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_LeakyPen {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_LeakyPen", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_MagicWand {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_MagicWand", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_MinFlow {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_MinFlow", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_MinSize {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_MinSize", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Move {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Move", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_PaperEffect {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_PaperEffect", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Pen {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Pen", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Pencil {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Pencil", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_PolygonSelection {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_PolygonSelection", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_RectangleSelection {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_RectangleSelection", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_SaturationJitter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_SaturationJitter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Select {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Select", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Sharpen {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Sharpen", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Shatter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Shatter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Size {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Size", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_SizeJitter {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_SizeJitter", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Smudge {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Smudge", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_SoftEraser {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_SoftEraser", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Star {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Star", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Submit {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Submit", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Text {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Text", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Tolerance {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Tolerance", resourceCulture);
            }
        }
        
        public static string ToolBoxCtrl_Underline {
            get {
                return ResourceManager.GetString("ToolBoxCtrl_Underline", resourceCulture);
            }
        }
        
        public static string TraditionalChinese {
            get {
                return ResourceManager.GetString("TraditionalChinese", resourceCulture);
            }
        }
        
        public static string TypeOfStroke {
            get {
                return ResourceManager.GetString("TypeOfStroke", resourceCulture);
            }
        }
        
        public static string UndoText {
            get {
                return ResourceManager.GetString("UndoText", resourceCulture);
            }
        }
        
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }
        
        public static string Update_Download_Fail {
            get {
                return ResourceManager.GetString("Update_Download_Fail", resourceCulture);
            }
        }
        
        public static string Update_Download_Progress {
            get {
                return ResourceManager.GetString("Update_Download_Progress", resourceCulture);
            }
        }
        
        public static string WarnUnsavedPicture {
            get {
                return ResourceManager.GetString("WarnUnsavedPicture", resourceCulture);
            }
        }
        
        public static string WetInkPen {
            get {
                return ResourceManager.GetString("WetInkPen", resourceCulture);
            }
        }
        
        public static string WidthHeightScaleError {
            get {
                return ResourceManager.GetString("WidthHeightScaleError", resourceCulture);
            }
        }
        
        public static string WritingBrush {
            get {
                return ResourceManager.GetString("WritingBrush", resourceCulture);
            }
        }
        
        public static string YesUpdate {
            get {
                return ResourceManager.GetString("YesUpdate", resourceCulture);
            }
        }
    }
}
