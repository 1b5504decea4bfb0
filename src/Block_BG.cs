using UnityEngine;

/// <summary>
/// One cell view, used for the playfield cells and for the cells of a falling piece. x holds the
/// row and y the column. blockNum is the image shown ("block_" + blockNum), 0 when the cell is
/// empty; lockNum is the number of chains left on it ("chain_0" + lockNum).
/// </summary>
public class Block_BG : MonoBehaviour
{
    public int x = 0;
    public int y = 0;

    public int blockNum = 0;
    public int lockNum = 0;

    public UISprite img;
    public UISprite lockImg;

    /// <summary>
    /// Shows image n and takes any chain off; callers put a cell's chain back with setLock.
    /// </summary>
    public void setImg(int n)
    {
        blockNum = n;
        img.spriteName = "block_" + n;
        img.enabled = true;
        lockNum = 0;
        if (lockImg != null) lockImg.enabled = false;
    }

    /// <summary>
    /// Same as setImg; used when a cell is filled or moved.
    /// </summary>
    public void show(int n)
    {
        setImg(n);
    }

    /// <summary>
    /// Empties the cell: no image and no chain.
    /// </summary>
    public void hide()
    {
        blockNum = 0;
        lockNum = 0;
        img.enabled = false;
        // The piece-cell prefab may carry no chain sprite.
        if (lockImg != null) lockImg.enabled = false;
    }

    /// <summary>
    /// Puts n chains on the cell. For example, setLock(3) shows "chain_03".
    /// </summary>
    public void setLock(int n)
    {
        lockNum = n;
        lockImg.spriteName = "chain_0" + n;
        lockImg.enabled = true;
    }

    /// <summary>
    /// Takes one chain off. The chain sprite shows the chains left and is hidden at 0.
    /// </summary>
    public void unlock()
    {
        if (lockNum > 0) lockNum--;

        if (lockNum > 0)
        {
            lockImg.spriteName = "chain_0" + lockNum;
            lockImg.enabled = true;
        }
        else
        {
            lockImg.enabled = false;
        }
    }
}
