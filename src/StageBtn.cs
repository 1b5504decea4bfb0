/*
 * Stage-select button. stageSet picks the locked, current or open sprite, and a click sends the
 * button's stage number to the object named SelectStagePanel.
 */
using UnityEngine;

public class StageBtn : MonoBehaviour
{
    public UISprite stageImg;
    public UILabel stageTxt;
    public int stageNum;


    public void stageSet(int num, bool isLock, bool cur)
    {
        stageNum = num;
        stageTxt.text = stageNum.ToString();
        if (isLock)
        {
            stageImg.spriteName = "levelselect_03";
            stageTxt.enabled = false;
            // Removing the collider stops locked buttons from receiving clicks.
            Destroy(GetComponent<BoxCollider>());
        }
        else if (cur)
        {
            stageImg.spriteName = "levelselect_02";
        }
        else
            stageImg.spriteName = "levelselect_01";
    }
    void btnClick()
    {
        GameObject.Find("SelectStagePanel").SendMessage("setStage", stageNum);
    }
}
