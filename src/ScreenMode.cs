/*
 * Enums for the screen modes that SceneUtil.Load reads, plus web view toolbar positions and
 * transition edges.
 */
using UnityEngine;

public enum ScreenMode
{
    Portrait = 0,
    Landscape = 1,
    Movie = 2
}

public enum UniWebViewToolbarPosition
{
    Top = 0,
    Bottom = 1
}

public enum UniWebViewTransitionEdge
{
    None = 0,
    Top = 1,
    Left = 2,
    Bottom = 3,
    Right = 4
}
