/*
 * Defines the log entries a visibility-graph A* search writes as it runs. Each entry gives a
 * Message and an IndentationLevel so a log reader can nest the steps: 0 for the request header, 1
 * for top-level steps and 2 for the checks inside them. The entries that take a bool keep only the
 * flag and choose their text each time Message is read. The others build the whole string in the
 * constructor, so their text is a snapshot of the IDs, positions and counts at the moment of
 * logging. LogHelper supplies the vector formatting that the header uses.
 */
namespace Carbon.Core.Pathfinding
{

    public struct CheckOriginConnectionLogEntry : IPathfindingDebugLogEntry
    {
        private bool mPassedCheck;

        public string Message => mPassedCheck ? $"Origin connection check passed." : $"Origin connection check failed.  Not restarting search.";

        public uint IndentationLevel => 1;

        public CheckOriginConnectionLogEntry(bool passedCheck) =>
            mPassedCheck = passedCheck;
    }

    public struct CheckDestinationConnectionLogEntry : IPathfindingDebugLogEntry
    {
        private bool mPassedCheck;

        public string Message => mPassedCheck ? $"Destination connection check passed." : $"Destination connection check failed.  Not restarting search.";

        public uint IndentationLevel => 2;

        public CheckDestinationConnectionLogEntry(bool passedCheck) =>
            mPassedCheck = passedCheck;
    }

    public struct ValidArrivalLogEntry : IPathfindingDebugLogEntry
    {
        private bool mValidArrival;

        public string Message => mValidArrival ? $"Valid arrival, path search finished." : $"Invalid arrival, continuing path search.";

        public uint IndentationLevel => 2;

        public ValidArrivalLogEntry(bool validArrival) =>
            mValidArrival = validArrival;
    }

    public struct ExpandNeighboursLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;

        private const uint kSubIndentationLevel = 2;
        public string Message => mMessage;
        public uint IndentationLevel => 1;

        /// <summary>
        /// Only neighbours.Count is read, and only here, so later changes to the collection leave
        /// the message as it was; five neighbours gives "5 neighbours to expand."
        /// </summary>
        public ExpandNeighboursLogEntry(Carbon.Core.Collections.Collection<VGAStarWorkPad.NeighbourData> neighbours) =>
            mMessage = $"Expanding neighbours: {neighbours.Count} neighbours to expand.";
    }

    public struct EdgeGapCheckLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;
        public string Message => mMessage;
        public uint IndentationLevel => 2;

        /// <summary>
        /// The edge's From and To nodes supply both the IDs and the positions, and passedCheck only
        /// chooses the closing sentence.
        /// </summary>
        public EdgeGapCheckLogEntry(VGPathEdge edge, bool passedCheck) =>
            mMessage = $"While expanding a neighbour, checking gap between {edge.From.ID}, and {edge.To.ID}. " +
                       $"Origin is {edge.From.Position}, destination is {edge.To.Position}. " +
                       (passedCheck ? $"Gap check passed." : $"Gap check failed!");
    }

    public struct NeighbourRejectionLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;
        public string Message => mMessage;
        public uint IndentationLevel => 1;

        /// <summary>
        /// Interpolating reason prints the enum member's name, so NodeClosed gives "... rejected
        /// because: NodeClosed."
        /// </summary>
        public NeighbourRejectionLogEntry(VGPathNode neighbour, NeighbourRejectionReason reason) =>
            mMessage = $"Neighbour {neighbour.ID} at {neighbour.Position} rejected because: {reason}.";

        public enum NeighbourRejectionReason
        {
            NodeClosed,
            WrongApproachRegion,
            FailedDirectionForFlipApproach,
            FailedFirstNeighbourGapsValidation
        }
    }

    public struct UpdateFallbackNodeLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;
        public string Message => mMessage;

        public uint IndentationLevel => 2;

        /// <summary>
        /// testedDistance goes through the F2 format string, while currentBestSqDist is written
        /// with its default formatting; fallbackUpdated only chooses the closing sentence.
        /// </summary>
        public UpdateFallbackNodeLogEntry(VGPathNode fallbackCandidate, Numerics.Q64.Segment2 failedGap, bool fallbackUpdated, Numerics.Q64.Real testedDistance, Numerics.Q64.Real currentBestSqDist) =>
            mMessage = $"Was not able to find a valid node to path to on approach " +
                       $"to candidate node {fallbackCandidate.ID} at {fallbackCandidate.Position}. " +
                       $"Tested distance {testedDistance:F2}, versus distance of current best {currentBestSqDist}. " +
                       (fallbackUpdated ? $"New fallback node found." : $"Fallback node unchanged.");
    }

    public struct PathRequestLogHeader : IPathfindingDebugLogEntry
    {
        private string mMessage;
        public string Message => mMessage;
        public uint IndentationLevel => 0;

        /// <summary>
        /// The dashes frame each request, so the deeper-indented entries that follow read as one
        /// block; both endpoints go through LogHelper.ToSimpleString.
        /// </summary>
        public PathRequestLogHeader(PathRequest request) =>
            mMessage = $"-------Path Request from {LogHelper.ToSimpleString(request.Origin)} to {LogHelper.ToSimpleString(request.Destination)}.-------";
    }

    public static class LogHelper
    {
        /// <summary>
        /// Converts the vector with ToSimpleDecimal before calling ToSimpleString, so the text
        /// comes from the decimal form of the vector.
        /// </summary>
        public static string ToSimpleString(Numerics.Q64.Vector2 vec) =>
            vec.ToSimpleDecimal().ToSimpleString();
    }

}
