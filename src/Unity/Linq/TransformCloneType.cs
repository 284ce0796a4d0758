/*
 * Enums naming transform handling options for clone and move operations. The move options have no
 * KeepOriginal.
 */
using UnityEngine;

namespace Unity.Linq
{
    public enum TransformCloneType
    {
        KeepOriginal,
        FollowParent,
        Origin,
        DoNothing
    }

    public enum TransformMoveType
    {
        FollowParent,
        Origin,
        DoNothing
    }
}
