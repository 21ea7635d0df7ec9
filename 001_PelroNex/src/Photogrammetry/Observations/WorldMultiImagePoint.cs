/*
 * Gathers every image observation of one world point and solves that point's 3D position from
 * them. Each WorldImagePoint added is bound to the same WorldPoint object, so writes to WorldX,
 * WorldY, WorldZ or the triangulated coordinate are seen through all observations.
 * CalculateWorldCoords triangulates from the used observations' cameras, stores each reprojection,
 * and drops the worst observation while the RMS error stays above 10. CalculateImageCoords works
 * the other way and overwrites the observations with projections. ToString and FromString write
 * and read a semicolon-separated text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;

namespace PelroNex.Photogrammetry.Observations
{
    public class WorldMultiImagePoint:IWorldImageGeometry
    {
        /// <summary>
        /// The list is owned here, and callers see it only read-only through WorldImagePoints.
        /// </summary>
        List<WorldImagePoint> worldImagePoints = new List<WorldImagePoint>();
 
        public WorldMultiImagePoint(List<PointF> points, double worldx, double worldy, double worldz,PointTypeEnum pointType):this(points,new GeometryObjects.Point(String.Empty,worldx,worldy,worldz),pointType)
        {
         }

        public WorldMultiImagePoint(List<PointF> points,GeometryObjects.Point point,PointTypeEnum pointType)
            : this(point)
        {
            // Creates one new observation per PointF, all of the given type and all referencing
            // point.
            worldImagePoints.AddRange(points.Select(x=>new WorldImagePoint(x.X,x.Y,point,pointType)));
        }
        public WorldMultiImagePoint(List<WorldImagePoint> points, GeometryObjects.Point point, PointTypeEnum pointType)
            : this(point)
        {
            // Copies X, Y and PointType into new observations bound to point; the passed objects
            // themselves are not added.
            worldImagePoints.AddRange(points.Select(x => new WorldImagePoint(x.X, x.Y, point,x.PointType)));
        }


        /// <summary>
        /// Starts at 0,0,0, which Add(WorldStereoImagePoint, ...) treats as coordinates not yet
        /// set.
        /// </summary>
        public WorldMultiImagePoint()
        {
            this.WorldPoint = new GeometryObjects.Point(String.Empty,0,0,0);
        }
        private WorldMultiImagePoint(GeometryObjects.Point point)
        {
            this.WorldPoint = point;
        }

        public WorldMultiImagePoint(WorldStereoImagePoint point, Exterior LeftExterior, RingOpenCV ring)
        {
            this.WorldPoint = point.WorldPoint;
            this.Add(point, LeftExterior, ring);
    
        }

        #region IWorldImageGeometry Members

        public ReadOnlyCollection<WorldImagePoint> WorldImagePoints
        {
            get { return this.worldImagePoints.AsReadOnly(); }
        }

        public GeometryObjects.Point WorldPoint
        {
            get;
            private set;
        }

        public double WorldX
        {
            get { return this.WorldPoint.X; }
            set { this.WorldPoint.X = value; }
        }

        public double WorldY
        {
            get { return this.WorldPoint.Y; }
            set { this.WorldPoint.Y = value; }
        }

        public double WorldZ
        {
            get { return this.WorldPoint.Z; }
            set { this.WorldPoint.Z = value; }
        }

        public string Name
        {
            get { return WorldPoint.Name; }
            set { WorldPoint.Name = value; }
        }

        /// <summary>
        /// The RMS over the used points only; excluded observations do not count.
        /// </summary>
        public double ReprojectionErrorXY
        {
            get
            {
                // The Sum of an empty selection is 0 and the count is 0, so with no used points
                // the double division yields NaN.
                return Math.Sqrt(this.UsedWorldImagePoints.Sum(x => x.ErrorXY * x.ErrorXY) / UsedWorldImagePoints.Count);
            }
        }
        #endregion

        public ReadOnlyCollection<WorldImagePoint> UsedWorldImagePoints
        {
            // Skips observations whose PointF is empty (both coordinates 0) or marked Excluded.
            // Each read builds a new snapshot list.
            get {return this.worldImagePoints.Where(x => !x.PointF.IsEmpty && x.PointType != PointTypeEnum.Excluded).ToList().AsReadOnly(); }
        }

        #region IWorldImageGeometry Members

        public Geometry WorldGeometry
        {
            get { return new NetTopologySuite.Geometries.Point(WorldPoint); }
        }

        #endregion

        /// <summary>
        /// The right camera's exterior is leftExterior + ring.Relative, and the left camera uses
        /// leftExterior as given. The stereo point's world coordinates are copied only while this
        /// point still sits at 0,0,0, so the first stereo pair sets them and later pairs keep them.
        /// </summary>
        public void Add(WorldStereoImagePoint point, Exterior leftExterior,RingOpenCV ring)
        {
            point.LeftPoint.Camera = new Camera(ring.LeftInterior, leftExterior);
            point.RightPoint.Camera = new Camera(ring.RightInterior,leftExterior+ring.Relative);
            Add(point.LeftPoint);
            Add(point.RightPoint);
            if (WorldX == 0 && WorldY == 0 && WorldZ == 0)
            {
                this.WorldX = point.WorldX;
                this.WorldY = point.WorldY;
                this.WorldZ = point.WorldZ;
            }
        }

        /// <summary>
        /// Rebinds the observation to this shared WorldPoint, replacing whatever world point it
        /// held before.
        /// </summary>
        public void Add( WorldImagePoint point)
        {
            point.WorldPoint = this.WorldPoint;
            worldImagePoints.Add(point);
        
        }

        public WorldImagePoint Add(PointF point,PointTypeEnum pointType)
        {
            var wppoint = new WorldImagePoint(point.X, point.Y, this.WorldPoint,pointType);
            worldImagePoints.Add(wppoint);
            return wppoint;
        }

        public override string ToString()
        {
            // Writes name;X;Y;Z, then X;Y;ProjectedX;ProjectedY for every observation, excluded
            // ones included, with all numbers in invariant culture.
            return String.Join(";", new string[] { this.Name, this.WorldX.ToString(CultureInfo.InvariantCulture), this.WorldY.ToString(CultureInfo.InvariantCulture), this.WorldZ.ToString(CultureInfo.InvariantCulture),
                                String.Join(";",this.WorldImagePoints.Select(x=>String.Join(";",new string[]{x.X.ToString(CultureInfo.InvariantCulture),x.Y.ToString(CultureInfo.InvariantCulture),
                                    x.ProjectedX.ToString(CultureInfo.InvariantCulture),x.ProjectedY.ToString(CultureInfo.InvariantCulture)}))) });
          }

        #region IWorldImageGeometry Members

   
        public void CalculateWorldCoords()
        {
            CalculateWorldCoords(this.WorldPoint);
        }

        /// <summary>
        /// Each pass triangulates from the current used observations. If the RMS error is above 10,
        /// it excludes the single worst observation beyond the first two and repeats while more
        /// than two remain. Example: four used points with an RMS of 12 cause the worse of the
        /// third and fourth to be excluded, and the next pass triangulates from three.
        /// </summary>
        public void CalculateWorldCoords(GeometryObjects.Point InitPoint)
        {
            double lastReprojectionError = 0;

            bool test;
            
            do
            {
                var usedPoints = this.UsedWorldImagePoints;
                
                var result = PelroNex.Photogrammetry.Mocalib.Triangulate(
                    usedPoints.Select(x => x.Camera).ToArray(),
                    usedPoints.Select(x => x.PointF).ToArray(), 
                    InitPoint);
            if (result.Status == PelroNex.Photogrammetry.ActionStatusEnum.OK)
            {
                    WorldPoint.CoordinateValue = result.Coordinate.CoordinateValue;

                    // ImageResiduals are read in the same order as usedPoints, so the snapshot
                    // taken at the top of the pass is the one iterated here.
                    for (int i = 0; i < usedPoints.Count; i++)
                    {
                        WorldImagePoint point = usedPoints[i];
                        point.ProjectedX = point.X + result.ImageResiduals[i].X;
                        point.ProjectedY = point.Y + result.ImageResiduals[i].Y; }
            }
            else
                WorldPoint.CoordinateValue = result.Coordinate;

            lastReprojectionError = this.ReprojectionErrorXY;
			if (lastReprojectionError>10+double.Epsilon)
            {
                // Skip(2) means the first two used observations are never excluded, so at least
                // two always remain for triangulation.
                var worstPoint = usedPoints.Skip(2).OrderByDescending(x => x.ErrorXY).FirstOrDefault();
                if (worstPoint != null) worstPoint.PointType = PointTypeEnum.Excluded;
            }
            // Every repeat has just excluded one observation, so the loop ends after at most Count
            // − 2 extra passes. A NaN error fails the comparison and also stops the loop.
            test = lastReprojectionError > 10 && UsedWorldImagePoints.Count > 2;
            } while (test);
        }

        public void CalculateImageCoords()
        {
            foreach (var point in worldImagePoints)
            {
                // Every observation, excluded or not, has its measured X and Y replaced by the
                // projection of the world point through that observation's camera.
                var projectedPoint = Mocalib.Reproject(point.CameraOpenCV, new List<Coordinate> {this.WorldPoint});
                point.X = projectedPoint.First().X;
                point.Y = projectedPoint.First().Y;
            }
        }


        #endregion

        /// <summary>
        /// Parses the format written by ToString: name;X;Y;Z and then groups of four values,
        /// X;Y;ProjX;ProjY. Commas are also taken as separators; numbers are written and read
        /// with a decimal point whatever the culture.
        /// </summary>
        public static WorldMultiImagePoint FromString(string s)
        {
            // The tokens after the first four must come in whole groups of four, or indexing past
            // the end of the array throws. A name containing ';' or ',' shifts every later field.
            string[] split = s.Split(new char[] {';',','});
            var point = new GeometryObjects.Point(split[0],Convert.ToDouble(split[1], CultureInfo.InvariantCulture),Convert.ToDouble(split[2], CultureInfo.InvariantCulture),Convert.ToDouble(split[3], CultureInfo.InvariantCulture));
           
            WorldMultiImagePoint imagePoint = new WorldMultiImagePoint(point);
            var subsplit = split.Skip(4).ToArray();

            for (int i = 0; i < subsplit.Count(); i += 4)
            {
                // World coordinates start at zero and are replaced when Add binds the observation
                // to the parsed point. Every parsed observation becomes Control.
                var wpoint = new WorldImagePoint((float)Convert.ToDouble(subsplit[i], CultureInfo.InvariantCulture), (float)Convert.ToDouble(subsplit[i+1], CultureInfo.InvariantCulture), 
                        0,0,0, PointTypeEnum.Control);

                wpoint.ProjectedX =(float) Convert.ToDouble(subsplit[i+2], CultureInfo.InvariantCulture);
                wpoint.ProjectedY = (float)Convert.ToDouble(subsplit[i+3], CultureInfo.InvariantCulture);
                 
                 
                imagePoint.Add(wpoint);
            }
            return imagePoint;
        }
    }

}
