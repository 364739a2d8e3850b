/*
 * Shows floating labels for resource changes and free text. Each label bounces up from a world
 * position, holds, fades out and is then released. ShowResourceAmount and ShowText insert new
 * entries at index 0 of displayedTexts, and Update animates every entry on unscaled time, so
 * labels keep moving while game time is paused. An entry's list index is its stacking slot: older
 * labels move toward larger indices and climb higher. A resource amount that matches a still-young
 * label of the same type and sign is added to that label instead of creating a new one.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code;

namespace Assets
{
    public class ResourceTextStack : MonoBehaviour
    {
		/// <summary>
		/// Per-label animation state; animTime counts up from 0 and drives the bounce, hold and
		/// fade phases in turn.
		/// </summary>
		class ResourceTextContainer
        {
            public FreeResourceType type;
            public int amount;
            public ResourceText text;
            public Vector3 start;
            public float animTime;
            public float animOffset;
            public float holdTime;
        }

        public float BounceDuration = 1.5f;
        
        public float HoldDurationDefault = 1f;

        public float FadeDuration = 1f;

        public float TotalClimb = 2f;

        public float StartHeight = 1.0f;

        public float ShiftUpSpeedMultiplier = 2.0f;

        private List<ResourceTextContainer> displayedTexts = new List<ResourceTextContainer>(4);

	    public int GetShowingTexts()
	    {
		    return displayedTexts.Count;
	    }

	    // Update is called once per frame
        void Update()
        {
            for (var i = 0; i < displayedTexts.Count; ++i)
            {
                var resText = displayedTexts[i];
                                                                                // _______TIME______ + offset
                var climbY = Util.EaseOutBounce(Mathf.Clamp(resText.animTime, 0.0f, BounceDuration), 0.0f, TotalClimb + resText.animOffset / 2.0f, BounceDuration) + StartHeight;

                resText.text.transform.position = resText.start.xz() + new Vector3(0.0f, resText.start.y + climbY, 0.0f);

                resText.animTime += Time.unscaledDeltaTime;

                // The offset moves toward the current index at ShiftUpSpeedMultiplier units per
                // second, so older labels slide upward instead of jumping when a new one is
                // inserted at index 0.
                resText.animOffset = Mathf.MoveTowards(resText.animOffset, i, Time.unscaledDeltaTime * ShiftUpSpeedMultiplier);

                if (resText.animTime >= (BounceDuration + resText.holdTime))
                {
                    resText.text.SetAlpha(1.0f - Mathf.Clamp01(resText.animTime - BounceDuration - resText.holdTime) / FadeDuration);
                }

                if (resText.animTime >= (BounceDuration + resText.holdTime + FadeDuration))
                {
                    resText.text.Release();
                    // Decrementing i makes the loop revisit this slot, so the entry that shifts
                    // into it is not skipped.
                    displayedTexts.RemoveAt(i--);
                }
            }
        }

        public void ShowResourceAmount(FreeResourceType type, int amount, Vector3 start, float holdDuration = -1f)
        {
			if (!GameUI.inst.gameObject.activeSelf)
            {
                return;
            }
            // -1 is the sentinel meaning use HoldDurationDefault.
            if (holdDuration == -1f)
            {
                holdDuration = HoldDurationDefault;
            }
            // check if already showing res value for this
            for (var i = 0; i < displayedTexts.Count; ++i)
            {
                if (displayedTexts[i].type == type
                 && Mathf.Sign(displayedTexts[i].amount) == Mathf.Sign(amount)
                 && displayedTexts[i].animTime < BounceDuration + (displayedTexts[i].holdTime * 0.5f))
                {
                    displayedTexts[i].amount += amount;
                    displayedTexts[i].text.SetText(GetText(type, displayedTexts[i].amount));
                    return;
                }
            }

            displayedTexts.Insert(0, new ResourceTextContainer() { text = GameUI.inst.ResourceText.Create(GetText(type, amount)), amount = amount, type = type, animTime = 0.0f, animOffset = 0.0f, start = start, holdTime = holdDuration });
        }

        public void ShowText(string text, Vector3 start, float holdDuration = -1f)
        {
			if (!GameUI.inst.gameObject.activeSelf)
            {
                return;
            }
            if (holdDuration == -1f)
            {
                holdDuration = HoldDurationDefault;
            }

            var resText = GameUI.inst.ResourceText.Create(text);
            
            resText.SetText(text);

            displayedTexts.Insert(0, new ResourceTextContainer() { text = resText, amount = 0, type = FreeResourceType.None, animTime = 0.0f, animOffset = 0.0f, start = start, holdTime = holdDuration });
        }

        string GetText(FreeResourceType type, int amount)
        {
            // Only positive amounts get a leading '+'; negatives print their own '-', and zero
            // prints as plain '0'.
            return (amount > 0 ? "+" : "") + amount + " " + ResourceAmount.FriendlyName(type);
        }
    }
}
