/*
 * Builds one text line, at construction, describing a single raycast connection check: the node
 * checked, the ray origin, a label for the kind of result, and the end position the raycast
 * reported. The text is fixed once built, so later changes to the node or the result never show in
 * the log. PathfindingDebugLog renders it at indentation level 3.
 */
using System.Text;
using Carbon.Core.Collections;
using Carbon.Core.ExtensionMethods;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public struct VGRaycastConnectionCheckLogEntry : IPathfindingDebugLogEntry
    {
        private string mMessage;

        public string Message
        {
            get { return mMessage; }
        }

        public uint IndentationLevel
        {
            // Three indents nest raycast checks below best-node entries, which report level 1.
            get { return 3; }
        }

        public VGRaycastConnectionCheckLogEntry(VGPathNode nodeToCheck, Vector2 raycastOrigin, PathfindRaycaster.PathfindRaycastResult raycastResult)
        {
            var builder = new StringBuilder();

            builder.Append("Checking ");
            builder.Append("   Node: "+nodeToCheck.ToString());
            builder.Append("   Origin: <"+raycastOrigin.ToString() + "> "); // NOTE: These are allocation-heavy!

            switch (raycastResult.Result)
            {
                case PathfindRaycaster.PathfindRaycastResult.ResultType.RaycastSuccess:
                    builder.Append("RaycastSuccess ");
                    break;
                case PathfindRaycaster.PathfindRaycastResult.ResultType.Connected:
                    builder.Append("Connected ");
                    break;
                case PathfindRaycaster.PathfindRaycastResult.ResultType.Blocked:
                    builder.Append("Blocked ");
                    break;
                case PathfindRaycaster.PathfindRaycastResult.ResultType.Cancelled:
                    builder.Append("Cancelled0 ");
                    break;
                // Result kinds not listed add no label, so the line runs straight from the origin
                // to the end position.
                default:
                    break;
            }

            builder.Append("   End: "+raycastResult.Position.ToString());

            mMessage = builder.ToString(); // NOTE: This is allocation heavy!
        }
    }
}
