/*
 * Runs a chat vote over yearly bonuses. Chat lines starting with "vote" are tallied by their
 * second word, and Update shows the counts for known bonuses and polls a username lookup.
 * OnNewYear picks the winner, shows a banner for it and zeroes the counts. Voting only takes
 * effect once a username lookup succeeds, which shows the check mark and turns on TwitchMode. The
 * chosen bonus stays in activeBonus for other code to read, such as the cutter jobs, which double
 * the wood from each felled tree under the axe bonus.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using Assets.Code;

public class StreamerUI : MonoBehaviour {
    SlideAnim animator;
    public static StreamerUI inst;

    private Regex voteStringMatcher;
    /// <summary>
    /// Vote tallies keyed by the word after "vote", stored as typed. Only words equal to a
    /// TwitchBonusToString result ever reach the UI or the winner.
    /// </summary>
    private Dictionary<string, int> votes = new Dictionary<string, int>();

    /// <summary>
    /// Reset to None at the start of every OnNewYear, and set to the winner only while TwitchMode
    /// is on.
    /// </summary>
    public TwitchBonuses activeBonus = TwitchBonuses.None;

    public Text dragonVoteUI;
    public Text raiderVoteUI;
    public Text floodVoteUI;
    public Text cropsVoteUI;
    public Text axeVoteUI;
    public Text safeVoteUI;
    public Text woodVoteUI;
    public Text stoneVoteUI;
    public Text goldVoteUI;

    public GameObject banner;
    public Text bannerTitle;
    public Text bannerDescription;

    public Image check;
    string pendingUsername;
    WWW usernameLookup;

    private bool visible = false;
    /// <summary>
    /// Mirrors whether the check mark is shown; only ShowCheck sets it.
    /// </summary>
    private bool twitchMode = false;

    TextChanger<int> dragonChanger;
    TextChanger<int> raiderChanger;
    TextChanger<int> floodChanger;
    TextChanger<int> cropsChanger;
    TextChanger<int> axeChanger;
    TextChanger<int> safeChanger;
    TextChanger<int> woodChanger;
    TextChanger<int> stoneChanger;
    TextChanger<int> goldChanger;

    private Sequence seq;

    void Awake() {
        voteStringMatcher = new Regex(@"^vote .+", RegexOptions.IgnoreCase);
        animator = GetComponent<SlideAnim>();
        inst = this;
        Visible(false);
        // Starts the banner in its hidden position.
        banner.GetComponent<SlideAnim>().Play(SlideAnim.PlayMode.Reverse);

        // Every chat line from the IRC component goes through ChatProcessor.
        GetComponent<TwitchIRC>().messageRecievedEvent.AddListener(this.ChatProcessor);
    }

    /// <summary>
    /// These strings are the keywords chat must type to vote; None and unknown values map to the
    /// empty string.
    /// </summary>
    public static string TwitchBonusToString(TwitchBonuses bonus) {
        switch (bonus) {
        case TwitchBonuses.Dragon: return "dragon";
        case TwitchBonuses.Raider: return "raider";
        case TwitchBonuses.Flood: return "flood";
        case TwitchBonuses.Crops: return "crops";
        case TwitchBonuses.Axe: return "axe";
        case TwitchBonuses.SafeYear: return "safe";
        case TwitchBonuses.Wood: return "木头";
        case TwitchBonuses.Stone: return "石头";
        case TwitchBonuses.Gold: return "金币";
        default: return string.Empty;
        }
    }

    public bool TwitchMode {
        get { return twitchMode; }
    }

    /// <summary>
    /// Hides the check and restarts a 0.5 second delay before the lookup, so a new call within that
    /// time replaces the pending name.
    /// </summary>
    public void TwitchUsername(string username) {
        ShowCheck(false);
        if(seq != null) seq.Kill();
        seq = DOTween.Sequence();
        seq.AppendInterval(0.5f);
        seq.AppendCallback(delegate () {
            SetUsername(username);
        });
    }

    public void ResetVotes() {
        votes.Clear();
    }

    public void ToggleVisible() {
        Visible(!visible);
    }

    public void Visible(bool visible) {
        this.visible = visible;
        animator.Play((visible ? SlideAnim.PlayMode.Forward : SlideAnim.PlayMode.Reverse));
    }

    void Update() {
        // Built on the first frame rather than in Awake, each starting at 0.
        if (dragonChanger == null) {
            dragonChanger = new TextChanger<int>(dragonVoteUI, 0);
            raiderChanger = new TextChanger<int>(raiderVoteUI, 0);
            floodChanger = new TextChanger<int>(floodVoteUI, 0);
            cropsChanger = new TextChanger<int>(cropsVoteUI, 0);
            axeChanger = new TextChanger<int>(axeVoteUI, 0);
            safeChanger = new TextChanger<int>(safeVoteUI, 0);
            woodChanger = new TextChanger<int>(woodVoteUI, 0);
            stoneChanger = new TextChanger<int>(stoneVoteUI, 0);
            goldChanger = new TextChanger<int>(goldVoteUI, 0);
        }

        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Dragon))) {
            dragonChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Dragon)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Raider))) {
            raiderChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Raider)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Flood))) {
            floodChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Flood)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Crops))) {
            cropsChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Crops)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Axe))) {
            axeChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Axe)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.SafeYear))) {
            safeChanger.Update(votes[TwitchBonusToString(TwitchBonuses.SafeYear)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Wood))) {
            woodChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Wood)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Stone))) {
            stoneChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Stone)]);
        }
        if (votes.ContainsKey(TwitchBonusToString(TwitchBonuses.Gold))) {
            goldChanger.Update(votes[TwitchBonusToString(TwitchBonuses.Gold)]);
        }

        // Polls the lookup started in SetUsername. A reply without the text "error" is taken as an
        // existing channel, and the chat connection switches to that name. The request is then
        // dropped so its result is handled once.
        if (usernameLookup != null && usernameLookup.isDone) {
            var res = System.Text.Encoding.UTF8.GetString(usernameLookup.bytes);
            if (!res.Contains("error")) {
                ShowCheck(true);
                GetComponent<TwitchIRC>().SwitchUsername(pendingUsername);
            } else {
                ShowCheck(false);
            }
            usernameLookup = null;
        }
    }

    private void ShowCheck(bool show) {
        if (show) {
            check.transform.DOScale(1, 0.1f);
        } else {
            check.transform.DOScale(0, 0.1f);
        }
        twitchMode = show;
    }

    private void SetUsername(string username) {
        pendingUsername = username;
        // Starts a web request to the Twitch channels API for the name; Update reads its result.
        usernameLookup = new WWW("https://api.twitch.tv/kraken/channels/" + pendingUsername);
    }

    void ChatProcessor(TwitchChatMessage msg) {
        if (msg.message.Length > 0) {
            // The pattern ignores case and needs at least one character after "vote ". For "vote
            // axe now" the key is "axe", and words longer than 20 characters are cut to 20.
            if (voteStringMatcher.IsMatch(msg.message)) {
                var r = msg.message.Split(' ');
                var myVote = r[1].Substring(0, System.Math.Min(20, r[1].Length));
                if (!votes.ContainsKey(myVote)) {
                    votes[myVote] = 0;
                }
                votes[myVote]++;
            }
        }
    }

    public TwitchBonuses GetWinningVote() {
        TwitchBonuses winner = TwitchBonuses.None;
        // The comparison is strict, so a tie keeps the bonus that comes first in enum order, and
        // with no votes the result stays None.
        int votes = 0;
        foreach (TwitchBonuses t in System.Enum.GetValues(typeof(TwitchBonuses))) {
            if (t == TwitchBonuses.None) continue;
            if (this.votes.ContainsKey(TwitchBonusToString(t))) {
                var v = this.votes[TwitchBonusToString(t)];
                if (v > votes) {
                    winner = t;
                    votes = v;
                }
            }
        }
        // Records the winner as the active bonus, so calling this outside OnNewYear also changes
        // it.
        activeBonus = winner;
        return winner;
    }

    void ShowBanner(string title, string description) {
        bannerTitle.text = title;
        bannerDescription.text = description;

        // Show!
        banner.GetComponent<SlideAnim>().Play(SlideAnim.PlayMode.Forward);

        // Wait, hide
        var seq = DOTween.Sequence();
        // The banner slides back out after five seconds; this sequence is local and is not killed
        // by later calls.
        seq.AppendInterval(5);
        seq.AppendCallback(delegate () {
            banner.GetComponent<SlideAnim>().Play(SlideAnim.PlayMode.Reverse);
        });
    }

    /// <summary>
    /// Called at the change of year. It hides the panel, makes the winner the active bonus and
    /// shows its banner; Raider has no banner case.
    /// </summary>
    public void OnNewYear() {
        activeBonus = TwitchBonuses.None;
        if (this.TwitchMode) {
            Visible(false);
            activeBonus = GetWinningVote();
            switch (activeBonus) {
            case TwitchBonuses.Dragon:
                ShowBanner("巨龙！", "你的村子准备沦为火海吧。");
                break;
            case TwitchBonuses.Flood:
                ShowBanner("洪水", "这个季节将要暴雨不断。");
                break;
            case TwitchBonuses.Crops:
                ShowBanner("庄稼满地", "田地产出加倍");
                break;
            case TwitchBonuses.Axe:
                ShowBanner("熟练的伐木工", "伐木工产出加倍");
                break;
            case TwitchBonuses.SafeYear:
                ShowBanner("平安年", "今年没有灾难！");
                break;
            case TwitchBonuses.Wood:
                var wood = ResourceAmount.Make(FreeResourceType.Tree, 20);
                ShowBanner("木头加成", "这里是额外20木头！");
                break;
            case TwitchBonuses.Stone:
                var stone = ResourceAmount.Make(FreeResourceType.Stone, 20);
                ShowBanner("石头加成", "这里是额外20石头！");
                break;
            case TwitchBonuses.Gold:
                var gold = ResourceAmount.Make(FreeResourceType.Gold, 20);
                ShowBanner("金币加成", "这里是额外20金币！");
                break;
            }

            // Keys are copied first so the dictionary is not changed while its own key collection
            // is being enumerated. Counts are zeroed rather than removed so the UI fields drop to
            // 0 on the next Update.
            var tmp = new List<string>(votes.Keys);
            foreach (var k in tmp) {
                votes[k] = 0;
            }
        }
    }
}
