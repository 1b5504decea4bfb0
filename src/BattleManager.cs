using UnityEngine;

public class BattleManager : MonoBehaviour {
    public string countryCode;
    public int winCount;
    public int loseCount;
    public int pointCount;

    public void gameReset() { }
    public void sendMyData() { }
    public void findMatch() { }
    public void conneting() { }
    public void waintingFriend() { }
    public void peerLeft() { }
    public void peersDisconnected() { }
    public void setUser(string data) { }
    public void receiveParkBlock(string data) { }
    public void gameResult(string data) { }
    public void receiveReplay(string data) { }
    public void receiveAttack(string data) { }
    public void receiveBoom(string data) { }
}
