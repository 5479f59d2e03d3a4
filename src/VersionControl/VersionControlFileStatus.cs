/*
 * Per-file status values numbered 0 to 6, and a separate enum for whether another user has the
 * file open or locked.
 */
using System;

namespace Carbon.Core.VersionControl
{
    [Flags]
    public enum VersionControlFileStatus
    {
        Unversioned = 0,
        Tracked = 1,
        UpToDate = 2,
        OutOfDate = 3,
        OpenForEdit = 4,
        OpenForAdd = 5,
        OpenForDelete = 6,
    }

    public enum VersionControlOtherStatus
    {
        OtherOpen,//open(for add, edit, delete)
        OtherLocked,//locked
        OtherNone
    }
}
