/*
 * Shows the loot from a collected raid as a pooled overlay that fades in, adds loot rows one by
 * one and then fades out. After ResetState fades it in, InitWithActiveRaidItem starts a coroutine.
 * The coroutine waits briefly and adds a row for the raid's own type and duration. About one time
 * in ten it adds a second random row under an "Epic Raid!" title. It then waits again and reverses
 * the fade. Each row's loot is written into the game state as the row appears. When the fade-out
 * reaches zero alpha, TweenAlphaCompleted tells the raid panel, then returns every row and the
 * overlay itself to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaidCompleteController : PooledObject
{
    public UILabel TitleLabel;
    public RaidLootItemController RaidLootItemControllerPrefab;
    public UIGrid LootGrid;
    public TweenAlpha TweenAlpha;

    private ActiveRaidItem ActiveRaidItem;
    private int subType;
    /// <summary>
    /// Set by a background tap to end the current wait early. Before each later wait it is cleared
    /// again, so one tap skips only one wait.
    /// </summary>
    private bool skipAdvance;
    private List<RaidLootItemController> RaidLootItems = new List<RaidLootItemController>();
    /// <summary>
    /// Step size in seconds for the wait loops, which poll skipAdvance once per step, so a tap
    /// takes effect within about 0.1 s.
    /// </summary>
    private float timerIncrement = 0.1f;
    private GameState g;

    protected override void ResetState()
    {
        base.ResetState();

        // AwardLoot writes the loot into this game state.
        g = DataController.Instance.CurrentGameState;

        this.TweenAlpha.duration = 0.5f;
        this.TweenAlpha.PlayForward();

        // Clears any "Epic Raid!" title left from the last use of this pooled instance and replays
        // the title's bounce.
        this.ShowTitleWithBounce(string.Empty);

        // Cleared so a tap during the previous use can't skip the first wait of this one.
        skipAdvance = false;
    }

    private void ShowTitleWithBounce(string title)
    {
        this.TitleLabel.text = title;

        TweenScale ts = this.TitleLabel.GetComponent<TweenScale>();
        ts.ResetToBeginning();
        ts.PlayForward();
    }

	public void InitWithActiveRaidItem(ActiveRaidItem ari)
    {
        // Must be set before the coroutine reaches AddLootItem(true), which reads its type and
        // duration.
        this.ActiveRaidItem = ari;

        StartCoroutine(_AnimateLoot());
    }

    private IEnumerator _AnimateLoot()
    {
        float timer = 0;

        // First wait lasts about 0.5 s, or less after a tap.
        while (timer < 0.5f && !skipAdvance)
        {
            timer += timerIncrement;

            yield return Yielders.WaitFor(timerIncrement);
        }
        
        this.AddLootItem(true);

        // Random.value lies in [0, 1], so this bonus branch runs for roughly 10% of collected
        // raids.
        if (Random.value < 0.1f)
        {
            timer = 0;
            skipAdvance = false;

            while (timer < 1.5f && !skipAdvance)
            {
                timer += timerIncrement;

                yield return Yielders.WaitFor(timerIncrement);
            }
            
            this.ShowTitleWithBounce("Epic Raid!");
            this.AddLootItem(false);
        }

        timer = 0;
        skipAdvance = false;

        while (timer < 1.5f && !skipAdvance)
        {
            timer += timerIncrement;

            yield return Yielders.WaitFor(timerIncrement);
        }

        // Starts the fade-out. Its completion reaches TweenAlphaCompleted, which only acts once
        // alpha is 0.
        this.TweenAlpha.PlayReverse();
    }

    /// <summary>
    /// The subType order here must match AwardLoot's order so the icon shown matches the counter
    /// that is raised. A subType with no case falls through to the empty string.
    /// </summary>
    private string SpriteNameForRaidType(RAID_TYPE type, int subType)
    {
        switch (type)
        {
            case RAID_TYPE.BUILDINGS:
                switch (subType)
                {
                    case 0:
                        return "armory icon";
                    case 1:
                        return "candy mill";
                    case 2:
                        return "cookie factory";
                    case 3:
                        return "university";
                }
                break;
            case RAID_TYPE.CANDY:
                return "candy";
            case RAID_TYPE.MUTATION_POINTS:
                return "ColorBubbles";
            case RAID_TYPE.POTIONS:
                switch (subType)
                {
                    case 0:
                        return "potion breeding";
                    case 1:
                        return "potion energy";
                    case 2:
                        return "potion farsight";
                    case 3:
                        return "potion hot minute";
                    case 4:
                        return "potion timewarp";
                }
                break;
            case RAID_TYPE.SLURPIES:
                return "slurpy";
        }

        return string.Empty;
    }

    /// <summary>
    /// For BUILDINGS, a subType outside 0–3 changes no counter, and BuildingAdded is still called
    /// with NORMAL.
    /// </summary>
    private void AwardLoot(RAID_TYPE rt, int subType, int count)
    {
        switch (rt)
        {
            case RAID_TYPE.BUILDINGS:
                WARFARE_CELL_TYPE wct = WARFARE_CELL_TYPE.NORMAL;

                switch (subType)
                {
                    case 0:
                        g.ArmoriesConquered += count;
                        wct = WARFARE_CELL_TYPE.ARMORY;
                        break;
                    case 1:
                        g.CandyMillsConquered += count;
                        wct = WARFARE_CELL_TYPE.CANDY_MILL;
                        break;
                    case 2:
                        g.CookieFactoriesConquered += count;
                        wct = WARFARE_CELL_TYPE.COOKIE_FACTORY;
                        break;
                    case 3:
                        g.UniversitiesConquered += count;
                        wct = WARFARE_CELL_TYPE.UNIVERSITY;
                        break;
                }

                WarfareScreenController.Instance.BuildingAdded(wct);
                break;
            case RAID_TYPE.CANDY:
                g.UpdateChronoCandy(count);
                break;
            case RAID_TYPE.MUTATION_POINTS:
                g.EarnedMutationPoints += count;
                g.RaidMutationPoints += count;
                break;
            case RAID_TYPE.POTIONS:
                switch (subType)
                {
                    case 0:
                        g.UpdatePotionCount(count, "com.norlafen.slurpyderpy.breedingpotions");
                        break;
                    case 1:
                        g.UpdatePotionCount(count, "com.norlafen.slurpyderpy.energypotions");
                        break;
                    case 2:
                        g.UpdatePotionCount(count, "com.norlafen.slurpyderpy.farsightpotions");
                        break;
                    case 3:
                        g.UpdatePotionCount(count, "com.norlafen.slurpyderpy.hotminutepotions");
                        break;
                    case 4:
                        g.UpdatePotionCount(count, "com.norlafen.slurpyderpy.timewarppotions");
                        break;
                }
                break;
            case RAID_TYPE.SLURPIES:
                g.UpdateSlurpies(count);
                break;
        }
    }

    private int LootQuantityForRaid(RAID_TYPE rt, RAID_DURATION rd)
    {
        // The range is an inclusive [min, max] pair. Unity's integer Random.Range excludes its
        // upper bound, hence the +1. For example, {3, 7} yields 3 through 7.
        int[] range = SBUtils.LootRangeForRaid(rt, rd);

        return Random.Range(range[0], range[1] + 1);
    }

    private void AddLootItem(bool useActiveRaidItem)
    {
        // Reset so that types without subtypes (candy, mutation points, slurpies) use 0.
        subType = 0;

        // The bonus row casts a random int from 0 to 4 to RAID_TYPE. Its quantity is always rolled
        // with SHORT duration.
        RAID_TYPE rt = useActiveRaidItem ? ActiveRaidItem.RaidType : (RAID_TYPE)Random.Range(0, 5);

        RAID_DURATION rd = useActiveRaidItem ? ActiveRaidItem.RaidDuration : RAID_DURATION.SHORT;

        int count = this.LootQuantityForRaid(rt, rd);

        switch (rt)
        {
            case RAID_TYPE.BUILDINGS:
                // 0–3 covers the four building cases, and 0–4 below covers the five potion cases.
                subType = Random.Range(0, 4);
                break;
            case RAID_TYPE.POTIONS:
                subType = Random.Range(0, 5);
                break;
        }

        RaidLootItemController rlic = this.RaidLootItemControllerPrefab.GetPooledInstance<RaidLootItemController>(this.LootGrid.transform);

        string spriteName = SpriteNameForRaidType(rt, subType);

        Debug.Log(string.Format("sprite: {0} rt: {1} st: {2}", spriteName, rt, subType));

        rlic.InitWithLootDetails(spriteName, count);

        // Lays out the grid again so the new row takes its place beside the earlier ones.
        this.LootGrid.Reposition();

        // The loot is granted when the row is shown, not when the overlay closes.
        AwardLoot(rt, subType, count);
        RaidLootItems.Add(rlic);

        AudioController.PlayMagicalSFX();
    }

    public void TweenAlphaCompleted()
    {
        // The tween also finishes after fading in, when its value is 1. Only the fade-out to 0
        // triggers cleanup.
        if (this.TweenAlpha.value == 0)
        {
            // If no raid panel is found, the overlay still cleans itself up, but no panel refresh
            // happens.
            RaidPanelController rpc = GameObject.FindObjectOfType<RaidPanelController>();

            if (rpc != null)
            {
                rpc.RaidLootCollected();
            }

            // Iterates backwards so that removing an entry doesn't shift entries not yet visited.
            for (int i = RaidLootItems.Count - 1; i >= 0; i--)
            {
                this.RaidLootItems[i].ReturnToPool();

                this.RaidLootItems.Remove(this.RaidLootItems[i]);
            }

            this.ReturnToPool();
        }
    }

    public void BackgroundButtonPressed()
    {
        this.skipAdvance = true;
    }
}
