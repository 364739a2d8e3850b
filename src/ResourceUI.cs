/*
 * Keeps the resource bar's counters in step with the player's stock every frame and briefly turns
 * counters red when a cost can't be paid. Update rewrites each counter, then fades recoloured
 * counters back to white. The fade starts only after the half-second delay that
 * FlashResourcesUIRed sets along with the red colours.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceUI : MonoBehaviour {

    public TextMeshProUGUI woodTextUI;
    public TextMeshProUGUI stoneTextUI;
    public TextMeshProUGUI foodTextUI;
    public TextMeshProUGUI goldTextUI;
    public TextMeshProUGUI charcoalTextUI;
    public TextMeshProUGUI ironTextUI;
    public TextMeshProUGUI toolsTextUI;
    private SlideAnim animator;
    private bool Visible = false;

    private void Start() {
        animator = GetComponent<SlideAnim>();
    }

    private float resourceTextColorRestoreDelay = 0;
    
    // Update is called once per frame
    void Update() {
        float dt = Time.unscaledDeltaTime;
        // The local flag is always true, so the bar slides in on the first frame and then stays
        // shown.
        bool Visible = true;
        if (Visible != this.Visible) {
            this.Visible = Visible;
            animator.Play(this.Visible ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse);
        }

            woodTextUI.SetText("{0}", (float)Player.inst.Resources.Get(FreeResourceType.Tree));
        stoneTextUI.SetText("{0}", (float)Player.inst.Resources.Get(FreeResourceType.Stone));
        goldTextUI.SetText("{0}", (float)Player.inst.Resources.Get(FreeResourceType.Gold));

        // Food shows stored wheat capped at the storage limit; for example, 120 wheat with a limit
        // of 100 reads 100/100.
        foodTextUI.SetText("{0}/{1}", (float) Mathf.Min(Player.inst.Resources.Get(FreeResourceType.Wheat),Player.inst.MaxFoodStorage), (float)Player.inst.MaxFoodStorage);
        charcoalTextUI.SetText("{0}", (float) Player.inst.Resources.Get(FreeResourceType.Charcoal));
        ironTextUI.SetText("{0}", (float)Player.inst.Resources.Get(FreeResourceType.IronOre));
        toolsTextUI.SetText("{0}", (float)Player.inst.Resources.Get(FreeResourceType.Tools));


        resourceTextColorRestoreDelay -= dt;
        // Only wood, stone, food and gold are faded back, which are the four counters
        // FlashResourcesUIRed can turn red.
        if(resourceTextColorRestoreDelay < 0) {
            woodTextUI.color = Color.Lerp(woodTextUI.color, Color.white, dt * 5);
            stoneTextUI.color = Color.Lerp(stoneTextUI.color, Color.white, dt * 5);
            foodTextUI.color = Color.Lerp(foodTextUI.color, Color.white, dt * 5);
            goldTextUI.color = Color.Lerp(goldTextUI.color, Color.white, dt * 5);
        }
    }


    /// <summary>
    /// A counter turns red only when the player holds less of that resource than R asks for. For
    /// example, 5 gold against a cost of 10 reddens just the gold counter.
    /// </summary>
    public void FlashResourcesUIRed(Assets.Code.ResourceAmount R) {
        resourceTextColorRestoreDelay = 0.5f;

        var P = Player.inst;
        if (P.Resources.Get(FreeResourceType.Wheat) < R.Get(FreeResourceType.Wheat)) {
            this.foodTextUI.color = Color.red;
        }
        if (P.Resources.Get(FreeResourceType.Tree) < R.Get(FreeResourceType.Tree)) {
            this.woodTextUI.color = Color.red;
        }
        if (P.Resources.Get(FreeResourceType.Stone) < R.Get(FreeResourceType.Stone)) {
            this.stoneTextUI.color = Color.red;
        }
        if (P.Resources.Get(FreeResourceType.Gold) < R.Get(FreeResourceType.Gold)) {
            this.goldTextUI.color = Color.red;
        }
    }
}
