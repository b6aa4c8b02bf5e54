/*
 * Immutable holder that groups a view's kind and id, an alignment id, a station and a
 * SampleLineMapper; all five are set once in the constructor and are read-only afterwards.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Sect_Prof_On_Plan.Geometry;

namespace Sect_Prof_On_Plan.Services
{
    internal sealed class ViewTarget
    {
        /// <summary>
        /// No argument is checked: a null mapper or ObjectId.Null ids are stored exactly as passed.
        /// </summary>
        public ViewTarget(ViewKind kind, ObjectId viewId, ObjectId alignmentId, double station, SampleLineMapper mapper)
        {
            Kind = kind;
            ViewId = viewId;
            AlignmentId = alignmentId;
            Station = station;
            Mapper = mapper;
        }

        public ViewKind Kind { get; }

        public ObjectId ViewId { get; }

        public ObjectId AlignmentId { get; }

        public double Station { get; }

        public SampleLineMapper Mapper { get; }
    }
}
