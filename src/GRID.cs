using System;
using UnityEngine;

/// <summary>
/// Cell size of the playfield and the base shapes of the seven pieces.
/// </summary>
public static class GRID
{
    /// <summary>
    /// Distance between two cells in UI units, both across and up: the 11 columns start at
    /// x = -315 and the clear-cover images are stacked one a row, size apart.
    /// </summary>
    public static int size = 42;

    /// <summary>
    /// Returns a new 0/1 grid of piece n in its smallest box, before any rotation. Row 0 is the
    /// bottom row on screen, as MoveBlock places cell [i,j] at y = i*size. 1 = O, 2 = T, 3 = S,
    /// 4 = Z, 5 = J, 6 = L and 7 = the four-long bar, lying flat (1 row by 4).
    /// </summary>
    public static int[,] blockGrid(int n)
    {
        switch (n)
        {
            case 1:
                // O
                // XX
                // XX
                return new int[,] { { 1, 1 }, { 1, 1 } };
            case 2:
                // T
                // .X.
                // XXX
                return new int[,] { { 1, 1, 1 }, { 0, 1, 0 } };
            case 3:
                // S
                // .XX
                // XX.
                return new int[,] { { 1, 1, 0 }, { 0, 1, 1 } };
            case 4:
                // Z
                // XX.
                // .XX
                return new int[,] { { 0, 1, 1 }, { 1, 1, 0 } };
            case 5:
                // J
                // X..
                // XXX
                return new int[,] { { 1, 1, 1 }, { 1, 0, 0 } };
            case 6:
                // L
                // ..X
                // XXX
                return new int[,] { { 1, 1, 1 }, { 0, 0, 1 } };
            case 7:
                // I
                // XXXX
                return new int[,] { { 1, 1, 1, 1 } };
            default:
                throw new ArgumentOutOfRangeException("n", n, "piece ids run from 1 to 7");
        }
    }
}
