using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// One picture file shown in a thumbnail list: a stamp image of the brush window, a hatch
    /// picture, or a pattern (.htp, whose stored form is PatternFileDoc). The lists bind to
    /// FullPath or Image.
    /// </summary>
    public class Photo
    {
        private FileInfo file;

        public Photo(string path)
            : this(new FileInfo(path))
        {
        }

        public Photo(FileInfo file)
        {
            this.file = file;
        }

        /// <summary>
        /// Absolute path of the file.
        /// </summary>
        public string FullPath
        {
            get { return file.FullName; }
        }

        /// <summary>
        /// File name with its extension, without the folder.
        /// </summary>
        public string Name
        {
            get { return file.Name; }
        }

        /// <summary>
        /// The loaded picture, for patterns and opened files; null while only the path is known.
        /// </summary>
        public Bitmap Image { get; set; }

        /// <summary>
        /// Tags of a pattern, as stored in its PatternFileDoc.
        /// </summary>
        public List<string> TagList { get; set; }
    }
}
