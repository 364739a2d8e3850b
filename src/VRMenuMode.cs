/*
 * Game mode that sets player time scale to zero and puts the camera 1.5 units above the grid
 * centre. Its first update switches GameState to the playing mode, and shutdown restores normal
 * speed.
 */
using Assets;
using UnityEngine;

public class VRMenuMode : GameMode
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void Init()
    {
        Player.inst.timeScale = 0f;
        Cam.inst.transform.position = World.inst.GridCenter() + Vector3.up * 1.5f;
        base.Init();
    }
    public override void Update(float dt)
    {
        GameState gs = this.GetComponent<GameState>();
        gs.SetNewMode(gs.playingMode);
        base.Update(dt);
    }
    public override void Shutdown()
    {
        TimeManager.inst.ReturnToPlaySpeed();
        Player.inst.timeScale = 1f;
        base.Shutdown();
    }
    public void OnClickedQuit()
    {
        Application.Quit();
    }
}
