/*
 * Builds the on-screen piece as child sprites from a 0/1 shape grid, applying a stored number of
 * quarter turns. prepareRot computes the next turn into rotGrid, along with its offsets, without
 * changing the shown piece. rotate then commits that turn and rebuilds, so prepareRot must run
 * before each rotate. setNext, called before building, switches the layout so the piece is
 * centered on its own origin.
 */
using UnityEngine;

public class MoveBlock : MonoBehaviour
{
    public GameObject block;

    public int centerX = 0;
    public int centerY = 0;

    public int preCenterX = 0;
    public int preCenterY = 0;

    public int blockNum = 0;
    public int rotNum = 0;

    public int[,] blockGrid = new int[1, 1];
    public int[,] rotGrid = new int[1, 1];

    bool next = false;

    public void makeMoveBlock(int _blockNum, int rot)
    {
        blockNum = _blockNum;
        rotNum = rot;
        blockGrid = GRID.blockGrid(_blockNum);

        for (int i = 0; i < rotNum; i++)
        {
            prepareRot();
            blockGrid = rotGrid;
        }
        // MAKE
        makeBlock();
    }

    public void prepareRot()
    {
        rotGrid = new int[blockGrid.GetLength(1), blockGrid.GetLength(0)];
        for (int i = 0; i < blockGrid.GetLength(0); i++)
        {
            for (int j = 0; j < blockGrid.GetLength(1); j++)
            {
                // Turns the grid a quarter: cell [i, j] moves to [cols - 1 - j, i]. For a 2x3
                // shape, [0, 0] lands at [2, 0] and [0, 2] lands at [0, 0].
                rotGrid[rotGrid.GetLength(0) - 1 - j, i] = blockGrid[i, j];
            }
        }
        if (rotGrid.GetLength(1) > 2) preCenterX = GRID.size;
        else preCenterX = 0;
        if (rotGrid.GetLength(0) > 2) preCenterY = GRID.size;
        else preCenterY = 0;
    }

    public void rotate()
    {
        blockGrid = rotGrid;
        rotNum++;
        // Keeps rotNum in the range 0 to 3.
        if (rotNum == 4) rotNum = 0;

        makeBlock();
    }

    public void setNext()
    {
        next = true;
    }

    void makeBlock()
    {
        foreach (Transform child in this.gameObject.transform)
        {
            // Destroy takes effect at frame end, so the old sprites still exist alongside the new
            // ones until then.
            Destroy(child.gameObject);
        }

        if (blockGrid.GetLength(1) > 2) centerX = GRID.size;
        else centerX = 0;
        if (blockGrid.GetLength(0) > 2) centerY = GRID.size;
        else centerY = 0;

        if (next)
        {
            // The centering offset is half the span. For example, 4 columns with a GRID.size of 60
            // give (4 - 1) * 30 = 90.
            centerX = (blockGrid.GetLength(1) - 1) * (GRID.size / 2);
            centerY = (blockGrid.GetLength(0) - 1) * (GRID.size / 2);
        }
        for (int i = 0; i < blockGrid.GetLength(0); i++)
        {
            for (int j = 0; j < blockGrid.GetLength(1); j++)
            {
                // Only cells equal to 1 get a sprite, and row i maps to height, so row 0 is the
                // lowest.
                if (blockGrid[i, j] == 1)
                {
                    GameObject newBlock = NGUITools.AddChild(this.gameObject, block);
                    newBlock.GetComponent<Block_BG>().setImg(blockNum);
                    newBlock.transform.localPosition = new Vector3(
                         j * GRID.size - centerX, i * GRID.size - centerY, 0);
                }
            }
        }

    }
}
