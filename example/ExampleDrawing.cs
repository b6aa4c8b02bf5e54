using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;

namespace HostExample
{
    /// <summary>
    /// The example's Civil 3D drawing: an alignment from (1000,2000) to (1200,2000), a sample line
    /// at station 50 with its section view, and a profile view of the alignment.
    /// </summary>
    public static class ExampleDrawing
    {
        /// <summary>The sample line's vertices, right side of the alignment first.</summary>
        public static readonly Point3d[] SampleLine = { new Point3d(1060, 1980, 0), new Point3d(1040, 2020, 0) };

        public static readonly Point3d SectionGrid = new Point3d(0, 0, 0);

        public static readonly Point3d ProfileGrid = new Point3d(0, -100, 0);

        /// <summary>The drawing, with the given sample-line vertices at station 50.</summary>
        public static Database Create(params Point3d[] sampleLine)
        {
            var db = new Database(true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var model = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                ObjectId alignment = model.AppendEntity(new Alignment(new Point3d(1000, 2000, 0), new Point3d(1200, 2000, 0)));
                ObjectId group = model.AppendEntity(new SampleLineGroup(alignment));
                ObjectId line = model.AppendEntity(new SampleLine(group, 50.0, sampleLine));
                model.AppendEntity(new SectionView(line, SectionGrid, -20, 20, 90, 110));
                model.AppendEntity(new ProfileView(alignment, ProfileGrid, 0, 200, 90, 110));
                tr.Commit();
            }
            return db;
        }
    }
}
