/*
 * Wraps a calibration photo of a chessboard. ChessImageClass keeps the image size, the pattern
 * dimensions and the cell size in a ChessImage struct that is handed to the native corner finder.
 * The corners the finder returns are stored in the inherited Points list, which the error
 * statistics read. ChessImageTuple pairs a left and a right ChessImageClass under a key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace PelroNex.Photogrammetry.Calibration
{
    public class ChessImageClass : GeoRefFrame
    {
        /// <summary>
        /// This struct is held by value in a field, so the property setters below change it in
        /// place and MeasurePoints sees the change. Its width and height stay those of the bitmap
        /// given at construction.
        /// </summary>
        ChessImage ChessImage;


        public ChessImageClass(Bitmap bitmap, int patternHeight, int patternWidth, double cellsize)
            : base(bitmap)
        {
            Init(bitmap, patternHeight, patternWidth, cellsize);
        }

        /// <summary>
        /// Points supplied here stay only until MeasurePoints replaces them.
        /// </summary>
        public ChessImageClass(Bitmap bitmap, List<WorldImagePoint> points, int patternHeight, int patternWidth, double cellsize)
            : this(bitmap, patternHeight, patternWidth, cellsize)
        {
            this.Points.AddRange(points);
        }

        /// <summary>
        /// The base constructor runs first and loads the file, so this.Bitmap is ready when Init
        /// reads it.
        /// </summary>
        public ChessImageClass(string filename, int patternHeight, int patternWidth, double cellsize)
            : base(filename)
        {
            Init(this.Bitmap, patternHeight, patternWidth, cellsize);
        }

        void Init(Bitmap bitmap, int patternHeight, int patternWidth, double cellsize)
        {
            // The parameters arrive height before width, while the struct declares width first;
            // the initializer assigns by name, so the order does not matter here.
            this.ChessImage = new ChessImage() { width = bitmap.Width, height = bitmap.Height, patternHeight = patternHeight, patternWidth = patternWidth, fieldSize = cellsize };
         }

        public int PatternHeight
        { 
            get { return this.ChessImage.patternHeight;}
            set { this.ChessImage.patternHeight = value; }
        }
        
        public int PatternWidth
        {
            get { return this.ChessImage.patternWidth; }
            set { this.ChessImage.patternWidth = value; }
        }
        
        public double CellSize
        {
            get { return this.ChessImage.fieldSize; }
            set { this.ChessImage.fieldSize = value; }
        }

        #region Stats




        /// <summary>
        /// Each statistic covers all Points. LINQ Average and Max throw InvalidOperationException
        /// when Points is empty, for example after MeasurePoints finds no corners.
        /// </summary>
        public double AverageErrorX
        {
            get { return Points.Average(x => x.ErrorX); }
        }

        public double AverageErrorY
        {
            get { return Points.Average(x => x.ErrorY); }
        }

        public double AverageErrorXY
        {
            get { return Points.Average(x => x.ErrorXY); }
        }

        public double MaxErrorX
        {
            get { return Points.Max(x => x.ErrorX); }
        }

        public double MaxErrorY
        {
            get { return Points.Max(x => x.ErrorY); }
        }

        public double MaxErrorXY
        {
            get { return Points.Max(x => x.ErrorXY); }
        }


        #endregion

        /// <summary>
        /// Replaces any previous points, including those given to the constructor, with the
        /// detected corners. Returns false when none are found, which leaves Points empty.
        /// </summary>
        public bool MeasurePoints()
        {
            var result = Mocalib.FindChessboardCorners(this.ChessImage, this.Bitmap);
            this.Points.Clear();
            this.Points.AddRange(result);
            return result.Any();
        }

    }

    public class ChessImageTuple
    {
        public ChessImageClass Left;
        public ChessImageClass Right;

        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// New pairs start in use.
        /// </summary>
        public bool InUse
        {
            get;
            set;
        } = true;

        public ChessImageTuple(string key, ChessImageClass left, ChessImageClass right)
        {
            this.Key = key;
            this.Left = left;
            this.Right = right;
        }

        public Bitmap LeftImage
        {
            get { return this.Left.Bitmap; }
        }

        public Bitmap RightImage
        {
            get { return this.Right.Bitmap; }
        }
    }

    /// <summary>
    /// The chessboard description passed to the native corner finder; the field order is the
    /// native struct's.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ChessImage
    {
        public int width, height, patternWidth, patternHeight;
        public double fieldSize;
    }
}
