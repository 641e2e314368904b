/*
 * A pooled row holding the research cells of one tier in one research tree. ResetState clears the
 * stored data and subscribes to research completion. InitWithTreeAndTier spawns a hex cell for
 * each power unlock and a square cell for everything else, then updates the row's lock. The lock
 * stays visible while the points invested in this tree are below the tier's unlock cost. It is
 * rechecked after each completed research. ReturnToPool unsubscribes and returns every child cell
 * to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResearchTreeRowController : PooledObject
{
    public GameObject RowLock;
    public UILabel RowUnlockLabel;
    public UIGrid ResearchRowGrid;
    public RESEARCH_TREE ResearchTree;
    public ResearchableCellController HexResearchableCellControllerPrefab;
    public ResearchableCellController SquareResearchableCellControllerPrefab;

    private ResearchTree researchTree;
    private ResearchTier researchTier;
    public List<ResearchData> ResearchDatas = new List<ResearchData>();

    protected override void ResetState()
    {
        base.ResetState();

        this.ResearchDatas.Clear();

        // Matched by the Remove in ReturnToPool, so each use of the pooled row holds exactly one
        // subscription.
        ResearchScreenController.Instance.OnResearchComplete.Add(this.ResearchComplete);
    }

    public void InitWithTreeAndTier(ResearchTree tree, ResearchTier tier)
    {
        this.researchTree = tree;
        this.researchTier = tier;

        foreach (ResearchData rd in tier.ResearchData)
        {
            ResearchDatas.Add(rd);

            ResearchableCellController rcc;

            if (rd.ResearchTypeReward == RESEARCH_REWARD_TYPE.POWER_UNLOCKED)
            {
                rcc = HexResearchableCellControllerPrefab.GetPooledInstance<ResearchableCellController>(ResearchRowGrid.transform);
            }
            else
            {
                rcc = SquareResearchableCellControllerPrefab.GetPooledInstance<ResearchableCellController>(ResearchRowGrid.transform);
            }

            rcc.InitWithResearchData(rd);

            // Runs once per research item with the same result each time. A tier with no research
            // data never updates the lock here.
            this.UpdateLockState();
        }

        this.ResearchRowGrid.Reposition();
    }

    private void UpdateLockState()
    {
        this.RowUnlockLabel.text = string.Empty + this.researchTier.UnlockCost();

        // A tree other than ACTIVE or IDLE leaves the lock's visibility unchanged.
        switch (this.researchTree.Tree)
        {
            case RESEARCH_TREE.ACTIVE:
                // For example, 4 points invested against a cost of 6 keeps the lock shown, while 6
                // or more hides it.
                this.RowLock.gameObject.SetActive(ResearchScreenController.Instance.ActiveResearchPointsInvested < this.researchTier.UnlockCost());
                break;
            case RESEARCH_TREE.IDLE:
                this.RowLock.gameObject.SetActive(ResearchScreenController.Instance.IdleResearchPointsInvested < this.researchTier.UnlockCost());
                break;
        }
        
        this.RowLock.GetComponent<TooltipTool>().TooltipText = "Invest [00FF00]"
            + this.researchTier.UnlockCost()
            + "[-] Research Points in this tree to unlock row.";
    }

    private void ResearchComplete(ResearchData rd)
    {
        this.UpdateLockState();
    }

    public override void ReturnToPool()
    {
        ResearchScreenController.Instance.OnResearchComplete.Remove(this.ResearchComplete);

        // Collects the cells from the grid's children so that they go back to the pool together
        // with the row.
        ResearchableCellController[] rccs = this.ResearchRowGrid.GetComponentsInChildren<ResearchableCellController>();

        foreach (ResearchableCellController rcc in rccs)
        {
            rcc.ReturnToPool();
        }

        base.ReturnToPool();
    }

}
