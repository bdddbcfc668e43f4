/*
 * Holds plain data for a motion platform: GeometryInfo is one pose snapshot, and
 * GeometryConfiguration holds strut ranges, motion limits, joint and nose coordinates, sizes and a
 * period. Both data classes offer an empty constructor and a copy constructor, so a caller can
 * take an independent copy and then change its public fields. Nothing here checks or computes
 * values, and GeometryViewer has no state.
 */
using System.Windows.Media.Media3D;
using System.Windows.Controls;


namespace PlatformCommon
{
    namespace Geometry
	{
      /// <summary>
      /// A mutable pose record whose angles are in degrees, displacements in inches and update time
      /// in seconds, as the field comments give them.
      /// </summary>
      public class GeometryInfo
      {
      //This is the information that props the Platform Up and Average height

      public double PitchDegrees;
      public double RollDegrees;    
      public double YawDegrees;  // direction of platform (degrees)     
      public double HeaveInches;    // up/down motion (inches)
      public double SurgeInches;
      public double SwayInches;
      public double PitchCenterInches;
      public double RollCenterInches;
      public double UpdateTime;     // seconds
     
      public GeometryInfo() { }

      /// <summary>
      /// Copies all nine fields one by one; since every field is a double, the copy shares nothing
      /// with the source, and a null argument throws NullReferenceException on the first read.
      /// </summary>
      public GeometryInfo(GeometryInfo geometryInfo)
      {           
        PitchDegrees = geometryInfo.PitchDegrees;
        RollDegrees = geometryInfo.RollDegrees;
        YawDegrees = geometryInfo.YawDegrees;
        HeaveInches = geometryInfo.HeaveInches;
        SurgeInches = geometryInfo.SurgeInches;
        SwayInches = geometryInfo.SwayInches;
        PitchCenterInches = geometryInfo.PitchCenterInches;
        RollCenterInches = geometryInfo.RollCenterInches;
        UpdateTime = geometryInfo.UpdateTime;

      }
   }

   public class GeometryConfiguration
   {
      // Actuator (strut) values
      public int StrutCount;
      public double StrutMaxInches;
      public double StrutMinInches;
      public double StrutCenterInches;
      public double StrutBottomLimitInches;
      public double StrutTopLimitInches;
      public double StrutUsagePercentage;
      public double StrutFilterWeight;
      public double LegHeightInches;

      // Aircraft limits
      public double PitchMinDegrees;
      public double PitchMaxDegrees;
      public double RollMinDegrees;
      public double RollMaxDegrees;
      public double HeaveMinInches;
      public double HeaveMaxInches;
      public double HeaveReserveInches;
      public double NoseToleranceInchesPitch;
      public double NoseToleranceInchesHeave;
      public bool HasNoseIntersection;

      // Jacking point coordinates (jacking point where strut connects to aircraft)
      public Vector3D[] BaseJointPoints;
      public Vector3D[] PlatformJointPoints;

      public Vector3D PlatformNosePoint;
      public Vector3D BaseNosePoint;
      public Size3D PlatformSize;
      public Size3D BaseSize;
      public double Period_ms;

      public GeometryConfiguration() { }

      /// <summary>
      /// Copies the source's fields into freshly allocated arrays, so changing either object's
      /// joint points later does not affect the other.
      /// </summary>
      public GeometryConfiguration(GeometryConfiguration geometryConfiguration)
      {
         StrutCount = geometryConfiguration.StrutCount;
         StrutMaxInches = geometryConfiguration.StrutMaxInches;
         StrutMinInches = geometryConfiguration.StrutMinInches;
         StrutCenterInches = geometryConfiguration.StrutCenterInches;
         StrutBottomLimitInches = geometryConfiguration.StrutBottomLimitInches;
         StrutTopLimitInches = geometryConfiguration.StrutTopLimitInches;
         StrutUsagePercentage = geometryConfiguration.StrutUsagePercentage;
         StrutFilterWeight = geometryConfiguration.StrutFilterWeight;
         LegHeightInches = geometryConfiguration.LegHeightInches;

         // Aircraft limits
         PitchMinDegrees = geometryConfiguration.PitchMinDegrees;
         PitchMaxDegrees = geometryConfiguration.PitchMaxDegrees;
         RollMinDegrees = geometryConfiguration.RollMinDegrees;
         RollMaxDegrees = geometryConfiguration.RollMaxDegrees;
         HeaveMinInches = geometryConfiguration.HeaveMinInches;
         HeaveMaxInches = geometryConfiguration.HeaveMaxInches;
         HeaveReserveInches = geometryConfiguration.HeaveReserveInches;
         NoseToleranceInchesPitch = geometryConfiguration.NoseToleranceInchesPitch;
         NoseToleranceInchesHeave = geometryConfiguration.NoseToleranceInchesHeave;
         HasNoseIntersection = geometryConfiguration.HasNoseIntersection;
         // Jacking point coordinates

         BaseJointPoints = new Vector3D[geometryConfiguration.StrutCount];
         PlatformJointPoints = new Vector3D[geometryConfiguration.StrutCount];

         for (int c = 0; c < geometryConfiguration.StrutCount; c++)
         {
            // Vector3D is a value type, so rebuilding it from X, Y and Z gives the same result as
            // assigning it directly.
            BaseJointPoints[c] =
                new Vector3D(geometryConfiguration.BaseJointPoints[c].X,
                            geometryConfiguration.BaseJointPoints[c].Y,
                            geometryConfiguration.BaseJointPoints[c].Z);
            PlatformJointPoints[c] =
                new Vector3D(geometryConfiguration.PlatformJointPoints[c].X,
                            geometryConfiguration.PlatformJointPoints[c].Y,
                            geometryConfiguration.PlatformJointPoints[c].Z);
         }

         PlatformNosePoint = new Vector3D(geometryConfiguration.PlatformNosePoint.X,
                                        geometryConfiguration.PlatformNosePoint.Y,
                                        geometryConfiguration.PlatformNosePoint.Z);

         BaseNosePoint = new Vector3D(geometryConfiguration.BaseNosePoint.X,
                                    geometryConfiguration.BaseNosePoint.Y,
                                    geometryConfiguration.BaseNosePoint.Z);

         // Size3D is also a value type, so these assignments copy the sizes rather than sharing
         // them.
         PlatformSize = geometryConfiguration.PlatformSize;
         BaseSize = geometryConfiguration.BaseSize;
         Period_ms = geometryConfiguration.Period_ms;
      }
   }

   /// <summary>
   /// Has only an empty constructor and holds no data.
   /// </summary>
   public class GeometryViewer
   {
      public GeometryViewer() { }
    }
}
}
