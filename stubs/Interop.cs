// Plain stand-in for the CAD host's interop API, written from the add-in's calls: only the
// members that src/ calls. The work behind them is done in Elements.cs, Application.cs and Host.cs.
using System.Runtime.InteropServices;

namespace Bentley.Interop.MicroStationDGN
{
    public struct Point3d { public double X; public double Y; public double Z; }

    public struct Segment3d { public Point3d StartPoint; public Point3d EndPoint; }

    public struct Vector3d { internal double X, Y, Z; }

    /// <summary>Rows of a 3x3 matrix.</summary>
    public struct Matrix3d { internal double XX, XY, XZ, YX, YY, YZ, ZX, ZY, ZZ; }

    /// <summary>x -> Matrix * x + Translation.</summary>
    public struct Transform3d { internal Matrix3d Matrix; internal Point3d Translation; }

    public enum MsdDrawingMode { msdDrawingModeNormal = 0, Normal = 0, msdDrawingModeErase = 1, msdDrawingModeTemporary = 2 }

    public enum MsdElementType
    {
        msdElementTypeLine = 3, Line = 3, msdElementTypeLineString = 4, LineString = 4,
        msdElementTypeCellHeader = 2, msdElementTypeComplexString = 12, ComplexString = 12,
        msdElementTypeComplexShape = 14, msdElementTypeArc = 16, Arc = 16, msdElementTypeText = 17
    }

    public enum MsdMessageCenterPriority { msdMessageCenterPriorityError, msdMessageCenterPriorityWarning, msdMessageCenterPriorityInfo }

    public enum MsdConversionMode { msdConversionModePrompt, msdConversionModeReorient }

    [ComImport, Guid("7C7A4D2E-1B1F-4E44-9D38-4C1F5A5F0001")]
    public interface Application
    {
        MessageCenter MessageCenter { get; }
        ModelReference ActiveModelReference { get; }
        DesignFile ActiveDesignFile { get; }
        ActiveSettings ActiveSettings { get; }
        CommandState CommandState { get; }
        void ShowCommand(string command);
        void ShowPrompt(string prompt);
        void AttachCellLibrary(string fileName, MsdConversionMode conversionMode);
        CellElement CreateCellElement3(string cellName, Point3d origin, bool testForConflicts);
        LineElement CreateLineElement2(Element template, ref Point3d startPoint, ref Point3d endPoint);
        double Point3dDistance(ref Point3d point1, ref Point3d point2);
        Point3d Point3dSubtract(ref Point3d point1, ref Point3d point2);
        Point3d Point3dAddScaled(ref Point3d origin, ref Point3d vector, double scale);
        double Point3dCrossProductXY(ref Point3d vector1, ref Point3d vector2);
        bool Point3dEqualTolerance(ref Point3d point1, ref Point3d point2, double tolerance);
        Point3d Point3dRotateXY(ref Point3d point, double angle);
        Point3d Point3dNormalize(ref Point3d vector);
        Point3d Point3dCrossProduct(ref Point3d vector1, ref Point3d vector2);
        Point3d Point3dFromVector3d(ref Vector3d vector);
        double Vector3dAngleBetweenVectorsXY(ref Vector3d vector1, ref Vector3d vector2);
        Vector3d Vector3dRotateXY(ref Vector3d vector, double angle);
        Matrix3d Matrix3dFromVectorAndRotationAngle(ref Point3d axis, double angle);
        bool Matrix3dIsXYRotation(ref Matrix3d matrix, ref double angle);
        Transform3d Transform3dFromMatrix3dAndFixedPoint3d(ref Matrix3d matrix, ref Point3d fixedPoint);
        Point3d Point3dZero();
        Point3d Point3dFromXYZ(double x, double y, double z);
        int Point3dInPolygonXY(Point3d point, Point3d[] polygon, double tolerance);
        Vector3d Vector3dFromPoint3d(Point3d point);
        Matrix3d Matrix3dIdentity();
        Matrix3d Matrix3dFromScaleFactors(double x, double y, double z);
        int UpdateGraphicGroupNumber();
    }

    public interface MessageCenter { void AddMessage(string message, string details, MsdMessageCenterPriority priority, bool openAlertDialog); }

    public interface ModelReference
    {
        void AddElement(Element element);
        string Name { get; }
        string DefaultLogicalName { get; }
        bool IsActive { get; }
        bool AnyElementsSelected { get; }
        ElementEnumerator GetSelectedElements();
    }

    public interface DesignFile { string Name { get; } LevelTable Levels { get; } }

    public interface LevelTable { Level Find(string name, object reserved); }

    public class Level { }

    public interface ActiveSettings { Point3d Scale { get; } double Angle { get; } }

    public interface CommandState
    {
        void StartLocate(ILocateCommandEvents command);
        LocateCriteria CreateLocateCriteria(bool replaceCriteria);
        void SetLocateCriteria(LocateCriteria criteria);
        void EnableAccuSnap();
        void StartDynamics();
        void StartDefaultCommand();
    }

    public interface LocateCriteria { void IncludeType(MsdElementType type); void ExcludeAllTypes(); }

    public interface View { Matrix3d Rotation { get; } }

    public interface ILocateCommandEvents
    {
        void Accept(Element element, ref Point3d point, View view);
        void LocateFailed();
        void LocateFilter(Element element, ref Point3d point, ref bool accepted);
        void LocateReset();
        void Cleanup();
        void Start();
        void Dynamics(ref Point3d point, View view, MsdDrawingMode drawMode);
    }

    public interface ElementEnumerator { void Reset(); bool MoveNext(); Element Current { get; } }

    public interface Element
    {
        long ID64 { get; }
        ModelReference ModelReference { get; }
        bool IsGraphical { get; }
        bool IsLocked { get; }
        int GraphicGroup { set; }
        void Redraw(MsdDrawingMode drawMode = MsdDrawingMode.msdDrawingModeNormal);
        void Rewrite();
        bool IsLineElement();
        LineElement AsLineElement();
        bool IsArcElement();
        ArcElement AsArcElement();
        bool IsComplexStringElement();
        ComplexStringElement AsComplexStringElement();
        bool IsComplexShapeElement();
        ComplexShapeElement AsComplexShapeElement();
        bool IsCellElement();
        CellElement AsCellElement();
        bool IsTextElement();
        TextElement AsTextElement();
        bool IsComplexElement();
        ComplexElement AsComplexElement();
        bool IsMultiLineElement();
    }

    [ComImport, Guid("7C7A4D2E-1B1F-4E44-9D38-4C1F5A5F0002")]
    public interface LineElement : Element
    {
        Point3d StartPoint { get; }
        Point3d EndPoint { get; }
        double Length { get; }
        int VerticesCount { get; }
        int SegmentsCount { get; }
        Point3d[] GetVertices();
        Segment3d get_Segment(int index);
        Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view);
        double DistanceAtPoint(ref Point3d point);
        Point3d PointAtDistance(double distance);
        void RotateAboutZ(Point3d pivot, double angle);
        int Color { set; }
        int LineWeight { set; }
    }

    [ComImport, Guid("7C7A4D2E-1B1F-4E44-9D38-4C1F5A5F0003")]
    public interface ArcElement : Element
    {
        Point3d StartPoint { get; }
        Point3d EndPoint { get; }
        Point3d CenterPoint { get; }
        double PrimaryRadius { get; }
        double Length { get; }
        Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view);
        double DistanceAtPoint(ref Point3d point);
        Point3d PointAtDistance(double distance);
    }

    [ComImport, Guid("7C7A4D2E-1B1F-4E44-9D38-4C1F5A5F0004")]
    public interface ComplexStringElement
    {
        Point3d StartPoint { get; }
        Point3d EndPoint { get; }
        double Length { get; }
        Point3d ProjectPointOnPerpendicular(ref Point3d point, ref Matrix3d view);
        double DistanceAtPoint(Point3d point);
        Point3d PointAtDistance(double distance);
        ElementEnumerator GetSubElements();
    }

    public interface ComplexElement { ElementEnumerator GetSubElements(); }

    public interface ComplexShapeElement : ComplexElement { bool IsClosedElement(); bool IsHole { get; } double Area(); }

    /// <summary>
    /// As with complex strings, the host's text element also carries the Element members, which
    /// this stub leaves out.
    /// </summary>
    public interface TextElement
    {
        int DataEntryRegionsCount { get; }
        string Text { set; }
        void set_DataEntryRegionText(int index, string text);
    }

    public interface CellElement : Element, ComplexElement
    {
        void Transform(ref Transform3d transform);
        int DrawToEnhancedMetafile(int width, int height, bool drawBackground);
        void ResetElementEnumeration();
        bool MoveToNextElement(bool enterComplex, ref int depth);
        Element CopyCurrentElement();
        void ReplaceCurrentElement(Element element);
    }
}
