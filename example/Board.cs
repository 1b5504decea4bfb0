// Draws a 19x11 field of Block_BG cells ("Line_<row>_<column>" under the board panel), top row
// first, with the falling piece: an image digit a cell, '.' empty; a chained cell is followed by its
// chain count, a piece cell by '*'.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class Board
{
    const int Rows = 19, Columns = 11, StartX = -315, StartY = -337, Size = 42;

    public static void Print(TextWriter o, GameObject panel, MoveBlock piece)
    {
        int[,] pieceCells = new int[Rows, Columns];
        if (piece != null && piece.gameObject.activeInHierarchy)
        {
            foreach (Transform cell in piece.transform)
            {
                Vector3 p = piece.transform.localPosition + cell.localPosition;
                int row = (int)Math.Round((p.y - StartY) / Size), column = (int)Math.Round((p.x - StartX) / Size);
                if (row >= 0 && row < Rows && column >= 0 && column < Columns) pieceCells[row, column] = piece.blockNum;
            }
        }
        for (int row = Rows - 1; row >= 0; row--)
        {
            StringBuilder line = new StringBuilder(row.ToString("00") + " ");
            for (int column = 0; column < Columns; column++)
            {
                Block_BG b = panel.transform.Find("Line_" + row + "_" + column)?.GetComponent<Block_BG>();
                if (pieceCells[row, column] > 0) line.Append(pieceCells[row, column]).Append('*');
                else if (b == null || b.blockNum == 0) line.Append(". ");
                else line.Append(b.blockNum).Append(b.lockNum > 0 ? (char)('0' + b.lockNum) : ' ');
            }
            o.WriteLine(line.ToString().TrimEnd());
        }
    }

    /// <summary>A piece preview as a small grid of its cells.</summary>
    public static string Piece(MoveBlock piece)
    {
        if (piece == null || !piece.gameObject.activeInHierarchy) return "-";
        StringBuilder s = new StringBuilder(piece.blockNum + " rot " + piece.rotNum + ":");
        for (int i = piece.blockGrid.GetLength(0) - 1; i >= 0; i--)
        {
            s.Append(' ');
            for (int j = 0; j < piece.blockGrid.GetLength(1); j++) s.Append(piece.blockGrid[i, j] == 1 ? '#' : '.');
        }
        return s.ToString();
    }
}
