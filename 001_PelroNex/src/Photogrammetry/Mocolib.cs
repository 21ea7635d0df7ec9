/*
 * Links pixel measurements in a calibrated stereo pair to 3D world points and converts camera
 * poses between two representations. WorldStereoImagePoint holds one world point shared by a left
 * and a right WorldImagePoint. It triangulates world coordinates from the two measurements, or
 * reprojects the world point into both images, and saves to or loads from a delimited text line.
 * Exterior stores a pose as omega/phi/kappa angles in degrees plus a position. ExteriorOpenCV
 * stores a pose as a rotation vector plus a translation. Conversions between the two keep the
 * camera centre X0, and each swaps the rotation through a fixed frame-change rotation.
 */
namespace PelroNex.Photogrammetry
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using PelroNex.GeometryObjects;
    using DotNetMatrix;
    using NetTopologySuite.Geometries;
    using Angle = PelroNex.GeometryObjects.Angle;

    /// <summary>
    /// Pairs a left and a right image measurement of one world point. Both WorldImagePoint objects
    /// hold the same GeometryObjects.Point instance, so a world coordinate or name written through
    /// any of the three is seen by all of them.
    /// </summary>
    public class WorldStereoImagePoint : IWorldImageGeometry, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until SerialNumber is first read or a saved line with a GUID is parsed.
        /// </summary>
        private Guid? _serial;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Creates one world point and passes that same instance to both image points, so the left
        /// and right sides share it.
        /// </summary>
        public WorldStereoImagePoint(float lx, float ly, float rx, float ry, double worldx, double worldy, double worldz, PointTypeEnum pointType)
        {
            WorldPoint = new GeometryObjects.Point(string.Empty,worldx,worldy,worldz);
            LeftPoint = new WorldImagePoint(lx, ly, WorldPoint, pointType);
            RightPoint = new WorldImagePoint(rx, ry, WorldPoint, pointType);
        }
        /// <summary>
        /// Stores the caller's point by reference rather than copying it. Later edits made through
        /// this object change the caller's point too.
        /// </summary>
        public WorldStereoImagePoint(float lx, float ly,float rx,float ry,GeometryObjects.Point point,PointTypeEnum pointType)
        {
            WorldPoint = point;
            LeftPoint = new WorldImagePoint(lx,ly,WorldPoint,pointType);
            RightPoint = new WorldImagePoint(rx,ry,WorldPoint, pointType);
        }
        /// <summary>
        /// Everything starts at zero, and both sides are typed AutoTemp.
        /// </summary>
        public WorldStereoImagePoint()
        {
            WorldPoint = new GeometryObjects.Point(string.Empty,0,0,0);
            LeftPoint = new WorldImagePoint(0, 0, WorldPoint, PointTypeEnum.AutoTemp);
            RightPoint = new WorldImagePoint(0, 0, WorldPoint, PointTypeEnum.AutoTemp);
        }
        public GeometryObjects.Point WorldPoint { get; }
        public WorldImagePoint LeftPoint { get; }
        public WorldImagePoint RightPoint { get; }
        /// <summary>
        /// Set only by CalculateWorldCoords. It is the distance from the origin of the
        /// triangulation frame, measured before any absolute transform is applied.
        /// </summary>
        public double BaselineDistance { get; private set; }

        /// <summary>
        /// The setter writes through to the shared world point and raises PropertyChanged for
        /// WorldX.
        /// </summary>
        public double WorldX
        {
            get
            { return WorldPoint.X; }
            set
            {
                WorldPoint.X = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WorldX"));
            }
        }
        public double WorldY
        {
            get { return WorldPoint.Y; }
            set { WorldPoint.Y = value; }
        }
        public double WorldZ
        {
            get { return WorldPoint.Z; }
            set { WorldPoint.Z = value; }
        }

        public float LeftX
        {
            get
            {
                return LeftPoint.X;
            }
            set
            {
                LeftPoint.X = value;
            }
        }
        public float LeftY
        {
            get
            {
                return LeftPoint.Y;
            }
            set
            {
                LeftPoint.Y = value;
            }
        }
        public float RightX
        {
            get
            {
                return RightPoint.X;
            }
            set
            {
                RightPoint.X = value;
            }
        }
        public float RightY
        {
            get
            {
                return RightPoint.Y;
            }
            set
            {
                RightPoint.Y = value;
            }
        }

        public double LeftErrorX
        {
            get { return LeftPoint.ErrorX; }
        }
        public double LeftErrorY
        {
            get { return LeftPoint.ErrorY; }
        }
        public double LeftErrorXY
        {
            get { return LeftPoint.ErrorXY; }
        }
        public double RightErrorX
        {
            get { return RightPoint.ErrorX; }
        }
        public double RightErrorY
        {
            get { return RightPoint.ErrorY; }
        }
        public double RightErrorXY
        {
            get { return RightPoint.ErrorXY; }
        }
        public string Name
        {
            get { return WorldPoint.Name; }
            set { WorldPoint.Name = value; }
        }
        public string Type
        { get; set; }
        /// <summary>
        /// Reads the type stored on both sides and throws if they differ. The setter writes the
        /// same value to both sides, so they stay matched.
        /// </summary>
        public PointTypeEnum PointType
        {
            get
            {
                if (LeftPoint.PointType == RightPoint.PointType)
                    return LeftPoint.PointType;
                else throw new Exception("left and right point types do not match");
            }
            set
            {
                LeftPoint.PointType = value;
                RightPoint.PointType = value;
            }
        }
        public Geometry WorldGeometry
        { get { return new NetTopologySuite.Geometries.Point(WorldPoint); } }
        /// <summary>
        /// Triangulates the shared world point from the two pixel measurements. It also stores each
        /// side's reprojection, which drives the ErrorX and ErrorY values. If the status is not OK,
        /// nothing is changed.
        /// </summary>
        public void CalculateWorldCoords(RingOpenCV Ring, Exterior? exterior)
        {
            // PointF.IsEmpty is true when both X and Y are 0. A measurement at pixel (0,0)
            // therefore counts as unset, and triangulation is skipped.
            if (!LeftPoint.PointF.IsEmpty && !RightPoint.PointF.IsEmpty)
            {
                var result = Mocalib.TriangulateOpenCV(Ring, LeftPoint.PointF, RightPoint.PointF);
                if (result.Status == ActionStatusEnum.OK)
                {
                    WorldPoint.CoordinateValue = result.Coordinate.CoordinateValue;
                    // Computed before the optional absolute conversion, so this value stays in the
                    // triangulation frame even when an exterior is given.
                    BaselineDistance = WorldPoint.Distance3D(new CoordinateZ(0, 0, 0));
                    LeftPoint.ProjectedPointF = result.LeftReprojectedPointF;
                    RightPoint.ProjectedPointF = result.RightReprojectedPointF;
                    // With an exterior, the triangulated coordinate is replaced by its absolute
                    // form. Without one, it stays in the stereo frame.
                    if (exterior != null)
                        WorldPoint.CoordinateValue = Mocalib.Relative2Absolute(exterior.Value, result.Coordinate);
                }
            }
        }
        /// <summary>
        /// The inverse of CalculateWorldCoords. It reprojects the shared world point into both
        /// cameras and overwrites the measured pixel coordinates.
        /// </summary>
        public void CalculateImageCoords(RingOpenCV Ring, Exterior? exterior)
        {
            // With no exterior, the left camera takes the default ExteriorOpenCV, whose rotation
            // and translation are all zero.
            ExteriorOpenCV ecvLeft = exterior == null ? default(ExteriorOpenCV) : exterior.Value.ToExteriorOpenCV();
            CameraOpenCV leftCam = new CameraOpenCV() { Exterior = ecvLeft, Interior = Ring.LeftInterior };
            // The right camera pose is the left pose composed with the ring's relative pose, using
            // the ExteriorOpenCV + RelativeOpenCV operator.
            CameraOpenCV rightCam = new CameraOpenCV() { Exterior = ecvLeft + Ring.Relative, Interior = Ring.RightInterior };
            List<PointF> imagePointsLeft = Mocalib.Reproject(leftCam, new List<Coordinate> { WorldPoint });
            List<PointF> imagePointsRight = Mocalib.Reproject(rightCam, new List<Coordinate> { WorldPoint });
            // One world point is passed in, so only the first reprojected point is read.
            LeftPoint.X = imagePointsLeft.First().X;
            LeftPoint.Y = imagePointsLeft.First().Y;
            RightPoint.X = imagePointsRight.First().X;
            RightPoint.Y = imagePointsRight.First().Y;
        }
        #region --Saveable Stuff--
        /// <summary>
        /// The GUID is created on first read and then kept. ToString therefore assigns a serial to
        /// an object that has none, and FromStringWithGuid restores a saved one through the private
        /// setter.
        /// </summary>
        public Guid SerialNumber
        {
            get
            {
                if (_serial==null)
                    _serial = Guid.NewGuid();
                return (Guid)_serial;
            }
            private set
            { _serial = value; }
        }

        /// <summary>
        /// Writes 23 fields in the order FromStringWithGuid reads them, numbers with a decimal point
        /// whatever the culture. Parsing splits on both ';' and ',', so a name or type containing
        /// either character shifts every later field.
        /// </summary>
        public override string ToString()
        {
            return string.Join(";", new string[]{SerialNumber.ToString(),Name
                            ,WorldX.ToString(CultureInfo.InvariantCulture),WorldY.ToString(CultureInfo.InvariantCulture),WorldZ.ToString(CultureInfo.InvariantCulture)
                            ,LeftX.ToString(CultureInfo.InvariantCulture),LeftY.ToString(CultureInfo.InvariantCulture),LeftPoint.ProjectedX.ToString(CultureInfo.InvariantCulture),LeftPoint.ProjectedY.ToString(CultureInfo.InvariantCulture)
                            ,RightX.ToString(CultureInfo.InvariantCulture),RightY.ToString(CultureInfo.InvariantCulture),RightPoint.ProjectedX.ToString(CultureInfo.InvariantCulture),RightPoint.ProjectedY.ToString(CultureInfo.InvariantCulture)
                            ,LeftPoint.BndBox.X.ToString(),LeftPoint.BndBox.Y.ToString(),LeftPoint.BndBox.Width.ToString(),LeftPoint.BndBox.Height.ToString()
                            ,RightPoint.BndBox.X.ToString(),RightPoint.BndBox.Y.ToString(),RightPoint.BndBox.Width.ToString(),RightPoint.BndBox.Height.ToString()
                            ,Type
                            ,PointType.ToString()});
        }
        /// <summary>
        /// Sets the left box. When asked, it also moves a box of the same size to the right image,
        /// keeping the box's offset from the measured point. For example, left point (100,50) and
        /// box (90,40,20,20) give offset (-10,-10). With right point (300,60), the right box
        /// becomes (290,50,20,20).
        /// </summary>
        public void SetLeftBoundingBox(Rectangle bbox, bool updateright)
        {
            LeftPoint.BndBox = bbox;
            if (updateright)
                RightPoint.BndBox = GetRelative(RightPoint, GetRelative(bbox, LeftPoint));
        }
        public void SetRightBoundingBox(Rectangle bbox,bool updateleft)
        {
            RightPoint.BndBox = bbox;
            if (updateleft)
                LeftPoint.BndBox = GetRelative(LeftPoint, GetRelative(bbox, RightPoint));
        }
        /// <summary>
        /// Rectangle first: returns the box's top-left as an offset from the point, cast to int.
        /// </summary>
        private Rectangle GetRelative(Rectangle rec, Geonoesis.WinForm.Drawing.Point point)
        {
            return new Rectangle((int)(rec.Left - point.X), (int)(rec.Top - point.Y), rec.Width, rec.Height);
        }
        /// <summary>
        /// Point first: places a box offset back at the point, cast to int. The argument order is
        /// the only thing that tells the two overloads apart.
        /// </summary>
        private Rectangle GetRelative(Geonoesis.WinForm.Drawing.Point point, Rectangle rec)
        {
            return new Rectangle((int)(point.X + rec.Left), (int)(point.Y + rec.Top), rec.Width, rec.Height);
        }
        /// <summary>
        /// Picks the layout by whether the first field parses as a GUID. A line whose first field
        /// happens to be a GUID-shaped name is read as the GUID layout.
        /// </summary>
        public static WorldStereoImagePoint FromString(string s)
        {
            string[] splits = s.Split(new[] { ';', ',' });
            if (Guid.TryParse(splits[0],out _))
            {
                return FromStringWithGuid(s);
            }
            else
            {
                return FromStringWithoutGuid(s);
            }
        }
        /// <summary>
        /// Layout without a serial: name, world XYZ, left XY, left projected XY, right XY, right
        /// projected XY, then optional boxes, type and point type. Fewer than 12 fields throws
        /// IndexOutOfRangeException. The point type defaults to Control.
        /// </summary>
        private static WorldStereoImagePoint FromStringWithoutGuid(string s)
        {
            string[] splits = s.Split(new[] { ';', ',' });
            WorldStereoImagePoint p = new WorldStereoImagePoint(
                (float)Convert.ToDouble(splits[4], CultureInfo.InvariantCulture), (float)Convert.ToDouble(splits[5], CultureInfo.InvariantCulture),
                (float)Convert.ToDouble(splits[8], CultureInfo.InvariantCulture), (float)Convert.ToDouble(splits[9], CultureInfo.InvariantCulture),
                new GeometryObjects.Point(splits[0], Convert.ToDouble(splits[1], CultureInfo.InvariantCulture), Convert.ToDouble(splits[2], CultureInfo.InvariantCulture), Convert.ToDouble(splits[3], CultureInfo.InvariantCulture)),
                PointTypeEnum.Control);
            p.LeftPoint.ProjectedX = (float)Convert.ToDouble(splits[6], CultureInfo.InvariantCulture);
            p.LeftPoint.ProjectedY = (float)Convert.ToDouble(splits[7], CultureInfo.InvariantCulture);
            p.RightPoint.ProjectedX = (float)Convert.ToDouble(splits[10], CultureInfo.InvariantCulture);
            p.RightPoint.ProjectedY = (float)Convert.ToDouble(splits[11], CultureInfo.InvariantCulture);
            // Both boxes are read only when all eight box fields (indices 12 to 19) are present.
            if (!(splits.Count() < 20))
            {
                p.LeftPoint.BndBox = new Rectangle(Convert.ToInt32(splits[12]), Convert.ToInt32(splits[13]),
                                                    Convert.ToInt32(splits[14]), Convert.ToInt32(splits[15]));
                p.RightPoint.BndBox = new Rectangle(Convert.ToInt32(splits[16]), Convert.ToInt32(splits[17]),
                                                    Convert.ToInt32(splits[18]), Convert.ToInt32(splits[19]));
            }
            if (splits.Count() >= 21)
            {
                p.Type = splits[20];
            }
            // The point type is read only when the count is exactly 22. Extra trailing fields
            // leave it at Control, as does a value that fails to parse.
            if (splits.Count() == 22)
            {
                if (Enum.TryParse<PointTypeEnum>(splits[21], out var ptype))
                {
                    p.PointType = ptype;
                }
            }
            return p;
        }
        /// <summary>
        /// Same as FromStringWithoutGuid, with every index shifted by one for the leading GUID.
        /// This matches the 23 fields written by ToString.
        /// </summary>
        private static WorldStereoImagePoint FromStringWithGuid(string s)
        {
            string[] splits = s.Split(new[] { ';', ',' });
            WorldStereoImagePoint p = new WorldStereoImagePoint(
                (float)Convert.ToDouble(splits[5], CultureInfo.InvariantCulture), (float)Convert.ToDouble(splits[6], CultureInfo.InvariantCulture),
                (float)Convert.ToDouble(splits[9], CultureInfo.InvariantCulture), (float)Convert.ToDouble(splits[10], CultureInfo.InvariantCulture),
                new GeometryObjects.Point(splits[1], Convert.ToDouble(splits[2], CultureInfo.InvariantCulture), Convert.ToDouble(splits[3], CultureInfo.InvariantCulture), Convert.ToDouble(splits[4], CultureInfo.InvariantCulture)),
                PointTypeEnum.Control);
            p.SerialNumber = Guid.Parse(splits[0]);
            p.LeftPoint.ProjectedX = (float)Convert.ToDouble(splits[7], CultureInfo.InvariantCulture);
            p.LeftPoint.ProjectedY = (float)Convert.ToDouble(splits[8], CultureInfo.InvariantCulture);
            p.RightPoint.ProjectedX = (float)Convert.ToDouble(splits[11], CultureInfo.InvariantCulture);
            p.RightPoint.ProjectedY = (float)Convert.ToDouble(splits[12], CultureInfo.InvariantCulture);
            // Box fields sit at indices 13 to 20, so at least 21 fields are needed.
            if (!(splits.Count() < 21))
            {
                p.LeftPoint.BndBox = new Rectangle(Convert.ToInt32(splits[13]), Convert.ToInt32(splits[14]),
                                                    Convert.ToInt32(splits[15]), Convert.ToInt32(splits[16]));
                p.RightPoint.BndBox = new Rectangle(Convert.ToInt32(splits[17]), Convert.ToInt32(splits[18]),
                                                    Convert.ToInt32(splits[19]), Convert.ToInt32(splits[20]));
            }
            if (splits.Count() >= 22)
            {
                p.Type = splits[21];
            }
            // Only a line of exactly 23 fields, the full ToString output, sets the point type.
            if (splits.Count() == 23)
            {
                if (Enum.TryParse<PointTypeEnum>(splits[22], out var ptype))
                {
                    p.PointType = ptype;
                }
            }
            return p;
        }
        public double Height { get; set; }
        public double Length { get; set; }
        #endregion
    }
    /// <summary>
    /// A pose in omega/phi/kappa form. The angles are in degrees and are turned into a rotation
    /// matrix by RMatrix. Xo, Yo and Zo give the position, which X0 returns.
    /// </summary>
    public struct Exterior : ISaveableObject, IExterior
    {
        public double omega, phi, kappa;
        public double Xo, Yo, Zo;

        /// <summary>
        /// Builds a pose from a position and an azimuth with fixed omega and kappa. Phi is taken
        /// from 360 minus the azimuth.
        /// </summary>
        public static Exterior FromPositionAndAngle(Coordinate pos, Angle Azimuth)
        {
            Exterior s = new Exterior();
            s.Xo = pos.X;
            s.Yo = pos.Y;
            s.Zo = pos.Z;
            s.omega = 90;
            s.phi = (360 - Azimuth).Value;
            s.kappa = 180;
            return s;
        }
        /// <summary>
        /// Another fixed-angle variant: omega 270, kappa 0, and phi equal to the azimuth value.
        /// </summary>
        public static Exterior FromPositionAndAngle2(Coordinate pos, Angle Azimuth)
        {
            Exterior s = new Exterior();
            s.Xo = pos.X;
            s.Yo = pos.Y;
            s.Zo = pos.Z;
            s.omega = 270;
            s.phi = Azimuth.Value;
            s.kappa = 0;
            return s;
        }
        /// <summary>
        /// Sets the position directly and recovers the three angles from the matrix through
        /// SetRMatrix.
        /// </summary>
        public static Exterior FromX0AndRmatrix(double[] X0, double[][] RMatrix)
        {
            Exterior s = new Exterior();

            s.Xo = X0[0];
            s.Yo = X0[1];
            s.Zo = X0[2];
            s.SetRMatrix(RMatrix);

            return s;
        }

        public static Exterior FromFile(string filename)
        {
            return SaveableObject.FromFile<Exterior>(filename);
        }
        public static Exterior FromString(string s)
        {
            return SaveableObject.FromString<Exterior>(s);
        }

        public void Save(string filename)
        {
            SaveableObject.Save<Exterior>(this,filename);
        }
        public override string ToString()
        {
            return SaveableObject.ToString(this);
        }

        /// <summary>
        /// Inverts the RMatrix getter. Row 3 holds sin(phi), -cos(phi)sin(omega) and
        /// cos(omega)cos(phi); column 1 holds cos(kappa)cos(phi) and -sin(kappa)cos(phi). So phi is
        /// the asin of R[2][0], and omega and kappa come from atan2 of those ratios. The results
        /// are stored in degrees.
        /// </summary>
        public void SetRMatrix(double[][] RMatrix)
        {
            double phiRad, omegaRad, kappaRad;
            // The exact ±1 test detects the case where cos(phi) is 0 and the divisions above
            // cannot be used.
            if (Math.Abs(RMatrix[2][0])!=1)
            {
                phiRad = Math.Asin(RMatrix[2][0]);
                omegaRad = Math.Atan2(-RMatrix[2][1]/Math.Cos(phiRad),RMatrix[2][2]/Math.Cos(phiRad));
                kappaRad = Math.Atan2(-RMatrix[1][0]/Math.Cos(phiRad), RMatrix[0][0]/Math.Cos(phiRad));
            }
            else
            {
                // In that degenerate case kappa cannot be separated from omega, so kappa is fixed
                // at 0 and omega is taken from the first row.
                kappaRad = 0;
                if (RMatrix[2][0]==-1)
                {
                    phiRad = Math.PI*0.5;
                    omegaRad = kappaRad + Math.Atan2(RMatrix[0][1], RMatrix[0][2]);
                }
                else
                {
                    phiRad = -Math.PI*0.5;
                    omegaRad = -kappaRad + Math.Atan2(-RMatrix[0][1], -RMatrix[0][2]);
                }
            }
            phi = new Angle(phiRad).GetValue(AngleUnits.Degrees).Value;
            omega = new Angle(omegaRad).GetValue(AngleUnits.Degrees).Value;
            kappa = new Angle(kappaRad).GetValue(AngleUnits.Degrees).Value;
        }

        /// <summary>
        /// Keeps the camera centre and premultiplies the rotation by the fixed PhiToEcv rotation.
        /// ExteriorOpenCV.FromX0AndRmatrix then turns the result into a rotation vector and
        /// translation.
        /// </summary>
        public ExteriorOpenCV ToExteriorOpenCV()
        {
            return ExteriorOpenCV.FromX0AndRmatrix(X0, (PhiToEcv.RMatrix*RMatrix).Array);
        }

        /// <summary>
        /// Rebuilt on every read from the degree angles. For all three angles at 0, the result is
        /// the identity matrix.
        /// </summary>
        public GeneralMatrix RMatrix
        {
            get 
            {
                Angle kappa_ = new Angle(kappa, AngleUnits.Degrees);
                Angle phi_ = new Angle(phi, AngleUnits.Degrees);
                Angle omega_ = new Angle(omega, AngleUnits.Degrees);
                double[][] rM = new[]{
                    new double[]{Math.Cos(kappa_.RadValue)*Math.Cos(phi_.RadValue), 
                        Math.Cos(kappa_.RadValue)*Math.Sin(phi_.RadValue)*Math.Sin(omega_.RadValue)+Math.Sin(kappa_.RadValue)*Math.Cos(omega_.RadValue),
                        -Math.Cos(kappa_.RadValue)*Math.Sin(phi_.RadValue)*Math.Cos(omega_.RadValue)+Math.Sin(kappa_.RadValue)*Math.Sin(omega_.RadValue)},
                    new double[]{-Math.Sin(kappa_.RadValue)*Math.Cos(phi_.RadValue), 
                        -Math.Sin(kappa_.RadValue)*Math.Sin(phi_.RadValue)*Math.Sin(omega_.RadValue)+Math.Cos(kappa_.RadValue)*Math.Cos(omega_.RadValue),
                        Math.Sin(kappa_.RadValue)*Math.Sin(phi_.RadValue)*Math.Cos(omega_.RadValue)+Math.Cos(kappa_.RadValue)*Math.Sin(omega_.RadValue)},
                    new double[]{Math.Sin(phi_.RadValue), 
                        -Math.Cos(phi_.RadValue)*Math.Sin(omega_.RadValue),
                        Math.Cos(omega_.RadValue)*Math.Cos(phi_.RadValue)}
                };
                return new GeneralMatrix(rM);
            }
        }

        public double[] X0
        {
            get { return new[] { Xo, Yo, Zo }; }
        }
        /// <summary>
        /// True only when all six values are exactly zero, as for Empty or default(Exterior).
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Xo == 0 && Yo == 0 && Zo == 0 && omega == 0 && phi == 0 && kappa == 0;
            }
        }
        /// <summary>
        /// Composition is done in the rotation-vector form, and the result is converted back.
        /// </summary>
        public static Exterior operator +(Exterior a, RelativeOpenCV b)
        {
            var ecv = a.ToExteriorOpenCV();
            return (ecv + b).ToExteriorPhi();
        }
        /// <summary>
        /// Subtracting a relative pose is the same as adding its reverse.
        /// </summary>
        public static Exterior operator -(Exterior a, RelativeOpenCV b)
        {
            b = b.Reverse();
            return a + b;
        }
        /// <summary>
        /// Returns the relative pose that, added to b, gives a; see ExteriorOpenCV operator -.
        /// </summary>
        public static RelativeOpenCV operator -(Exterior a, Exterior b)
        {
            ExteriorOpenCV a_ = a.ToExteriorOpenCV();
            ExteriorOpenCV b_ = b.ToExteriorOpenCV();
            return a_-b_;
        }
        /// <summary>
        /// Fixed, rotation-only poses with zero position. They are used as the frame-change
        /// rotations in ToExteriorPhi and ToExteriorOpenCV.
        /// </summary>
        public static Exterior EcvToPhi
        {
            get { return new Exterior() { omega = 180, phi = 0, kappa = 180 }; }
        }
        public static Exterior PhiToEcv
        {
            get { return new Exterior() { omega = 0, phi = 180, kappa = 0 }; }
        }
        public static Exterior ImuToEph
        {
            get { return new Exterior() { omega = 90, phi = 0, kappa = 180 }; }
        }
        public static Exterior Empty
        {
            get { return new Exterior(); }
        }
    }
    /// <summary>
    /// One image measurement tied to a world point. X and Y on the base are the measured pixel
    /// position, and ProjectedPointF is the model's reprojection. The difference between them gives
    /// the error properties.
    /// </summary>
    public class WorldImagePoint : Geonoesis.WinForm.Drawing.Point, IWorldImageGeometry
    {
        public WorldImagePoint()
            :this(0,0,0,0,0,PointTypeEnum.AutoTemp)
        {
            Name = "new_point";
        }
        /// <summary>
        /// Creates its own world point with a null name. The NameChanged subscription keeps the
        /// base name in step with it.
        /// </summary>
        public WorldImagePoint(float x, float y, double worldx, double worldy, double worldz, PointTypeEnum pointType)
            : base(x, y)
        {
            WorldPoint = new GeometryObjects.Point(null, worldx, worldy, worldz);
            WorldPoint.NameChanged += WorldPoint_NameChanged;
            PointType = pointType;
        }
        /// <summary>
        /// Shares the caller's world point and copies its current name into the base. Later renames
        /// reach the base through WorldPoint_NameChanged.
        /// </summary>
        public WorldImagePoint(float x, float y, GeometryObjects.Point worldPoint, PointTypeEnum pointType)
            : base(x, y)
        {
            WorldPoint = worldPoint;
            worldPoint.NameChanged += WorldPoint_NameChanged;
            base.Name = worldPoint.Name;
            PointType = pointType;
        }
        public GeometryObjects.Point WorldPoint
        {
            get; internal set;
        }
        public double WorldX
        { get { return WorldPoint.X; } }
        public double WorldY
        { get { return WorldPoint.Y; } }
        public double WorldZ
        { get { return WorldPoint.Z; } }
        /// <summary>
        /// A public field. ProjectedX and ProjectedY write into it in place, which works here
        /// because it is a field and not a property returning a copy.
        /// </summary>
        public PointF ProjectedPointF;
        public float ProjectedX
        {
            get
            {
                return ProjectedPointF.X;
            }
            set
            {
                ProjectedPointF.X = value;
            }
        }
        public float ProjectedY
        {
            get
            {
                return ProjectedPointF.Y;
            }
            set
            {
                ProjectedPointF.Y = value;
            }
        }
        private PointTypeEnum pointType = PointTypeEnum.Control;
        /// <summary>
        /// Besides storing the type, the setter picks the display icon. The three icons are loaded
        /// from resources on the first set and kept in static fields shared by every instance.
        /// </summary>
        public PointTypeEnum PointType
        {
            get { return pointType; }
            set
            {
                pointType = value;
                if (RedIcon == null)
                {
                    RedIcon = Icon.FromHandle(PelroNex.Properties.Resources.red_flag.GetHicon());
                    GreyIcon = Icon.FromHandle(PelroNex.Properties.Resources.grey_flag.GetHicon());
                    MatchPointIcon = Icon.FromHandle(PelroNex.Properties.Resources.point.GetHicon());
                }
                // Control and FixYaw use the red icon, MatchPoint uses its own icon and also locks
                // the point, and every other type uses grey.
                if (pointType==PointTypeEnum.Control || pointType==PointTypeEnum.FixYaw)
                    Icon = RedIcon;
                else if(pointType==PointTypeEnum.MatchPoint)
                {
                    Icon = MatchPointIcon;
                    IsLocked = true;
                }
                else
                {
                    Icon = GreyIcon;
                }
            }
        }

        /// <summary>
        /// The projected minus the measured coordinate. It reads 0 when either point is empty,
        /// meaning both its coordinates are 0.
        /// </summary>
        public double ErrorX
        {
            get
            {
                return (!ProjectedPointF.IsEmpty && !PointF.IsEmpty) ? ProjectedX - X : 0;
            }
        }
        public double ErrorY
        {
            get
            {
                return (!ProjectedPointF.IsEmpty && !PointF.IsEmpty) ? ProjectedY - Y : 0;
            }
        }
        /// <summary>
        /// For example, projected (12,8) and measured (9,4) give ErrorX 3, ErrorY 4 and ErrorXY 5.
        /// </summary>
        public double ErrorXY
        {
            get
            {
                return Math.Sqrt(Math.Pow(ErrorX, 2) + Math.Pow(ErrorY, 2));
            }
        }

        /// <summary>
        /// Hides the base Name. It reads from the world point and writes to both the world point
        /// and the base name.
        /// </summary>
        public new string Name
        {
            get
            {
                return WorldPoint.Name;
            }
            set
            {
                base.Name = value;
                WorldPoint.Name = value;
            }
        }

        private Camera camera;
        /// <summary>
        /// Setting either Camera or CameraOpenCV rebuilds the other, converting the exterior
        /// between the two forms, so they describe the same pose.
        /// </summary>
        public Camera Camera
        {
            get { return camera; }
            set
            {
                camera = value;
                cameraOpenCV = new CameraOpenCV() { Exterior = camera.Exterior.ToExteriorOpenCV(), Interior = camera.Interior };
            }
        }

        private CameraOpenCV cameraOpenCV;
        public CameraOpenCV CameraOpenCV
        {
            get { return cameraOpenCV; }
            set
            {
                cameraOpenCV = value;
                camera = new Camera() { Exterior = cameraOpenCV.Exterior.ToExteriorPhi(), Interior = cameraOpenCV.Interior };
            }
        }

        public Geometry WorldGeometry
        { get { return new NetTopologySuite.Geometries.Point(WorldPoint); } }

        public Rectangle BndBox { get; set; }

        /// <summary>
        /// Zeroes both the measured and the projected points. They then count as empty, and ErrorX
        /// and ErrorY return 0.
        /// </summary>
        public void ClearImageCoords()
        {
            this.X = 0;
            this.Y = 0;
            this.ProjectedX = 0;
            this.ProjectedY = 0;
        }
        public override string ToString()
        {
            return string.Join(";", new string[]{Name,WorldX.ToString(CultureInfo.InvariantCulture),WorldY.ToString(CultureInfo.InvariantCulture),WorldZ.ToString(CultureInfo.InvariantCulture)
                ,X.ToString(CultureInfo.InvariantCulture),Y.ToString(CultureInfo.InvariantCulture),ProjectedX.ToString(CultureInfo.InvariantCulture),ProjectedY.ToString(CultureInfo.InvariantCulture),pointType.ToString()});
        }
        /// <summary>
        /// Needs CameraOpenCV to be set first. It overwrites the measured position with the
        /// reprojection and marks the point AutoTemp, which also switches the icon to grey.
        /// </summary>
        public void CalculateImageCoords()
        {
            List<System.Drawing.PointF> imagePoints = Mocalib.Reproject(CameraOpenCV, new List<Coordinate> { WorldPoint });
            X = imagePoints.First().X;
            Y = imagePoints.First().Y;
            PointType = PointTypeEnum.AutoTemp;
        }
        private static Icon RedIcon;
        private static Icon GreyIcon;
        private static Icon MatchPointIcon;
        /// <summary>
        /// Runs when the shared world point is renamed, for example through the other side of a
        /// stereo pair, so the base name follows.
        /// </summary>
        private void WorldPoint_NameChanged(object sender, EventArgs e)
        {
            base.Name = WorldPoint.Name;
        }
        /// <summary>
        /// Reads the nine-field layout that ToString writes. A four-field line carries only name
        /// and world XYZ, and pixel coordinates are left at 0. The point type defaults to Control.
        /// </summary>
        public static WorldImagePoint FromString(string s)
        {
            string[] splits = s.Split(new char[] { ';', ',' });
            if (splits.Length == 4)
                return new WorldImagePoint(0, 0, Convert.ToDouble(splits[1], CultureInfo.InvariantCulture), Convert.ToDouble(splits[2], CultureInfo.InvariantCulture)
                    , Convert.ToDouble(splits[3], CultureInfo.InvariantCulture), PointTypeEnum.Control) { Name = splits[0] };
            var wp = new WorldImagePoint(0, 0, Convert.ToDouble(splits[1], CultureInfo.InvariantCulture), Convert.ToDouble(splits[2], CultureInfo.InvariantCulture)
                    , Convert.ToDouble(splits[3], CultureInfo.InvariantCulture), PointTypeEnum.Control) { Name = splits[0] };
            wp.X = (float)Convert.ToDouble(splits[4], CultureInfo.InvariantCulture);
            wp.Y = (float)Convert.ToDouble(splits[5], CultureInfo.InvariantCulture);
            wp.ProjectedX = (float)Convert.ToDouble(splits[6], CultureInfo.InvariantCulture);
            wp.ProjectedY = (float)Convert.ToDouble(splits[7], CultureInfo.InvariantCulture);
            // The point type is optional, and a value that fails to parse is ignored.
            if (splits.Count() > 8)
            {
                if (Enum.TryParse<PointTypeEnum>(splits[8], out var ptype))
                {
                    wp.PointType = ptype;
                }
            }
            return wp;
        }
    }
    /// <summary>
    /// Pairs an interior with a pose in rotation-vector form. Both are public fields that callers
    /// assign directly.
    /// </summary>
    public class CameraOpenCV : SaveableObject, ISaveableObject
    {
        public InteriorOpenCV Interior;
        public ExteriorOpenCV Exterior;
        public CameraOpenCV() { }
        public CameraOpenCV(InteriorOpenCV interior, ExteriorOpenCV exterior)
        {
            this.Interior = interior;
            this.Exterior = exterior;
        }
    }
    /// <summary>
    /// A pose as a rotation vector (rx, ry, rz) and a translation (tx, ty, tz). The translation
    /// maps world points into the camera frame, so the camera centre is recovered through X0.
    /// </summary>
    public struct ExteriorOpenCV : ISaveableObject, IExterior, IExteriorOpenCV
    {
        public double rx, ry, rz, tx, ty, tz;
        /// <summary>
        /// Derived from RVec on every read, so the stored state is only the six numbers.
        /// </summary>
        public GeneralMatrix RMatrix
        {
            get { return Matrix.GetRMatrix(RVec); }
        }

        /// <summary>
        /// The camera centre, -Rᵀt. This undoes t = -R·X0 in FromX0AndRmatrix.
        /// </summary>
        public double[] X0
        {
            get 
            {
                var X0 = (RMatrix.Transpose() * TVec).Multiply(-1);
                return X0.ColumnPackedCopy;
            }
        }
        public GeneralMatrix TVec
        {
            get { return new GeneralMatrix(new double[] { tx, ty, tz }, 3); }
        }
        public GeneralMatrix RVec
        {
            get { return new GeneralMatrix(new double[] { rx, ry, rz }, 3); }
        }
        public static ExteriorOpenCV FromFile(string filename)
        {
            return SaveableObject.FromFile<ExteriorOpenCV>(filename);
        }
        public static ExteriorOpenCV FromString(string s)
        {
            return SaveableObject.FromString<ExteriorOpenCV>(s);
        }
        /// <summary>
        /// Converts a rotation matrix to a rotation vector. The skew part of R gives axis times sin
        /// θ, and (trace-1)/2 gives cos θ. For a 90° turn about z, R = [[0,-1,0],[1,0,0],[0,0,1]]
        /// gives v = (0,0,1), s = 1 and c = 0, so r = (0,0,π/2). The translation is then set to
        /// -R·X0.
        /// </summary>
        public static ExteriorOpenCV FromX0AndRmatrix(double[] X0, double[][] RMatrix)
        {
            GeneralMatrix R = new GeneralMatrix(RMatrix);
            GeneralMatrix S = (R - R.Transpose()).Multiply(0.5);
            GeneralMatrix v = new GeneralMatrix(new[] { S.Array[2][1], S.Array[0][2], S.Array[1][0] }, 1).Transpose();
            var s_ = v.NormF();
            var c_ = (RMatrix[0][0] + RMatrix[1][1] + RMatrix[2][2] - 1)/2;
            GeneralMatrix r;
            // Exact equality checks. No rotation gives a zero vector.
            if (s_==0 && c_==1)
            {
                r = new GeneralMatrix(3, 1);
            }
            else if (s_==0 && c_==-1)
            {
                // At θ = π the skew part vanishes. The axis is taken from the first nonzero column
                // of R + I, normalised and scaled by π.
                var columns = (R + Matrix.I).Transpose().Array;
                var x = columns[0];
                for (int c = 1; c < columns.Length && x[0]==0 && x[1]==0 && x[2]==0; c++)
                    x = columns[c];
                GeneralMatrix v_ = new GeneralMatrix(x, 1);
                GeneralMatrix vp = v_.Multiply(1 / v_.NormF());
                // S1dia2 expects a 1×3 row. The transpose turns its result into the 3×1 column
                // that is read below.
                r = S1dia2(vp.Multiply(Math.PI)).Transpose();
            }
            else
            {
                // General case: θ = atan2(sin, cos), and the axis is v divided by sin θ.
                double u = Math.Atan2(s_, c_);
                GeneralMatrix up = v.Multiply(1 / s_);
                r = up.Multiply(u);
            }
            GeneralMatrix t = (R * new GeneralMatrix(X0, 3)).Multiply(-1);
            return new ExteriorOpenCV() { tx = t.Array[0][0], ty = t.Array[1][0], tz = t.Array[2][0]
                , rx = r.Array[0][0], ry = r.Array[1][0], rz = r.Array[2][0] };
        }
        /// <summary>
        /// For a rotation of exactly π, r and -r describe the same rotation. The vector is negated
        /// when its first nonzero component is negative, which picks a single sign. Other vectors
        /// are returned unchanged.
        /// </summary>
        private static GeneralMatrix S1dia2(GeneralMatrix r)
        {
            var rx = r.Array[0][0];
            var ry = r.Array[0][1];
            var rz = r.Array[0][2];
            if (r.NormF() == Math.PI && ((rx == 0 && ry == 0 && rz < 0) || (rx == 0 && ry < 0) || (rx < 0)))
                return new GeneralMatrix(1, 3) - r;
            else return r;
        }
        /// <summary>
        /// Applies a first and b second: x ↦ Rb(Ra·x + ta) + tb. So the rotation is Rb·Ra and the
        /// translation is tb + Rb·ta.
        /// </summary>
        public static ExteriorOpenCV operator +(ExteriorOpenCV a, RelativeOpenCV b)
        {
            GeneralMatrix R = b.RMatrix * a.RMatrix;
            double[] t = (b.TVec + b.RMatrix * a.TVec).ColumnPackedCopy;
            // A zero X0 is passed in only to get the rotation vector for R. The translation from
            // that call is discarded.
            ExteriorOpenCV temp = FromX0AndRmatrix(new[] { 0d, 0d, 0d }, R.Array);
            return new ExteriorOpenCV() { rx = temp.rx, ry = temp.ry, rz = temp.rz, tx = t[0], ty = t[1], tz = t[2] };
        }
        public static ExteriorOpenCV operator -(ExteriorOpenCV a, RelativeOpenCV b)
        {
            b = b.Reverse();
            return a + b;
        }
        /// <summary>
        /// The inverse of operator +. With R = R2·R1ᵀ and t = t2 - R·t1, adding the result to r1
        /// gives R·R1 = R2 and t + R·t1 = t2.
        /// </summary>
        public static RelativeOpenCV operator -(ExteriorOpenCV r2, ExteriorOpenCV r1)
        {
            GeneralMatrix R = r2.RMatrix * r1.RMatrix.Transpose();
            GeneralMatrix t = (r2.TVec - R * r1.TVec);
            ExteriorOpenCV temp = FromX0AndRmatrix(new[] { 0d, 0d, 0d }, R.Array);
            return new RelativeOpenCV()
            {
                tx = t.Array[0][0],
                ty = t.Array[1][0],
                tz = t.Array[2][0],
                rx = temp.rx,
                ry = temp.ry,
                rz = temp.rz
            };
        }

        public void Save(string filename)
        {
            SaveableObject.Save<ExteriorOpenCV>(this,filename);
        }
        public override string ToString()
        {
            return SaveableObject.ToString(this);
        }

        /// <summary>
        /// Keeps the camera centre and premultiplies the rotation by the fixed EcvToPhi rotation
        /// before recovering the angles.
        /// </summary>
        public Exterior ToExteriorPhi()
        {
            return Exterior.FromX0AndRmatrix(X0, (Exterior.EcvToPhi.RMatrix * RMatrix).Array);
        }
    }
}
